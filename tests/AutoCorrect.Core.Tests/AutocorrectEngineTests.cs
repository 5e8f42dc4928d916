using AutoCorrect.Core.Autocorrect;
using AutoCorrect.Core.Settings;

namespace AutoCorrect.Core.Tests;

public class AutocorrectEngineTests : IsolatedTest
{
    private static AutocorrectEngine Configured(Action<AutocorrectSettings>? change = null)
    {
        var settings = new AutocorrectSettings();
        change?.Invoke(settings);
        var engine = new AutocorrectEngine();
        engine.Configure(settings);
        return engine;
    }

    private static (string Source, string Cased)? Fix(AutocorrectEngine engine, string word, string? process = null) =>
        engine.TryMatch(word, process) is { } m ? (m.Source, m.CasedReplacement) : null;

    [Fact]
    public void Shipped_data_corrects_typed_words_from_each_source_keeping_their_case()
    {
        var engine = Configured();
        Assert.True(engine.AddCustomPair("mispel", "misspell", out _));

        Assert.Equal(("curated", "The"), Fix(engine, "Teh"));
        Assert.Equal(("learned", "MISSPELL"), Fix(engine, "MISPEL"));
        Assert.Equal(("imported", "receive"), Fix(engine, "recieve"));
        Assert.Equal(("dictionary", "quick"), Fix(engine, "quikc"));
        Assert.Null(Fix(engine, "weather"));
    }

    [Fact]
    public void A_word_typed_through_the_buffer_ends_at_a_word_end_character()
    {
        var buffer = new WordBuffer();
        foreach (var c in "tee")
            buffer.Append(c);
        buffer.Backspace();
        buffer.Append('h');

        Assert.True(AutocorrectEngine.IsWordEndChar(','));
        Assert.False(AutocorrectEngine.IsWordEndChar('-'));
        Assert.True(AutocorrectEngine.IsWordChar('-'));
        Assert.Equal("the", Configured().TryMatch(buffer.Take())!.Replacement);
        Assert.Equal("", buffer.Current);
    }

    [Fact]
    public void An_ordinary_sentence_with_contractions_is_typed_back_unchanged()
    {
        const string text = "I don't think we're ready, but she recommends they'll call after the meeting when you've checked your emails. ";
        var engine = Configured();
        var typed = new System.Text.StringBuilder();
        var word = new WordBuffer();
        foreach (var c in text)
        {
            if (AutocorrectEngine.IsWordEndChar(c))
            {
                var current = word.Take();
                typed.Append(engine.TryMatch(current)?.CasedReplacement ?? current).Append(c);
            }
            else
                word.Append(c);
        }

        Assert.Equal(text, typed.ToString());
    }

    [Fact]
    public void Excluded_processes_app_profiles_and_protected_tokens_get_no_match()
    {
        var engine = Configured(s => s.AppProfiles = AppProfileStore.Parse("notepad: autocorrect=off\nwordpad: strict, fix=off"));

        Assert.Null(Fix(engine, "teh", "Code.exe"));
        Assert.Null(Fix(engine, "teh", "notepad"));
        Assert.True(engine.IsProcessExcluded("code"));
        Assert.False(engine.IsFixEnabledForProcess("wordpad"));
        Assert.True(engine.IsFixEnabledForProcess("notepad"));
        Assert.Equal(("curated", "the"), Fix(engine, "teh", "winword"));
        Assert.Null(Fix(engine, "@teh"));

        // A balanced app takes the library's suffix rule; a strict one leaves it to the dictionary.
        Assert.Equal(("imported", "doing"), Fix(engine, "doign", "winword"));
        Assert.Equal(("dictionary", "doing"), Fix(engine, "doign", "wordpad"));
    }

    [Fact]
    public void AddCustomPair_explains_what_it_refuses_and_what_it_adds_survives_a_reload()
    {
        var engine = Configured();

        Assert.False(engine.AddCustomPair(" ", "x", out var error));
        Assert.Equal("Both typo and correction are required.", error);
        Assert.False(engine.AddCustomPair("Same", "same", out error));
        Assert.Equal("Typo and correction can’t be the same.", error);
        Assert.False(engine.AddCustomPair(new string('a', 65), "b", out error));
        Assert.Equal("Keep each side under 64 characters.", error);
        Assert.False(engine.AddCustomPair("two words", "x", out error));
        Assert.Equal("Single words only (no spaces).", error);

        Assert.True(engine.AddCustomPair("Recieved", "received", out error));
        Assert.Equal("", error);
        Assert.Equal(("learned", "received"), Fix(Configured(), "recieved"));
    }

    [Fact]
    public void A_removed_correction_stays_off_after_a_reload_until_restored()
    {
        var engine = Configured();
        engine.RemoveCorrection("teh", "", "curated");
        engine.AddCustomPair("mispel", "misspell", out _);
        engine.RemoveCorrection("mispel", "", "learned");

        var reloaded = Configured();
        Assert.Null(Fix(reloaded, "teh"));
        Assert.Null(Fix(reloaded, "mispel"));

        var restored = reloaded.RestoreCorrection("teh");
        Assert.Equal(("teh", "the", "curated"), (restored!.Trigger, restored.Replacement, restored.Source));
        Assert.Equal(("curated", "the"), Fix(reloaded, "teh"));
        reloaded.RestoreCorrection("mispel");
        Assert.Equal(("learned", "misspell"), Fix(reloaded, "mispel"));
        Assert.Null(reloaded.RestoreCorrection("never-removed"));
    }

    [Fact]
    public void ResetUserWordData_clears_learned_pairs_and_removed_entries()
    {
        var engine = Configured();
        engine.AddCustomPair("mispel", "misspell", out _);
        engine.RemoveCorrection("teh", "", "curated");

        engine.ResetUserWordData(clearLearned: true, clearRemoved: true);

        Assert.Equal(0, engine.LearnedCount);
        Assert.Equal(0, engine.Removed.Count);
        Assert.Equal(("curated", "the"), Fix(Configured(), "teh"));
    }

    [Fact]
    public void A_language_pack_replaces_the_built_in_lists_and_a_missing_pack_falls_back_to_english()
    {
        var settings = new AutocorrectSettings();
        var curated = TempFile("es-curated.txt", "# Spanish\nola->hola\n");
        var wordlist = TempFile("es-words.csv", "word,count\ngracias,9\nhola,8\n");
        var engine = Configured();

        engine.ApplyLanguagePack("es", settings, curated, wordlist);
        Assert.Equal("es", engine.ActiveLanguagePack);
        Assert.Equal(("curated", "hola"), Fix(engine, "ola"));
        Assert.Equal(("dictionary", "gracias"), Fix(engine, "grcias"));
        Assert.Null(Fix(engine, "teh"));
        Assert.Null(Fix(engine, "recieve"));

        engine.ApplyLanguagePack("fr", settings, Path.Combine(Temp, "missing.txt"), "");
        Assert.Equal("en-US", engine.ActiveLanguagePack);
        Assert.Equal(("curated", "the"), Fix(engine, "teh"));
    }
}
