using System.IO.Compression;
using AutoCorrect.Core.Autocorrect;
using AutoCorrect.Core.Backup;
using AutoCorrect.Core.Settings;

namespace AutoCorrect.Core.Tests;

public class BackupTests : IsolatedTest
{
    [Fact]
    public void An_exported_backup_brings_the_user_files_and_settings_back()
    {
        var settingsStore = new SettingsStore();
        var settings = settingsStore.Load();
        settings.General.ThemeId = "night";
        settingsStore.Save(settings);
        var engine = new AutocorrectEngine();
        engine.Configure(settings.Autocorrect);
        engine.AddCustomPair("mispel", "misspell", out _);
        new PersonalDictionary().Add("Kubernetes");

        var zip = UserBackupService.ExportZip(Path.Combine(Temp, "backup.zip"));
        using (var archive = ZipFile.OpenRead(zip))
            Assert.Superset(new HashSet<string> { "native-settings.json", "AutoLearned.json", "PersonalDictionary.txt", "backup-meta.json" },
                archive.Entries.Select(e => e.Name).ToHashSet());

        File.Delete(DataPaths.FindAutoLearned()!);
        File.Delete(Path.Combine(DataDir, "PersonalDictionary.txt"));
        settings.General.ThemeId = "day";
        settingsStore.Save(settings);

        Assert.Equal(4, UserBackupService.ImportZip(zip));
        Assert.Equal("night", new SettingsStore().Load().General.ThemeId);
        Assert.True(new PersonalDictionary().Contains("kubernetes"));
        engine.ReloadLearned();
        Assert.Equal("misspell", engine.TryMatch("mispel")!.Replacement);
    }
}
