using AutoCorrect.Core.Autocorrect;

namespace AutoCorrect.Core.Tests;

public class DictionaryAndCuratedTests : IsolatedTest
{
    [Fact]
    public void TryUniqueOneEdit_finds_the_single_known_word_one_edit_away()
    {
        var matcher = new DictionaryDistanceMatcher();
        matcher.LoadFromFile(TempFile("words.csv", "word,count\nword,50\nform,40\nhat,30\nthat,20\n"));

        Assert.True(matcher.Loaded);
        Assert.Equal(4, matcher.Count);
        Assert.True(matcher.Contains("WORD"));
        Assert.Null(matcher.TryUniqueOneEdit("word"));
        Assert.Equal("word", matcher.TryUniqueOneEdit("worrd"));
        Assert.Equal("word", matcher.TryUniqueOneEdit("wrd"));
        Assert.Equal("word", matcher.TryUniqueOneEdit("Wrod"));
        Assert.Equal("word", matcher.TryUniqueOneEdit("eord"));
        Assert.Null(matcher.TryUniqueOneEdit("pord"));
        Assert.Null(matcher.TryUniqueOneEdit("hhat"));
        Assert.Null(matcher.TryUniqueOneEdit("zebra"));
    }

    [Fact]
    public void Curated_lines_need_an_arrow_and_two_sides()
    {
        Assert.True(CuratedStore.TryParseLine(" teh -> the ", out var typo, out var fix));
        Assert.Equal(("teh", "the"), (typo, fix));
        Assert.False(CuratedStore.TryParseLine("teh the", out _, out _));
        Assert.False(CuratedStore.TryParseLine("->the", out _, out _));
        Assert.False(CuratedStore.TryParseLine("teh->", out _, out _));

        var store = new CuratedStore();
        store.LoadFromFile(TempFile("curated.txt", "# comment\n; note -> skipped\n\nhte->the\n"));
        Assert.Equal(1, store.Count);
        Assert.True(store.TryGet("HTE", out fix));
        Assert.Equal("the", fix);
    }
}
