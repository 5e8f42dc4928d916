using System;
using System.Collections.Generic;
using System.Linq;
using AutoCorrect.Core.Settings;

namespace AutoCorrect.Core.Autocorrect;

public sealed class AutocorrectOptions
{
    public bool Enabled { get; set; } = true;
    public string Strictness { get; set; } = "strict";
    public bool UseCurated { get; set; } = true;
    public bool UseImportedLibrary { get; set; }
    public bool UseDictionaryDistance { get; set; }
    public bool UseLearned { get; set; } = true;
    public bool ProtectZones { get; set; } = true;
    public HashSet<string> ExcludedProcesses { get; set; } = new(StringComparer.OrdinalIgnoreCase) { "AutoCorrect.App" };
    public List<AppProfile> AppProfiles { get; set; } = [];

    public bool IsStrict => !string.Equals(Strictness, "balanced", StringComparison.OrdinalIgnoreCase);

    public static AutocorrectOptions FromSettings(AutocorrectSettings s) => new()
    {
        Enabled = s.Enabled,
        Strictness = string.IsNullOrWhiteSpace(s.Strictness) ? "strict" : s.Strictness.Trim(),
        UseCurated = s.UseCurated,
        UseImportedLibrary = s.UseImportedLibrary,
        UseDictionaryDistance = s.UseDictionaryDistance,
        UseLearned = s.UseLearned,
        ProtectZones = s.ProtectZones,
        ExcludedProcesses = ParseExcluded(s.ExcludedProcesses),
        AppProfiles = s.AppProfiles?.Select(CloneProfile).ToList() ?? [],
    };

    public static AppProfile CloneProfile(AppProfile p) => new()
    {
        Process = p.Process,
        Autocorrect = p.Autocorrect,
        Fix = p.Fix,
        Strictness = p.Strictness,
        UseCurated = p.UseCurated,
        UseImportedLibrary = p.UseImportedLibrary,
        UseDictionaryDistance = p.UseDictionaryDistance,
        UseLearned = p.UseLearned,
    };

    public static HashSet<string> ParseExcluded(string csv)
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(csv))
        {
            set.Add("AutoCorrect.App");
            return set;
        }
        foreach (var raw in csv.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var n = raw;
            if (n.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                n = n[..^4];
            if (n.Length > 0)
                set.Add(n);
        }
        if (set.Count == 0)
            set.Add("AutoCorrect.App");
        return set;
    }

    public ResolvedAppAutocorrect ResolveForProcess(string processName)
    {
        var processExcluded = false;
        if (!string.IsNullOrWhiteSpace(processName))
        {
            var norm = AppProfileStore.NormalizeProcess(processName);
            processExcluded = ExcludedProcesses.Contains(norm);
        }

        var profile = AppProfileStore.Find(AppProfiles, processName);
        var autocorrectEnabled = Enabled && !processExcluded && profile?.Autocorrect != false;
        var fixEnabled = profile?.Fix != false;
        var strictness = !string.IsNullOrWhiteSpace(profile?.Strictness)
            ? profile!.Strictness!.Trim()
            : Strictness;

        return new ResolvedAppAutocorrect
        {
            AutocorrectEnabled = autocorrectEnabled,
            FixEnabled = fixEnabled,
            Strictness = strictness,
            UseCurated = profile?.UseCurated ?? UseCurated,
            UseImportedLibrary = profile?.UseImportedLibrary ?? UseImportedLibrary,
            UseDictionaryDistance = profile?.UseDictionaryDistance ?? UseDictionaryDistance,
            UseLearned = profile?.UseLearned ?? UseLearned,
            Profile = profile,
        };
    }
}
