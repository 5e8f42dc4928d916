using System.Collections.Generic;

namespace AutoCorrect.Core.Correction;

// Result of a cleanup pass: the input, the corrected text and the per-span hunks between them.
public sealed record CorrectionResult(
    string Input,
    string CorrectedText,
    List<CorrectionHunk> Hunks);
