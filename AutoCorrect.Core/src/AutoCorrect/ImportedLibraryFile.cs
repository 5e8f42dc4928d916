namespace AutoCorrect.Core.Autocorrect;

public sealed class ImportedLibraryFile
{
    public string? SourcePath { get; set; }

    public DateTimeOffset ImportedUtc { get; set; }

    /// <summary>Inline ::trigger::replacement entries only.</summary>
    public List<ImportedHotstringEntry> Entries { get; set; } = new();

    /// <summary>Nullifier entries; words matching them are never corrected.</summary>
    public List<ImportedNullifierEntry> Nullifiers { get; set; } = new();
}

public sealed class ImportedHotstringEntry
{
    public string Trigger { get; set; } = "";
    public string Replacement { get; set; } = "";
    public string Options { get; set; } = "";
    public bool Star { get; set; }
    public bool Question { get; set; }
    public bool CaseSensitive { get; set; }
}

public sealed class ImportedNullifierEntry
{
    public string Trigger { get; set; } = "";
    public bool Question { get; set; }
    public bool CaseSensitive { get; set; }
    public string Options { get; set; } = "";
}
