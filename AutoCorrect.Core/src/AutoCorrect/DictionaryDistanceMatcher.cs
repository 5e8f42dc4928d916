namespace AutoCorrect.Core.Autocorrect;

/// <summary>
/// Known-word set from a <c>word,count</c> list; proposes the one known word a single edit away.
/// </summary>
public sealed class DictionaryDistanceMatcher
{
    private readonly object _gate = new();
    private readonly HashSet<string> _words = new(StringComparer.OrdinalIgnoreCase);

    public int Count
    {
        get { lock (_gate) return _words.Count; }
    }

    public bool Loaded { get; private set; }

    public void Clear()
    {
        lock (_gate)
        {
            _words.Clear();
            Loaded = false;
        }
    }

    /// <summary>Reads the first column of a <c>word,count</c> CSV; a <c>word</c> header is skipped.</summary>
    public void LoadFromFile(string path)
    {
        lock (_gate)
        {
            _words.Clear();
            var first = true;
            foreach (var raw in File.ReadLines(path))
            {
                var comma = raw.IndexOf(',');
                var word = (comma >= 0 ? raw[..comma] : raw).Trim();
                var header = first && word.Equals("word", StringComparison.OrdinalIgnoreCase);
                first = false;
                if (word.Length > 0 && !header)
                {
                    _words.Add(word.ToLowerInvariant());
                }
            }

            Loaded = true;
        }
    }

    public bool Contains(string word)
    {
        lock (_gate)
        {
            return _words.Contains(word.Trim());
        }
    }

    /// <summary>
    /// Null for a known word; else the only known word one deletion, insertion, neighbour swap or
    /// adjacent-key substitution away; null when there is none or more than one.
    /// </summary>
    public string? TryUniqueOneEdit(string word)
    {
        lock (_gate)
        {
            var w = word.Trim().ToLowerInvariant();
            if (w.Length == 0 || _words.Contains(w))
            {
                return null;
            }

            var found = new HashSet<string>(StringComparer.Ordinal);
            void Try(string candidate)
            {
                if (_words.Contains(candidate))
                {
                    found.Add(candidate);
                }
            }

            for (var i = 0; i < w.Length; i++)
            {
                Try(w.Remove(i, 1));
                if (i + 1 < w.Length)
                {
                    Try(w[..i] + w[i + 1] + w[i] + w[(i + 2)..]);
                }
            }

            for (var i = 0; i <= w.Length; i++)
            {
                for (var c = 'a'; c <= 'z'; c++)
                {
                    Try(w.Insert(i, c.ToString()));
                    if (i < w.Length && c != w[i])
                    {
                        var substituted = w[..i] + c + w[(i + 1)..];
                        if (KeyboardProximity.IsSingleAdjacentSubstitution(w, substituted))
                        {
                            Try(substituted);
                        }
                    }
                }
            }

            return found.Count == 1 ? found.First() : null;
        }
    }
}
