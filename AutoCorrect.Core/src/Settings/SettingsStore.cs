using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AutoCorrect.Core.Settings;

public sealed class SettingsStore
{
    private readonly object _gate = new();
    private AppSettings _current = new();

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private string? _path;
    public string Path => _path ??= ResolvePath();

    public AppSettings Current
    {
        get { lock (_gate) return Clone(_current); }
    }

    public event EventHandler? Changed;

    public AppSettings Load()
    {
        lock (_gate)
        {
            _path = ResolvePath();
            try
            {
                if (File.Exists(_path))
                {
                    var loaded = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path), JsonOptions);
                    if (loaded is not null)
                        _current = Normalize(loaded);
                }
                else
                {
                    _current = new AppSettings();
                    Save_NoLock(_current);
                }
            }
            catch
            {
                _current = new AppSettings();
                try { File.Copy(_path, _path + ".corrupt", overwrite: true); } catch { } // keep the unreadable file: the next save overwrites it
            }
            return Clone(_current);
        }
    }

    public void Save(AppSettings settings)
    {
        lock (_gate)
        {
            _current = Normalize(Clone(settings));
            Save_NoLock(_current);
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Save_NoLock(AppSettings settings)
    {
        _path ??= ResolvePath();
        var dir = System.IO.Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        var json = JsonSerializer.Serialize(settings, JsonOptions);
        File.WriteAllText(_path, json);
    }

    /// <summary>
    /// Canonical per-user path: <c>%LOCALAPPDATA%\AutoCorrect\native-settings.json</c>.
    /// On a fresh install, if a legacy <c>Data\native-settings.json</c> exists under any
    /// candidate root, seed the canonical path from it once.
    /// </summary>
    public static string ResolvePath()
    {
        var dir = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AutoCorrect");
        Directory.CreateDirectory(dir);
        var settingsPath = System.IO.Path.Combine(dir, "native-settings.json");
        if (File.Exists(settingsPath))
            return settingsPath;

        // Fresh install: migrate from any legacy Data\native-settings.json once.
        foreach (var root in DataPaths.CandidateRoots())
        {
            var legacy = System.IO.Path.Combine(root, "Data", "native-settings.json");
            if (!File.Exists(legacy))
                continue;
            try
            {
                if (!System.IO.Path.GetFullPath(legacy).Equals(
                        System.IO.Path.GetFullPath(settingsPath),
                        StringComparison.OrdinalIgnoreCase))
                    File.Copy(legacy, settingsPath);
            }
            catch
            {
                // best-effort — fall back to defaults on a fresh path
            }

            break;
        }
        return settingsPath;
    }

    private static AppSettings Normalize(AppSettings s)
    {
        s.Dictation.TriggerMode = NormalizeList(s.Dictation.TriggerMode, "both", "hotkey", "auto", "both");
        s.Dictation.ConfirmMode = NormalizeList(s.Dictation.ConfirmMode, "preview", "confirm", "silent", "preview");
        s.Dictation.Scope = NormalizeList(s.Dictation.Scope, "all", "selection", "sentence", "paragraph", "all");
        s.Dictation.AutoDelayMs = Math.Clamp(s.Dictation.AutoDelayMs, 0, 5000);
        s.Dictation.UiClosedDelayMs = Math.Clamp(s.Dictation.UiClosedDelayMs, 0, 2000);
        s.Dictation.MinArmMs = Math.Clamp(s.Dictation.MinArmMs, 500, 8000);
        s.Dictation.UiGoneTicksRequired = Math.Clamp(s.Dictation.UiGoneTicksRequired, 2, 20);
        s.Dictation.MultiUtteranceQuietMs = Math.Clamp(s.Dictation.MultiUtteranceQuietMs, 0, 15000);
        s.Dictation.MinChars = Math.Clamp(s.Dictation.MinChars, 1, 200);
        s.Dictation.MaxChars = Math.Clamp(s.Dictation.MaxChars, 100, 50000);
        s.Grammar.Provider = NormalizeList(s.Grammar.Provider, "languagetool", "languagetool", "chatgpt", "both", "none");
        s.Grammar.ProviderOrder = NormalizeList(s.Grammar.ProviderOrder, "languagetool_then_chatgpt", "languagetool_then_chatgpt", "chatgpt_then_languagetool");
        if (string.IsNullOrWhiteSpace(s.Grammar.Language))
            s.Grammar.Language = "en-US";
        s.Grammar.NearbyMergeMaxGapChars = Math.Clamp(s.Grammar.NearbyMergeMaxGapChars, 0, 8);
        if (string.IsNullOrWhiteSpace(s.General.FixHotkey))
            s.General.FixHotkey = "Win+Alt+F";
        s.General.UndoHotkey ??= "Win+Alt+Shift+F";
        if (string.IsNullOrWhiteSpace(s.General.DictationHotkey))
            s.General.DictationHotkey = "Win+H";
        if (string.IsNullOrWhiteSpace(s.General.RewriteHotkey))
            s.General.RewriteHotkey = "Win+Alt+R";
        s.General.LastRewriteInstruction ??= "";
        if (string.IsNullOrWhiteSpace(s.General.PauseHotkey))
            s.General.PauseHotkey = "Win+Alt+P";
        s.General.ClipboardFixHotkey ??= "Win+Alt+C";
        s.General.PrivacyHotkey ??= "Win+Alt+Shift+P";
        if (string.IsNullOrWhiteSpace(s.General.ThemeId))
            s.General.ThemeId = "light-lavender";
        else
            s.General.ThemeId = s.General.ThemeId.Trim().ToLowerInvariant();
        s.Autocorrect ??= new AutocorrectSettings();
        s.Autocorrect.Strictness = NormalizeList(s.Autocorrect.Strictness, "balanced", "strict", "balanced");
        if (string.IsNullOrWhiteSpace(s.Autocorrect.CuratedFile))
            s.Autocorrect.CuratedFile = "AutocorrectCurated.txt";
        if (string.IsNullOrWhiteSpace(s.Autocorrect.WordlistFile))
            s.Autocorrect.WordlistFile = "unigram_freq_list_filtered_89k.csv";
        s.Autocorrect.ExcludedProcesses ??= "AutoCorrect.App,WindowsTerminal,wt,cmd,powershell,pwsh,Code,devenv";
        s.Autocorrect.AppProfiles ??= new List<AppProfile>();
        s.AutoLearn ??= new AutoLearnSettings();
        s.AutoLearn.LearnMode = NormalizeList(s.AutoLearn.LearnMode, "confirm", "manual", "confirm", "silent");
        s.AutoLearn.MinOccurrences = Math.Clamp(s.AutoLearn.MinOccurrences, 1, 20);
        s.Snippets ??= new SnippetSettings();
        if (string.IsNullOrWhiteSpace(s.Snippets.Prefix))
            s.Snippets.Prefix = ";";
        if (string.IsNullOrWhiteSpace(s.Snippets.FileName))
            s.Snippets.FileName = "Snippets.json";
        return s;
    }

    private static string NormalizeList(string? value, string fallback, params string[] allowed)
    {
        var v = (value ?? "").Trim().ToLowerInvariant();
        foreach (var a in allowed)
            if (a == v)
                return v;
        return fallback;
    }

    private static AppSettings Clone(AppSettings s) =>
        JsonSerializer.Deserialize<AppSettings>(JsonSerializer.Serialize(s, JsonOptions), JsonOptions) ?? new AppSettings();
}
