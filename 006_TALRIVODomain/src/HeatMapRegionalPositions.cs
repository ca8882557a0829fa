using System;
using System.Collections.Generic;
using System.Linq;

namespace TALRIVO.Domain;

/// <summary>Independent Heatmap position for each region. The DTO still stores
/// one DLL window: primary=FR and alternative=US, so existing clients keep the
/// older record shape while the desk can now place them independently.</summary>
public sealed record HeatMapRegionPosition(string Region, int X, int Y);

/// <summary>
/// FR maps to X/Y and US maps to AlternativeX/AlternativeY of the one layout record.
/// </summary>
public static class HeatMapRegionalPositions
{
    public static IReadOnlyList<HeatMapRegionPosition> Read(
        HeatMapLayoutDocument layout)
    {
        var positions = new List<HeatMapRegionPosition>();
        // Read yields FR before US, and Merge applies the positions in that order.
        Add("FR", layout.X, layout.Y);
        Add("US", layout.AlternativeX, layout.AlternativeY);
        return positions;

        void Add(string region, int? x, int? y)
        {
            if (x is null || y is null) return;
            if (x is < -1000000 or > 1000000 || y is < -1000000 or > 1000000)
                throw new ArgumentException("Heatmap " + region + " position exceeds -1000000–1000000.");
            positions.Add(new HeatMapRegionPosition(region, x.Value, y.Value));
        }
    }

    /// <summary>When the saved layout brings only an FR origin and the current
    /// US position is incomplete, seed the US position from the current complete
    /// FR origin before the saved positions are applied.</summary>
    public static HeatMapLayoutDocument Merge(
        HeatMapLayoutDocument current, HeatMapLayoutDocument saved)
    {
        var incoming = Read(saved);
        // Seeding only fills the missing US coordinate. For example, with current FR (10,20) and
        // US X=5 with Y unset, US becomes (5,20) before the saved FR is applied.
        if (incoming.Any(position => position.Region == "FR") &&
            !incoming.Any(position => position.Region == "US") &&
            (current.AlternativeX is null || current.AlternativeY is null) &&
            current.X is not null && current.Y is not null)
            current = current with {
                AlternativeX = current.AlternativeX is null ? current.X : current.AlternativeX,
                AlternativeY = current.AlternativeY is null ? current.Y : current.AlternativeY
            };
        // The saved FR origin is applied after seeding, so the seeded US values keep the session's
        // old FR origin and not the imported one.
        foreach (var position in incoming) current = Set(current, position);
        return current;
    }

    public static HeatMapLayoutDocument Set(
        HeatMapLayoutDocument layout, HeatMapRegionPosition position)
    {
        // Set does not range-check its input; only Read enforces the ±1000000 bounds.
        return position.Region switch
        {
            "FR" => layout with { X = position.X, Y = position.Y },
            "US" => layout with { AlternativeX = position.X,
                                   AlternativeY = position.Y },
            _ => throw new ArgumentException("Unknown Heatmap region.")
        };
    }
}
