using System.Text.Json;

namespace AutoCorrect.Core.Autocorrect;

public sealed class LearnedStore
{
    private readonly object _gate = new();
    private readonly Dictionary<string, string> _map = new(StringComparer.OrdinalIgnoreCase);
    private string? _path;

    public int Count
    {
        get { lock (_gate) return _map.Count; }
    }

    public string? Path
    {
        get { lock (_gate) return _path; }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _map.Clear();
            _path = null;
        }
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
                var json = File.ReadAllText(path);
                var file = JsonSerializer.Deserialize<LearnedFile>(json, JsonOptions);
                if (file?.Pairs == null)
                {
                    return;
                }

                foreach (var pair in file.Pairs)
                {
                    if (string.IsNullOrWhiteSpace(pair.Trigger) ||
                        string.IsNullOrWhiteSpace(pair.Replacement))
                    {
                        continue;
                    }

                    var trigger = pair.Trigger.Trim().ToLowerInvariant();
                    var replacement = pair.Replacement.Trim().ToLowerInvariant();
                    if (trigger.Length > 0 && replacement.Length > 0 &&
                        !string.Equals(trigger, replacement, StringComparison.Ordinal))
                    {
                        _map[trigger] = replacement;
                    }
                }
            }
            catch
            {
                _map.Clear();
                try { File.Copy(path, path + ".corrupt", overwrite: true); } catch { } // keep the unreadable file: the next save overwrites it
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

    public bool ContainsTrigger(string trigger)
    {
        lock (_gate)
        {
            return _map.ContainsKey(trigger.Trim());
        }
    }

    public IReadOnlyList<(string Trigger, string Replacement)> Snapshot()
    {
        lock (_gate)
        {
            return _map
                .OrderBy(kv => kv.Key)
                .Select(kv => (kv.Key, kv.Value))
                .ToList();
        }
    }

    public void Upsert(string trigger, string replacement)
    {
        lock (_gate)
        {
            var t = trigger.Trim().ToLowerInvariant();
            var r = replacement.Trim().ToLowerInvariant();
            if (t.Length == 0 || r.Length == 0 || t == r)
            {
                return;
            }

            _map[t] = r;
            Save_NoLock();
        }
    }

    public bool Remove(string trigger)
    {
        lock (_gate)
        {
            var t = trigger.Trim().ToLowerInvariant();
            if (!_map.Remove(t))
            {
                return false;
            }

            Save_NoLock();
            return true;
        }
    }

    public (string Trigger, string Replacement)? RemoveLast()
    {
        lock (_gate)
        {
            if (_map.Count == 0)
            {
                return null;
            }

            var key = _map.Keys.OrderBy(k => k).Last();
            var value = _map[key];
            _map.Remove(key);
            Save_NoLock();
            return (key, value);
        }
    }

    private void Save_NoLock()
    {
        if (_path == null)
        {
            _path = DataPaths.FindOrCreateAutoLearnedPath();
        }

        var dir = System.IO.Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var file = new LearnedFile
        {
            Pairs = _map
                .OrderBy(kv => kv.Key)
                .Select(kv => new LearnedPair { Trigger = kv.Key, Replacement = kv.Value })
                .ToList(),
        };
        File.WriteAllText(_path, JsonSerializer.Serialize(file, JsonOptions));
    }

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private sealed class LearnedFile
    {
        public List<LearnedPair> Pairs { get; set; } = new();
    }

    private sealed class LearnedPair
    {
        public string Trigger { get; set; } = "";
        public string Replacement { get; set; } = "";
    }
}
