using AutoCorrect.Core.Stats;

namespace AutoCorrect.Core.Tests;

public class UsageStatsTests : IsolatedTest
{
    [Fact]
    public void Recorded_corrections_are_counted_into_the_weekly_digest()
    {
        var stats = new UsageStatsStore();
        Assert.Equal("No corrections recorded this week yet.", stats.FormatWeeklyDigest());
        Assert.False(stats.ShouldShowWeeklyDigest());

        stats.RecordAutocorrect();
        stats.RecordAutocorrect();
        stats.RecordFixAcceptAll(3);
        stats.RecordSnippet();
        stats.RecordClipboardFix();

        Assert.Equal("This week: 2 autocorrect, 3 Fix accepts, 1 snippets, 1 clipboard.", stats.FormatWeeklyDigest());
        Assert.True(stats.ShouldShowWeeklyDigest());
        stats.MarkDigestShown();
        Assert.False(stats.ShouldShowWeeklyDigest());

        var reloaded = new UsageStatsStore();
        reloaded.Load(stats.Path!);
        Assert.Equal(8, reloaded.GetAllTime().Total);
    }

    [Fact]
    public void A_week_older_than_seven_days_rolls_over_while_all_time_stays()
    {
        var path = TempFile("usage-stats.json", $$"""
            { "allTime": { "autocorrect": 9 }, "week": { "autocorrect": 5 },
              "weekStartedUtc": "{{DateTimeOffset.UtcNow.AddDays(-8):O}}" }
            """);
        var stats = new UsageStatsStore();
        stats.Load(path);

        Assert.Equal(0, stats.GetWeek().Total);
        Assert.Equal(9, stats.GetAllTime().Autocorrect);

        stats.RecordRewrite();
        stats.ResetWeek();
        Assert.Equal(10, stats.GetAllTime().Total);
        stats.ResetAll();
        Assert.Equal(0, stats.GetAllTime().Total);
    }
}
