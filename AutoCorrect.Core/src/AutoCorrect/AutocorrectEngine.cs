using System.Collections.Generic;
using System.Linq;
using AutoCorrect.Core.Settings;

namespace AutoCorrect.Core.Autocorrect;

public sealed class AutocorrectEngine
{
    private readonly object _gate = new();
    private AutocorrectOptions _options = new();
    private readonly CuratedStore _curated = new();
    private readonly ImportedHotstringStore _imported = new();
    private readonly DictionaryDistanceMatcher _dictionary = new();
    private readonly LearnedStore _learned = new();
    private readonly RemovedCorrectionsStore _removed = new();

    private string _wordlistFile = "unigram_freq_list_filtered_89k.csv";
    private string _activeLanguagePack = "en-US";

    public CuratedStore Curated => _curated;
    /// <summary>Short code: <c>en-US</c> for built-in typos, else an installed pack id.</summary>
    public string ActiveLanguagePack { get { lock (_gate) return _activeLanguagePack; } }
    public ImportedHotstringStore Imported => _imported;
    public DictionaryDistanceMatcher Dictionary => _dictionary;
    public LearnedStore Learned => _learned;
    public RemovedCorrectionsStore Removed => _removed;
    public AutocorrectOptions Options { get { lock (_gate) return CloneOptions(_options); } }
    public bool IsEnabled { get { lock (_gate) return _options.Enabled; } }
    public int CuratedCount { get { lock (_gate) return _curated.Count; } }
    public int ImportedCount { get { lock (_gate) return _imported.Count; } }
    public int DictionaryCount { get { lock (_gate) return _dictionary.Count; } }
    public int LearnedCount { get { lock (_gate) return _learned.Count; } }

    public static bool IsWordEndChar(char c) =>
        char.IsWhiteSpace(c) || c is '.' or ',' or ';' or ':' or '!' or '?' or ')' or ']' or '}' or '"' or '\'';

    public static bool IsWordChar(char c) =>
        char.IsLetterOrDigit(c) || c is '\'' or '-' or '_';

    /// <summary>Apply live settings (global toggles + strict/balanced + library/dictionary flags).</summary>
    public void Configure(AutocorrectSettings settings)
    {
        lock (_gate)
        {
            _options = AutocorrectOptions.FromSettings(settings);
            _wordlistFile = string.IsNullOrWhiteSpace(settings.WordlistFile) ? "unigram_freq_list_filtered_89k.csv" : settings.WordlistFile.Trim();

            if (string.IsNullOrWhiteSpace(_activeLanguagePack) || _activeLanguagePack.Equals("en-US", System.StringComparison.OrdinalIgnoreCase) || _activeLanguagePack.Equals("en", System.StringComparison.OrdinalIgnoreCase))
            {
                _activeLanguagePack = "en-US";
                ReloadCurated_NoLock(settings.CuratedFile);
                ReloadImported_NoLock(settings.UseImportedLibrary, false);
                ReloadDictionary_NoLock(settings.UseDictionaryDistance);
            }

            ReloadLearned_NoLock(settings.UseLearned);
            ReloadRemoved_NoLock();
        }
    }

