using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AutoCorrect.Platform.Abstractions;

namespace AutoCorrect.Platform.Windows;

/// <summary>Raises events when a Win+H voice-typing session starts and ends (second Win+H or voice UI closed).</summary>
public sealed class WinHDictationSession : IDictationSession, IDisposable
{
    private readonly GlobalHotkey _hotkey;
    private readonly Timer _watchTimer;
    private readonly Func<bool> _shouldSuppressDictationKey;
    private readonly object _gate = new();

    private int _autoDelayMs = 1500;
    private int _minArmMs = 2500; // ignore voice-UI "close" for this long after Win+H (mic key / UIA flicker)
    private int _uiGoneTicksRequired = 5; // 5 × 400ms poll ~2s consecutive missing UI

    private bool _started;
    private bool _sessionActive;
    private bool _uiSeenOpen;
    private int _uiSeenTicks;
    private int _uiGoneTicks;
    private long _sessionStartedMs;
    private long _uiConfirmedMs;
    private nint _targetHwnd;
    private nint _targetCtrlHwnd;
    private int _caretX;
    private int _caretY;
    private bool _hasCaret;

    public int AutoDelayMs
    {
        get { lock (_gate) return _autoDelayMs; }
        set { lock (_gate) _autoDelayMs = Math.Max(0, value); }
    }

    public int MinArmMs
    {
        get { lock (_gate) return _minArmMs; }
        set { lock (_gate) _minArmMs = Math.Clamp(value, 500, 8000); }
    }

    public int UiGoneTicksRequired
    {
        get { lock (_gate) return _uiGoneTicksRequired; }
        set { lock (_gate) _uiGoneTicksRequired = Math.Clamp(value, 2, 20); }
    }

    public bool IsSupported => true;
    public bool IsSessionActive
    {
        get { lock (_gate) return _sessionActive; }
    }

    public event EventHandler<DictationSessionEndedEventArgs>? SessionEnded;
    public event EventHandler? SessionStarted;

    public WinHDictationSession(GlobalHotkey hotkey, int autoDelayMs = 1500)
    {
        _hotkey = hotkey;
        _autoDelayMs = Math.Max(0, autoDelayMs);
        _shouldSuppressDictationKey = ShouldSuppressDictationKey;
        _watchTimer = new Timer(_ => WatchTick(), state: null, dueTime: Timeout.Infinite, period: Timeout.Infinite);
    }

    public bool ShouldSuppressDictationKey()
    {
        lock (_gate)
        {
            if (!_sessionActive)
                return false;
            long elapsed = Environment.TickCount64 - _sessionStartedMs;
            return elapsed < _minArmMs;
        }
    }

    public void Start()
    {
        lock (_gate)
        {
            if (_started)
                return;
            _started = true;
            _hotkey.WinHPressed += OnWinH;
            _hotkey.ShouldSuppressDictationKey = _shouldSuppressDictationKey;
            _watchTimer.Change(dueTime: 400, period: 400);
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            if (!_started)
                return;
            _started = false;
            _hotkey.WinHPressed -= OnWinH;
            if (ReferenceEquals(_hotkey.ShouldSuppressDictationKey, _shouldSuppressDictationKey))
                _hotkey.ShouldSuppressDictationKey = null;
            _watchTimer.Change(dueTime: Timeout.Infinite, period: Timeout.Infinite);
            _sessionActive = false;
            _uiSeenOpen = false;
            _uiSeenTicks = 0;
            _uiGoneTicks = 0;
        }
    }

    private void OnWinH()
    {
        lock (_gate)
        {
            if (!_started)
                return;

            // Double Win+H toggles dictation off
            if (_sessionActive)
            {
                long elapsedSince = Environment.TickCount64 - _sessionStartedMs;
                if (elapsedSince < _minArmMs)
                    return;
                EndSession_NoLock("win_h");
                return;
            }

            BeginSession_NoLock();
        }
    }

