using System;

namespace AutoCorrect.Core.Stats;

public sealed class UsageStatsSnapshot
{
    public long Autocorrect { get; set; }
    public long FixAccepted { get; set; }
    public long FixAcceptAll { get; set; }
    public long Snippets { get; set; }
    public long Rewrites { get; set; }
    public long ClipboardFixes { get; set; }
    public long Total => Autocorrect + FixAccepted + FixAcceptAll + Snippets + Rewrites + ClipboardFixes;
}

public sealed class UsageStatsFile
{
    public UsageStatsSnapshot AllTime { get; set; } = new();
    public UsageStatsSnapshot Week { get; set; } = new();
    public DateTimeOffset WeekStartedUtc { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? LastDigestShownUtc { get; set; }
}
