using AutoCorrect.Core.Autocorrect;

namespace AutoCorrect.Core.Tests;

public class WordListImporterTests : IsolatedTest
{
    [Fact]
    public void Json_csv_and_txt_lists_become_learned_pairs_with_counts_and_tallies()
    {
        var engine = new AutocorrectEngine();
        engine.Configure(new AutoCorrect.Core.Settings.AutocorrectSettings());
        var contribution = new LearnContributionStore();
        contribution.Load();

        var json = WordListImporter.ImportInto(engine, TempFile("list.json",
            """{"pairs":[{"typo":"abot","fix":"about"},{"trigger":"wnat","replacement":"want"}]}"""), contribution);
        Assert.Equal((2, 0, 0, 2), (json.Added, json.Updated, json.Skipped, json.TotalParsed));

        var csv = WordListImporter.ImportInto(engine, TempFile("list.csv",
            "# exported\nhwat,what\n\"thta\",\"that\"\nno separator here\n" + new string('x', 70) + ",long\n"), contribution);
        Assert.Equal((2, 0, 1, 3), (csv.Added, csv.Updated, csv.Skipped, csv.TotalParsed));
        Assert.Equal("Imported 2 of 3 pairs (2 new, 0 updated, 1 skipped).", csv.Summary);

        var txt = WordListImporter.ImportInto(engine, TempFile("list.txt", "nkow->know\nABOT -> about\n"), contribution);
        Assert.Equal((1, 1), (txt.Added, txt.Updated));

        Assert.Equal("what", engine.TryMatch("hwat")!.Replacement);
        Assert.Equal("know", engine.TryMatch("nkow")!.Replacement);
        Assert.Contains(("abot", "about", 2), contribution.Snapshot());
        Assert.Equal("File not found.", WordListImporter.ImportInto(engine, Path.Combine(Temp, "none.csv")).Summary);
    }

    [Fact]
    public void Tab_separated_lines_and_plain_json_objects_are_read_too()
    {
        Assert.Equal(new[] { ("wnat", "want") }, WordListImporter.Parse("list.tsv", "wnat\twant\nwnat\twant\n"));
        Assert.Equal(new[] { ("teh", "the") }, WordListImporter.Parse("list.json", """{"Teh":"The","same":"same"}"""));
    }
}
