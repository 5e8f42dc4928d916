using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace AutoCorrect.Core.Autocorrect;

/// <summary>Imports AHK v2 hotstrings from the AHK hotstring library.</summary>
public static partial class AhkHotstringImporter
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>Parse `:opts:trigger::replacement` lines (incl. quoted replacements).</summary>
    [GeneratedRegex(@"^:(?<opts>[^:]*):(?<trig>.+?)::(?:f\(\s*""(?<frep>(?:\\.|[^""\\])*)""\s*\)|(?<rep>.*?)(?:\s+;.*)?$)?", RegexOptions.CultureInvariant)]
    private static partial Regex HotstringLine();

    public static ImportedLibraryFile ParseFile(string ahkPath)
    {
        var imported = new ImportedLibraryFile
        {
            SourcePath = ahkPath,
            ImportedUtc = DateTimeOffset.UtcNow
        };
        if (!File.Exists(ahkPath)) return imported;

        var seenCorrection = new HashSet<string>(StringComparer.Ordinal);
        var seenNullifier = new HashSet<string>(StringComparer.Ordinal);

        foreach (var rawLine in File.ReadLines(ahkPath))
        {
            var line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith(';') || line.StartsWith('#')) continue;
            if (!line.StartsWith(':')) continue;

            var match = HotstringLine().Match(line);
            if (!match.Success) continue;

            var opts = match.Groups["opts"].Value;
            var trigger = UnescapeAhk(match.Groups["trig"].Value.Trim());
            if (trigger.Length == 0) continue;
            if (trigger.Contains(' ') || trigger.Contains('\t')) continue;
            if (trigger.Contains("Ign0re", StringComparison.OrdinalIgnoreCase)) continue;
            if (trigger.StartsWith(';')) continue;

            string replacement;
            if (match.Groups["frep"].Success && match.Groups["frep"].Length > 0)
            {
                replacement = UnescapeQuoted(match.Groups["frep"].Value);
            }
            else if (match.Groups["rep"].Success)
            {
                replacement = UnescapeAhk(match.Groups["rep"].Value.Trim());
            }
            else
            {
                replacement = "";
            }

            bool star = opts.Contains('*');
            bool question = opts.Contains('?');
            bool caseSensitive = opts.Contains('C');
            var key = (caseSensitive ? "C:" : "i:") + trigger;

            if (replacement.Length == 0)
            {
                if (!seenNullifier.Add(key)) continue;
                imported.Nullifiers.Add(new ImportedNullifierEntry
                {
                    Trigger = trigger,
                    Options = opts,
                    Question = question,
                    CaseSensitive = caseSensitive
                });
                continue;
            }

            if (replacement.Contains('\n') || replacement.Contains('\r')) continue;
            if (!seenCorrection.Add(key)) continue;

            imported.Entries.Add(new ImportedHotstringEntry
            {
                Trigger = trigger,
                Replacement = replacement,
                Options = opts,
                Star = star,
                Question = question,
                CaseSensitive = caseSensitive
            });
        }

        return imported;
    }

    public static ImportedLibraryFile EnsureImported(bool force = false, string? importedFileName = null)
    {
        var libraryPath = DataPaths.FindAhkHotstringsLibrary();
        var jsonPath = DataPaths.FindOrCreateAutocorrectImportedPath(importedFileName);

        if (!force && File.Exists(jsonPath))
        {
            try
            {
                var cached = JsonSerializer.Deserialize<ImportedLibraryFile>(File.ReadAllText(jsonPath), JsonOptions);
                var hasEntries = cached?.Entries is { Count: > 0 };
                var falseyAvailable = cached is not null;
                // Re-import if nullifiers are missing (older cache from before falseys were wired).
                var needsFalseysMigration = cached?.Nullifiers is null || cached.Nullifiers.Count == 0;
                if (hasEntries && falseyAvailable)
                {
                    if (libraryPath is not null && File.Exists(libraryPath))
                    {
                        var libTime = File.GetLastWriteTimeUtc(libraryPath);
                        var jsonTime = File.GetLastWriteTimeUtc(jsonPath);
                        if (jsonTime >= libTime && !needsFalseysMigration) return cached!;
                    }
                    else
                    {
                        return cached!;
                    }
                }
            }
            catch
            {
                // re-import below
            }
        }

        if (libraryPath is null || !File.Exists(libraryPath))
        {
            if (!File.Exists(jsonPath)) return new ImportedLibraryFile();
            return JsonSerializer.Deserialize<ImportedLibraryFile>(File.ReadAllText(jsonPath), JsonOptions)
                   ?? new ImportedLibraryFile();
        }

        var imported = ParseFile(libraryPath);
        Save(imported, jsonPath);
        return imported;
    }

    public static void Save(ImportedLibraryFile file, string? jsonPath = null)
    {
        jsonPath ??= DataPaths.FindOrCreateAutocorrectImportedPath();
        var dir = Path.GetDirectoryName(jsonPath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        File.WriteAllText(jsonPath, JsonSerializer.Serialize(file, JsonOptions));
    }

    // AHK escape char is backtick (`). Map `n, `r, `t to newline, return, tab, and `X → X.
    private static string UnescapeAhk(string s)
    {
        if (!s.Contains('`')) return s;
        var sb = new System.Text.StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char ch = s[i];
            if (ch == '`' && i + 1 < s.Length)
            {
                char next = s[++i];
                sb.Append(next switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => next });
            }
            else sb.Append(ch);
        }
        return sb.ToString();
    }

    private static string UnescapeQuoted(string s)
    {
        return s.Replace("\\\"", "\"", StringComparison.Ordinal)
                .Replace("\\\\", "\\", StringComparison.Ordinal);
    }
}
