using System.Text.RegularExpressions;

namespace AutoCorrect.Services;

/// <summary>
/// Provides source-generated regex patterns used by text correction.
/// </summary>
public static partial class RegexOptimizer
{
    #region Conjunctions not preceded by a comma

    /// <summary>
    /// Source-generated regex for " but " not preceded by a comma or whitespace (case-insensitive).
    /// </summary>
    [GeneratedRegex(@"(?<![,\s])\s+but\s+", RegexOptions.IgnoreCase)]
    public static partial Regex ButPattern();

    /// <summary>
    /// Source-generated regex for " so " not preceded by a comma or whitespace (case-insensitive).
    /// </summary>
    [GeneratedRegex(@"(?<![,\s])\s+so\s+", RegexOptions.IgnoreCase)]
    public static partial Regex SoPattern();

    /// <summary>
    /// Source-generated regex for " which " not preceded by a comma or whitespace (case-insensitive).
    /// </summary>
    [GeneratedRegex(@"(?<![,\s])\s+which\s+", RegexOptions.IgnoreCase)]
    public static partial Regex WhichPattern();

    /// <summary>
    /// Source-generated regex for " and " not preceded by a comma or whitespace and followed by
    /// "the", "I", "then" or "also" (case-insensitive).
    /// </summary>
    [GeneratedRegex(@"(?<![,\s])\s+and\s+(?=the\s|I\s|then\s|also\s)", RegexOptions.IgnoreCase)]
    public static partial Regex AndPattern();

    #endregion

    #region "like oh no" pattern

    /// <summary>
    /// Source-generated regex for "like oh no" (case-insensitive), capturing "oh no" in group 1.
    /// </summary>
    [GeneratedRegex(@"\blike\s+(oh\s+no)\b", RegexOptions.IgnoreCase)]
    public static partial Regex LikeOhNoPattern();

    #endregion

    #region "oh no that's" / "oh no that is" patterns

    /// <summary>
    /// Source-generated regex for "oh no that's" pattern (case-insensitive).
    /// </summary>
    [GeneratedRegex(@"\boh\s+no\s+that's\b", RegexOptions.IgnoreCase)]
    public static partial Regex OhNoThatsPattern();

    /// <summary>
    /// Source-generated regex for "oh no that is" pattern (case-insensitive).
    /// </summary>
    [GeneratedRegex(@"\boh\s+no\s+that is\b", RegexOptions.IgnoreCase)]
    public static partial Regex OhNoThatIsPattern();

    #endregion
}
