using System.Text.RegularExpressions;

namespace AutoCorrect.Core.Correction;

/// <summary>
/// Deterministic punctuation cleanup — local-first, no network or AI.
/// </summary>
public static partial class PunctuationFixer
{
    public static string Apply(string text)
    {
        var t = text.Trim();
        if (t.Length == 0)
            return text;

        t = MultiSpace().Replace(t, " ");

        t = ButJoiner().Replace(t, ", but ");
        t = SoJoiner().Replace(t, ", so ");
        t = WhichJoiner().Replace(t, ", which ");
        t = AndJoiner().Replace(t, ", and ");

        t = LikeOhNo().Replace(t, "like, \"$1");
        t = OhNoThats().Replace(t, "oh no, that's");
        t = OhNoThatIs().Replace(t, "oh no, that is");

        t = CloseQuoteThere().Replace(t, "$1.\" $2");
        t = CloseQuoteThen().Replace(t, "$1.\" $2");

        if (t.Contains("like, \"", StringComparison.OrdinalIgnoreCase) && !LikeQuoted().IsMatch(t))
        {
            t = CloseQuoteBeforeClause().Replace(t, "$1.\"$2");
            if (!LikeQuoted().IsMatch(t))
                t = CloseQuoteAtEnd().Replace(t, m => m.Groups[1].Value + (m.Groups[2].Length > 0 ? m.Groups[2].Value : ".") + "\"");
        }

        t = SentenceBeforeThere().Replace(t, "$1. $2");
        t = NoYesComma().Replace(t, "$1, that's");

        if (!EndsWithSentencePunct().IsMatch(t))
            t += ".";

        t = DoubledComma().Replace(t, ", ");
        t = SpaceBeforePunct().Replace(t, "$1");
        t = DoubledSentencePunct().Replace(t, "$1");
        t = MultiSpace().Replace(t, " ");

        return t.Trim();
    }

    [GeneratedRegex(@"[ \t]{2,}")]
    private static partial Regex MultiSpace();

    [GeneratedRegex(@"(?<![,\s])\s+but\s+", RegexOptions.IgnoreCase)]
    private static partial Regex ButJoiner();

    [GeneratedRegex(@"(?<![,\s])\s+so\s+", RegexOptions.IgnoreCase)]
    private static partial Regex SoJoiner();

    [GeneratedRegex(@"(?<![,\s])\s+which\s+", RegexOptions.IgnoreCase)]
    private static partial Regex WhichJoiner();

    [GeneratedRegex(@"(?<![,\s])\s+and\s+(?=the\s|I\s|then\s|also\s)", RegexOptions.IgnoreCase)]
    private static partial Regex AndJoiner();

    [GeneratedRegex(@"\blike\s+(oh\s+no)\b", RegexOptions.IgnoreCase)]
    private static partial Regex LikeOhNo();

    [GeneratedRegex(@"\boh\s+no\s+that's\b", RegexOptions.IgnoreCase)]
    private static partial Regex OhNoThats();

    [GeneratedRegex(@"\boh\s+no\s+that is\b", RegexOptions.IgnoreCase)]
    private static partial Regex OhNoThatIs();

    [GeneratedRegex(@"(like,\s*""[^""]*?)\s+(there\s+(?:was|were|is|are)\b)", RegexOptions.IgnoreCase)]
    private static partial Regex CloseQuoteThere();

    [GeneratedRegex(@"(like,\s*""[^""]*?)\s+(then\s+I\b)", RegexOptions.IgnoreCase)]
    private static partial Regex CloseQuoteThen();

    [GeneratedRegex(@"like,\s*""[^""]*""", RegexOptions.IgnoreCase)]
    private static partial Regex LikeQuoted();

    [GeneratedRegex(@"(like,\s*""[^"",.!?]+)(\s*,\s*(?:but|so|and)\b)", RegexOptions.IgnoreCase)]
    private static partial Regex CloseQuoteBeforeClause();

    [GeneratedRegex(@"(like,\s*""[^""]+?)([.!?]?)\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex CloseQuoteAtEnd();

    // No break after a word that leads into a "there is" clause ("I think there is", "because there was").
    [GeneratedRegex(@"([a-z0-9'])(?<!\b(?:think|thought|believe|know|knew|feel|felt|guess|hope|say|said|sure|that|if|because|when|where|while|whether|since|though|although|unless|until|as|so|and|but|or|why|how|what|out|over|up|down|in)\b)\s+(there\s+(?:was|were|is|are)\b)", RegexOptions.IgnoreCase)]
    private static partial Regex SentenceBeforeThere();

    [GeneratedRegex(@"\b(no|yes|well|okay|ok)\s+that's\b", RegexOptions.IgnoreCase)]
    private static partial Regex NoYesComma();

    [GeneratedRegex(@"[.!?]""?\s*$")]
    private static partial Regex EndsWithSentencePunct();

    [GeneratedRegex(@",\s*,+")]
    private static partial Regex DoubledComma();

    [GeneratedRegex(@"\s+([,.!?])")]
    private static partial Regex SpaceBeforePunct();

    [GeneratedRegex(@"([.!?]){2,}")]
    private static partial Regex DoubledSentencePunct();
}
