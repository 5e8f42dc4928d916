using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using AutoCorrect.Core.Updates;

namespace AutoCorrect.Core.Tests;

public class UpdateTests : IsolatedTest
{
    private static async Task<UpdateCheckResult> Check(HttpStatusCode status, string body)
    {
        using var updates = new UpdateService(new HttpClient(new AnsweringHandler(status, body)));
        return await updates.CheckAsync("http://localhost/update-feed");
    }

    [Fact]
    public async Task The_feed_is_compared_with_the_running_version()
    {
        var current = UpdateService.GetCurrentVersion();
        var newer = $"{current.Major + 1}.0.0";

        var available = await Check(HttpStatusCode.OK, $$"""{"version":"{{newer}}","notes":"Faster fixes","url":"http://localhost/u.zip"}""");
        Assert.Equal(UpdateCheckStatus.UpdateAvailable, available.Status);
        Assert.Equal($"Update {newer} available — Faster fixes.", available.Message);
        Assert.Equal("http://localhost/u.zip", available.Manifest!.Url);

        var same = await Check(HttpStatusCode.OK, $$"""{"version":"{{current}}"}""");
        Assert.Equal(UpdateCheckStatus.UpToDate, same.Status);

        var tooOld = await Check(HttpStatusCode.OK, $$"""{"version":"{{newer}}","minVersion":"{{newer}}"}""");
        Assert.Equal(UpdateCheckStatus.RequiresFullSetup, tooOld.Status);
    }

    [Fact]
    public async Task A_bad_feed_answer_is_an_error_with_its_reason()
    {
        Assert.Equal("Remote version 'soon' is not valid.", (await Check(HttpStatusCode.OK, """{"version":"soon"}""")).Message);
        Assert.Equal("Update feed was empty or invalid.", (await Check(HttpStatusCode.OK, "{}")).Message);
        var missing = await Check(HttpStatusCode.NotFound, "");
        Assert.Equal(UpdateCheckStatus.Error, missing.Status);
        Assert.StartsWith("Update feed not published yet (HTTP 404).", missing.Message);
        Assert.Equal("Update check failed (HTTP 503): busy", (await Check(HttpStatusCode.ServiceUnavailable, "busy")).Message);
        Assert.StartsWith("Update check failed: ", (await Check(HttpStatusCode.OK, "not json")).Message);
    }

    private static byte[] Zip(string entryName)
    {
        var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
            using (var entry = new StreamWriter(archive.CreateEntry(entryName).Open()))
                entry.Write("content");
        return stream.ToArray();
    }

    private static UpdateService Serving(byte[] zip) => new(new HttpClient(new AnsweringHandler(_ =>
        new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(zip) })));

    [Fact]
    public async Task A_download_is_refused_when_its_hash_differs_or_it_holds_no_app()
    {
        var zip = Zip("readme.txt");
        using var updates = Serving(zip);
        var manifest = new UpdateManifest { Version = "9.0.0", Url = "http://localhost/u.zip", Sha256 = new string('0', 64) };

        Assert.Equal((false, "Update zip failed integrity check (sha256 mismatch)."), await updates.DownloadAndStageAsync(manifest, Temp));
        manifest.Sha256 = Convert.ToHexString(SHA256.HashData(zip)).ToLowerInvariant();
        Assert.Equal((false, "Update zip did not contain AutoCorrect.App.exe."), await updates.DownloadAndStageAsync(manifest, Temp));
        manifest.Sha256 = "";
        Assert.Equal((false, "Update feed is missing sha256."), await updates.DownloadAndStageAsync(manifest, Temp));
    }

    [Fact]
    public async Task A_staged_update_writes_an_apply_script_that_keeps_a_non_ascii_install_folder()
    {
        var zip = Zip("AutoCorrect.App.exe");
        using var updates = Serving(zip);
        var manifest = new UpdateManifest { Version = "9.0.0", Url = "http://localhost/u.zip", Sha256 = Convert.ToHexString(SHA256.HashData(zip)) };
        var installDir = Path.Combine(Temp, "Zoë");

        await updates.DownloadAndStageAsync(manifest, installDir);

        var script = File.ReadAllText(Path.Combine(DataPaths.LocalAppDataDir(), "updates", "pending", "apply-update.cmd"));
        Assert.Contains("chcp 65001", script);
        Assert.Contains($"\"{installDir}\" /E", script);
    }

    [Fact]
    public void A_launch_after_an_update_records_the_version_and_keeps_the_notes()
    {
        var first = UpdateMigration.Run("1.0.0");
        Assert.Equal((null, false), (first.PreviousVersion, first.JustUpdated));

        var updatesDir = Directory.CreateDirectory(Path.Combine(DataPaths.LocalAppDataDir(), "updates")).FullName;
        File.WriteAllText(Path.Combine(updatesDir, "pending-notes.txt"), "What's new in 1.1.0\r\nFaster fixes");
        var second = UpdateMigration.Run("1.1.0");

        Assert.Equal(("1.0.0", true, "What's new in 1.1.0\r\nFaster fixes"), (second.PreviousVersion, second.JustUpdated, second.PendingNotes));
        Assert.False(File.Exists(Path.Combine(updatesDir, "pending-notes.txt")));
        Assert.Equal(("1.1.0", "What's new in 1.1.0\r\nFaster fixes", "1.0.0"), UpdateMigration.GetLastWhatsNew());
        Assert.False(UpdateMigration.Run("1.1.0").JustUpdated);
    }

    [Fact]
    public void An_install_is_healthy_only_with_the_app_next_to_the_shipped_data()
    {
        Assert.Equal((false, "AutoCorrect.App.exe missing after update — use Check for updates to retry."), UpdateHealth.VerifyInstall(Temp));

        File.WriteAllText(Path.Combine(Temp, "AutoCorrect.App.exe"), "");
        var (ok, message) = UpdateHealth.VerifyInstall(Temp);
        Assert.True(ok);
        Assert.Equal($"Install OK ({UpdateService.GetCurrentVersionDisplay()}).", message);
    }
}
