namespace AutoCorrect.Core.Licensing;

public enum LicenseTier
{
    None = 0,
    Trial = 1,
    Personal = 2,
    Pro = 3,
    Team = 4,
    Lifetime = 5
}

public enum LicenseAccess
{
    Full,
    CoreOnly
}
