using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace AutoCorrect.Core.Settings;

/// <summary>Per-app overrides, e.g. <c>Code: autocorrect=off</c> or <c>WindowsTerminal: off, strict</c>.</summary>
public sealed class AppProfile
{
    /// <summary>Process name without <c>.exe</c>.</summary>
    public string Process { get; set; } = "";

    public bool? Autocorrect { get; set; }
    public bool? Fix { get; set; }
    public string? Strictness { get; set; }
    public bool? UseCurated { get; set; }
    public bool? UseImportedLibrary { get; set; }
    public bool? UseDictionaryDistance { get; set; }
    public bool? UseLearned { get; set; }
}

/// <summary>Parses and formats the editable per-app profile textarea.</summary>
public static class AppProfileStore
{
    public static string Format(IEnumerable<AppProfile>? profiles)
    {
        if (profiles is null)
            return "";

        var lines = new List<string>();
        foreach (var p in profiles)
        {
            var proc = NormalizeProcess(p.Process);
            if (proc.Length == 0)
                continue;

            var parts = new List<string> { proc };
            if (p.Autocorrect is { } ac)
                parts.Add(ac ? "autocorrect=on" : "autocorrect=off");
            if (p.Fix is { } fix)
                parts.Add(fix ? "fix=on" : "fix=off");
            if (!string.IsNullOrWhiteSpace(p.Strictness))
                parts.Add("strictness=" + p.Strictness.Trim().ToLowerInvariant());
            if (p.UseCurated is { } cur)
                parts.Add(cur ? "curated=on" : "curated=off");
            if (p.UseImportedLibrary is { } lib)
                parts.Add(lib ? "imported=on" : "imported=off");
            if (p.UseDictionaryDistance is { } dict)
                parts.Add(dict ? "dictionary=on" : "dictionary=off");
            if (p.UseLearned is { } learn)
                parts.Add(learn ? "learned=on" : "learned=off");

            lines.Add(string.Join(", ", parts));
        }

        return string.Join(Environment.NewLine, lines);
    }

    public static List<AppProfile> Parse(string? text)
    {
        var list = new List<AppProfile>();
        if (string.IsNullOrWhiteSpace(text))
            return list;

        foreach (var raw in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var line = raw;
            if (line.StartsWith('#') || line.StartsWith(';'))
                continue;

            // Allow "Code:" style first token.
            var colon = line.IndexOf(':');
            if (colon > 0 && line.IndexOf('=', 0, colon) < 0)
                line = line[..colon] + "," + line[(colon + 1)..];

            var parts = line.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length == 0)
                continue;

            var profile = new AppProfile { Process = NormalizeProcess(parts[0]) };
            if (profile.Process.Length == 0)
                continue;

            for (var i = 1; i < parts.Length; i++)
            {
                var kv = parts[i];
                var eq = kv.IndexOf('=');
                if (eq <= 0)
                {
                    // bare flags: off, pause, on, strict, balanced
                    if (kv.Equals("off", StringComparison.OrdinalIgnoreCase) ||
                        kv.Equals("pause", StringComparison.OrdinalIgnoreCase))
                        profile.Autocorrect = false;
                    else if (kv.Equals("on", StringComparison.OrdinalIgnoreCase))
                        profile.Autocorrect = true;
                    else if (kv.Equals("strict", StringComparison.OrdinalIgnoreCase) ||
                             kv.Equals("balanced", StringComparison.OrdinalIgnoreCase))
                        profile.Strictness = kv.ToLowerInvariant();
                    continue;
                }

                var key = kv[..eq].Trim().ToLowerInvariant();
                var val = kv[(eq + 1)..].Trim().ToLowerInvariant();
                switch (key)
                {
                    case "autocorrect":
                    case "ac":
                        profile.Autocorrect = ParseOnOff(val);
                        break;
                    case "fix":
                        profile.Fix = ParseOnOff(val);
                        break;
                    case "strictness":
                    case "mode":
                        if (val is "strict" or "balanced")
                            profile.Strictness = val;
                        break;
                    case "curated":
                        profile.UseCurated = ParseOnOff(val);
                        break;
                    case "library":
                    case "imported":
                        profile.UseImportedLibrary = ParseOnOff(val);
                        break;
                    case "dictionary":
                    case "dict":
                        profile.UseDictionaryDistance = ParseOnOff(val);
                        break;
                    case "learned":
                        profile.UseLearned = ParseOnOff(val);
                        break;
                }
            }

            list.Add(profile);
        }

