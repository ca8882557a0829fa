/*
 * Turns one market tape row and the shared layout settings into display strings, visibility flags
 * and grid widths for a compact grid row. Missing values show as a dash, and hidden columns get
 * zero width so they collapse.
 */
using System;
using System.Globalization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Avalonia;

namespace TALRIVO.Desktop;

/// <summary>Compact row view-model exposing market columns according to the layout settings.</summary>
internal sealed class CompactMarketRow
{
    private readonly LegacyMarketsTapeRow _row;
    private readonly MarketsLayoutDocument _columns;
    private readonly int _index;

    /// <summary>
    /// The index is the row's position, used only to decide alternate shading.
    /// </summary>
    public CompactMarketRow(LegacyMarketsTapeRow row, MarketsLayoutDocument columns, int index) { _row = row; _columns = columns; _index = index; }
    public string InstrumentKey => _row.InstrumentKey; public string Symbol => _row.Symbol; public string Name => _row.Name;
    /// <summary>
    /// The sign comes from comparing against zero, so zero shows "=". For example, −1.234 gives "−
    /// 1.23 %".
    /// </summary>
    public string Last => Price(_row.Last); public string Change { get { decimal? v = _row.ChangePercent; return v is null ? "—" : (v > 0 ? "+" : v < 0 ? "−" : "=") + " " + Math.Abs(v.Value).ToString("N2", CultureInfo.CurrentCulture) + " %"; } }
    public string Close => Price(_row.PreviousClose); public string Volume => _row.Volume?.ToString("N0", CultureInfo.CurrentCulture) ?? "—";
    /// <summary>
    /// For a null change, both Positive and Negative are false. Zero counts as positive. Alternate
    /// is true for odd indexes (1, 3, …) when the setting is on.
    /// </summary>
    public bool Positive => _row.ChangePercent is >= 0; public bool Negative => _row.ChangePercent < 0; public bool SymbolVisible => _columns.SymbolVisible; public bool NameVisible => _columns.NameVisible; public bool CloseVisible => _columns.CloseVisible; public bool VolumeVisible => _columns.VolumeVisible; public bool Alternate => _columns.AlternateRowColors && _index % 2 == 1;
    /// <summary>
    /// Only right and bottom edges are drawn, so adjacent cells don't double lines.
    /// </summary>
    public Thickness CellBorderThickness => new(0, 0, _columns.VerticalLinesVisible ? 1 : 0, _columns.HorizontalLinesVisible ? 1 : 0);
    public Avalonia.Controls.GridLength SymbolGridWidth => new(_columns.SymbolVisible ? _columns.SymbolColumnWidth : 0);
    public Avalonia.Controls.GridLength NameGridWidth => new(_columns.NameVisible ? _columns.NameColumnWidth : 0);
    /// <summary>
    /// Last and Change have no visibility flag, so they always keep their configured width.
    /// </summary>
    public Avalonia.Controls.GridLength LastGridWidth => new(_columns.LastColumnWidth);
    public Avalonia.Controls.GridLength ChangeGridWidth => new(_columns.ChangeColumnWidth);
    public Avalonia.Controls.GridLength CloseGridWidth => new(_columns.CloseVisible ? _columns.CloseColumnWidth : 0);
    public Avalonia.Controls.GridLength VolumeGridWidth => new(_columns.VolumeVisible ? _columns.VolumeColumnWidth : 0);
    /// <summary>
    /// Whole numbers use N0 with grouping (1234 → "1,234" in en-US). Fractions use up to three
    /// decimals without grouping (12.5 → "12.5").
    /// </summary>
    private static string Price(decimal? value) => value is null ? "—" : value.Value.ToString(value.Value % 1 == 0 ? "N0" : "0.###", CultureInfo.CurrentCulture);
}
