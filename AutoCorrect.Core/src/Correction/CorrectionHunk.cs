namespace AutoCorrect.Core.Correction;

/// <summary>One proposed change: <see cref="OldText"/> at <see cref="StartPos"/> in the original becomes <see cref="NewText"/>.</summary>
public sealed class CorrectionHunk
{
    public int StartPos { get; set; }
    public string OldText { get; set; } = "";
    public string NewText { get; set; } = "";

    /// <summary>Accepted unless the user unticks it.</summary>
    public bool Selected { get; set; } = true;

    public SuggestionCategory Category { get; set; } = SuggestionCategory.Other;
    public string CategoryLabel { get; set; } = "";
    public string? ShortMessage { get; set; }
    public string? RuleId { get; set; }
    public SuggestionConfidence Confidence { get; set; }
}
