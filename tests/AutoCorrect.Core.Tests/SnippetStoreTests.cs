using AutoCorrect.Core.Snippets;

namespace AutoCorrect.Core.Tests;

public class SnippetStoreTests : IsolatedTest
{
    [Fact]
    public void A_missing_snippet_file_is_replaced_by_the_sample_library()
    {
        var store = new SnippetStore();
        store.LoadFromFile(DataPaths.FindOrCreateSnippetsPath());

        Assert.True(store.TryGet("SIG", out var expansion));
        Assert.StartsWith("Best regards", expansion);
        Assert.Equal(2, store.Count);
        Assert.False(store.TryGet(";nope", out _));
        Assert.NotNull(DataPaths.FindSnippets());
    }

    [Fact]
    public void SaveEntries_refuses_bad_triggers_empty_expansions_and_duplicates()
    {
        var store = new SnippetStore();
        var path = TempFile("Snippets.json");

        Assert.False(store.SaveEntries(path, new[] { new SnippetEntry { Trigger = "; bad!", Expansion = "x" } }, out var error));
        Assert.Equal("Triggers must look like ;sig (semicolon + letters/digits/underscore, max 32).", error);
        Assert.False(store.SaveEntries(path, new[] { new SnippetEntry { Trigger = "x", Expansion = "" } }, out error));
        Assert.Equal("Snippet ;x needs an expansion.", error);
        Assert.False(store.SaveEntries(path, new[]
        {
            new SnippetEntry { Trigger = ";a", Expansion = "1" }, new SnippetEntry { Trigger = "A", Expansion = "2" },
        }, out error));
        Assert.Equal("Duplicate trigger ;a.", error);
        Assert.False(File.Exists(path));
        Assert.Null(SnippetStore.NormalizeTrigger(";" + new string('a', 33)));
    }

    [Fact]
    public void Saved_entries_load_back_and_a_disabled_one_does_not_expand()
    {
        var store = new SnippetStore();
        var path = TempFile("Snippets.json");

        Assert.True(store.SaveEntries(path, new[]
        {
            new SnippetEntry { Trigger = "Addr", Expansion = "1 Main St" },
            new SnippetEntry { Trigger = ";off", Expansion = "hidden", Enabled = false },
        }, out _));

        Assert.True(store.TryGet(";addr", out var expansion));
        Assert.Equal("1 Main St", expansion);
        Assert.False(store.TryGet(";off", out _));
        Assert.Equal(new[] { ";addr", ";off" }, SnippetStore.LoadEntries(path).Select(e => e.Trigger));
    }
}
