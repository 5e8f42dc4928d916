using AutoCorrect.Core.Settings;

namespace AutoCorrect.Core.Tests;

public class SettingsTests : IsolatedTest
{
    [Fact]
    public void Settings_saved_are_loaded_back_with_out_of_range_values_normalised()
    {
        var store = new SettingsStore();
        var settings = store.Load();
        settings.General.ThemeId = " Dark-Mode ";
        settings.Autocorrect.Strictness = "fuzzy";
        settings.Dictation.MaxChars = 999_999;
        settings.Autocorrect.AppProfiles = AppProfileStore.Parse("Code: autocorrect=off");
        store.Save(settings);

        var loaded = new SettingsStore().Load();
        Assert.Equal("dark-mode", loaded.General.ThemeId);
        Assert.Equal("balanced", loaded.Autocorrect.Strictness);
        Assert.Equal(50_000, loaded.Dictation.MaxChars);
        Assert.False(Assert.Single(loaded.Autocorrect.AppProfiles).Autocorrect);
        Assert.StartsWith(Path.Combine(Temp, "local", "AutoCorrect"), store.Path);
    }

    [Fact]
    public void A_fresh_settings_path_is_seeded_once_from_a_legacy_data_file()
    {
        File.WriteAllText(Path.Combine(DataDir, "native-settings.json"),
            """{ "dictation": { "scope": "PARAGRAPH", "minChars": 0 }, /* legacy */ "grammar": { "provider": "chatgpt" }, }""");

        var loaded = new SettingsStore().Load();

        Assert.Equal("paragraph", loaded.Dictation.Scope);
        Assert.Equal(1, loaded.Dictation.MinChars);
        Assert.Equal("chatgpt", loaded.Grammar.Provider);
        Assert.True(File.Exists(SettingsStore.ResolvePath()));
    }

    [Fact]
    public void App_profiles_parse_from_their_text_form_and_format_back()
    {
        var profiles = AppProfileStore.Parse("Code: autocorrect=off\n# comment\nWindowsTerminal: off, strict\nnotepad.exe: fix=no, dict=on, mode=loose");

        Assert.Equal(new[] { "Code", "WindowsTerminal", "notepad" }, profiles.Select(p => p.Process));
        Assert.Equal((false, "strict"), (profiles[1].Autocorrect, profiles[1].Strictness));
        Assert.Equal((false, true, null), (profiles[2].Fix, profiles[2].UseDictionaryDistance, profiles[2].Strictness));

        var text = AppProfileStore.Format(profiles);
        Assert.Equal(string.Join(Environment.NewLine,
            "Code, autocorrect=off", "WindowsTerminal, autocorrect=off, strictness=strict", "notepad, fix=off, dictionary=on"), text);
        Assert.Equal(text, AppProfileStore.Format(AppProfileStore.Parse(text)));
        Assert.Same(profiles[2], AppProfileStore.Find(profiles, "NOTEPAD.EXE"));
    }

    [Fact]
    public void A_rewrite_preset_with_the_same_label_is_replaced()
    {
        RewritePresetsStore.Upsert("Formal", "Make it formal");
        RewritePresetsStore.Upsert("Short", "Make it short");
        RewritePresetsStore.Upsert("formal ", " Be very formal ");

        var presets = RewritePresetsStore.Load();
        Assert.Equal(new[] { ("formal", "Be very formal"), ("Short", "Make it short") },
            presets.Select(p => (p.Label, p.Instruction)));
    }
}
