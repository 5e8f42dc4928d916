using System;
using System.IO;
using System.Text.Json;

namespace AutoCorrect.Core.Updates;

public static class UpdateMigration
{
    private const string StateFileName = "update-state.json";

    /// <summary>
    /// Runs silently on every launch. Safe for same-version installs (dev exe).
    /// </summary>
    public static UpdateMigrationResult Run(string? currentVersionDisplay = null)
    {
        var current = currentVersionDisplay ?? UpdateService.GetCurrentVersionDisplay();
        var stateDir = DataPaths.LocalAppDataDir();
        var statePath = Path.Combine(stateDir, StateFileName);
        var previous = ReadPreviousVersion(statePath);

        var pendingNotesPath = Path.Combine(stateDir, "updates", "pending-notes.txt");
        string? pendingNotes = null;
        try
        {
            if (File.Exists(pendingNotesPath))
            {
                pendingNotes = File.ReadAllText(pendingNotesPath).Trim();
                File.Delete(pendingNotesPath);
            }
        }
        catch
        {
            /* ignore */
        }

        EnsureShippedDataPresent();
        CleanupStaleUpdateStaging();

        var (healthOk, healthMessage) = UpdateHealth.VerifyInstall();

        var justUpdated = !string.IsNullOrWhiteSpace(previous)
                          && !string.Equals(previous, current, StringComparison.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(pendingNotes))
        {
            PersistLastWhatsNew(current, pendingNotes, previous);
        }
        else if (justUpdated)
        {
            PersistLastWhatsNew(current,
                $"What's new in {current}\nYou're on the latest build.",
                previous);
        }

        WriteState(statePath, current);

        return new UpdateMigrationResult
        {
            PreviousVersion = previous,
            CurrentVersion = current,
            JustUpdated = justUpdated,
            PendingNotes = pendingNotes,
            HealthOk = healthOk,
            HealthMessage = healthMessage,
        };
    }

    /// <summary>Version + notes from last successful apply (for Help → What's new).</summary>
    public static (string Version, string Notes, string? PreviousVersion) GetLastWhatsNew()
    {
        try
        {
            var path = Path.Combine(DataPaths.LocalAppDataDir(), "last-whats-new.json");
            if (!File.Exists(path))
                return (UpdateService.GetCurrentVersionDisplay(), "", null);
            var file = JsonSerializer.Deserialize<LastWhatsNewFile>(File.ReadAllText(path));
            if (file == null)
                return (UpdateService.GetCurrentVersionDisplay(), "", null);
            return (string.IsNullOrWhiteSpace(file.Version) ? UpdateService.GetCurrentVersionDisplay() : file.Version,
                file.Notes ?? "",
                file.PreviousVersion);
        }
        catch
        {
            return (UpdateService.GetCurrentVersionDisplay(), "", null);
        }
    }

    private static void PersistLastWhatsNew(string version, string notes, string? previous)
    {
        try
        {
            var path = Path.Combine(DataPaths.LocalAppDataDir(), "last-whats-new.json");
            var file = new LastWhatsNewFile
            {
                Version = version,
                Notes = notes,
                PreviousVersion = previous,
                SavedUtc = DateTime.UtcNow.ToString("o"),
            };
            File.WriteAllText(path, JsonSerializer.Serialize(file));
        }
        catch
        {
            /* ignore */
        }
    }

    /// <summary>Copy shipped models/data into the user folder (refresh shipped paths each update).</summary>
    public static void EnsureShippedDataPresent()
    {
        foreach (var root in DataPaths.CandidateRoots())
        {
            var shippedSource = Path.Combine(root, "Data", "shipped");
            var dataDir = Path.Combine(root, "Data");
            if (!Directory.Exists(shippedSource) || !Directory.Exists(dataDir))
                continue;

            foreach (var file in Directory.EnumerateFiles(shippedSource))
            {
                var name = Path.GetFileName(file);
                if (IsUserOwnedDataFile(name))
                    continue;

                var target = Path.Combine(dataDir, name);
                try
                {
                    if (IsShippedRefreshFile(name) || !File.Exists(target))
                        File.Copy(file, target, overwrite: IsShippedRefreshFile(name));
                }
                catch
                {
                    /* ignore */
                }
            }

            return;
        }
    }

    /// <summary>Remove leftover download/extract folders (not in-flight apply script).</summary>
    public static void CleanupStaleUpdateStaging()
    {
        try
        {
            var pending = Path.Combine(DataPaths.LocalAppDataDir(), "updates", "pending");
            if (Directory.Exists(pending))
                Directory.Delete(pending, recursive: true);
        }
        catch
        {
            /* ignore */
        }
    }

    public static bool IsUserOwnedDataFile(string fileName)
    {
        return fileName.Equals("AutoLearned.json", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("AutoLearnCounts.txt", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("AutoLearnLedger.json", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("AutoLearnNever.json", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("RemovedCorrections.json", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("LearnContribution.json", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("PersonalApiKey.ini", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("PersonalDictionary.txt", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("native-settings.json", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("RewritePresets.json", StringComparison.OrdinalIgnoreCase)
               || fileName.StartsWith("user-", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Shipped refresh every in-app update so new machines and bundles match the installer.</summary>
    public static bool IsShippedRefreshFile(string fileName)
    {
        return fileName.Equals("AutocorrectCurated.txt", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("AutocorrectImported.json", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("unigram_freq_list_filtered_89k.csv", StringComparison.OrdinalIgnoreCase)
               || fileName.Equals("DictationLocalRules.txt", StringComparison.OrdinalIgnoreCase);
    }

    private static string? ReadPreviousVersion(string path)
    {
        try
        {
            if (!File.Exists(path)) return null;
            var file = JsonSerializer.Deserialize<UpdateStateFile>(File.ReadAllText(path));
            return file?.LastVersion;
        }
        catch
        {
            return null;
        }
    }

    private static void WriteState(string path, string version)
    {
        try
        {
            var file = new UpdateStateFile
            {
                LastVersion = version,
                LastRunUtc = DateTime.UtcNow.ToString("o"),
            };
            File.WriteAllText(path, JsonSerializer.Serialize(file));
        }
        catch
        {
            /* ignore */
        }
    }

    private sealed class UpdateStateFile
    {
        public string? LastVersion { get; set; }
        public string? LastRunUtc { get; set; }
    }

    private sealed class LastWhatsNewFile
    {
        public string? Version { get; set; }
        public string? Notes { get; set; }
        public string? PreviousVersion { get; set; }
        public string? SavedUtc { get; set; }
    }
}

public sealed class UpdateMigrationResult
{
    public string CurrentVersion { get; init; } = "";
    public string? PreviousVersion { get; init; }
    public bool JustUpdated { get; init; }
    public string? PendingNotes { get; init; }
    public bool HealthOk { get; init; } = true;
    public string HealthMessage { get; init; } = "";
}
