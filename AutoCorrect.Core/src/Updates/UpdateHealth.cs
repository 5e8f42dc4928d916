using System.IO;

namespace AutoCorrect.Core.Updates;

public static class UpdateHealth
{
    public static (bool Ok, string Message) VerifyInstall(string? installDir = null)
    {
        installDir ??= AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var app = Path.Combine(installDir, "AutoCorrect.App.exe");
        if (!File.Exists(app))
            return (false, "AutoCorrect.App.exe missing after update — use Check for updates to retry.");

        var data = DataPaths.FindAutocorrectCurated();
        if (data == null)
            return (false, "Curated word list missing — retry update, or contact support.");

        return (true, $"Install OK ({UpdateService.GetCurrentVersionDisplay()}).");
    }
}
