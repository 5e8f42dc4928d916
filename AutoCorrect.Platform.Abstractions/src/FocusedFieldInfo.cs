namespace AutoCorrect.Platform.Abstractions;

/// <summary>
/// Snapshot of the input field that currently has keyboard focus, captured
/// at hotkey time. Same data on every platform — just the host process,
/// the window, the control type and a platform-specific class/AXRole name.
/// </summary>
public sealed record FocusedFieldInfo(
    string ProcessName,
    string WindowTitle,
    string ControlType,
    string ClassName,
    nint WindowHandle,
    bool SupportsValuePattern,
    bool SupportsTextPattern,
    string AutomationId,
    string Name);