        return list;
    }

    public static AppProfile? Find(IEnumerable<AppProfile>? profiles, string? processName)
    {
        var key = NormalizeProcess(processName);
        if (key.Length == 0 || profiles is null)
            return null;

        foreach (var p in profiles)
        {
            if (NormalizeProcess(p.Process).Equals(key, StringComparison.OrdinalIgnoreCase))
                return p;
        }

        return null;
    }

    public static string NormalizeProcess(string? processName)
    {
        if (string.IsNullOrWhiteSpace(processName))
            return "";
        var s = processName.Trim();
        if (s.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            s = s[..^4];
        return s;
    }

    private static bool? ParseOnOff(string val)
    {
        return val switch
        {
            "on" or "true" or "yes" or "1" => true,
            "off" or "false" or "no" or "0" => false,
            _ => null
        };
    }
}

public sealed class AppSettings
{
    public GeneralSettings General { get; set; } = new();
    public DictationSettings Dictation { get; set; } = new();
    public GrammarSettings Grammar { get; set; } = new();
    public AutocorrectSettings Autocorrect { get; set; } = new();
    public AutoLearnSettings AutoLearn { get; set; } = new();
    public SnippetSettings Snippets { get; set; } = new();
}

public sealed class SnippetSettings
{
    public bool Enabled { get; set; } = true;
    public string Prefix { get; set; } = ";";
    public string FileName { get; set; } = "Snippets.json";
}

public sealed class AutoLearnSettings
{
    public bool Enabled { get; set; } = true;
    public string LearnMode { get; set; } = "confirm";
    public int MinOccurrences { get; set; } = 3;
}

public sealed class AutocorrectSettings
{
    public bool Enabled { get; set; } = true;
    public string Strictness { get; set; } = "balanced";
    public bool UseCurated { get; set; } = true;
    public bool UseImportedLibrary { get; set; } = true;
    public bool UseDictionaryDistance { get; set; } = true;
    public bool UseLearned { get; set; } = true;
    public string CuratedFile { get; set; } = "AutocorrectCurated.txt";
    public string WordlistFile { get; set; } = "unigram_freq_list_filtered_89k.csv";
    public string ExcludedProcesses { get; set; } = "AutoCorrect.App,WindowsTerminal,wt,cmd,powershell,pwsh,Code,devenv,WindowsTerminal";

    /// <summary>Lines like <c>Code: autocorrect=off</c> or <c>WindowsTerminal: off, strict</c>.</summary>
    public List<AppProfile> AppProfiles { get; set; } = new();

    /// <summary>URLs, paths, @handles, quotes, technical zones.</summary>
    public bool ProtectZones { get; set; } = true;
}

public sealed class GeneralSettings
{
    public bool StartWithWindows { get; set; }
    public bool ShowStartupToast { get; set; } = true;
    public bool CheckForUpdatesOnStartup { get; set; } = true;
    public string UpdateFeedUrl { get; set; } = "";
    public string FixHotkey { get; set; } = "Win+Alt+F";
    public string UndoHotkey { get; set; } = "Win+Alt+Shift+F";
    /// <summary>Dictation hotkey: say what you mean, we clean it up (default Win+H).</summary>
    public string DictationHotkey { get; set; } = "Win+H";
    public string RewriteHotkey { get; set; } = "Win+Alt+R";
    /// <summary>Last one-off rewrite line (shown when the rewrite window opens).</summary>
    public string LastRewriteInstruction { get; set; } = "";
    public string PauseHotkey { get; set; } = "Win+Alt+P";
    public string ClipboardFixHotkey { get; set; } = "Win+Alt+C";
    public string PrivacyHotkey { get; set; } = "Win+Alt+Shift+P";
    public bool ClipboardFixPasteAfter { get; set; } = true;
    /// <summary>When you accept a fix, pin those exact corrections next time (no cloud).</summary>
    public bool LearnLocalRulesFromAccepts { get; set; } = true;
    /// <summary>Color theme id — e.g. <c>light-lavender</c>.</summary>
    public string ThemeId { get; set; } = "light-lavender";
    public bool ShowAutocorrectUndoToast { get; set; } = true;
    public int PrivacyDefaultMinutes { get; set; } = 30;
    public bool ShowWeeklyDigest { get; set; } = true;
    public bool CollectUsageStats { get; set; }
    public double ReviewCardScale { get; set; } = 1.0;
}

