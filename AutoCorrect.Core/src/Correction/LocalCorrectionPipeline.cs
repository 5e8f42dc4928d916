namespace AutoCorrect.Core.Correction;

/// <summary>
/// Offline cleanup: local rules file, then punctuation, then light casing polish, then word-level hunks.
/// </summary>
public sealed class LocalCorrectionPipeline : ICorrectionPipeline
{
    public Task<CorrectionResult> CorrectAsync(string input, CorrectionOptions? options = null, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        options ??= new CorrectionOptions();
        var text = input;

        if (options.UseLocalRules)
        {
            var rulesPath = DataPaths.FindDictationLocalRules(options.LocalRulesFile);
            if (rulesPath != null)
            {
                var rules = new LocalRulesEngine();
                rules.LoadFromFile(rulesPath);
                text = rules.Apply(text);
            }
        }

        if (options.UsePunctuation)
            text = PunctuationFixer.Apply(text);

        if (options.UseLightPolish)
            text = LightPolishFixer.Apply(text);

        var hunks = WordDiff.ComputeHunks(input, text);
        foreach (var hunk in hunks)
        {
            hunk.Category = SuggestionCategoryLabels.InferFromHunk(hunk.OldText, hunk.NewText);
            hunk.CategoryLabel = SuggestionCategoryLabels.For(hunk.Category, hunk.ShortMessage);
            hunk.Confidence = SuggestionConfidenceLabels.Infer(hunk);
        }

        return Task.FromResult(new CorrectionResult(input, text, hunks));
    }
}
