using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AutoCorrect.Core.Updates;

/// <summary>
/// Checks the update feed and stages zip-over-install updates
/// (preserves Data\ user files; no Setup.exe for Beta 1.x -> Beta 1.y).
/// </summary>
public sealed class UpdateService : IDisposable
{
    public const string DefaultFeedUrl =
        "https://updates.example/functions/v1/update-feed";

    private readonly HttpClient _http;
    private readonly bool _ownsHttp;

    public UpdateService(HttpClient? http = null)
    {
        if (http is not null)
        {
            _http = http;
            _ownsHttp = false;
        }
        else
        {
            _http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
            _ownsHttp = true;
        }
    }

    public static Version GetCurrentVersion()
    {
        var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(info))
        {
            var trimmed = info.Split('+', '-')[0].Trim();
            if (Version.TryParse(trimmed, out var v))
                return v;
        }

        return asm.GetName().Version ?? new Version(0, 0, 0, 0);
    }

    /// <summary>Human-readable 1.x version (e.g. 1.0.10) — no .0 revision suffix.</summary>
    public static string GetCurrentVersionDisplay()
    {
        var v = GetCurrentVersion();
        return v.Revision <= 0
            ? $"{v.Major}.{v.Minor}.{v.Build}"
            : v.ToString();
    }

    public async Task<UpdateCheckResult> CheckAsync(string? feedUrl = null, CancellationToken ct = default)
    {
        var current = GetCurrentVersion();
        var url = string.IsNullOrWhiteSpace(feedUrl) ? DefaultFeedUrl : feedUrl.Trim();

        try
        {
            using var resp = await _http.GetAsync(url, ct).ConfigureAwait(false);
            var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
            {
                var msg = DescribeHttpFailure((int)resp.StatusCode, body);
                return new UpdateCheckResult { Status = UpdateCheckStatus.Error, Message = msg, CurrentVersion = current };
            }

            var manifest = JsonSerializer.Deserialize<UpdateManifest>(body, JsonOpts);
            if (manifest is null || string.IsNullOrWhiteSpace(manifest.Version))
                return new UpdateCheckResult
                {
                    Status = UpdateCheckStatus.Error,
                    Message = "Update feed was empty or invalid.",
                    CurrentVersion = current,
                };

            if (!TryParseVersion(manifest.Version, out var remote))
                return new UpdateCheckResult
                {
                    Status = UpdateCheckStatus.Error,
                    Message = $"Remote version '{manifest.Version}' is not valid.",
                    CurrentVersion = current,
                    Manifest = manifest,
                };

            if (!string.IsNullOrWhiteSpace(manifest.MinVersion)
                && TryParseVersion(manifest.MinVersion, out var min)
                && Normalize(current) < Normalize(min))
            {
                return new UpdateCheckResult
                {
                    Status = UpdateCheckStatus.RequiresFullSetup,
                    Message = $"Version {GetCurrentVersionDisplay()} is too old for in-app update " +
                              $"(needs ≥ {manifest.MinVersion}). Reinstall with AutoCorrectSetup.exe.",
                    CurrentVersion = current,
                    RemoteVersion = remote,
                    Manifest = manifest,
                };
            }

            if (Normalize(remote) <= Normalize(current))
                return new UpdateCheckResult
                {
                    Status = UpdateCheckStatus.UpToDate,
                    Message = $"You're on the latest version ({GetCurrentVersionDisplay()}).",
                    CurrentVersion = current,
                    RemoteVersion = remote,
                    Manifest = manifest,
                };

            var notes = string.IsNullOrWhiteSpace(manifest.Notes) ? "" : " — " + manifest.Notes.Trim();
            return new UpdateCheckResult
            {
                Status = UpdateCheckStatus.UpdateAvailable,
                Message = $"Update {manifest.Version} available{notes}.",
                CurrentVersion = current,
                RemoteVersion = remote,
                Manifest = manifest,
            };
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            return new UpdateCheckResult
            {
                Status = UpdateCheckStatus.Error,
                Message = "Update check failed: " + ex.Message,
                CurrentVersion = current,
            };
        }
    }

    /// <summary>
    /// Downloads the zip, verifies SHA-256, extracts to pending\, and launches a hidden
    /// script that copies into the install folder (preserving Data\), then relaunches.
    /// </summary>
    public async Task<(bool Ok, string Message)> DownloadAndStageAsync(
        UpdateManifest manifest,
        string? installDir = null,
        IProgress<UpdateDownloadProgress>? progress = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(manifest.Url))
            return (false, "Update feed has no download URL.");
        if (string.IsNullOrWhiteSpace(manifest.Sha256))
            return (false, "Update feed is missing sha256.");

        installDir ??= AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var localAppData = DataPaths.LocalAppDataDir();
        var updatesRoot = Path.Combine(localAppData, "updates");
        var pendingRoot = Path.Combine(updatesRoot, "pending");
        var zipPath = Path.Combine(pendingRoot, "update.zip");

        try
        {
            if (Directory.Exists(pendingRoot))
                Directory.Delete(pendingRoot, recursive: true);
            Directory.CreateDirectory(pendingRoot);
        }
        catch (Exception ex)
        {
            return (false, "Couldn't prepare update folder: " + ex.Message);
        }

        Exception? lastDownloadError = null;
        const int maxAttempts = 3;
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                if (File.Exists(zipPath))
                    File.Delete(zipPath);

                var label = attempt == 1 ? "Starting download…" : $"Retrying download ({attempt}/{maxAttempts})…";
                Report(progress, UpdateProgressPhase.Downloading, label, 0, manifest.SizeBytes);
                await DownloadZipWithProgressAsync(manifest, zipPath, progress, ct).ConfigureAwait(false);
                lastDownloadError = null;
                break;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex) when (IsTransientDownloadFailure(ex) && attempt < maxAttempts)
            {
                lastDownloadError = ex;
                Report(progress, UpdateProgressPhase.Downloading,
                    $"Download hiccup — retry {attempt + 1}/{maxAttempts}…", 0, manifest.SizeBytes);
                await Task.Delay(TimeSpan.FromMilliseconds(400 * attempt), ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return (false, "Download failed: " + ex.Message);
            }
        }

        if (lastDownloadError != null)
            return (false, "Download failed after retries: " + lastDownloadError.Message);

        string actualHash;
        try
        {
            Report(progress, UpdateProgressPhase.Verifying, "Verifying download…", 0, null);
            await using var hashStream = File.OpenRead(zipPath);
            var hashBytes = await SHA256.HashDataAsync(hashStream, ct).ConfigureAwait(false);
            actualHash = Convert.ToHexString(hashBytes);
        }
        catch (Exception ex)
        {
            return (false, "Couldn't hash download: " + ex.Message);
        }

        var expected = manifest.Sha256.Trim().Replace("-", "", StringComparison.Ordinal);
        if (!actualHash.Equals(expected, StringComparison.OrdinalIgnoreCase))
            return (false, "Update zip failed integrity check (sha256 mismatch).");

        var extractDir = Path.Combine(pendingRoot, "files");
        try
        {
            Report(progress, UpdateProgressPhase.Extracting, "Extracting update…", 0, null);
            Directory.CreateDirectory(extractDir);
            ZipFile.ExtractToDirectory(zipPath, extractDir, overwriteFiles: true);
        }
        catch (Exception ex)
        {
            return (false, "Couldn't extract update: " + ex.Message);
        }

        try
        {
            if (File.Exists(zipPath))
                File.Delete(zipPath);
        }
        catch
        {
            /* ignore */
        }

        var payloadDir = ResolvePayloadDir(extractDir);
        if (payloadDir is null)
            return (false, "Update zip did not contain AutoCorrect.App.exe.");

        var scriptPath = Path.Combine(pendingRoot, "apply-update.cmd");
        var targetExe = "AutoCorrect.App.exe";
        var targetPath = Path.Combine(installDir, targetExe);

        try
        {
            Report(progress, UpdateProgressPhase.Applying, "Preparing install…", 0, null);
            WriteApplyScript(scriptPath, payloadDir, installDir, targetPath, pendingRoot);
            Directory.CreateDirectory(updatesRoot);
            var notesSource = string.IsNullOrWhiteSpace(manifest.Notes) ? "You're on the latest build." : manifest.Notes.Trim();
            File.WriteAllText(Path.Combine(updatesRoot, "pending-notes.txt"),
                $"What's new in {manifest.Version}\r\n{notesSource}");
        }
        catch (Exception ex)
        {
            return (false, "Couldn't write apply script: " + ex.Message);
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = scriptPath,
                UseShellExecute = true,
                WorkingDirectory = pendingRoot,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
            };
            Process.Start(psi)?.Dispose();
        }
        catch (Exception ex)
        {
            return (false, "Couldn't start apply script: " + ex.Message);
        }

        var notes = string.IsNullOrWhiteSpace(manifest.Notes) ? "" : " — " + manifest.Notes.Trim();
        return (true,
            $"Installing {manifest.Version}{notes}. Restarting to finish — you do not need Setup.exe.");
    }

    private async Task DownloadZipWithProgressAsync(
        UpdateManifest manifest,
        string zipPath,
        IProgress<UpdateDownloadProgress>? progress,
        CancellationToken ct)
    {
        using var response = await _http
            .GetAsync(manifest.Url, HttpCompletionOption.ResponseHeadersRead, ct)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var total = response.Content.Headers.ContentLength;
        if ((total is null || total <= 0) && manifest.SizeBytes is > 0)
            total = manifest.SizeBytes;

        await using var remote = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        await using var fs = new FileStream(
            zipPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 81920,
            useAsync: true);

        var buffer = new byte[81920];
        long received = 0;
        var lastReport = DateTime.UtcNow;
        var lastPct = -1;

        Report(progress, UpdateProgressPhase.Downloading, FormatDownloadMessage(0, total), 0, total);

        while (true)
        {
            var read = await remote.ReadAsync(buffer.AsMemory(0, buffer.Length), ct).ConfigureAwait(false);
            if (read <= 0)
                break;

            await fs.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
            received += read;

            var now = DateTime.UtcNow;
            var pct = total is > 0 ? (int)(received * 100 / total.Value) : -1;
            if ((now - lastReport).TotalMilliseconds >= 80 || pct != lastPct)
            {
                lastReport = now;
                lastPct = pct;
                Report(progress, UpdateProgressPhase.Downloading, FormatDownloadMessage(received, total), received, total);
            }
        }

        Report(progress, UpdateProgressPhase.Downloading,
            FormatDownloadMessage(received, total ?? received), received, total ?? received);
    }

    private static string FormatDownloadMessage(long received, long? total)
    {
        if (total is > 0)
            return $"Downloading update… {FormatBytes(received)} / {FormatBytes(total.Value)}";
        if (received <= 0)
            return "Downloading update…";
        return $"Downloading update… {FormatBytes(received)}";
    }

    private static string FormatBytes(long bytes)
    {
        if (bytes < 1024)
            return bytes + " B";
        var kb = bytes / 1024.0;
        if (kb < 1024)
            return kb.ToString("0.0") + " KB";
        var mb = kb / 1024.0;
        return mb.ToString("0.0") + " MB";
    }

    private static void Report(
        IProgress<UpdateDownloadProgress>? progress,
        UpdateProgressPhase phase,
        string message,
        long received,
        long? total)
    {
        progress?.Report(new UpdateDownloadProgress
        {
            Phase = phase,
            Message = message,
            BytesReceived = received,
            TotalBytes = total,
        });
    }

    private static bool IsTransientDownloadFailure(Exception ex)
    {
        if (ex is HttpRequestException or IOException or TimeoutException)
            return true;
        if (ex.InnerException is HttpRequestException or IOException or TimeoutException)
            return true;
        var msg = ex.Message ?? "";
        return msg.Contains("timed out", StringComparison.OrdinalIgnoreCase)
               || msg.Contains("temporarily", StringComparison.OrdinalIgnoreCase)
               || msg.Contains("connection", StringComparison.OrdinalIgnoreCase);
    }

    private static string? ResolvePayloadDir(string extractDir)
    {
        if (File.Exists(Path.Combine(extractDir, "AutoCorrect.App.exe")))
            return extractDir;

        foreach (var dir in Directory.EnumerateDirectories(extractDir))
        {
            if (File.Exists(Path.Combine(dir, "AutoCorrect.App.exe")))
                return dir;
        }

        return null;
    }

    private static void WriteApplyScript(
        string scriptPath,
        string sourceDir,
        string installDir,
        string targetPath,
        string pendingRoot)
    {
        static string Q(string p) => "\"" + p.Replace("\"", "") + "\"";

        var sb = new StringBuilder();
        sb.AppendLine("@echo off");
        sb.AppendLine("chcp 65001 >nul");
        sb.AppendLine("setlocal EnableExtensions");
        sb.AppendLine("rem AutoCorrect in-app update apply script (preserves user Data files)");
        sb.AppendLine("set /a TRIES=0");
        sb.AppendLine(":wait");
        sb.AppendLine("set /a TRIES+=1");
        sb.AppendLine("if %TRIES% GEQ 90 goto copy");
        sb.AppendLine("tasklist /FI \"IMAGENAME eq AutoCorrect.App.exe\" 2>nul | find /I \"AutoCorrect.App.exe\" >nul");
        sb.AppendLine("if not errorlevel 1 (");
        sb.AppendLine("  timeout /t 1 /nobreak >nul");
        sb.AppendLine("  goto wait");
        sb.AppendLine(")");
        sb.AppendLine(":copy");
        sb.AppendLine("set /a COPYTRY=0");
        sb.AppendLine(":copyloop");
        sb.AppendLine("set /a COPYTRY+=1");
        sb.AppendLine($"robocopy {Q(sourceDir)} {Q(installDir)} /E /R:3 /W:2 /NFL /NDL /NJH /NJS /nc /ns /np " +
                      "/XF AutoLearned.json AutoLearnCounts.txt AutoLearnLedger.json AutoLearnNever.json " +
                      "RemovedCorrections.json LearnContribution.json PersonalApiKey.ini PersonalDictionary.txt " +
                      "native-settings.json RewritePresets.json >nul");
        sb.AppendLine("set RC=%ERRORLEVEL%");
        sb.AppendLine("rem robocopy 0-7 = success");
        sb.AppendLine("if %RC% LSS 8 goto launch");
        sb.AppendLine("if %COPYTRY% LSS 5 (");
        sb.AppendLine("  timeout /t 2 /nobreak >nul");
        sb.AppendLine("  goto copyloop");
        sb.AppendLine(")");
        sb.AppendLine("exit /b %RC%");
        sb.AppendLine(":launch");
        sb.AppendLine($"if not exist {Q(targetPath)} exit /b 42");
        sb.AppendLine("if exist \"%ProgramFiles%\\dotnet\\dotnet.exe\" set \"DOTNET_ROOT=%ProgramFiles%\\dotnet\"");
        sb.AppendLine("set \"DOTNET_MULTILEVEL_LOOKUP=1\"");
        sb.AppendLine($"start \"\" {Q(targetPath)}");
        sb.AppendLine("cd /d \"%TEMP%\"");
        sb.AppendLine("timeout /t 8 /nobreak >nul");
        sb.AppendLine($"rmdir /s /q {Q(pendingRoot)} 2>nul");
        sb.AppendLine("exit /b 0");

        File.WriteAllText(scriptPath, sb.ToString(), new UTF8Encoding(false));
    }

    /// <summary>Accepts 1.0.10 or 1.0.0.10 / 1.0.10.0 style strings.</summary>
    public static bool TryParseVersion(string? text, out Version version)
    {
        version = new Version(0, 0);
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var trimmed = text.Trim().Split('+', '-')[0].Trim();
        if (Version.TryParse(trimmed, out version))
            return true;

        if (Version.TryParse(trimmed + ".0", out version))
            return true;

        return false;
    }

    private static Version Normalize(Version v) =>
        new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

    private static string DescribeHttpFailure(int status, string body)
    {
        var b = (body ?? "").Trim();
        if (b.Contains("not_found", StringComparison.OrdinalIgnoreCase)
            || b.Contains("Object not found", StringComparison.OrdinalIgnoreCase)
            || status == 400
            || status == 404)
        {
            return "Update feed not published yet (HTTP " + status + "). "
                   + "Run push-update.cmd after adding SupabaseCredentials.ini.";
        }

        if (b.Length > 0 && b.Length < 180)
            return $"Update check failed (HTTP {status}): {b}";
        return $"Update check failed (HTTP {status}).";
    }

    public void Dispose()
    {
        if (_ownsHttp)
            _http.Dispose();
    }

    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };
}
