using System;

namespace AutoCorrect.Core.Autocorrect;

public sealed class ResolvedAppAutocorrect
{
    public bool AutocorrectEnabled { get; init; }
    public bool FixEnabled { get; init; } = true;
    public string Strictness { get; init; } = "balanced";
    public bool IsStrict => !string.Equals(Strictness, "balanced", StringComparison.OrdinalIgnoreCase);
    public bool UseCurated { get; init; }
    public bool UseImportedLibrary { get; init; }
    public bool UseDictionaryDistance { get; init; }
    public bool UseLearned { get; init; }
    public Settings.AppProfile Profile { get; init; }
}
