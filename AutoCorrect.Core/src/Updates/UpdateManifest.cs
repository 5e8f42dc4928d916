using System;
using System.Text.Json.Serialization;

namespace AutoCorrect.Core.Updates;

/// <summary>
/// Update feed contract. Extra keys are ignored.
/// </summary>
public sealed class UpdateManifest
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    /// <summary>Full zip URL.</summary>
    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    /// <summary>Hex SHA-256 of the file at <see cref="Url"/>.</summary>
    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = "";

    /// <summary>Oldest installed version that may use an in-app update (full setup otherwise).</summary>
    [JsonPropertyName("minVersion")]
    public string? MinVersion { get; set; }

    [JsonPropertyName("sizeBytes")]
    public long? SizeBytes { get; set; }

    [JsonPropertyName("releasedAt")]
    public string? ReleasedAt { get; set; }

    [JsonPropertyName("notes")]
    public string? Notes { get; set; }
}
