using AutoCorrect.Core.Privacy;

namespace AutoCorrect.Core.Tests;

public class PrivacyModeTests : IsolatedTest
{
    private static string SessionFile => Path.Combine(DataPaths.LocalAppDataDir(), "privacy-session.json");

    [Fact]
    public void A_timed_session_is_restored_by_a_new_instance_after_a_restart()
    {
        var changes = 0;
        var privacy = new PrivacyModeService();
        privacy.Changed += () => changes++;
        privacy.Enable(90);

        Assert.Equal(1, changes);
        Assert.Matches(@"^ · PRIVACY 1h(29|30)m$", privacy.StatusSuffix());
        Assert.Equal("Privacy mode on — local-only for ~90 min (no LanguageTool / ChatGPT / Rewrite).", privacy.StatusToast());

        var restarted = new PrivacyModeService();
        Assert.True(restarted.TryRestore());
        Assert.InRange(restarted.Remaining!.Value.TotalMinutes, 89, 90);
        Assert.False(restarted.IsUntilManualOff);
        Assert.Equal("Privacy mode restored — local-only for ~90 min.", restarted.RestoredToast());
    }

    [Fact]
    public void Until_off_lasts_across_restarts_and_Disable_clears_it()
    {
        new PrivacyModeService().Enable(0);

        var restarted = new PrivacyModeService();
        Assert.True(restarted.TryRestore());
        Assert.True(restarted.IsUntilManualOff);
        Assert.Null(restarted.Remaining);
        Assert.Equal(" · PRIVACY", restarted.StatusSuffix());

        restarted.Disable();
        Assert.False(File.Exists(SessionFile));
        Assert.Equal("", restarted.StatusSuffix());
        Assert.Equal("Privacy mode off — cloud Fix (LanguageTool / ChatGPT) allowed.", restarted.StatusToast());
        Assert.False(new PrivacyModeService().TryRestore());
    }

    [Fact]
    public void An_expired_or_unreadable_session_file_is_dropped()
    {
        File.WriteAllText(SessionFile, """{ "endsAtUtc": "2020-01-01T00:00:00+00:00", "untilManualOff": false }""");
        Assert.False(new PrivacyModeService().TryRestore());
        Assert.False(File.Exists(SessionFile));

        File.WriteAllText(SessionFile, "not json");
        Assert.False(new PrivacyModeService().TryRestore());
        Assert.False(File.Exists(SessionFile));
    }
}
