namespace AutoCorrect.Core.Correction;

public enum SuggestionCategory
{
    Spelling,
    Grammar,
    Punctuation,
    Clarity,
    Capitalization,
    LocalRule,
    Other
}

public enum SuggestionConfidence
{
    High,
    Medium,
    Low
}
