using System;
using System.Text.RegularExpressions;

namespace AutoCorrect.Core.Correction;

// Conservative casing polish: three patterns only.
public static partial class LightPolishFixer {
    public static string Apply(string text) {
        string result = LoneI().Replace(text, "I");

        Match lead = LeadingLower().Match(result);
        if (lead.Success) {
            string indent = lead.Groups[1].Value;
            char upper = char.ToUpperInvariant(lead.Groups[2].Value[0]);
            result = indent + upper + result[lead.Length..];
        }

        result = AfterSentence().Replace(result, match => {
            string terminator = match.Groups[1].Value;
            string gap = match.Groups[2].Value;
            char upper = char.ToUpperInvariant(match.Groups[3].Value[0]);
            return terminator + gap + upper;
        });

        return result;
    }

    [GeneratedRegex(@"(?<=^|[^A-Za-z])i(?=$|[^A-Za-z])")]
    private static partial Regex LoneI();

    [GeneratedRegex(@"^(\s*)([a-z])")]
    private static partial Regex LeadingLower();

    [GeneratedRegex(@"([.!?]""?)(\s+)([a-z])")]
    private static partial Regex AfterSentence();
}
