/*
 * Outcome of a text read: Ok sets Text, Field and Method with no Error, while Fail sets Error and
 * leaves Text and Method null.
 */
namespace AutoCorrect.Platform.Abstractions;

public sealed record TextReadResult(
    bool Success,
    string? Text,
    FocusedFieldInfo? Field,
    string? Method,
    string? Error)
{
    public static TextReadResult Ok(string text, FocusedFieldInfo field, string method) =>
        new(true, text, field, method, null);

    public static TextReadResult Fail(string error, FocusedFieldInfo? field = null) =>
        new(false, null, field, null, error);
}
