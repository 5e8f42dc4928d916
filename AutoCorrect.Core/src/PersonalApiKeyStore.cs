namespace AutoCorrect.Core;

/// <summary>
/// Reads/writes <c>PersonalApiKey.ini</c> — INI format with a single <c>[OpenAI]</c> section
/// containing <c>ApiKey=</c> and optional <c>Model=</c>. The model is preserved as written;
/// callers decide their own defaults.
/// </summary>
public sealed record PersonalApiKeyCredentials(string? ApiKey, string? Model);

public static class PersonalApiKeyStore
{
    /// <summary>
    /// Returns credentials when the file has a real (non-placeholder) key or a model.
    /// Returns null only when the file is missing or both fields are placeholders/empty.
    /// </summary>
    public static PersonalApiKeyCredentials? TryLoad(string? path = null)
    {
        var creds = LoadRaw(path);
        if (creds is null) return null;

        var key = LooksLikePlaceholder(creds.ApiKey) ? null : creds.ApiKey?.Trim();
        var model = string.IsNullOrWhiteSpace(creds.Model) ? null : creds.Model.Trim();
        if (key is null && model is null) return null;
        return new PersonalApiKeyCredentials(key, model);
    }

    /// <summary>
    /// Loads credentials without placeholder filtering. Empty strings when the key is missing.
    /// </summary>
    public static PersonalApiKeyCredentials LoadRaw(string? path = null)
    {
        path ??= DataPaths.FindPersonalApiKey();
        if (path is null || !File.Exists(path))
            return new PersonalApiKeyCredentials("", "");

        string? apiKey = null;
        string? model = null;
        var inOpenAi = false;

        foreach (var line in File.ReadLines(path))
        {
            var trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith(';') || trimmed.StartsWith('#'))
                continue;

            if (trimmed.StartsWith('[') && trimmed.EndsWith(']'))
            {
                inOpenAi = trimmed.Equals("[OpenAI]", StringComparison.OrdinalIgnoreCase);
                continue;
            }

            if (!inOpenAi)
                continue;

            var eq = trimmed.IndexOf('=');
            if (eq <= 0)
                continue;

            var key = trimmed[..eq].Trim();
            var value = trimmed[(eq + 1)..].Trim();

            if (key.Equals("ApiKey", StringComparison.OrdinalIgnoreCase))
                apiKey = value;
            else if (key.Equals("Model", StringComparison.OrdinalIgnoreCase))
                model = value;
        }

        return new PersonalApiKeyCredentials(apiKey ?? "", model ?? "");
    }

    /// <summary>
    /// Writes credentials to a PersonalApiKey.ini file as:
    /// <code>
    /// [OpenAI]
    /// ApiKey=sk-...
    /// Model=gpt-4o-mini
    /// </code>
    /// Updates the <c>[OpenAI]</c> section in place and keeps other content. Pass <paramref name="model"/> = null
    /// to keep an existing Model line (new files and sections get the default model).
    /// </summary>
    public static string Save(string? apiKey, string? model = null, string? path = null)
    {
        path ??= DataPaths.FindOrCreatePersonalApiKeyPath();
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        var keyTrimmed = (apiKey ?? "").Trim();
        var modelTrimmed = string.IsNullOrWhiteSpace(model) ? null : model.Trim();

        if (!File.Exists(path))
        {
            var defaultModel = modelTrimmed ?? "gpt-4o-mini";
            File.WriteAllText(path, $"[OpenAI]\r\nApiKey={keyTrimmed}\r\nModel={defaultModel}\r\n");
            return path;
        }

        var lines = File.ReadAllLines(path).ToList();
        var inOpenAi = false;
        var hasOpenAi = false;
        var apiKeySet = false;
        var modelSet = false;

        for (var i = 0; i < lines.Count; i++)
        {
            var trimmed = lines[i].Trim();
            if (trimmed.StartsWith('[') && trimmed.EndsWith(']'))
            {
                if (inOpenAi && modelTrimmed != null && !modelSet)
                {
                    lines.Insert(i, "Model=" + modelTrimmed);
                    i++;
                    modelSet = true;
                }

                inOpenAi = trimmed.Equals("[OpenAI]", StringComparison.OrdinalIgnoreCase);
                if (inOpenAi) hasOpenAi = true;
                continue;
            }

            if (!inOpenAi)
                continue;

            var eq = trimmed.IndexOf('=');
            if (eq <= 0)
                continue;

            var key = trimmed[..eq].Trim();

            if (key.Equals("ApiKey", StringComparison.OrdinalIgnoreCase))
            {
                lines[i] = "ApiKey=" + keyTrimmed;
                apiKeySet = true;
            }
            else if (key.Equals("Model", StringComparison.OrdinalIgnoreCase) && modelTrimmed != null)
            {
                lines[i] = "Model=" + modelTrimmed;
                modelSet = true;
            }
        }

        if (!hasOpenAi)
        {
            if (lines.Count > 0 && !string.IsNullOrWhiteSpace(lines[^1]))
                lines.Add("");
            lines.Add("[OpenAI]");
            lines.Add("ApiKey=" + keyTrimmed);
            lines.Add("Model=" + (modelTrimmed ?? "gpt-4o-mini"));
        }
        else
        {
            if (!apiKeySet)
            {
                var secEnd = FindSectionEnd(lines, "[OpenAI]");
                lines.Insert(secEnd, "ApiKey=" + keyTrimmed);
            }

            if (modelTrimmed != null && !modelSet)
            {
                var modelSecEnd = FindSectionEnd(lines, "[OpenAI]");
                lines.Insert(modelSecEnd, "Model=" + modelTrimmed);
            }
        }

        File.WriteAllLines(path, lines);
        return path;
    }

    private static int FindSectionEnd(List<string> lines, string sectionHeader)
    {
        var inSection = false;
        for (var i = 0; i < lines.Count; i++)
        {
            var trimmed = lines[i].Trim();
            if (trimmed.StartsWith('[') && trimmed.EndsWith(']'))
            {
                if (inSection)
                    return i;
                inSection = trimmed.Equals(sectionHeader, StringComparison.OrdinalIgnoreCase);
            }
        }

        return lines.Count;
    }

    public static bool LooksLikePlaceholder(string? apiKey)
    {
        if (string.IsNullOrWhiteSpace(apiKey))
            return true;

        var s = apiKey.Trim();
        if (s.Contains("paste", StringComparison.OrdinalIgnoreCase))
            return true;
        if (s.Contains("your", StringComparison.OrdinalIgnoreCase) &&
            s.Contains("key", StringComparison.OrdinalIgnoreCase))
            return true;
        if (s.Equals("CHANGEME", StringComparison.OrdinalIgnoreCase) ||
            s.Equals("xxx", StringComparison.OrdinalIgnoreCase) ||
            s.Equals("...", StringComparison.Ordinal))
            return true;

        return false;
    }
}