    public void ApplyLanguagePack(string languageCode, AutocorrectSettings settings, string curatedPackPath, string wordlistPackPath)
    {
        lock (_gate)
        {
            _options = AutocorrectOptions.FromSettings(settings);
            var code = string.IsNullOrWhiteSpace(languageCode) ? "en-US" : languageCode.Trim();

            if (code.Equals("en-US", System.StringComparison.OrdinalIgnoreCase)
                || code.Equals("en", System.StringComparison.OrdinalIgnoreCase)
                || code.Equals("auto", System.StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrWhiteSpace(curatedPackPath)
                || !System.IO.File.Exists(curatedPackPath))
            {
                _activeLanguagePack = "en-US";
                _wordlistFile = string.IsNullOrWhiteSpace(settings.WordlistFile)
                    ? "unigram_freq_list_filtered_89k.csv"
                    : settings.WordlistFile.Trim();
                ReloadCurated_NoLock(settings.CuratedFile);
                ReloadImported_NoLock(settings.UseImportedLibrary, forceReimport: false);
                ReloadDictionary_NoLock(settings.UseDictionaryDistance);
            }
            else
            {
                _activeLanguagePack = code;
                _curated.LoadFromFile(curatedPackPath);
                _imported.Clear();
                if (!string.IsNullOrWhiteSpace(wordlistPackPath) && System.IO.File.Exists(wordlistPackPath))
                {
                    try { _dictionary.LoadFromFile(wordlistPackPath); }
                    catch { _dictionary.Clear(); }
                }
                else
                {
                    _dictionary.Clear();
                }
            }

            ReloadLearned_NoLock(settings.UseLearned);
            ReloadRemoved_NoLock();
        }
    }

    public void Configure(AutocorrectOptions options, string curatedFile = null, bool loadImported = false, bool loadDictionary = false, string wordlistFile = null)
    {
        lock (_gate)
        {
            _options = CloneOptions(options);
            if (wordlistFile != null)
                _wordlistFile = wordlistFile;
            if (curatedFile != null)
                ReloadCurated_NoLock(curatedFile);
            if (loadImported || _options.UseImportedLibrary)
                ReloadImported_NoLock(true);
            else
                _imported.Clear();

            if (loadDictionary || _options.UseDictionaryDistance)
                ReloadDictionary_NoLock(true);
            else
                _dictionary.Clear();
        }
    }

    public void ReloadCurated(string fileName = null)
    {
        lock (_gate)
            ReloadCurated_NoLock(fileName);
    }

    public int ReimportLibrary(bool force = true)
    {
        lock (_gate)
        {
            ReloadImported_NoLock(true, force);
            return _imported.Count;
        }
    }

    public AutocorrectMatch TryMatch(string word, string processName = null)
    {
        lock (_gate)
        {
            var app = _options.ResolveForProcess(processName);
            if (!app.AutocorrectEnabled)
                return null;

            word = word.Trim();
            if (word.Length == 0)
                return null;

            if (_options.ProtectZones && ProtectZones.IsProtectedToken(word))
                return null;

            if (_removed.Contains(word))
                return null;

            if (app.UseCurated && _curated.TryGet(word, out var curatedRepl) &&
                !string.Equals(word, curatedRepl, System.StringComparison.OrdinalIgnoreCase))
            {
                return new AutocorrectMatch { Trigger = word, Replacement = curatedRepl, Source = "curated" };
            }

            if (app.UseLearned && _learned.TryGet(word, out var learnedRepl) &&
                !string.Equals(word, learnedRepl, System.StringComparison.OrdinalIgnoreCase))
            {
                return new AutocorrectMatch { Trigger = word, Replacement = learnedRepl, Source = "learned" };
            }

            if (app.UseImportedLibrary && _imported.Loaded)
            {
                var safeOnly = !app.IsStrict;
                System.Func<string, bool> inDict = _dictionary.Loaded
                    ? w => _dictionary.Contains(w)
                    : null;
                if (_imported.TryMatch(word, safeOnly, safeOnly, inDict, out var repl) &&
                    !string.Equals(word, repl, System.StringComparison.OrdinalIgnoreCase))
                {
                    return new AutocorrectMatch { Trigger = word, Replacement = repl, Source = "imported" };
                }
            }

            if (app.UseDictionaryDistance && _dictionary.Loaded)
            {
                var fixedWord = _dictionary.TryUniqueOneEdit(word);
                if (fixedWord != null && !string.Equals(word, fixedWord, System.StringComparison.OrdinalIgnoreCase))
                {
                    return new AutocorrectMatch { Trigger = word, Replacement = fixedWord, Source = "dictionary" };
                }
            }

            return null;
        }
    }

    public bool IsFixEnabledForProcess(string processName)
    {
        lock (_gate)
            return _options.ResolveForProcess(processName).FixEnabled;
    }

    public bool IsProcessExcluded(string processName)
    {
        lock (_gate)
        {
            if (string.IsNullOrWhiteSpace(processName))
                return false;
            return _options.ExcludedProcesses.Contains(AppProfileStore.NormalizeProcess(processName));
        }
    }

    private void ReloadCurated_NoLock(string fileName)
    {
        var path = DataPaths.FindAutocorrectCurated(fileName);
        if (path == null)
        {
            _curated.Clear();
            return;
        }
        _curated.LoadFromFile(path);
    }

    private void ReloadImported_NoLock(bool enabled, bool forceReimport = false)
    {
        if (!enabled)
        {
            _imported.Clear();
            return;
        }

        try
        {
            var library = AhkHotstringImporter.EnsureImported(forceReimport, null);
            var path = DataPaths.FindAutocorrectImported(null) ?? DataPaths.FindOrCreateAutocorrectImportedPath(null);
            _imported.Load(library, path);
        }
        catch
        {
            _imported.Clear();
        }
    }

    private void ReloadDictionary_NoLock(bool enabled)
    {
        if (!enabled)
        {
            _dictionary.Clear();
            return;
        }

        try
        {
            var path = DataPaths.FindWordlist(_wordlistFile);
            if (path == null)
            {
                _dictionary.Clear();
                return;
            }
            _dictionary.LoadFromFile(path);
        }
        catch
        {
            _dictionary.Clear();
        }
    }

    private void ReloadLearned_NoLock(bool enabled)
    {
        if (!enabled)
        {
            _learned.Clear();
            return;
        }

        try
        {
            var path = DataPaths.FindAutoLearned() ?? DataPaths.FindOrCreateAutoLearnedPath();
            _learned.LoadFromFile(path);
        }
        catch
        {
            _learned.Clear();
        }
    }

    public void ReloadLearned()
    {
        lock (_gate)
            ReloadLearned_NoLock(true);
    }

    public void ReloadRemoved()
    {
        lock (_gate)
            ReloadRemoved_NoLock();
    }

    private void ReloadRemoved_NoLock()
    {
        try
        {
            var path = DataPaths.FindRemovedCorrections() ?? DataPaths.FindOrCreateRemovedCorrectionsPath();
            _removed.LoadFromFile(path);
        }
        catch
        {
            /* optional */
        }
    }

    public bool AddCustomPair(string trigger, string replacement, out string error)
    {
        error = "";
        lock (_gate)
        {
            var t = trigger.Trim().ToLowerInvariant();
            var r = replacement.Trim().ToLowerInvariant();
            if (t.Length < 1 || r.Length < 1)
            {
                error = "Both typo and correction are required.";
                return false;
            }
            if (t == r)
            {
                error = "Typo and correction can’t be the same.";
                return false;
            }
            if (t.Length > 64 || r.Length > 64)
            {
                error = "Keep each side under 64 characters.";
                return false;
            }
            if (t.Any(char.IsWhiteSpace) || r.Any(char.IsWhiteSpace))
            {
                error = "Single words only (no spaces).";
                return false;
            }

            _removed.Remove(t);
            _learned.Upsert(t, r);
            return true;
        }
    }

    public void RemoveCorrection(string trigger, string replacement, string source)
    {
        lock (_gate)
        {
            var t = trigger.Trim();
            if (t.Length == 0)
                return;

            if (string.IsNullOrWhiteSpace(replacement))
            {
                if (_learned.TryGet(t, out var lr))
                    replacement = lr;
                else if (_curated.TryGet(t, out var cr))
                    replacement = cr;
            }

            _removed.Add(t, replacement, source);
            _learned.Remove(t);
        }
    }

    public RemovedCorrection RestoreCorrection(string trigger)
    {
        lock (_gate)
        {
            var removed = _removed.Remove(trigger);
            if (removed != null && string.Equals(removed.Source, "learned", System.StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(removed.Replacement))
            {
                _learned.Upsert(removed.Trigger, removed.Replacement);
            }
            return removed;
        }
    }

    public void ResetUserWordData(bool clearLearned, bool clearRemoved)
    {
        lock (_gate)
        {
            if (clearLearned)
            {
                foreach (var row in _learned.Snapshot().ToList())
                    _learned.Remove(row.Trigger);
            }
            if (clearRemoved)
                _removed.Clear();
        }
    }

    private static AutocorrectOptions CloneOptions(AutocorrectOptions o) => new()
    {
        Enabled = o.Enabled,
        Strictness = o.Strictness,
        UseCurated = o.UseCurated,
        UseImportedLibrary = o.UseImportedLibrary,
        UseDictionaryDistance = o.UseDictionaryDistance,
        UseLearned = o.UseLearned,
        ProtectZones = o.ProtectZones,
        ExcludedProcesses = new HashSet<string>(o.ExcludedProcesses, System.StringComparer.OrdinalIgnoreCase),
        AppProfiles = o.AppProfiles.Select(AutocorrectOptions.CloneProfile).ToList(),
    };
}
