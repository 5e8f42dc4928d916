/*
 * Groups one platform's text bridge and dictation backend under one identifier.
 */
namespace AutoCorrect.Platform.Abstractions;

public interface IPlatformServices
{
    string PlatformId { get; }
    ITextBridge TextBridge { get; }
    IDictationSession DictationSession { get; }
}
