using System.Text.Json;

namespace AutoCorrect.Core.Autocorrect;

/// <summary>Imports many typo, replacement rows from JSON (array or <c>{"pairs":[...]}</c>), TSV, CSV, or TXT.</summary>
public static class WordListImporter
{
    public sealed record Result(int Added, int Updated, int Skipped, int TotalParsed, string Summary);

    public static Result ImportInto(
        AutocorrectEngine engine,
        string filePath,
        LearnContributionStore? contribution = null)
    {
        if (!File.Exists(filePath))
        {
            return new Result(0, 0, 0, 0, "File not found.");
        }

        var text = File.ReadAllText(filePath);
        var pairs = Parse(filePath, text);
        var added = 0;
        var updated = 0;
        var skipped = 0;
        foreach (var (typo, fix) in pairs)
        {
            var wasInStore = engine.Learned.ContainsTrigger(typo);
            if (!engine.AddCustomPair(typo, fix, out _))
            {
                skipped++;
                continue;
            }

            if (wasInStore)
            {
                updated++;
            }
            else
            {
                added++;
            }

            try
            {
                contribution?.RecordAccepted(typo, fix);
            }
            catch
            {
                /* optional */
            }
        }

        var summary =
            $"Imported {added + updated} of {pairs.Count} pairs " +
            $"({added} new, {updated} updated, {skipped} skipped).";
        return new Result(added, updated, skipped, pairs.Count, summary);
    }

    public static List<(string Typo, string Fix)> Parse(string filePath, string text)
    {
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        if (ext == ".json")
        {
            return ParseJson(text);
        }

        return ParseLines(text, csv: ext == ".csv");
    }

    private static List<(string, string)> ParseJson(string text)
    {
        var list = new List<(string, string)>();
        using var doc = JsonDocument.Parse(text);
        var root = doc.RootElement;
        if (root.ValueKind == JsonValueKind.Array)
        {
            foreach (var el in root.EnumerateArray())
            {
                TryAddJsonObject(el, list);
            }

            return Dedup(list);
        }

        if (root.ValueKind == JsonValueKind.Object)
        {
            if (root.TryGetProperty("pairs", out var pairs) && pairs.ValueKind == JsonValueKind.Array)
            {
                foreach (var el in pairs.EnumerateArray())
                {
                    TryAddJsonObject(el, list);
                }

                return Dedup(list);
            }

            foreach (var p in root.EnumerateObject())
            {
                if (p.Value.ValueKind == JsonValueKind.String)
                {
                    Add(list, p.Name, p.Value.GetString());
                }
            }
        }

        return Dedup(list);
    }

    private static void TryAddJsonObject(JsonElement el, List<(string, string)> list)
    {
        if (el.ValueKind != JsonValueKind.Object) return;
        string? t = null;
        string? f = null;
        if (el.TryGetProperty("trigger", out var tr))
        {
            t = tr.GetString();
        }
        else if (el.TryGetProperty("typo", out var no))
        {
            t = no.GetString();
        }
        else if (el.TryGetProperty("from", out var fr))
        {
            t = fr.GetString();
        }

        if (el.TryGetProperty("replacement", out var rp))
        {
            f = rp.GetString();
        }
        else if (el.TryGetProperty("fix", out var fi))
        {
            f = fi.GetString();
        }
        else if (el.TryGetProperty("to", out var to))
        {
            f = to.GetString();
        }

        Add(list, t, f);
    }

    /// <param name="csv">When true, the first <c>,</c> is the split point (typo,fix), falling back to a tab.</param>
    private static List<(string, string)> ParseLines(string text, bool csv)
    {
        var list = new List<(string, string)>();
        foreach (var raw in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#') || line.StartsWith(';'))
            {
                continue;
            }

            if (CuratedStore.TryParseLine(line, out var a, out var b))
            {
                Add(list, a, b);
                continue;
            }

            var sep = csv ? ',' : '\t';
            var idx = line.IndexOf(sep);
            if (idx <= 0 && csv)
            {
                idx = line.IndexOf('\t');
            }

            if (idx <= 0 && !csv)
            {
                idx = line.IndexOf(',');
            }

            if (idx > 0)
            {
                Add(list, line[..idx].Trim().Trim('"'), line[(idx + 1)..].Trim().Trim('"'));
            }
        }

        return Dedup(list);
    }

    private static void Add(List<(string, string)> list, string? trig, string? repl)
    {
        if (string.IsNullOrWhiteSpace(trig) || string.IsNullOrWhiteSpace(repl)) return;
        list.Add((trig.Trim().ToLowerInvariant(), repl.Trim().ToLowerInvariant()));
    }

    private static List<(string, string)> Dedup(List<(string, string)> list)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (k, v) in list)
        {
            if (k.Length == 0 || v.Length == 0 || k == v)
            {
                continue;
            }

            if (k.Any(char.IsWhiteSpace) || v.Any(char.IsWhiteSpace))
            {
                continue;
            }

            d[k] = v;
        }

        return d.Select(kv => (kv.Key, kv.Value)).ToList();
    }
}
