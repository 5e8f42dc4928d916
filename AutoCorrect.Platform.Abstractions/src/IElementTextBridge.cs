namespace AutoCorrect.Platform.Abstractions;

/// <summary>
/// Read/write text against a specific automation element handle, bypassing
/// the default FocusedElement resolution. Used by the correction engine to
/// re-read a field after dictation without losing track of which element
/// was the dictation target.
/// </summary>
public interface IElementTextBridge
{
    /// <summary>
    /// Read text from an automation element by handle.
    /// Windows: handle is an IUIAutomationElement COM object (boxed via IntPtr).
    /// </summary>
    TextReadResult TryReadElement(object automationElement);

    /// <summary>
    /// Write text to a specific automation element. The options may specify
    /// an expected window handle to prevent writing to the wrong field.
    /// </summary>
    TextWriteResult TryWriteElement(
        object automationElement,
        string newText,
        TextWriteOptions? options = null);
}
