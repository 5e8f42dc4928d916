namespace AutoCorrect.Core.Correction;

// Represents one LanguageTool match.
public sealed record LanguageToolMatch(
    int Offset,
    int Length,
    string Replacement,
    string MatchedText,
    string Message,
    string ShortMessage,
    string IssueType,
    string CategoryId,
    string CategoryName,
    string RuleId) {

    public SuggestionCategory Category {
        get {
            return SuggestionCategoryLabels.FromLanguageTool(
                IssueType,
                CategoryId,
                RuleId,
                ShortMessage
            );
        }
    }

    public string CategoryLabel {
        get {
            return SuggestionCategoryLabels.For(Category, PreferLabel());
        }
    }

    private string? PreferLabel() {
        if (!string.IsNullOrWhiteSpace(ShortMessage)) {
            return ShortMessage;
        }

        if (!string.IsNullOrWhiteSpace(CategoryName) && CategoryName.Length <= 40) {
            return CategoryName;
        }

        return null;
    }
}
