using System;

namespace AutoCorrect.Core.Licensing;

/// <summary>Resolved license/trial state for UI and gate copy.</summary>
public sealed class LicenseInfo
{
    public required LicenseTier Tier { get; init; }
    public required LicenseAccess Access { get; init; }

    public string? Email { get; init; }
    public DateTime? ExpiresUtc { get; init; }
    public DateTime? TrialEndsUtc { get; init; }
    public int? TrialDaysLeft { get; init; }

    public bool IsLicensed =>
        Tier is LicenseTier.Monthly or LicenseTier.Yearly or LicenseTier.Lifetime or LicenseTier.Legacy;

    public bool AllowsPremiumAi => Access == LicenseAccess.Full;

    public string StatusLine { get; init; } = "";
    public string DetailLine { get; init; } = "";
}
