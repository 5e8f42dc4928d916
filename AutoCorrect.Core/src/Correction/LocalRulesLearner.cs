using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AutoCorrect.Core.Correction;

// Offline learning of local rules from before/after user edits.
public static class LocalRulesLearner {
    private const int MaxPhraseWords = 6;
    private const int MaxPhraseChars = 80;

    // Derives at most one short correction phrase from before/after, or empty if too broad or unsafe.
    public static IReadOnlyList<(string Find, string Replace)> ExtractPairs(string before, string after) {
        if (string.IsNullOrEmpty(before) || string.IsNullOrEmpty(after) ||
            string.Equals(before, after, StringComparison.Ordinal)) {
            return Array.Empty<(string, string)>();
        }

        var pairs = new List<(string Find, string Replace)>();
        List<string> oldWords = SplitWords(before);
        List<string> newWords = SplitWords(after);

        if (oldWords.Count == 0 || newWords.Count == 0) {
            return pairs;
        }

        int prefix = 0;
        while (prefix < oldWords.Count &&
               prefix < newWords.Count &&
               string.Equals(oldWords[prefix], newWords[prefix], StringComparison.Ordinal)) {
            prefix++;
        }

        int oldEnd = oldWords.Count - 1;
        int newEnd = newWords.Count - 1;
        while (oldEnd >= prefix && newEnd >= prefix &&
               string.Equals(oldWords[oldEnd], newWords[newEnd], StringComparison.Ordinal)) {
            oldEnd--;
            newEnd--;
        }

        if (oldEnd < prefix && newEnd < prefix) {
            return pairs;
        }

        List<string> oldSpan = oldWords.Skip(prefix).Take(oldEnd - prefix + 1).ToList();
        List<string> newSpan = newWords.Skip(prefix).Take(newEnd - prefix + 1).ToList();

        if (oldSpan.Count == 0 || oldSpan.Count > MaxPhraseWords || newSpan.Count > MaxPhraseWords) {
            return pairs;
        }

        string find = string.Join(' ', oldSpan);
        string replace = string.Join(' ', newSpan);

        if (find.Length > MaxPhraseChars || find.Length == 0 || replace.Length == 0 || replace.Length > MaxPhraseChars) {
            return pairs;
        }

        if (string.Equals(find, replace, StringComparison.OrdinalIgnoreCase)) {
            return pairs;
        }

        pairs.Add((find, replace));
        return pairs;
    }

    // Appends deduplicated find→replace lines to the rules file.
    public static int AppendPairs(string rulesPath, IEnumerable<(string Find, string Replace)> pairs) {
        int added = 0;
        var fileFinds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (File.Exists(rulesPath)) {
            foreach (string raw in File.ReadLines(rulesPath)) {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#') || line.StartsWith(';')) {
                    continue;
                }
                int tab = line.IndexOf('\t');
                if (tab <= 0) {
                    continue;
                }
                fileFinds.Add(line[..tab].Trim());
            }
        }

        var lines = new List<string>();

        foreach ((string find, string replace) in pairs) {
            string normalizedFind = find.Trim();
            string normalizedReplace = replace.Trim();
            if (normalizedFind.Length == 0 || fileFinds.Contains(normalizedFind)) {
                continue;
            }

            fileFinds.Add(normalizedFind);
            lines.Add(normalizedFind + "\t" + normalizedReplace);
            added++;
        }

        if (lines.Count == 0) {
            return 0;
        }

        string? directory = Path.GetDirectoryName(rulesPath);
        if (!string.IsNullOrEmpty(directory)) {
            Directory.CreateDirectory(directory);
        }
        File.AppendAllLines(rulesPath, lines);
        return added;
    }

    // Removes the most recently appended matching pair line, if present. Returns true when a line was removed.
    public static bool RemoveLastPair(string rulesPath, string find, string replace) {
        if (!File.Exists(rulesPath)) {
            return false;
        }

        List<string> lines = File.ReadAllLines(rulesPath).ToList();
        string target = find.Trim() + "\t" + replace.Trim();

        for (int i = lines.Count - 1; i >= 0; i--) {
            if (string.Equals(lines[i].Trim(), target, StringComparison.OrdinalIgnoreCase)) {
                lines.RemoveAt(i);
                File.WriteAllLines(rulesPath, lines);
                return true;
            }
        }

        return false;
    }

    private static List<string> SplitWords(string text) {
        return text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }
}
