/*
 * Adapts one market tape row and the shared column layout into display strings, visibility flags,
 * border thickness and grid widths for a compact markets table. Each property reads the wrapped
 * row or layout when it is read, so the values always follow the current contents of those two
 * objects.
 */
using System;
using System.Collections.Concurrent;
using System.Buffers;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// Holds the row, the layout and the row's position; the position only decides alternate shading.
/// </summary>
internal sealed class CompactMarketRow {
    private readonly LegacyMarketsTapeRow _row;
    private readonly MarketsLayoutDocument _columns;
    private readonly int _index;
    private readonly DeskPriceFormat _format;

    public CompactMarketRow(LegacyMarketsTapeRow row, MarketsLayoutDocument columns, int index, DeskPriceFormat format = default) {
        _row = row;
        _columns = columns;
        _index = index;
        _format = format;
    }

    public string InstrumentKey => _row.InstrumentKey;
    public string Symbol => _row.Symbol;
    public string Name => _row.Name;
    public string Last => _format.Format(_row.Last, "—");
    public string Change { get {
        // A missing change percent shows as a dash, as do a missing last price, close and volume.
        if (_row.ChangePercent is not { } value) return "—";
        // Zero gets "=" rather than a sign, so −1.234 shows as "− 1.23 %" in an en-US culture.
        var sign = value > 0m ? "+" : value < 0m ? "−" : "=";
        return $"{sign} {Math.Abs(value).ToString("N2", CultureInfo.CurrentCulture)} %";
    } }
    public string Close => _format.Format(_row.PreviousClose, "—");
    public string Volume => _row.Volume?.ToString("N0", CultureInfo.CurrentCulture) ?? "—";
    /// <summary>
    /// Zero counts as positive, so an unchanged row is styled like a rising one; only a missing
    /// value leaves both flags false.
    /// </summary>
    public bool Positive => _row.ChangePercent is > 0m or 0m;
    public bool Negative => _row.ChangePercent is < 0m;
    public bool SymbolVisible => _columns.SymbolVisible;
    public bool NameVisible => _columns.NameVisible;
    public bool CloseVisible => _columns.CloseVisible;
    public bool VolumeVisible => _columns.VolumeVisible;
    /// <summary>
    /// With alternate colours on, rows at index 1, 3, 5 and so on are shaded.
    /// </summary>
    public bool Alternate => _columns.AlternateRowColors && _index % 2 == 1;
    /// <summary>
    /// Only the right and bottom edges get lines, so adjacent cells share a single divider instead
    /// of doubling it.
    /// </summary>
    public Thickness CellBorderThickness => new(
        0,
        0,
        _columns.VerticalLinesVisible ? 1 : 0,
        _columns.HorizontalLinesVisible ? 1 : 0);
    /// <summary>
    /// A hidden column keeps its grid slot with zero width, which keeps the cell layout fixed while
    /// the column collapses.
    /// </summary>
    public global::Avalonia.Controls.GridLength SymbolGridWidth => new(_columns.SymbolVisible ? _columns.SymbolColumnWidth : 0);
    public global::Avalonia.Controls.GridLength NameGridWidth => new(_columns.NameVisible ? _columns.NameColumnWidth : 0);
    public global::Avalonia.Controls.GridLength LastGridWidth => new(_columns.LastColumnWidth);
    public global::Avalonia.Controls.GridLength ChangeGridWidth => new(_columns.ChangeColumnWidth);
    public global::Avalonia.Controls.GridLength CloseGridWidth => new(_columns.CloseVisible ? _columns.CloseColumnWidth : 0);
    public global::Avalonia.Controls.GridLength VolumeGridWidth => new(_columns.VolumeVisible ? _columns.VolumeColumnWidth : 0);
}
