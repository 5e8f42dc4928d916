using AutoCorrect.Core.Correction;

namespace AutoCorrect.Core.Tests;

public class SuggestionReviewTests
{
    [Fact]
    public void Hunks_rebuild_the_suggestion_and_an_unticked_hunk_keeps_the_old_text()
    {
        const string original = "I has one apple today.";
        const string suggestion = "I have one apple today!";
        var hunks = WordDiff.ComputeHunks(original, suggestion);

        Assert.Equal(suggestion, WordDiff.BuildSuggestion(original, hunks));
        hunks.First(h => h.OldText == "has").Selected = false;
        Assert.Equal("I has one apple today!", WordDiff.BuildSuggestion(original, hunks));
        Assert.Empty(WordDiff.ComputeHunks(original, original));
    }

    [Fact]
    public void Hunks_close_together_merge_into_one_proposal()
    {
        var hunk = Assert.Single(WordDiff.ComputeHunks("so I has went home", "so I have gone home"));
        Assert.Equal((5, "has went", "have gone"), (hunk.StartPos, hunk.OldText, hunk.NewText));

        Assert.Equal(2, WordDiff.ComputeHunks("teh cat sat on teh mat", "the cat sat on the mat").Count);
    }

    [Fact]
    public void LanguageTool_matches_map_to_reader_facing_categories_and_labels()
    {
        Assert.Equal(SuggestionCategory.Spelling, SuggestionCategoryLabels.FromLanguageTool("misspelling", "TYPOS", "MORFOLOGIK_RULE_EN_US", ""));
        Assert.Equal(SuggestionCategory.Capitalization, SuggestionCategoryLabels.FromLanguageTool("typographical", "CASING", null, null));
        Assert.Equal(SuggestionCategory.Punctuation, SuggestionCategoryLabels.FromLanguageTool("other", "PUNCTUATION", null, null));
        Assert.Equal(SuggestionCategory.Clarity, SuggestionCategoryLabels.FromLanguageTool("style", null, null, null));
        Assert.Equal(SuggestionCategory.Grammar, SuggestionCategoryLabels.FromLanguageTool("other", null, null, "Wrong preposition"));
        Assert.Equal(SuggestionCategory.Grammar, SuggestionCategoryLabels.FromLanguageTool("grammar", null, null, null));
        Assert.Equal(SuggestionCategory.Other, SuggestionCategoryLabels.FromLanguageTool("", null, null, null));

        var match = new LanguageToolMatch(0, 3, "the", "teh", "Possible spelling mistake", "spelling mistake",
            "misspelling", "TYPOS", "Possible Typo", "MORFOLOGIK_RULE_EN_US");
        Assert.Equal((SuggestionCategory.Spelling, "Spelling mistake"), (match.Category, match.CategoryLabel));
        Assert.Equal("Possible Typo", (match with { ShortMessage = "" }).CategoryLabel);
        Assert.Equal("Correct your spelling", (match with { ShortMessage = "", CategoryName = new string('x', 41) }).CategoryLabel);
        Assert.Equal("Improve wording", SuggestionCategoryLabels.For(SuggestionCategory.LocalRule, new string('x', 49)));
    }

    [Fact]
    public void Hunks_without_a_provider_are_categorised_from_their_text()
    {
        Assert.Equal(SuggestionCategory.Punctuation, SuggestionCategoryLabels.InferFromHunk("rain", "rain,"));
        Assert.Equal(SuggestionCategory.Capitalization, SuggestionCategoryLabels.InferFromHunk("monday", "Monday"));
        Assert.Equal(SuggestionCategory.Spelling, SuggestionCategoryLabels.InferFromHunk("teh", "the"));
        Assert.Equal(SuggestionCategory.Grammar, SuggestionCategoryLabels.InferFromHunk("has went", "have gone"));
        Assert.Equal(SuggestionCategory.Other, SuggestionCategoryLabels.InferFromHunk("a b c", "x y z"));
    }

    [Fact]
    public void Confidence_is_high_for_typos_and_low_for_style()
    {
        SuggestionConfidence Infer(SuggestionCategory category, string? rule = null) =>
            SuggestionConfidenceLabels.Infer(new CorrectionHunk { Category = category, RuleId = rule });

        Assert.Equal(SuggestionConfidence.Low, Infer(SuggestionCategory.Spelling, "writing_suggestion"));
        Assert.Equal(SuggestionConfidence.Low, Infer(SuggestionCategory.Clarity));
        Assert.Equal(SuggestionConfidence.High, Infer(SuggestionCategory.Capitalization));
        Assert.Equal(SuggestionConfidence.Medium, Infer(SuggestionCategory.LocalRule, "local"));
        Assert.Equal(SuggestionConfidence.Medium, Infer(SuggestionCategory.Punctuation));
        Assert.Equal(SuggestionConfidence.Low, Infer(SuggestionCategory.Other));
        Assert.Equal(SuggestionConfidence.Medium, Infer(SuggestionCategory.Other, "rule"));
        Assert.Equal("Likely typo", SuggestionConfidenceLabels.Chip(SuggestionConfidence.High));
    }

    [Fact]
    public void Only_hunks_clear_of_every_correctness_hunk_become_style_suggestions()
    {
        var grammar = new CorrectionHunk { StartPos = 2, OldText = "has", NewText = "have", Category = SuggestionCategory.Grammar };
        var overlapping = new CorrectionHunk { StartPos = 0, OldText = "I has", NewText = "I have", Category = SuggestionCategory.Grammar };
        var wordy = new CorrectionHunk { StartPos = 20, OldText = "in order to", NewText = "to" };
        var reworded = new CorrectionHunk { StartPos = 40, OldText = "big", NewText = "large" };

        WritingSuggestionAnnotator.MarkStyleOnlyHunks(new[] { overlapping, wordy, reworded }, new[] { grammar });

        Assert.Equal(SuggestionCategory.Grammar, overlapping.Category);
        Assert.Equal((SuggestionCategory.Clarity, "Make concise", "writing_suggestion", SuggestionConfidence.Low),
            (wordy.Category, wordy.CategoryLabel, wordy.RuleId, wordy.Confidence));
        Assert.Equal("Improve clarity", reworded.ShortMessage);
    }
}
