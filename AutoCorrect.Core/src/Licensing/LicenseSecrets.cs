namespace AutoCorrect.Core.Licensing;

internal static class LicenseSecrets
{
    /// <summary>UTF-8 secret for HMAC verification of license keys.</summary>
    internal const string HmacUtf8 =
        "<LICENSE_HMAC_SECRET>";
}
