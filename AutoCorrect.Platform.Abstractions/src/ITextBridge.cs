/*
 * Reads and writes text through whichever element currently holds keyboard focus.
 */
namespace AutoCorrect.Platform.Abstractions;

public interface ITextBridge
{
    TextReadResult TryReadFocused();
    TextWriteResult TryWriteFocused(string newText, TextWriteOptions? options = null);
}
