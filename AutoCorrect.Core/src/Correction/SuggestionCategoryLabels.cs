namespace AutoCorrect.Core.Correction;

/// <summary>
/// What kind of fix this change tries to make (reader-facing, not provider jargon).
/// </summary>
public static class SuggestionCategoryLabels
{
    /// <summary>Short title for the correction row.</summary>
    public static string For(SuggestionCategory category, string? shortMessage = null)
    {
        if (!string.IsNullOrWhiteSpace(shortMessage))
        {
            var concise = shortMessage.Trim();
            if (concise.Length <= 48 && !concise.Contains('\n', StringComparison.Ordinal))
                return EnsureSentenceCase(concise);
        }

        return category switch
        {
            SuggestionCategory.Spelling => "Correct your spelling",
            SuggestionCategory.Grammar => "Correct your grammar",
            SuggestionCategory.Punctuation => "Fix punctuation",
            SuggestionCategory.Clarity => "Improve clarity",
            SuggestionCategory.Capitalization => "Fix capitalization",
            SuggestionCategory.LocalRule => "Improve wording",
            _ => "Correct your writing",
        };
    }

    /// <summary>Uppercase badge for color-coded inline spans.</summary>
    public static string Badge(SuggestionCategory category) => category switch
    {
        SuggestionCategory.Spelling => "SPELLING",
        SuggestionCategory.Grammar => "GRAMMAR",
        SuggestionCategory.Punctuation => "PUNCTUATION",
        SuggestionCategory.Clarity => "CLARITY",
        SuggestionCategory.Capitalization => "CAPITALIZATION",
        SuggestionCategory.LocalRule => "WORDING",
        _ => "SUGGESTION",
    };

    public static SuggestionCategory FromLanguageTool(string issueType, string? categoryId, string? ruleId, string? shortMessage)
    {
        var type = (issueType ?? "").Trim().ToLowerInvariant();
        var cat = (categoryId ?? "").Trim().ToUpperInvariant();
        var rule = (ruleId ?? "").Trim().ToUpperInvariant();
        var msg = (shortMessage ?? "").Trim().ToLowerInvariant();

        if (type is "misspelling" or "typographical" || cat is "TYPOS" or "CASING" || rule.Contains("MORFOLOGIK", StringComparison.Ordinal)
            || rule.Contains("HUNSPELL", StringComparison.Ordinal) || msg.Contains("spelling", StringComparison.Ordinal))
        {
            if (cat == "CASING" || msg.Contains("capital", StringComparison.Ordinal))
                return SuggestionCategory.Capitalization;
            return SuggestionCategory.Spelling;
        }

        if (cat == "PUNCTUATION" || type == "punctuation" || msg.Contains("punctuat", StringComparison.Ordinal)
            || msg.Contains("comma", StringComparison.Ordinal) || msg.Contains("apostrophe", StringComparison.Ordinal))
            return SuggestionCategory.Punctuation;

        if (cat is "STYLE" or "REDUNDANCY" or "PLAIN_ENGLISH" || type is "style" or "duplication"
            || msg.Contains("clarity", StringComparison.Ordinal) || msg.Contains("concise", StringComparison.Ordinal))
            return SuggestionCategory.Clarity;

        if (msg.Contains("preposition", StringComparison.Ordinal))
            return SuggestionCategory.Grammar;

        if (cat is "GRAMMAR" or "CONFUSED_WORDS" || type == "grammar")
            return SuggestionCategory.Grammar;

        return SuggestionCategory.Other;
    }

    public static SuggestionCategory InferFromHunk(string oldText, string newText)
    {
        var o = oldText.Trim();
        var n = newText.Trim();

        if (LooksLikePunctuationOnly(o, n))
            return SuggestionCategory.Punctuation;

        if (IsCapitalizationOnly(o, n))
            return SuggestionCategory.Capitalization;

        var oldWords = WordDiff.Tokenize(o).Where(IsWord).ToList();
        var newWords = WordDiff.Tokenize(n).Where(IsWord).ToList();

        if (oldWords.Count == 1 && newWords.Count == 1 && !string.Equals(oldWords[0], newWords[0], StringComparison.OrdinalIgnoreCase))
            return SuggestionCategory.Spelling;

        if (oldWords.Count <= 2 && newWords.Count <= 2)
            return SuggestionCategory.Grammar;

        return SuggestionCategory.Other;
    }

    /// <summary>
    /// First word token in the flagged old text — for LanguageTool spelling "add to dictionary".
    /// </summary>
    public static string? DictionaryToken(string oldText)
    {
        var tokens = WordDiff.Tokenize(oldText.Trim());
        foreach (var t in tokens)
        {
            if (IsWord(t))
                return t;
        }

        return string.IsNullOrWhiteSpace(oldText) ? null : oldText.Trim();
    }

    private static bool IsWord(string t) =>
        t.Length > 0 && (char.IsLetterOrDigit(t[0]) || t[0] == '\'');

    private static bool LooksLikePunctuationOnly(string oldTrim, string newTrim) =>
        Letters(oldTrim).Equals(Letters(newTrim), StringComparison.Ordinal) && oldTrim != newTrim;

    private static string Letters(string s) => new(s.Where(c => char.IsLetterOrDigit(c) || c == '\'').ToArray());

    private static bool IsCapitalizationOnly(string a, string b) =>
        a.Length > 0 && b.Length > 0
        && string.Equals(a, b, StringComparison.OrdinalIgnoreCase)
        && !string.Equals(a, b, StringComparison.Ordinal);

    private static string EnsureSentenceCase(string s)
    {
        if (s.Length == 0)
            return s;
        if (char.IsUpper(s[0]))
            return s;
        return char.ToUpperInvariant(s[0]) + s[1..];
    }
}
