/*
 * Immutable records hold the saved layout of several floating windows and of a markets grid, and
 * each property has a fixed JSON key so renaming it in C# does not change the stored format. With
 * System.Text.Json, a key missing from the stored JSON leaves the property's initializer value in
 * place. So the initializers act as the defaults for older or partial documents.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record FloatingTradeLayoutDocument
{
    /// <summary>
    /// Defaults to an empty list, so a document without this key gives no positions rather than
    /// null.
    /// </summary>
    [JsonPropertyName("Positions")]
    public List<FloatingTradeWindowPosition> Positions { get; init; } = [];

    [JsonPropertyName("HorizontalLinesVisible")]
    public bool HorizontalLinesVisible { get; init; }

    [JsonPropertyName("VerticalLinesVisible")]
    public bool VerticalLinesVisible { get; init; }

    /// <summary>
    /// Unlike the two grid-line flags above, which default to false, alternating row colors default
    /// to true.
    /// </summary>
    [JsonPropertyName("AlternateRowColors")]
    public bool AlternateRowColors { get; init; } = true;
}

public sealed record FloatingWeekViewLayoutDocument
{
    /// <summary>
    /// X and Y are nullable, so a missing or null coordinate stays distinct from an actual zero
    /// position.
    /// </summary>
    [JsonPropertyName("X")]
    public int? X { get; init; }

    [JsonPropertyName("Y")]
    public int? Y { get; init; }
}

public sealed record FloatingClockLayoutDocument
{
    [JsonPropertyName("X")]
    public int? X { get; init; }

    [JsonPropertyName("Y")]
    public int? Y { get; init; }

    /// <summary>
    /// The legend and both delta-percent flags default to true when their keys are absent.
    /// </summary>
    [JsonPropertyName("LegendVisible")]
    public bool LegendVisible { get; init; } = true;

    [JsonPropertyName("CacDeltaPercent")]
    public bool CacDeltaPercent { get; init; } = true;

    [JsonPropertyName("DowDeltaPercent")]
    public bool DowDeltaPercent { get; init; } = true;
}

public sealed record FloatingDashboardLayoutDocument
{
    [JsonPropertyName("X")]
    public int? X { get; init; }

    [JsonPropertyName("Y")]
    public int? Y { get; init; }

    /// <summary>
    /// A missing key keeps "Global", but an explicit JSON null sets this property to null.
    /// </summary>
    [JsonPropertyName("SelectedView")]
    public string? SelectedView { get; init; } = "Global";

    [JsonPropertyName("LegendVisible")]
    public bool LegendVisible { get; init; } = true;
}

public sealed record MarketsLayoutDocument
{
    /// <summary>
    /// Width and Height are doubles with defaults of 580 by 310, while X and Y stay nullable ints
    /// like the other window documents.
    /// </summary>
    [JsonPropertyName("Width")]
    public double Width { get; init; } = 580;
    [JsonPropertyName("Height")]
    public double Height { get; init; } = 310;
    [JsonPropertyName("X")]
    public int? X { get; init; }
    [JsonPropertyName("Y")]
    public int? Y { get; init; }
    [JsonPropertyName("Page")]
    public string Page { get; init; } = "FUT";
    [JsonPropertyName("HeadersVisible")]
    public bool HeadersVisible { get; init; } = true;
    [JsonPropertyName("SymbolVisible")]
    public bool SymbolVisible { get; init; } = true;
    [JsonPropertyName("NameVisible")]
    public bool NameVisible { get; init; } = true;
    [JsonPropertyName("CloseVisible")]
    public bool CloseVisible { get; init; } = true;
    [JsonPropertyName("VolumeVisible")]
    public bool VolumeVisible { get; init; } = true;
    [JsonPropertyName("HorizontalLinesVisible")]
    public bool HorizontalLinesVisible { get; init; } = true;
    [JsonPropertyName("VerticalLinesVisible")]
    public bool VerticalLinesVisible { get; init; } = true;
    [JsonPropertyName("AlternateRowColors")]
    public bool AlternateRowColors { get; init; } = true;
    /// <summary>
    /// The sort column is stored by name as a plain string, and together with SortAscending the
    /// default is Name in ascending order.
    /// </summary>
    [JsonPropertyName("SortedColumn")]
    public string SortedColumn { get; init; } = "Name";
    [JsonPropertyName("SortAscending")]
    public bool SortAscending { get; init; } = true;
    /// <summary>
    /// The six column widths default to 90, 200, 80, 105, 80 and 90, for Symbol, Name, Last,
    /// Change, Close and Volume.
    /// </summary>
    [JsonPropertyName("SymbolColumnWidth")]
    public double SymbolColumnWidth { get; init; } = 90;
    [JsonPropertyName("NameColumnWidth")]
    public double NameColumnWidth { get; init; } = 200;
    [JsonPropertyName("LastColumnWidth")]
    public double LastColumnWidth { get; init; } = 80;
    [JsonPropertyName("ChangeColumnWidth")]
    public double ChangeColumnWidth { get; init; } = 105;
    [JsonPropertyName("CloseColumnWidth")]
    public double CloseColumnWidth { get; init; } = 80;
    [JsonPropertyName("VolumeColumnWidth")]
    public double VolumeColumnWidth { get; init; } = 90;
}
