using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AutoCorrect.Core.Privacy;

/// <summary>
/// Master privacy switch: local-only mode (no LanguageTool / ChatGPT / Rewrite)
/// until the user turns it off or the timed session ends.
///
/// <para>
/// The timed variants persist <c>privacy-session.json</c> in the local app-data folder
/// with an absolute restore instant so an app restart does <b>not</b>
/// drop a mode the user asked for. The file is same-user convenience only
/// (not tamper-proof against the same Windows account).
/// </para>
/// </summary>
public sealed class PrivacyModeService
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    private readonly object _gate = new();
    private DateTimeOffset? _endsAtUtc;
    private bool _untilManualOff;

    public event Action? Changed;

    public TimeSpan? Remaining
    {
        get
        {
            lock (_gate)
            {
                TickExpiredUnlocked();
                if (_untilManualOff)
                    return null;
                if (_endsAtUtc is null)
                    return null;
                var left = _endsAtUtc.Value - DateTimeOffset.UtcNow;
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }
    }

    public bool IsUntilManualOff
    {
        get
        {
            lock (_gate)
            {
                TickExpiredUnlocked();
                return _untilManualOff;
            }
        }
    }

    public void Enable(int minutes)
    {
        lock (_gate)
        {
            if (minutes <= 0)
            {
                _untilManualOff = true;
                _endsAtUtc = null;
            }
            else
            {
                _untilManualOff = false;
                _endsAtUtc = DateTimeOffset.UtcNow.AddMinutes(minutes);
            }

            PersistUnlocked();
        }

        Changed?.Invoke();
    }

    public void Disable()
    {
        lock (_gate)
        {
            if (!_untilManualOff && _endsAtUtc is null)
            {
                ClearPersistUnlocked();
                return;
            }

            _untilManualOff = false;
            _endsAtUtc = null;
            ClearPersistUnlocked();
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// Restores an active timed or until-off session from <c>privacy-session.json</c>
    /// written by a previous instance. Expired files are deleted silently.
    /// </summary>
    public bool TryRestore()
    {
        bool changed;
        lock (_gate)
        {
            changed = TryRestoreUnlocked();
        }

        if (changed)
            Changed?.Invoke();
        return changed;
    }

    public string StatusSuffix()
    {
        lock (_gate)
        {
            TickExpiredUnlocked();
            if (_untilManualOff)
                return " · PRIVACY";
            if (_endsAtUtc is null)
                return "";

            var left = _endsAtUtc.Value - DateTimeOffset.UtcNow;
            if (left <= TimeSpan.Zero)
                return "";

            if (left.TotalHours >= 1)
                return $" · PRIVACY {(int)left.TotalHours}h{left.Minutes:D2}m";
            if (left.TotalMinutes >= 1)
                return $" · PRIVACY {(int)left.TotalMinutes}m";
            return " · PRIVACY <1m";
        }
    }

    public string StatusToast()
    {
        lock (_gate)
        {
            TickExpiredUnlocked();
            if (_untilManualOff)
                return "Privacy mode on — local-only until you turn it off (tray → Privacy).";
            if (_endsAtUtc is null)
                return "Privacy mode off — cloud Fix (LanguageTool / ChatGPT) allowed.";

            var left = _endsAtUtc.Value - DateTimeOffset.UtcNow;
            if (left <= TimeSpan.Zero)
                return "Privacy mode off — cloud Fix (LanguageTool / ChatGPT) allowed.";

            var mins = Math.Max(1, (int)Math.Ceiling(left.TotalMinutes));
            return $"Privacy mode on — local-only for ~{mins} min (no LanguageTool / ChatGPT / Rewrite).";
        }
    }

    public string RestoredToast()
    {
        lock (_gate)
        {
            TickExpiredUnlocked();
            if (_untilManualOff)
                return "Privacy mode restored — local-only until you turn it off.";
            if (_endsAtUtc is null)
                return "Privacy mode restored.";

            var left = _endsAtUtc.Value - DateTimeOffset.UtcNow;
            if (left <= TimeSpan.Zero)
                return "Privacy mode restored.";

            var mins = Math.Max(1, (int)Math.Ceiling(left.TotalMinutes));
            return $"Privacy mode restored — local-only for ~{mins} min.";
        }
    }

    private sealed class PrivacySessionFile
    {
        public DateTimeOffset? EndsAtUtc { get; set; }
        public bool UntilManualOff { get; set; }
    }

    private bool TryRestoreUnlocked()
    {
        var path = SessionPath();
        try
        {
            if (!File.Exists(path))
                return false;
            var file = JsonSerializer.Deserialize<PrivacySessionFile>(File.ReadAllText(path), JsonOptions);
            if (file is null)
            {
                ClearPersistUnlocked();
                return false;
            }

            if (file.UntilManualOff)
            {
                _untilManualOff = true;
                _endsAtUtc = null;
                PersistUnlocked();
                return true;
            }

            if (file.EndsAtUtc is { } ends && ends > DateTimeOffset.UtcNow)
            {
                _untilManualOff = false;
                _endsAtUtc = ends;
                PersistUnlocked();
                return true;
            }

            _untilManualOff = false;
            _endsAtUtc = null;
            ClearPersistUnlocked();
            return false;
        }
        catch
        {
            _untilManualOff = false;
            _endsAtUtc = null;
            ClearPersistUnlocked();
            return false;
        }
    }

    private void TickExpiredUnlocked()
    {
        if (_untilManualOff || _endsAtUtc is null)
            return;
        if (DateTimeOffset.UtcNow < _endsAtUtc.Value)
            return;
        _endsAtUtc = null;
        ClearPersistUnlocked();
    }

    private void PersistUnlocked()
    {
        try
        {
            Directory.CreateDirectory(DataPaths.LocalAppDataDir());
            var path = SessionPath();
            if (!_untilManualOff && _endsAtUtc is null)
            {
                ClearPersistUnlocked();
                return;
            }

            var file = new PrivacySessionFile
            {
                UntilManualOff = _untilManualOff,
                EndsAtUtc = _untilManualOff ? null : _endsAtUtc,
            };
            File.WriteAllText(path, JsonSerializer.Serialize(file, JsonOptions));
        }
        catch
        {
            // best-effort; in-memory state still valid
        }
    }

    private void ClearPersistUnlocked()
    {
        try
        {
            var path = SessionPath();
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // ignore
        }
    }

    private static string SessionPath() =>
        Path.Combine(DataPaths.LocalAppDataDir(), "privacy-session.json");
}
