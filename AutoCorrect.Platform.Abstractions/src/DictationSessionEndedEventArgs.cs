namespace AutoCorrect.Platform.Abstractions;

/// <summary>
/// Fired once per dictation attempt when the active backend decides the
/// session is truly over (the user committed, stopped, or never engaged).
/// Carries enough state for the platform-neutral correction coordinator
/// to decide whether to read changed text, hide UI, and start a pill.
/// </summary>
public sealed class DictationSessionEndedEventArgs : EventArgs
{
    /// <summary>
    /// Required: an object initializer that leaves out this or Reason fails to compile.
    /// </summary>
    public required nint TargetWindowHandle { get; init; }

    /// <summary>
    /// Focused element handle if the backend knows it (0 if not).
    /// Lets the coordinator re-read the exact same element without
    /// relying on a fresh FocusedElement query that might land on a
    /// shifted-focus subelement (Notepad is the canonical case).
    /// </summary>
    public nint TargetControlHandle { get; init; }

    public required string Reason { get; init; }

    /// <summary>
    /// True if the backend observed any dictation UI during this session
    /// (Win11 voice overlay on Windows; equivalent on Mac). When false the
    /// user almost certainly didn't dictate, so the coordinator can skip
    /// the correction attempt.
    /// </summary>
    public bool VoiceUiWasSeen { get; init; }

    public long ElapsedMs { get; init; }

    /// <summary>
    /// Defaults to 1500 ms when the backend leaves it unset.
    /// </summary>
    public int AutoDelayMs { get; init; } = 1500;

    /// <summary>
    /// Null when the backend has no caret position; X and Y are set separately, so check both.
    /// </summary>
    public int? CaretScreenX { get; init; }

    public int? CaretScreenY { get; init; }
}
