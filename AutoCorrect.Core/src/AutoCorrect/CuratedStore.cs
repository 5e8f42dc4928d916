namespace AutoCorrect.Core.Autocorrect;

/// <summary>
/// Built-in typo → fix list, one <c>typo->fix</c> per line (case-insensitive triggers).
/// </summary>
public sealed class CuratedStore
{
    private readonly object _gate = new();
    private readonly Dictionary<string, string> _map = new(StringComparer.OrdinalIgnoreCase);

    public int Count
    {
        get { lock (_gate) return _map.Count; }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _map.Clear();
        }
    }

    /// <summary>Reads <c>typo->fix</c> lines; blank lines and <c>#</c> or <c>;</c> comments are skipped.</summary>
    public void LoadFromFile(string path)
    {
        lock (_gate)
        {
            _map.Clear();
            foreach (var raw in File.ReadLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#') || line.StartsWith(';'))
                {
                    continue;
                }

                if (TryParseLine(line, out var typo, out var fix))
                {
                    _map[typo] = fix;
                }
            }
        }
    }

    public bool TryGet(string trigger, out string replacement)
    {
        lock (_gate)
        {
            return _map.TryGetValue(trigger.Trim(), out replacement!);
        }
    }

    /// <summary>Splits <c>typo->fix</c>; false when the arrow is missing or a side is empty.</summary>
    public static bool TryParseLine(string line, out string typo, out string fix)
    {
        typo = "";
        fix = "";
        var arrow = line.IndexOf("->", StringComparison.Ordinal);
        if (arrow < 0)
        {
            return false;
        }

        typo = line[..arrow].Trim();
        fix = line[(arrow + 2)..].Trim();
        return typo.Length > 0 && fix.Length > 0;
    }
}
