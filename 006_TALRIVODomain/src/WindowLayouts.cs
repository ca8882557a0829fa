using System;
using System.Collections.Generic;
using System.Linq;

namespace TALRIVO.Domain;

/// <summary>A desk window's saved desktop rectangle. Every field is optional: a field left null falls
/// back to the window's natural default size or the operator's default placement.</summary>
public sealed record DeskWindowLayout
{
    /// <summary>
    /// Null or a non-finite or non-positive value falls back to the natural default width; larger
    /// values are capped at 16384.
    /// </summary>
    public double? Width { get; init; }

    public double? Height { get; init; }

    /// <summary>
    /// A position is kept only as an X and Y pair; a lone coordinate is dropped so placement is
    /// either fully saved or fully default.
    /// </summary>
    public int? X { get; init; }

    public int? Y { get; init; }

    /// <summary>
    /// Normalize passes this through unchanged.
    /// </summary>
    public bool IsMaximized { get; init; }

    public bool IsOpen { get; init; }
}

/// <summary>The operator's desk window arrangement: every window's saved layout keyed by the window's
/// settings key.</summary>
public static class DeskWindowLayouts
{
    /// <summary>Every known desk window's settings key.</summary>
    public static IReadOnlyList<string> Keys { get; } = Array.AsReadOnly(new[]
    {
        "Parameters", "Audio", "Session", "Markets", "HeatMap", "Accounts", "Trading",
        "OrderDesk", "Replay", "StrategyObservation", "Debug", "Events", "Storage", "OtherOperations",
    });

    /// <summary>Resolves a caller-supplied settings key to its canonical desk window key, case-
    /// insensitively. Unknown keys resolve to <c>null</c>.</summary>
    public static string? ResolveKey(string? key) =>
        Keys.FirstOrDefault(known => known.Equals(key?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>Returns a copy of <paramref name="layout"/> whose sizes fall back to their defaults
    /// when absent or invalid, and whose position is kept only when both X and Y are present.</summary>
    public static DeskWindowLayout Normalize(DeskWindowLayout layout) =>
        layout with
        {
            Width = ValidSize(layout.Width),
            Height = ValidSize(layout.Height),
            X = layout.X is not null && layout.Y is not null ? layout.X : null,
            Y = layout.X is not null && layout.Y is not null ? layout.Y : null,
        };

    /// <summary>The size, capped at 16384, when finite and positive; otherwise <c>null</c> (fall back
    /// to the default).</summary>
    private static double? ValidSize(double? size) =>
        size is { } value && double.IsFinite(value) && value > 0 ? Math.Min(value, 16384) : null;

    /// <summary>Returns normalized saved layouts for the known desk windows only. Keys are canonicalized case-
    /// insensitively; duplicates collapse (last wins), unknown keys are dropped, and every layout is normalized.</summary>
    public static Dictionary<string, DeskWindowLayout> Normalize(
        IReadOnlyDictionary<string, DeskWindowLayout>? layouts)
    {
        // The case-insensitive comparer keeps lookups working for differently cased keys, but
        // stored keys are always the canonical spellings from Keys.
        var normalized = new Dictionary<string, DeskWindowLayout>(StringComparer.OrdinalIgnoreCase);
        // A missing map gives an empty dictionary, never null, so callers can iterate the result
        // without checks.
        if (layouts is null)
            return normalized;

        // Keys that differ only by case or surrounding spaces resolve to one canonical key;
        // whichever such entry is enumerated last overwrites the earlier ones.
        foreach (var entry in layouts)
            if (ResolveKey(entry.Key) is { } key && entry.Value is not null)
                normalized[key] = Normalize(entry.Value);
        // Null layout values and unknown window names are skipped, so the result holds at most one
        // entry per known window.
        return normalized;
    }
}
