using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using AutoCorrect.Core.Updates;

namespace AutoCorrect.Core.Backup
{
    public static class UserBackupService
    {
        private static readonly string[] UserFiles =
        {
            "AutoLearned.json",
            "AutoLearnCounts.txt",
            "AutoLearnLedger.json",
            "AutoLearnNever.json",
            "RemovedCorrections.json",
            "LearnContribution.json",
            "PersonalDictionary.txt",
            "RewritePresets.json",
            "DictationLocalRules.txt"
        };

        public static string ExportZip(string destinationZipPath)
        {
            var temp = Path.Combine(Path.GetTempPath(), "ac-backup-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(temp);
            try
            {
                // Settings
                var settingsPath = Path.Combine(DataPaths.LocalAppDataDir(), "native-settings.json");
                if (File.Exists(settingsPath))
                    File.Copy(settingsPath, Path.Combine(temp, "native-settings.json"), overwrite: true);

                // Data/*
                foreach (var name in UserFiles)
                {
                    var source = FindUserFile(name);
                    if (source != null)
                        File.Copy(source, Path.Combine(temp, name), overwrite: true);
                }

                var meta = JsonSerializer.Serialize(new
                {
                    exportedUtc = DateTime.UtcNow.ToString("o"),
                    version = UpdateService.GetCurrentVersionDisplay()
                });
                File.WriteAllText(Path.Combine(temp, "backup-meta.json"), meta);

                if (File.Exists(destinationZipPath)) File.Delete(destinationZipPath);
                ZipFile.CreateFromDirectory(temp, destinationZipPath, CompressionLevel.Optimal, includeBaseDirectory: false);
                return destinationZipPath;
            }
            finally
            {
                try { Directory.Delete(temp, recursive: true); } catch { /* ignore */ }
            }
        }

        public static int ImportZip(string zipPath)
        {
            var temp = Path.Combine(Path.GetTempPath(), "ac-restore-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(temp);
            var restored = 0;
            try
            {
                ZipFile.ExtractToDirectory(zipPath, temp, overwriteFiles: true);

                var settings = Path.Combine(temp, "native-settings.json");
                if (File.Exists(settings))
                {
                    File.Copy(settings, Path.Combine(DataPaths.LocalAppDataDir(), "native-settings.json"), overwrite: true);
                    restored++;
                }

                var destDir = PreferDataDir();
                Directory.CreateDirectory(destDir);
                foreach (var name in UserFiles)
                {
                    var src = Path.Combine(temp, name);
                    if (!File.Exists(src)) continue;
                    File.Copy(src, Path.Combine(destDir, name), overwrite: true);
                    restored++;
                }
            }
            finally
            {
                try { Directory.Delete(temp, recursive: true); } catch { /* ignore */ }
            }
            return restored;
        }

        private static string? FindUserFile(string name)
        {
            foreach (var root in DataPaths.CandidateRoots())
            {
                var candidate = Path.Combine(root, "Data", name);
                if (File.Exists(candidate)) return candidate;
            }

            var localApp = Path.Combine(DataPaths.LocalAppDataDir(), name);
            return File.Exists(localApp) ? localApp : null;
        }

        private static string PreferDataDir()
        {
            foreach (var root in DataPaths.CandidateRoots())
            {
                var dataDir = Path.Combine(root, "Data");
                if (Directory.Exists(dataDir)) return dataDir;
            }
            var fallback = Path.Combine(DataPaths.LocalAppDataDir(), "Data");
            Directory.CreateDirectory(fallback);
            return fallback;
        }
    }
}
