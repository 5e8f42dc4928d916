namespace AutoCorrect.Platform.Abstractions;

/// <summary>
/// Init-only settings; a fresh instance checks no window handle, allows clipboard fallback and does
/// not prefer low latency.
/// </summary>
public sealed class TextWriteOptions
{
    /// <summary>
    /// Optional safety check - if the focused element's window handle
    /// differs from what we observed when reading, the write is skipped
    /// to avoid pasting corrected text into a different field.
    /// </summary>
    public nint? ExpectedWindowHandle { get; init; }

    /// <summary>
    /// When true the implementation may use the clipboard paste route
    /// (Ctrl+V) if direct VALUE/AX write fails. Default true.
    /// </summary>
    public bool AllowClipboardFallback { get; init; } = true;

    /// <summary>
    /// Use the fast LocalCache bridge first (no delays, no restore).
    /// Intended for post-dictation correction.
    /// </summary>
    public bool PreferLowLatency { get; init; }
}
