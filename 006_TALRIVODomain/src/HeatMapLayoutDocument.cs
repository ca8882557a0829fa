using System.Collections.Generic;

namespace TALRIVO.Domain;

/// <summary>
/// Represents the persisted <c>heatmap-layout.json</c> document and its historical compatibility.
/// </summary>
public sealed record HeatMapLayoutDocument
{
    /// <summary>
    /// Gets the requested product width when no alternative was remembered. Older 420px documents remain loadable.
    /// </summary>
    public double Width { get; init; } = HeatMapLayoutMigration.DefaultWidth;

    /// <summary>
    /// Gets the requested product height when no alternative was remembered.
    /// </summary>
    public double Height { get; init; } = HeatMapLayoutMigration.DefaultHeight;

    /// <summary>
    /// Gets the remembered width of the manual sizing mode. This never becomes the startup size.
    /// </summary>
    public double? AlternativeWidth { get; init; }

    /// <summary>
    /// Gets the remembered height of the manual sizing mode. This never becomes the startup size.
    /// </summary>
    public double? AlternativeHeight { get; init; }

    /// <summary>
    /// Gets whether the automatic self-fitting mode was active when this layout closed.
    /// </summary>
    public bool ResizeEnabled { get; init; } = true;

    /// <summary>
    /// Gets the stored sort cadence value whose semantic depends on <c>SchemaVersion</c>.
    /// V1 documents contain display milliseconds including the legacy 500ms option; V2 contains seconds.
    /// </summary>
    public int SortIntervalSeconds { get; init; } = HeatMapLayoutMigration.DefaultSortIntervalSeconds;

    /// <summary>
    /// Gets the requested screen X position. Null preserves the historical bottom-right fallback.
    /// </summary>
    public int? X { get; init; }

    /// <summary>
    /// Gets the requested screen Y position. Null preserves the historical bottom-right fallback.
    /// </summary>
    public int? Y { get; init; }

    /// <summary>
    /// Gets the remembered X position of the manual sizing mode; it is not applied at startup.
    /// </summary>
    public int? AlternativeX { get; init; }

    /// <summary>
    /// Gets the remembered Y position of the manual sizing mode; it is not applied at startup.
    /// </summary>
    public int? AlternativeY { get; init; }

    /// <summary>
    /// Gets the last selected market for both V1 and V2 layouts. If new York was active during migration, <c>US</c>
    /// restores it exactly and only disables future automatic switching. <c>Auto</c> becomes pure French presentation.
    /// </summary>
    public string Market { get; init; } = WorkspaceDisplayModes.Normalize(null);

    /// <summary>
    /// Gets the selected package group. V1 and older layouts receive <c>Industry</c>.
    /// </summary>
    public string Mode { get; init; } = HeatMapDisplayModes.Normalize(null);

    /// <summary>
    /// Gets display-only quote suppressions keyed by each quote's stable broker <c>conId</c> and direction.
    /// Missing values in older layouts mean no hidden quotes.
    /// </summary>
    public List<string> HiddenQuoteKeys { get; init; } = new();
}
