namespace AutoCorrect.Core.Correction;

/// <summary>Local cleanup switches (the local part of <c>GrammarSettings</c>).</summary>
public sealed class CorrectionOptions
{
    public bool UseLocalRules { get; set; } = true;
    public string LocalRulesFile { get; set; } = "DictationLocalRules.txt";
    public bool UsePunctuation { get; set; } = true;
    public bool UseLightPolish { get; set; } = true;
}
