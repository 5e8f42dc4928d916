using System.Collections.Generic;

namespace AutoCorrect.Core.Autocorrect;

/// <summary>
/// In-memory trigger → replacement from imported .ahk (inline hotstrings).
/// </summary>
public sealed class ImportedHotstringStore
{
    private readonly Dictionary<string, ImportedHotstringEntry> _insensitive = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ImportedHotstringEntry> _sensitive = new(StringComparer.Ordinal);
    private readonly List<ImportedHotstringEntry> _suffixInsensitive = new();
    private readonly List<ImportedHotstringEntry> _suffixSensitive = new();
    private readonly Dictionary<char, List<ImportedHotstringEntry>> _suffixInsensitiveByLast = new();
    private readonly Dictionary<char, List<ImportedHotstringEntry>> _suffixSensitiveByLast = new();
    private readonly HashSet<string> _nullifiersInsensitive = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _nullifiersSensitive = new(StringComparer.Ordinal);
    private string? _path;

    public string? Path => _path;
    public int Count => _insensitive.Count + _sensitive.Count;
    public int NullifierCount => _nullifiersInsensitive.Count + _nullifiersSensitive.Count;
    public int SuffixRuleCount => _suffixInsensitive.Count + _suffixSensitive.Count;
    public bool Loaded { get; private set; }

    public void Clear()
    {
        _insensitive.Clear();
        _sensitive.Clear();
        _suffixInsensitive.Clear();
        _suffixSensitive.Clear();
        _suffixInsensitiveByLast.Clear();
        _suffixSensitiveByLast.Clear();
        _nullifiersInsensitive.Clear();
        _nullifiersSensitive.Clear();
        Loaded = false;
        _path = null;
    }

    public void Load(ImportedLibraryFile file, string? path = null)
    {
        Clear();
        _path = path;
        Loaded = true;
        foreach (var n in file.Nullifiers)
        {
            if (string.IsNullOrWhiteSpace(n.Trigger) || n.Trigger.Contains(' '))
            {
                continue;
            }

            if (n.CaseSensitive)
            {
                _nullifiersSensitive.Add(n.Trigger);
            }
            else
            {
                _nullifiersInsensitive.Add(n.Trigger);
            }
        }

        foreach (var h in file.Entries)
        {
            if (string.IsNullOrWhiteSpace(h.Trigger) ||
                string.IsNullOrWhiteSpace(h.Replacement) ||
                h.Trigger.Contains(' '))
            {
                continue;
            }

            if (h.CaseSensitive)
            {
                _sensitive.TryAdd(h.Trigger, h);
            }
            else
            {
                _insensitive.TryAdd(h.Trigger, h);
            }

            // Web/library suffix propagation (? and C? in .ahk) → word-tail rules when balancing is on.
            if (h.Question && h.Trigger.Length >= 2)
            {
                if (h.CaseSensitive)
                {
                    _suffixSensitive.Add(h);
                }
                else
                {
                    _suffixInsensitive.Add(h);
                }
            }
        }

        _suffixInsensitive.Sort((a, b) => b.Trigger.Length.CompareTo(a.Trigger.Length));
        _suffixSensitive.Sort((a, b) => b.Trigger.Length.CompareTo(a.Trigger.Length));
        IndexSuffixByLast(_suffixInsensitive, _suffixInsensitiveByLast, caseSensitive: false);
        IndexSuffixByLast(_suffixSensitive, _suffixSensitiveByLast, caseSensitive: true);
    }

    private static void IndexSuffixByLast(
        List<ImportedHotstringEntry> rules,
        Dictionary<char, List<ImportedHotstringEntry>> index,
        bool caseSensitive)
    {
        foreach (var rule in rules)
        {
            if (rule.Trigger.Length == 0)
            {
                continue;
            }

            var last = rule.Trigger[^1];
            if (!caseSensitive)
            {
                last = char.ToLowerInvariant(last);
            }

            if (!index.TryGetValue(last, out var bucket))
            {
                bucket = new List<ImportedHotstringEntry>();
                index[last] = bucket;
            }

            bucket.Add(rule);
        }
    }

    public bool TryMatch(string word, bool balanced, out string replacement) =>
        TryMatch(word, balanced, balanced, null, out replacement);

    public bool TryMatch(
        string word,
        bool balanced,
        bool allowSuffix,
        Func<string, bool>? isKnownWord,
        out string replacement)
    {
        replacement = "";
        if (string.IsNullOrEmpty(word))
        {
            return false;
        }

        if (IsNullified(word))
        {
            return false;
        }

        if (_sensitive.TryGetValue(word, out var se) && AllowExact(se, balanced) &&
            !string.Equals(word, se.Replacement, StringComparison.Ordinal))
        {
            replacement = se.Replacement;
            return true;
        }

        if (_insensitive.TryGetValue(word, out var ie) && AllowExact(ie, balanced) &&
            !string.Equals(word, ie.Replacement, StringComparison.OrdinalIgnoreCase))
        {
            replacement = ie.Replacement;
            return true;
        }

        if (!allowSuffix || !balanced)
        {
            return false;
        }

        // Valid English words are never suffix-expanded (e.g. "approximates" ends with "ates").
        if (isKnownWord != null && isKnownWord(word))
        {
            return false;
        }

        if (TrySuffixIndexed(_suffixSensitiveByLast, word, caseSensitive: true, out replacement))
        {
            return true;
        }

        if (TrySuffixIndexed(_suffixInsensitiveByLast, word, caseSensitive: false, out replacement))
        {
            return true;
        }

        return false;
    }

    public bool IsNullified(string word)
    {
        if (string.IsNullOrEmpty(word))
        {
            return false;
        }

        return _nullifiersSensitive.Contains(word) || _nullifiersInsensitive.Contains(word);
    }

    private static bool TrySuffixIndexed(
        Dictionary<char, List<ImportedHotstringEntry>> index,
        string word,
        bool caseSensitive,
        out string replacement)
    {
        replacement = "";
        if (word.Length == 0)
        {
            return false;
        }

        var last = caseSensitive ? word[^1] : char.ToLowerInvariant(word[^1]);
        if (!index.TryGetValue(last, out var bucket))
        {
            return false;
        }

        var cmp = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        foreach (var rule in bucket)
        {
            var trig = rule.Trigger;
            if (word.Length <= trig.Length || !word.EndsWith(trig, cmp))
            {
                continue;
            }

            if (string.Equals(trig, rule.Replacement, cmp))
            {
                continue;
            }

            var k = word.Length - trig.Length;
            var head = word[..k];
            var tail = ApplySuffixCase(word[k..], trig, rule.Replacement);
            var cand = head + tail;
            if (!string.Equals(word, cand, StringComparison.Ordinal))
            {
                replacement = cand;
                return true;
            }
        }

        return false;
    }

    private static string ApplySuffixCase(string typedSuffix, string trigger, string replacement) =>
        AutocorrectMatch.PreserveCase(typedSuffix, replacement);

    private static bool AllowExact(ImportedHotstringEntry e, bool balanced) => balanced || !e.Question;

    public IReadOnlyList<(string Trigger, string Replacement)> SnapshotExact()
    {
        var list = new List<(string, string)>(_insensitive.Count + _sensitive.Count);
        foreach (var kv in _insensitive)
        {
            list.Add((kv.Key, kv.Value.Replacement));
        }

        foreach (var kv in _sensitive)
        {
            list.Add((kv.Key, kv.Value.Replacement));
        }

        return list;
    }
}
