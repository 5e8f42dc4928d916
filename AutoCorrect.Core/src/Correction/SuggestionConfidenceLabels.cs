namespace AutoCorrect.Core.Correction;

/// <summary>
/// How opinionated a suggestion is. The pill on each diff row.
/// </summary>
public static class SuggestionConfidenceLabels
{
    public static string Chip(SuggestionConfidence c) => c switch
    {
        SuggestionConfidence.High => "Likely typo",
        SuggestionConfidence.Medium => "Grammar",
        SuggestionConfidence.Low => "Style",
        _ => "Suggestion",
    };

    /// <summary>
    /// Heuristic when no provider-supplied score: high for typos/casing, lower for style/clarity.
    /// </summary>
    public static SuggestionConfidence Infer(CorrectionHunk hunk)
    {
        if (string.Equals(hunk.RuleId, "writing_suggestion", StringComparison.OrdinalIgnoreCase))
            return SuggestionConfidence.Low;
        if (hunk.Category == SuggestionCategory.Clarity)
            return SuggestionConfidence.Low;

        if (hunk.Category is SuggestionCategory.Spelling or SuggestionCategory.Capitalization)
            return SuggestionConfidence.High;

        if (!string.IsNullOrWhiteSpace(hunk.RuleId)
            && hunk.Category is SuggestionCategory.Grammar or SuggestionCategory.Punctuation or SuggestionCategory.LocalRule)
            return SuggestionConfidence.Medium;

        if (hunk.Category is SuggestionCategory.Grammar or SuggestionCategory.Punctuation)
            return SuggestionConfidence.Medium;

        if (string.IsNullOrWhiteSpace(hunk.RuleId))
            return SuggestionConfidence.Low;

        return SuggestionConfidence.Medium;
    }
}