public sealed class DictationSettings
{
    public bool Enabled { get; set; } = true;
    public string TriggerMode { get; set; } = "both";
    public string ConfirmMode { get; set; } = "preview";
    public bool AutoWatchVoiceTyping { get; set; } = true;
    /// <summary>Official Win+H (<c>SpeechRuntime</c>) — listen, then text appears in the box.</summary>
    public bool UseWinHHook { get; set; } = true;
    public int AutoDelayMs { get; set; } = 1200;
    public int UiClosedDelayMs { get; set; } = 350;
    public int MinArmMs { get; set; } = 2500;
    public int UiGoneTicksRequired { get; set; } = 5;
    /// <summary>Quiet time after voice stops before we consume (nonverbal breaks). Restart debounce uses this long.</summary>
    public int MultiUtteranceQuietMs { get; set; } = 2800;
    /// <summary>Skip auto-replace if focus moved during the debounce window.</summary>
    public bool SkipAutoFixIfFocusMoved { get; set; } = true;
    public int MinChars { get; set; } = 4;
    public int MaxChars { get; set; } = 10000;
    public string Scope { get; set; } = "all";
    public bool PreferSelection { get; set; } = true;
}

public sealed class GrammarSettings
{
    /// <summary>
    /// Opt-in dictation providers (never touches clean editor grammar checks).
    /// When off, dictation cleanup uses local rules only.
    /// </summary>
    public bool UseWritingSuggestions { get; set; }
    /// <summary>Which endpoints to try first when writing suggestions are on.</summary>
    public string Provider { get; set; } = "languagetool";
    /// <summary>Try order when writing suggestions are on.</summary>
    public string ProviderOrder { get; set; } = "languagetool_then_chatgpt";
    public string Language { get; set; } = "en-US";
    public bool UseLocalRules { get; set; } = true;
    public bool UsePunctuation { get; set; } = true;
    public bool UseLightPolish { get; set; } = true;
    /// <summary>Plain <c>wrong=right</c> lines for consistent names and phrases.</summary>
    public string LocalRulesFile { get; set; } = "DictationLocalRules.txt";
    public string OpenAiModel { get; set; } = "gpt-4o-mini";

    /// <summary>Dictation: context-aware ASR repair only (never grammar polish).</summary>
    public string ChatGptInstruction { get; set; } = "Fix likely speech-to-text mishearings using context. Keep the author's meaning, tone, and approximate length. Fix homophones and garbled words. Do not add commentary. Return only the corrected text.";

    /// <summary>Optional Fix/selection writing suggestions (on toggle, not typo grammar check).</summary>
    public string WritingInstruction { get; set; } = "Improve clarity and conciseness while preserving the author's meaning and tone. Tighten wordy phrases. Do not add new ideas or commentary. Return only the revised text.";

    /// <summary>
    /// Merge mishearings split by a space or short gap (<c>b efore → before</c>) before review.
    /// Off when using selected text only — those edits only apply to the selection.
    /// </summary>
    public bool MergeNearbyMistakes { get; set; } = true;
    public int NearbyMergeMaxGapChars { get; set; } = 2;
}

public sealed class SavedRewritePreset
{
    public string Label { get; set; } = "";
    public string Instruction { get; set; } = "";
}

public static class RewritePresetsStore
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static IReadOnlyList<SavedRewritePreset> Load()
    {
        var path = DataPaths.FindDataFilePublic("RewritePresets.json");
        if (path is null || !File.Exists(path))
            return Array.Empty<SavedRewritePreset>();
        try
        {
            var list = JsonSerializer.Deserialize<List<SavedRewritePreset>>(File.ReadAllText(path), JsonOptions);
            return list?.Where(p => !string.IsNullOrWhiteSpace(p.Label) && !string.IsNullOrWhiteSpace(p.Instruction)).ToList()
                   ?? new List<SavedRewritePreset>();
        }
        catch
        {
            try { File.Copy(path, path + ".corrupt", overwrite: true); } catch { } // keep the unreadable file: the next save overwrites it
            return Array.Empty<SavedRewritePreset>();
        }
    }

    public static void Save(IEnumerable<SavedRewritePreset> presets)
    {
        var path = DataPaths.FindOrCreateDataFilePublic("RewritePresets.json");
        var list = presets
            .Where(p => !string.IsNullOrWhiteSpace(p.Label) && !string.IsNullOrWhiteSpace(p.Instruction))
            .Select(p => new SavedRewritePreset { Label = p.Label.Trim(), Instruction = p.Instruction.Trim() })
            .ToList();
        File.WriteAllText(path, JsonSerializer.Serialize(list, JsonOptions));
    }

    /// <summary>Save from user instruction, replacing a preset with the same label.</summary>
    public static void Upsert(string label, string instruction)
    {
        var list = Load().ToList();
        var idx = list.FindIndex(p => string.Equals(p.Label, label.Trim(), StringComparison.OrdinalIgnoreCase));
        var entry = new SavedRewritePreset { Label = label.Trim(), Instruction = instruction.Trim() };
        if (idx >= 0)
            list[idx] = entry;
        else
            list.Add(entry);
        Save(list);
    }
}
