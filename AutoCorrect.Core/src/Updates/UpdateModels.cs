namespace AutoCorrect.Core.Updates;

public enum UpdateCheckStatus
{
    UpToDate,
    UpdateAvailable,
    RequiresFullSetup,
    Error
}

public enum UpdateProgressPhase
{
    Downloading,
    Verifying,
    Extracting,
    Applying
}
