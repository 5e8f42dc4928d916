namespace AutoCorrect.Core.Autocorrect;

/// <summary>
/// QWERTY adjacency for 1-char typo correction.
/// </summary>
public static class KeyboardProximity
{
    private static readonly Dictionary<char, string> Adjacent = Build();

    private static Dictionary<char, string> Build()
    {
        string[] rows = { "qwertyuiop", "asdfghjkl", "zxcvbnm" };
        var map = new Dictionary<char, HashSet<char>>();

        void Touch(char a, char b)
        {
            if (!map.TryGetValue(a, out var set))
            {
                map[a] = set = new HashSet<char>();
            }

            set.Add(b);
        }

        for (var r = 0; r < rows.Length; r++)
        {
            var keys = rows[r];
            for (var i = 0; i < keys.Length; i++)
            {
                var c = keys[i];
                if (i > 0)
                {
                    Touch(c, keys[i - 1]);
                }

                if (i + 1 < keys.Length)
                {
                    Touch(c, keys[i + 1]);
                }

                if (r > 0)
                {
                    var up = rows[r - 1];
                    var col = Math.Min(i, up.Length - 1);
                    Touch(c, up[col]);
                    if (col + 1 < up.Length)
                    {
                        Touch(c, up[col + 1]);
                    }

                    if (col > 0)
                    {
                        Touch(c, up[col - 1]);
                    }
                }

                if (r + 1 < rows.Length)
                {
                    var down = rows[r + 1];
                    var col = Math.Min(i, down.Length - 1);
                    Touch(c, down[col]);
                    if (col + 1 < down.Length)
                    {
                        Touch(c, down[col + 1]);
                    }

                    if (col > 0)
                    {
                        Touch(c, down[col - 1]);
                    }
                }
            }
        }

        // Common double-touch / skip typos
        foreach (var (a, b) in new[]
                 {
                     ('e', 'd'), ('d', 'e'),
                     ('w', 's'), ('s', 'w'),
                     ('r', 'f'), ('f', 'r'),
                     ('t', 'g'), ('g', 't'),
                     ('y', 'h'), ('h', 'y'),
                     ('u', 'j'), ('j', 'u'),
                     ('i', 'k'), ('k', 'i'),
                     ('o', 'l'), ('l', 'o'),
                 })
        {
            Touch(a, b);
        }

        return map.ToDictionary(kv => kv.Key, kv => new string(kv.Value.OrderBy(c => c).ToArray()));
    }

    public static bool AreAdjacent(char a, char b)
    {
        a = char.ToLowerInvariant(a);
        b = char.ToLowerInvariant(b);
        if (a == b)
        {
            return true;
        }

        if (!char.IsAsciiLetter(a) || !char.IsAsciiLetter(b))
        {
            return false;
        }

        return Adjacent.TryGetValue(a, out var allowed) && allowed.Contains(b);
    }

    /// <summary>True when typed→candidate differs in exactly one letter and that letter is adjacent.</summary>
    public static bool IsSingleAdjacentSubstitution(string typed, string candidate)
    {
        if (typed.Length != candidate.Length || typed.Length == 0)
        {
            return false;
        }

        var diff = 0;
        var adjacentDiff = false;
        for (var i = 0; i < typed.Length; i++)
        {
            var tc = char.ToLowerInvariant(typed[i]);
            var cc = char.ToLowerInvariant(candidate[i]);
            if (tc == cc)
            {
                continue;
            }

            diff++;
            if (diff > 1)
            {
                return false;
            }

            adjacentDiff = AreAdjacent(tc, cc);
        }

        return diff == 1 && adjacentDiff;
    }
}
