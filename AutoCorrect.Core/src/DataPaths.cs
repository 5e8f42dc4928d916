namespace AutoCorrect.Core;

/// <summary>
/// Resolves shipped data files next to the assembly or repo root (for dev runs from VS).
/// </summary>
public static class DataPaths
{
    public static string? FindDictationLocalRules(string? fileName = null)
    {
        fileName = string.IsNullOrWhiteSpace(fileName) ? "DictationLocalRules.txt" : fileName.Trim();
        if (Path.IsPathRooted(fileName) && File.Exists(fileName))
            return fileName;

        foreach (var root in CandidateRoots())
        {
            var p = Path.Combine(root, "Data", fileName);
            if (File.Exists(p))
                return p;
        }

        return null;
    }

    public static string? FindAutocorrectCurated(string? fileName = null)
    {
        fileName = string.IsNullOrWhiteSpace(fileName) ? "AutocorrectCurated.txt" : fileName.Trim();
        if (Path.IsPathRooted(fileName) && File.Exists(fileName))
            return fileName;

        foreach (var root in CandidateRoots())
        {
            var p = Path.Combine(root, "Data", fileName);
            if (File.Exists(p))
                return p;
        }

        return null;
    }

    /// <summary>
    /// Path to read/write curated autocorrect rules, using an existing Data\\ folder under a candidate root when possible.
    /// </summary>
    public static string FindOrCreateAutocorrectCuratedPath(string? fileName = null)
    {
        var existing = FindAutocorrectCurated(fileName);
        if (existing != null)
            return existing;

        fileName = string.IsNullOrWhiteSpace(fileName) ? "AutocorrectCurated.txt" : fileName.Trim();
        if (Path.IsPathRooted(fileName))
            return fileName;

        foreach (var root in CandidateRoots())
        {
            var dataDir = Path.Combine(root, "Data");
            if (Directory.Exists(dataDir))
                return Path.Combine(dataDir, fileName);
        }

        // Installed under Program Files without Data — avoid writing there; use user profile instead.
        var userDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AutoCorrect");
        Directory.CreateDirectory(userDir);
        return Path.Combine(userDir, fileName);
    }

    public static string? FindAhkHotstringsLibrary()
    {
        foreach (var root in CandidateRoots())
        {
            var p = Path.Combine(root, "Core", "AutoCorrectHotstrings.ahk");
            if (File.Exists(p))
                return p;
        }

        return null;
    }

    public static string? FindAutocorrectImported(string? fileName = null)
    {
        fileName = string.IsNullOrWhiteSpace(fileName) ? "AutocorrectImported.json" : fileName.Trim();
        if (Path.IsPathRooted(fileName) && File.Exists(fileName))
            return fileName;

        foreach (var root in CandidateRoots())
        {
            var p = Path.Combine(root, "Data", fileName);
            if (File.Exists(p))
                return p;
        }

        return null;
    }

    public static string? FindWordlist(string? fileName = null)
    {
        fileName = string.IsNullOrWhiteSpace(fileName) ? "unigram_freq_list_filtered_89k.csv" : fileName.Trim();
        if (Path.IsPathRooted(fileName) && File.Exists(fileName))
            return fileName;

        foreach (var root in CandidateRoots())
        {
            var p = Path.Combine(root, "Data", fileName);
            if (File.Exists(p))
                return p;
        }

        return null;
    }

    public static string FindOrCreateAutocorrectImportedPath(string? fileName = null)
    {
        var existing = FindAutocorrectImported(fileName);
        if (existing != null)
            return existing;

        fileName = string.IsNullOrWhiteSpace(fileName) ? "AutocorrectImported.json" : fileName.Trim();
        if (Path.IsPathRooted(fileName))
            return fileName;

        foreach (var root in CandidateRoots())
        {
            var dataDir = Path.Combine(root, "Data");
            if (Directory.Exists(dataDir))
                return Path.Combine(dataDir, fileName);
        }

        var userDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AutoCorrect");
        Directory.CreateDirectory(userDir);
        return Path.Combine(userDir, fileName);
    }

    /// <summary>Writable path for the personal dictionary.</summary>
    public static string FindOrCreatePersonalDictionary()
    {
        foreach (var root in CandidateRoots())
        {
            var dataDir = Path.Combine(root, "Data");
            if (Directory.Exists(dataDir))
                return Path.Combine(dataDir, "PersonalDictionary.txt");
        }

        // Installed under Program Files without Data - use user profile instead.
        var userDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AutoCorrect");
        Directory.CreateDirectory(userDir);
        return Path.Combine(userDir, "PersonalDictionary.txt");
    }

