using System;

namespace AutoCorrect.Core.Updates;

public sealed class UpdateCheckResult
{
    public UpdateCheckStatus Status { get; init; }
    public string Message { get; init; } = "";
    public Version? CurrentVersion { get; init; }
    public Version? RemoteVersion { get; init; }
    public UpdateManifest? Manifest { get; init; }
}
