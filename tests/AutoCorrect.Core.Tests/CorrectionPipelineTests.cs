using AutoCorrect.Core.Correction;

namespace AutoCorrect.Core.Tests;

public class CorrectionPipelineTests : IsolatedTest
{
    private readonly ICorrectionPipeline _pipeline = new LocalCorrectionPipeline();

    [Fact]
    public async Task A_dictated_sentence_comes_back_cleaned_with_labelled_hunks()
    {
        var result = await _pipeline.CorrectAsync("i think it was gonna rain but we went out");

        Assert.Equal("I think it was going to rain, but we went out.", result.CorrectedText);
        Assert.Equal("i think it was gonna rain but we went out", result.Input);
        Assert.Equal(result.CorrectedText, WordDiff.BuildSuggestion(result.Input, result.Hunks));
        Assert.Collection(result.Hunks,
            h => Assert.Equal(("i", "I", SuggestionCategory.Capitalization, "Fix capitalization", SuggestionConfidence.High),
                (h.OldText, h.NewText, h.Category, h.CategoryLabel, h.Confidence)),
            h => Assert.Equal(("gonna", "going to", SuggestionCategory.Grammar, "Correct your grammar", SuggestionConfidence.Medium),
                (h.OldText, h.NewText, h.Category, h.CategoryLabel, h.Confidence)),
            h => Assert.Equal(("", ",", SuggestionCategory.Punctuation, "Fix punctuation"), (h.OldText, h.NewText, h.Category, h.CategoryLabel)),
            h => Assert.Equal(("", "."), (h.OldText, h.NewText)));

        Assert.Equal("I think there is a problem.", (await _pipeline.CorrectAsync("i think there is a problem")).CorrectedText);
    }

    [Fact]
    public async Task A_rule_learned_from_an_accepted_edit_applies_next_time_until_taken_back()
    {
        var rules = TempFile("rules.txt", "; find\treplace\n");
        var options = new CorrectionOptions { LocalRulesFile = rules, UsePunctuation = false, UseLightPolish = false };
        var pairs = LocalRulesLearner.ExtractPairs("see you on tusday at noon", "see you on Tuesday at noon");
        Assert.Equal(new[] { ("tusday", "Tuesday") }, pairs);

        Assert.Equal(1, LocalRulesLearner.AppendPairs(rules, pairs));
        Assert.Equal(0, LocalRulesLearner.AppendPairs(rules, pairs));
        Assert.Equal("lunch Tuesday", (await _pipeline.CorrectAsync("lunch tusday", options)).CorrectedText);

        Assert.True(LocalRulesLearner.RemoveLastPair(rules, "tusday", "Tuesday"));
        Assert.Equal("lunch tusday", (await _pipeline.CorrectAsync("lunch tusday", options)).CorrectedText);

        Assert.Equal(1, LocalRulesLearner.AppendPairs(rules, LocalRulesLearner.ExtractPairs("I ate a apple", "I ate an apple")));
        Assert.Equal("an apple pie", (await _pipeline.CorrectAsync("a apple pie", options)).CorrectedText);
    }

    [Fact]
    public async Task With_every_step_off_the_text_comes_back_unchanged()
    {
        var off = new CorrectionOptions { UseLocalRules = false, UsePunctuation = false, UseLightPolish = false };
        var result = await _pipeline.CorrectAsync("i was gonna go", off);

        Assert.Equal("i was gonna go", result.CorrectedText);
        Assert.Empty(result.Hunks);
    }

    [Fact]
    public void Edits_too_broad_or_unchanged_teach_no_rule()
    {
        Assert.Empty(LocalRulesLearner.ExtractPairs("same text", "same text"));
        Assert.Empty(LocalRulesLearner.ExtractPairs("Hello there", "hello there"));
        Assert.Empty(LocalRulesLearner.ExtractPairs("a b c d e f g h", "z y x w v u t s"));
    }
}
