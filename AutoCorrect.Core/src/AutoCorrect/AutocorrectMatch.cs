using System.Linq;

namespace AutoCorrect.Core.Autocorrect;

public sealed class AutocorrectMatch
{
    public required string Trigger { get; init; }
    public required string Replacement { get; init; }
    public required string Source { get; init; }

    /// <summary>Applies Windows-style case matching (lower / TITLE / ALL CAPS).</summary>
    public string CasedReplacement => PreserveCase(Trigger, Replacement);

    public static string PreserveCase(string typed, string replacement)
    {
        if (string.IsNullOrEmpty(typed) || string.IsNullOrEmpty(replacement))
            return replacement;

        if (typed.All(char.IsUpper) && typed.Length > 1)
            return replacement.ToUpperInvariant();

        if (char.IsUpper(typed[0]))
        {
            var first = char.ToUpperInvariant(replacement[0]);
            return first + replacement[1..];
        }

        return replacement;
    }
}