    /// <summary>Optional OpenAI key file.</summary>
    public static string? FindPersonalApiKey()
    {
        foreach (var root in CandidateRoots())
        {
            var p = Path.Combine(root, "Data", "PersonalApiKey.ini");
            if (File.Exists(p))
                return p;
        }

        return null;
    }

    public static string FindOrCreatePersonalApiKeyPath()
    {
        var existing = FindPersonalApiKey();
        if (existing != null)
            return existing;

        foreach (var root in CandidateRoots())
        {
            var dataDir = Path.Combine(root, "Data");
            if (Directory.Exists(dataDir))
                return Path.Combine(dataDir, "PersonalApiKey.ini");
        }

        var userDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AutoCorrect");
        Directory.CreateDirectory(userDir);
        return Path.Combine(userDir, "PersonalApiKey.ini");
    }

    /// <summary>Read path: the file in a Data folder under one of the candidate roots.</summary>
    public static string? FindAutoLearned() => FindDataFile("AutoLearned.json");

    public static string FindOrCreateAutoLearnedPath() => FindOrCreateDataFile("AutoLearned.json");

    public static string? FindAutoLearnCounts() => FindDataFile("AutoLearnCounts.txt");

    public static string FindOrCreateAutoLearnCountsPath() => FindOrCreateDataFile("AutoLearnCounts.txt");

    public static string? FindAutoLearnLedger() => FindDataFile("AutoLearnLedger.json");

    public static string FindOrCreateAutoLearnLedgerPath() => FindOrCreateDataFile("AutoLearnLedger.json");

    public static string? FindAutoLearnNever() => FindDataFile("AutoLearnNever.json");

    public static string FindOrCreateAutoLearnNeverPath() => FindOrCreateDataFile("AutoLearnNever.json");

    public static string? FindRemovedCorrections() => FindDataFile("RemovedCorrections.json");

    public static string FindOrCreateRemovedCorrectionsPath() => FindOrCreateDataFile("RemovedCorrections.json");

    public static string? FindDismissedSuggestions() => FindDataFile("DismissedSuggestions.json");

    public static string FindOrCreateDismissedSuggestionsPath() => FindOrCreateDataFile("DismissedSuggestions.json");

    public static string? FindSnippets() => FindDataFile("Snippets.json");

    public static string FindOrCreateSnippetsPath() => FindOrCreateDataFile("Snippets.json");

    public static string? FindLearnContribution() => FindDataFile("LearnContribution.json");

    public static string FindOrCreateLearnContributionPath() => FindOrCreateDataFile("LearnContribution.json");

    public static string FindOrCreateLicenseKeyPath()
        => Path.Combine(LocalAppDataDir(), "license.key");

    public static string FindOrCreateTrialStatePath()
        => Path.Combine(LocalAppDataDir(), "trial.json");

    public static string LocalAppDataDir()
    {
        var d = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AutoCorrect");
        Directory.CreateDirectory(d);
        return d;
    }

    public static string? FindDataFilePublic(string fileName) => FindDataFile(fileName);

    public static string FindOrCreateDataFilePublic(string fileName) => FindOrCreateDataFile(fileName);

    private static string? FindDataFile(string fileName)
    {
        foreach (var root in CandidateRoots())
        {
            var p = Path.Combine(root, "Data", fileName);
            if (File.Exists(p))
                return p;
        }

        return null;
    }

    private static string FindOrCreateDataFile(string fileName)
    {
        var existing = FindDataFile(fileName);
        if (existing != null)
            return existing;

        foreach (var root in CandidateRoots())
        {
            var dataDir = Path.Combine(root, "Data");
            if (Directory.Exists(dataDir))
                return Path.Combine(dataDir, fileName);
        }

        var userDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AutoCorrect");
        Directory.CreateDirectory(userDir);
        return Path.Combine(userDir, fileName);
    }

    public static IEnumerable<string> CandidateRoots()
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in EnumerateCandidates())
        {
            string full;
            try
            {
                full = Path.GetFullPath(p);
            }
            catch
            {
                continue;
            }

            if (seen.Add(full))
                yield return full;
        }
    }

    private static IEnumerable<string> EnumerateCandidates()
    {
        yield return AppContext.BaseDirectory;
        yield return Directory.GetCurrentDirectory();

        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        for (var i = 0; i < 10 && dir != null; i++)
        {
            yield return dir.FullName;
            if (dir.Name.Equals("AutoCorrectNative", StringComparison.OrdinalIgnoreCase) && dir.Parent != null)
                yield return dir.Parent.FullName;

            dir = dir.Parent;
        }
    }
}