    private void BeginSession_NoLock()
    {
        _sessionActive = true;
        _uiSeenOpen = false;
        _uiSeenTicks = 0;
        _uiGoneTicks = 0;
        _uiConfirmedMs = 0;
        _sessionStartedMs = Environment.TickCount64;
        _targetHwnd = GetForegroundWindow();
        _targetCtrlHwnd = GetFocusedControlHwnd(_targetHwnd);

        CaptureCaretPoint_NoLock();

        _ = ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                SessionStarted?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                // Do not block hook thread.
            }
        });
    }

    private void EndSession_NoLock(string reason)
    {
        if (!_sessionActive)
            return;

        var elapsed = Environment.TickCount64 - _sessionStartedMs;
        bool voiceUiSeen = _uiSeenOpen;
        var hwnd = _targetHwnd;
        var ctrl = _targetCtrlHwnd;
        int? caretX = _hasCaret ? _caretX : null;
        int? caretY = _hasCaret ? _caretY : null;

        // Do not trust brief voice-UI disappear right after Win+H (TTS / UIA flicker).
        if (string.Equals(reason, "ui_closed", StringComparison.OrdinalIgnoreCase))
        {
            var grace = Math.Max(_minArmMs, 4000);
            if (elapsed < grace)
                return;
            if (_uiConfirmedMs != 0 && Environment.TickCount64 - _uiConfirmedMs < 1500)
                return;
        }

        _sessionActive = false;
        _uiSeenOpen = false;
        _uiSeenTicks = 0;
        _uiGoneTicks = 0;
        _targetCtrlHwnd = 0;

        if (elapsed < 700)
            return;

        var defaultDelay = string.Equals(reason, "ui_closed", StringComparison.OrdinalIgnoreCase)
            ? Math.Min(_autoDelayMs, 350)
            : _autoDelayMs;

        var args = new DictationSessionEndedEventArgs
        {
            TargetWindowHandle = hwnd,
            TargetControlHandle = ctrl,
            Reason = reason,
            AutoDelayMs = defaultDelay,
            VoiceUiWasSeen = voiceUiSeen,
            ElapsedMs = elapsed,
            CaretScreenX = caretX,
            CaretScreenY = caretY,
        };

        _ = ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                SessionEnded?.Invoke(this, args);
            }
            catch
            {
                // Do not let subscriber exceptions break the caller strand.
            }
        });
    }

    // Polling safety net only. Primary endpoint is when the user presses Win+H again.
    private void WatchTick()
    {
        lock (_gate)
        {
            if (!_started || !_sessionActive)
                return;

            if (IsVoiceTypingUiVisible())
            {
                _uiSeenTicks++;
                _uiGoneTicks = 0;
                if (!_uiSeenOpen && _uiSeenTicks >= 2)
                {
                    _uiSeenOpen = true;
                    _uiConfirmedMs = Environment.TickCount64;
                }
                return;
            }

            _uiSeenTicks = 0;
            if (!_uiSeenOpen)
                return;

            // Do not auto-end too soon after the session started.
            if (Environment.TickCount64 - _sessionStartedMs <= Math.Max(1500, _minArmMs))
                return;

            _uiGoneTicks++;
            if (_uiGoneTicks >= _uiGoneTicksRequired)
                EndSession_NoLock("ui_closed");
        }
    }

    private static nint GetFocusedControlHwnd(nint winHwnd)
    {
        try
        {
            if (winHwnd == 0)
                winHwnd = GetForegroundWindow();
            if (winHwnd == 0)
                return 0;
            uint tid = GetWindowThreadProcessId(winHwnd, out _);
            var gti = new GUITHREADINFO { cbSize = (uint)Marshal.SizeOf<GUITHREADINFO>() };
            if (!GetGUIThreadInfo(tid, ref gti))
                return 0;
            return gti.hwndFocus;
        }
        catch
        {
            return 0;
        }
    }

    private void CaptureCaretPoint_NoLock()
    {
        _hasCaret = false;
        _caretX = 0;
        _caretY = 0;
        try
        {
            var win = _targetHwnd;
            if (win == 0)
                win = GetForegroundWindow();
            if (win == 0)
                return;
            uint tid = GetWindowThreadProcessId(win, out _);
            var gti = new GUITHREADINFO { cbSize = (uint)Marshal.SizeOf<GUITHREADINFO>() };
            if (!GetGUIThreadInfo(tid, ref gti))
            {
                FallbackMouse_NoLock();
                return;
            }
            if (_targetCtrlHwnd == 0 && gti.hwndFocus != 0)
                _targetCtrlHwnd = gti.hwndFocus;
            if (gti.hwndCaret != 0 && (gti.rcCaret.Right > gti.rcCaret.Left || gti.rcCaret.Bottom > gti.rcCaret.Top))
            {
                int cx = gti.rcCaret.Left + Math.Max(1, (gti.rcCaret.Right - gti.rcCaret.Left) / 2);
                int cy = gti.rcCaret.Top + Math.Max(1, (gti.rcCaret.Bottom - gti.rcCaret.Top) / 2);
                POINT pt = new POINT { X = cx, Y = cy };
                if (ClientToScreen(gti.hwndCaret, ref pt))
                {
                    _caretX = pt.X;
                    _caretY = pt.Y;
                    _hasCaret = true;
                    return;
                }
            }
        }
        catch
        {
            // best-effort
        }

        FallbackMouse_NoLock();
    }

    private void FallbackMouse_NoLock()
    {
        if (GetCursorPos(out var cp))
        {
            _caretX = cp.X;
            _caretY = cp.Y;
            _hasCaret = cp.X != 0 || cp.Y != 0;
        }
    }

    public static bool IsVoiceTypingUiVisible()
    {
        try
        {
            var procs = Process.GetProcessesByName("TextInputHost");
            try
            {
                foreach (var p in procs)
                foreach (var hwnd in EnumerateProcessWindows(p.Id))
                {
                    if (!IsWindowVisible(hwnd))
                        continue;
                    if (GetWindowRect(hwnd, out var r))
                    {
                        int w = r.Right - r.Left;
                        int h = r.Bottom - r.Top;
                        if (w >= 120 && w <= 900 && h >= 48 && h <= 280)
                            return true;
                    }
                }
            }
            finally
            {
                foreach (var p in procs)
                    p.Dispose();
            }
        }
        catch
        {
            // best-effort
        }
        return false;
    }

    private static IEnumerable<nint> EnumerateProcessWindows(int pid)
    {
        var result = new List<nint>();
        EnumWindows((hwnd, _) =>
        {
            GetWindowThreadProcessId(hwnd, out var wpid);
            if (wpid == pid)
                result.Add(hwnd);
            return true;
        }, 0);
        return result;
    }

    public void Dispose()
    {
        Stop();
        _watchTimer.Dispose();
    }

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [StructLayout(LayoutKind.Sequential)]
    private struct GUITHREADINFO
    {
        public uint cbSize;
        public uint flags;
        public nint hwndActive;
        public nint hwndFocus;
        public nint hwndCapture;
        public nint hwndMenuOwner;
        public nint hwndMoveSize;
        public nint hwndCaret;
        public RECT rcCaret;
    }

    [DllImport("user32.dll")]
    private static extern bool GetGUIThreadInfo(uint idThread, ref GUITHREADINFO pgui);

    [DllImport("user32.dll")]
    private static extern bool ClientToScreen(nint hWnd, ref POINT lpPoint);

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(nint hWnd);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint hWnd, out RECT lpRect);

    private delegate bool EnumWindowsProc(nint hWnd, nint lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
