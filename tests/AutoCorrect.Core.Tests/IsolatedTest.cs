[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoCorrect.Core.Tests;

/// <summary>
/// Each test starts from empty user stores: a fresh local application-data folder (XDG_DATA_HOME)
/// and no user files in the Data folder next to the test assembly, where the stores write.
/// </summary>
public abstract class IsolatedTest : IDisposable
{
    private static readonly string[] UserFiles =
    {
        "AutoLearned.json", "RemovedCorrections.json", "AutocorrectImported.json", "LearnContribution.json",
        "PersonalDictionary.txt", "PersonalApiKey.ini", "RewritePresets.json", "Snippets.json", "native-settings.json",
    };

    protected readonly string Temp = Path.Combine(Path.GetTempPath(), "ac-test-" + Guid.NewGuid().ToString("n"));

    protected static string DataDir => Path.Combine(AppContext.BaseDirectory, "Data");

    protected IsolatedTest()
    {
        var localAppData = Directory.CreateDirectory(Path.Combine(Temp, "local")).FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
        DeleteUserFiles();
    }

    protected string TempFile(string name, string? content = null)
    {
        var path = Path.Combine(Temp, name);
        if (content != null)
            File.WriteAllText(path, content);
        return path;
    }

    private static void DeleteUserFiles()
    {
        foreach (var name in UserFiles)
            File.Delete(Path.Combine(DataDir, name));
    }

    public void Dispose()
    {
        DeleteUserFiles();
        Directory.Delete(Temp, recursive: true);
    }
}
