using AutoCorrect.Core.Autocorrect;

namespace AutoCorrect.Core.Tests;

public class AhkImportTests : IsolatedTest
{
    private static ImportedLibraryFile Shipped() => AhkHotstringImporter.ParseFile(DataPaths.FindAhkHotstringsLibrary()!);

    [Fact]
    public void The_shipped_library_parses_into_entries_and_nullifiers()
    {
        var library = Shipped();

        var receive = Assert.Single(library.Entries, e => e.Trigger == "recieve");
        Assert.Equal("receive", receive.Replacement);
        Assert.True(Assert.Single(library.Entries, e => e.Trigger == "yuo").Star);
        Assert.True(Assert.Single(library.Entries, e => e.Trigger == "Im").CaseSensitive);
        Assert.True(Assert.Single(library.Entries, e => e.Trigger == "ign").Question);
        Assert.Contains(library.Nullifiers, n => n.Trigger == "design");
        Assert.DoesNotContain(library.Entries, e => e.Trigger.StartsWith('#') || e.Trigger.StartsWith(';'));

        var phrase = AhkHotstringImporter.ParseFile(TempFile("phrase.ahk", "::btw::by the way ; spelled out\n"));
        Assert.Equal("by the way", Assert.Single(phrase.Entries).Replacement);
    }

    [Fact]
    public void The_store_applies_strictness_suffix_rules_nullifiers_and_case_sensitive_rules()
    {
        var store = new ImportedHotstringStore();
        store.Load(Shipped());

        Assert.True(store.TryMatch("adn", balanced: false, out var fix));
        Assert.Equal("and", fix);
        Assert.False(store.TryMatch("ign", balanced: false, out _));
        Assert.True(store.TryMatch("ign", balanced: true, out _));

        Assert.True(store.TryMatch("Doign", balanced: true, out fix));
        Assert.Equal("Doing", fix);
        Assert.False(store.TryMatch("doign", balanced: false, out _));
        Assert.False(store.TryMatch("doign", true, true, w => w == "doign", out _));
        Assert.False(store.TryMatch("design", balanced: true, out _));

        Assert.True(store.TryMatch("Im", balanced: true, out fix));
        Assert.Equal("I'm", fix);
        Assert.False(store.TryMatch("im", balanced: true, out _));
    }

    [Fact]
    public void EnsureImported_writes_its_json_cache_and_reuses_it_until_forced()
    {
        var first = AhkHotstringImporter.EnsureImported();
        var cachePath = DataPaths.FindAutocorrectImported();
        Assert.NotNull(cachePath);

        var cached = new ImportedLibraryFile
        {
            Entries = { new ImportedHotstringEntry { Trigger = "cachd", Replacement = "cached" } },
            Nullifiers = { new ImportedNullifierEntry { Trigger = "keep" } },
        };
        AhkHotstringImporter.Save(cached, cachePath);
        Assert.Equal("cachd", Assert.Single(AhkHotstringImporter.EnsureImported().Entries).Trigger);

        Assert.Equal(first.Entries.Count, AhkHotstringImporter.EnsureImported(force: true).Entries.Count);
        AhkHotstringImporter.Save(cached, cachePath);
        Assert.Equal(first.Entries.Count, new AutocorrectEngine().ReimportLibrary());
    }
}
