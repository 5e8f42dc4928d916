using System.Collections.Generic;

namespace AutoCorrect.Core.Correction;

// Result of a corrections call: the corrected text plus per-span matches.
public sealed record LanguageToolResult(
    string CorrectedText,
    IReadOnlyList<LanguageToolMatch> Matches,
    string? DetectedLanguageCode = null);
