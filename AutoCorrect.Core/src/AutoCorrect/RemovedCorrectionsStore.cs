using System.Text.Json;

namespace AutoCorrect.Core.Autocorrect;

/// <summary>
/// Entries removed from the default corrections and imported libraries.
/// Loaded at startup; effective rules are filtered so colliding triggers are ignored.
/// </summary>
public sealed class RemovedCorrectionsStore
{
    private readonly object _gate = new();
    private readonly Dictionary<string, RemovedCorrection> _map = new(StringComparer.OrdinalIgnoreCase);
    private string? _path;
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    public int Count
    {
        get { lock (_gate) return _map.Count; }
    }

    public string? Path
    {
        get { lock (_gate) return _path; }
    }

    public void LoadFromFile(string path)
    {
        lock (_gate)
        {
            _map.Clear();
            _path = path;
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                var list = JsonSerializer.Deserialize<List<RemovedCorrection>>(File.ReadAllText(path), JsonOptions);
                if (list == null)
                {
                    return;
                }

                foreach (var row in list)
                {
                    if (string.IsNullOrWhiteSpace(row.Trigger))
                    {
                        continue;
                    }

                    var key = row.Trigger.Trim().ToLowerInvariant();
                    row.Trigger = key;
                    row.Replacement = (row.Replacement ?? "").Trim().ToLowerInvariant();
                    row.Source ??= "unknown";
                    _map[key] = row;
                }
            }
            catch
            {
                _map.Clear();
                try { File.Copy(path, path + ".corrupt", overwrite: true); } catch { } // keep the unreadable file: the next save overwrites it
            }
        }
    }

    public bool Contains(string trigger)
    {
        lock (_gate)
        {
            return !string.IsNullOrWhiteSpace(trigger) && _map.ContainsKey(trigger.Trim());
        }
    }

    public IReadOnlyList<RemovedCorrection> Snapshot()
    {
        lock (_gate)
        {
            return _map.Values.OrderBy(v => v.Trigger).Select(Clone).ToList();
        }
    }

    public void Add(string trigger, string replacement, string source)
    {
        lock (_gate)
        {
            var key = trigger.Trim().ToLowerInvariant();
            if (key.Length == 0)
            {
                return;
            }

            _map[key] = new RemovedCorrection
            {
                Trigger = key,
                Replacement = (replacement ?? "").Trim().ToLowerInvariant(),
                Source = string.IsNullOrWhiteSpace(source) ? "unknown" : source.Trim().ToLowerInvariant(),
                RemovedAt = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            };
            Save_NoLock();
        }
    }

    public RemovedCorrection? Remove(string trigger)
    {
        lock (_gate)
        {
            var key = trigger.Trim().ToLowerInvariant();
            if (!_map.Remove(key, out var row))
            {
                return null;
            }

            Save_NoLock();
            return row;
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _map.Clear();
            Save_NoLock();
        }
    }

    private void Save_NoLock()
    {
        if (_path == null)
        {
            _path = DataPaths.FindOrCreateRemovedCorrectionsPath();
        }

        var dir = System.IO.Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var list = _map.Values.OrderBy(v => v.Trigger).ToList();
        File.WriteAllText(_path, JsonSerializer.Serialize(list, JsonOptions));
    }

    private static RemovedCorrection Clone(RemovedCorrection r) => new()
    {
        Trigger = r.Trigger,
        Replacement = r.Replacement,
        Source = r.Source,
        RemovedAt = r.RemovedAt,
    };
}

public sealed class RemovedCorrection
{
    public string Trigger { get; set; } = "";

    public string Replacement { get; set; } = "";

    public string Source { get; set; } = "";

    public string RemovedAt { get; set; } = "";
}
