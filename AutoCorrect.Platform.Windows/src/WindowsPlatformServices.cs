using AutoCorrect.Platform.Abstractions;

namespace AutoCorrect.Platform.Windows;

public sealed class WindowsPlatformServices : IPlatformServices
{
    public string PlatformId => "windows";

    public ITextBridge TextBridge { get; } = new UiaTextBridge();

    public IDictationSession DictationSession { get; } = new WinHDictationSession(new GlobalHotkey());
}
