using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AutoCorrect.Core.Correction;

// Represents a single find/replace pair loaded from the rules file.
public sealed class LocalRule {
    public required string Find { get; init; }
    public required string Replace { get; init; }
}

// Applies an ordered set of user-managed fixes to text,
// preserving only the first character's capitalization of each match.
// Later rules see earlier rules' output, and matching is case-insensitive.
public sealed class LocalRulesEngine {
    public IReadOnlyList<LocalRule> Rules => _rules;
    public bool Loaded { get; private set; }

    // Clears all loaded rules.
    public void Clear() {
        _rules.Clear();
        Loaded = false;
    }

    // Reads tab-separated find\treplace lines from path.
    // Lines prefixed with ';' are treated as comments.
    // A missing file is treated as an empty ruleset (Loaded = true).
    public void LoadFromFile(string path) {
        _rules.Clear();
        Loaded = true;

        if (!File.Exists(path)) {
            return;
        }

        foreach (string raw in File.ReadLines(path)) {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith(';')) {
                continue;
            }

            int tab = line.IndexOf('\t');
            if (tab <= 0) {
                continue;
            }

            string find = line[..tab].Trim();
            string replace = line[(tab + 1)..].Trim();
            if (find.Length == 0 || replace.Length == 0) {
                continue;
            }

            _rules.Add(new LocalRule { Find = find, Replace = replace });
        }
    }

    public string Apply(string text) {
        string result = text;
        foreach (LocalRule rule in _rules) {
            result = ReplaceInsensitivePreserveCase(result, rule.Find, rule.Replace);
        }
        return result;
    }

    // Case-insensitive whole-word replace that uppercases the replacement's first character when the match starts uppercase.
    // Subsequent characters keep the replacement string's own casing.
    public static string ReplaceInsensitivePreserveCase(string text, string find, string repl) {
        if (find.Length == 0 || text.Length == 0) {
            return text;
        }

        var builder = new StringBuilder();
        string remainder = text;

        while (true) {
            int index = remainder.IndexOf(find, StringComparison.OrdinalIgnoreCase);
            if (index < 0) {
                builder.Append(remainder);
                break;
            }

            char before = index > 0 ? remainder[index - 1] : builder.Length > 0 ? builder[^1] : ' ';
            int after = index + find.Length;
            if ((char.IsLetterOrDigit(find[0]) && char.IsLetterOrDigit(before)) ||
                (char.IsLetterOrDigit(find[^1]) && after < remainder.Length && char.IsLetterOrDigit(remainder[after]))) {
                builder.Append(remainder.AsSpan(0, index + 1));
                remainder = remainder[(index + 1)..];
                continue;
            }

            builder.Append(remainder.AsSpan(0, index));
            ReadOnlySpan<char> matched = remainder.AsSpan(index, find.Length);

            string replacement = repl;
            if (matched.Length > 0 && char.IsUpper(matched[0]) && replacement.Length > 0) {
                char upper = char.ToUpperInvariant(replacement[0]);
                replacement = upper + replacement[1..];
            }

            builder.Append(replacement);
            remainder = remainder[(index + find.Length)..];
        }

        return builder.ToString();
    }

    private readonly List<LocalRule> _rules = new();
}
