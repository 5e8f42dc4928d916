using System;

namespace AutoCorrect.Core.Updates;

public sealed class UpdateDownloadProgress
{
    public UpdateProgressPhase Phase { get; init; }
    public string Message { get; init; } = "";
    public long BytesReceived { get; init; }
    public long? TotalBytes { get; init; }

    public double? Fraction =>
        TotalBytes is > 0
            ? Math.Clamp((double)BytesReceived / TotalBytes.Value, 0d, 1d)
            : null;
}
