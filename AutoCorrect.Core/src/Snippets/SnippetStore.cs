using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace AutoCorrect.Core.Snippets;

public sealed class SnippetEntry
{
    public string Trigger { get; set; } = "";
    public string Expansion { get; set; } = "";
    public bool Enabled { get; set; } = true;
}

public sealed class SnippetFile
{
    public List<SnippetEntry> Snippets { get; set; } = new();
}

/// <summary>Trigger map: normalized trigger (e.g. ";sig") → expansion text.</summary>
public sealed partial class SnippetStore
{
    private readonly Dictionary<string, string> _map = new(StringComparer.OrdinalIgnoreCase);

    public string? Path { get; private set; }
    public int Count => _map.Count;
    public bool Loaded { get; private set; }

    public void Clear()
    {
        _map.Clear();
        Loaded = false;
        Path = null;
    }

    /// <summary>Loads the snippet file. A missing file is replaced by a sample library.</summary>
    public void LoadFromFile(string path)
    {
        Clear();
        Path = path;
        if (!File.Exists(path))
        {
            EnsureSampleFile(path);
            if (!File.Exists(path))
            {
                Loaded = true;
                return;
            }
        }

        Loaded = true;
        try
        {
            var doc = JsonSerializer.Deserialize<SnippetFile>(File.ReadAllText(path), JsonOptions) ?? new SnippetFile();
            foreach (var entry in doc.Snippets)
            {
                if (!entry.Enabled)
                    continue;
                var key = NormalizeTrigger(entry.Trigger);
                if (key is null || string.IsNullOrEmpty(entry.Expansion))
                    continue;
                _map.TryAdd(key, entry.Expansion);
            }
        }
        catch
        {
            _map.Clear();
        }
    }

    public bool TryGet(string typedTrigger, out string expansion)
    {
        expansion = "";
        var key = NormalizeTrigger(typedTrigger);
        return key is not null && _map.TryGetValue(key, out expansion!);
    }

    public static List<SnippetEntry> LoadEntries(string path)
    {
        if (!File.Exists(path))
        {
            EnsureSampleFile(path);
            if (!File.Exists(path))
                return new List<SnippetEntry>();
        }

        try
        {
            var doc = JsonSerializer.Deserialize<SnippetFile>(File.ReadAllText(path), JsonOptions) ?? new SnippetFile();
            return doc.Snippets ?? new List<SnippetEntry>();
        }
        catch
        {
            return new List<SnippetEntry>();
        }
    }

    public bool SaveEntries(string path, IEnumerable<SnippetEntry> entries, out string error)
    {
        error = "";
        try
        {
            var list = new List<SnippetEntry>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in entries)
            {
                var trigger = NormalizeTrigger(e.Trigger);
                if (trigger is null)
                {
                    error = "Triggers must look like ;sig (semicolon + letters/digits/underscore, max 32).";
                    return false;
                }

                if (string.IsNullOrEmpty(e.Expansion))
                {
                    error = "Snippet " + trigger + " needs an expansion.";
                    return false;
                }

                if (!seen.Add(trigger))
                {
                    error = "Duplicate trigger " + trigger + ".";
                    return false;
                }

                list.Add(new SnippetEntry
                {
                    Trigger = trigger,
                    Expansion = e.Expansion,
                    Enabled = e.Enabled
                });
            }

            var dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            var file = new SnippetFile { Snippets = list };
            File.WriteAllText(path, JsonSerializer.Serialize(file, JsonOptions));
            LoadFromFile(path);
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    public static string? NormalizeTrigger(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;
        var t = raw.Trim();
        if (!t.StartsWith(';'))
            t = ";" + t;
        if (!TriggerRegex().IsMatch(t))
            return null;
        return t.ToLowerInvariant();
    }

    private static void EnsureSampleFile(string path)
    {
        try
        {
            var dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            var sample = new SnippetFile
            {
                Snippets =
                {
                    new SnippetEntry { Trigger = ";sig", Expansion = "Best regards,\nYour Name" },
                    new SnippetEntry { Trigger = ";addr", Expansion = "123 Main St" }
                }
            };
            File.WriteAllText(path, JsonSerializer.Serialize(sample, JsonOptions));
        }
        catch
        {
            // non-fatal
        }
    }

    [GeneratedRegex(@"^;[A-Za-z0-9_]{1,32}$", RegexOptions.CultureInvariant)]
    private static partial Regex TriggerRegex();

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };
}
