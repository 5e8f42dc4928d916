/*
 * Outcome of a text write: Ok carries no Error, and Fail carries no Method and never reports a
 * clipboard fallback.
 */
namespace AutoCorrect.Platform.Abstractions;

public sealed record TextWriteResult(
    bool Success,
    FocusedFieldInfo? Field,
    string? Method,
    bool UsedClipboardFallback,
    string? Error)
{
    /// <summary>
    /// Field may be null even on success.
    /// </summary>
    public static TextWriteResult Ok(FocusedFieldInfo? field, string method, bool clipboardFallback = false) =>
        new(true, field, method, clipboardFallback, null);

    public static TextWriteResult Fail(string error, FocusedFieldInfo? field = null) =>
        new(false, field, null, false, error);
}
