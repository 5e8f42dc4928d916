namespace AutoCorrect.Core.Correction;

public interface ICorrectionPipeline
{
    Task<CorrectionResult> CorrectAsync(string input, CorrectionOptions? options = null, CancellationToken ct = default);
}
