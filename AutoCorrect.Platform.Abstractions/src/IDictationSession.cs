namespace AutoCorrect.Platform.Abstractions;

/// <summary>
/// A dictation-session backend. Tracks the full lifecycle of a voice
/// dictation attempt: initial keystroke, UI detection, engagement, and
/// the moment the user truly commits text (so the correction engine can
/// run on the resulting text). Each OS implementation uses whatever
/// signals that platform offers (Win11's VST.Switcher, macOS's
/// AXSecureDictationInProgress, etc.), wrapped behind this interface so
/// the platform-neutral coordinator never has to know the difference.
/// </summary>
public interface IDictationSession : IDisposable
{
    /// <summary>
    /// True if the backend can detect dictation sessions on this OS.
    /// The coordinator falls back to a timer-based approach when false.
    /// </summary>
    bool IsSupported { get; }

    bool IsSessionActive { get; }
    /// <summary>
    /// Raised once per dictation attempt, when the backend judges the session truly over.
    /// </summary>
    event EventHandler<DictationSessionEndedEventArgs>? SessionEnded;
    /// <summary>
    /// Carries no payload; the target window and timing arrive only with SessionEnded.
    /// </summary>
    event EventHandler? SessionStarted;
    void Start();
    void Stop();
}
