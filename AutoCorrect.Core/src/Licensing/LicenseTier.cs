namespace AutoCorrect.Core.Licensing;

public enum LicenseTier
{
    None = 0,
    Trial = 1,
    Personal = 2,
    Pro = 3,
    Team = 4,
    Lifetime = 5,
    Monthly = 6,
    Yearly = 7,
    Legacy = 8
}

public enum LicenseAccess
{
    Full,
    CoreOnly
}
