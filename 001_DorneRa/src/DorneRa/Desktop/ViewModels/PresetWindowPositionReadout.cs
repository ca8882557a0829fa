/*
 * Describes the window positions a workspace layout preset will apply. Rows gives one display row
 * per window, while Fingerprint gives a SHA-256 hex digest of the same placement data. Both read
 * the layout through the same helpers and drop the HeatMap dock when regional heat map positions
 * exist.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record PresetWindowPositionRow(string Window, string Size, string Position, string Display);

public static class PresetWindowPositionReadout
{
    /// <summary>
    /// Equal layouts yield equal digests. The JSON shape depends on which parts are present, so an
    /// empty part adds nothing to the hash input.
    /// </summary>
    public static string Fingerprint(WindowLayoutDocument window)
    {
        var resolution = new WorkspaceWindowPlacementWorkflow().Apply(window);
        var docks = DeskWindowLayouts.Normalize(window.DeskWindows);
        // Trades are sorted ignoring case and their keys uppercased, so key order and letter case
        // stay out of the hash.
        var trades = FloatingTradePositions.Validate(window.FloatingTrade.Positions)
            .OrderBy(row => row.InstrumentKey, StringComparer.OrdinalIgnoreCase)
            .Select(row => new { Key = row.InstrumentKey.ToUpperInvariant(), row.X, row.Y })
            .ToArray();
        var heatMap = HeatMapRegionalPositions.Read(window.HeatMap);
        var layout = new
        {
            resolution,
            documentKeys = DeskWindowLayouts.Keys
                .Where(key => docks.ContainsKey(key) && (key != "HeatMap" || heatMap.Count == 0))
                .Select(key => new { key, docks[key].Width, docks[key].Height, docks[key].X, docks[key].Y, docks[key].IsMaximized })
                .ToArray()
        };
        var floats = FloatingWindowPositions.Read(window);
        // With heat map regions, all four parts are serialized. Otherwise floats add a floats
        // field, and with neither floats nor trades only the layout object is hashed.
        var content = heatMap.Count > 0 ? JsonSerializer.SerializeToUtf8Bytes(new { layout, trades, floats, heatMap })
            : floats.Count > 0 ? JsonSerializer.SerializeToUtf8Bytes(new { layout, trades, floats })
            : trades.Length == 0 ? JsonSerializer.SerializeToUtf8Bytes(layout)
            : JsonSerializer.SerializeToUtf8Bytes(new { layout, trades });
        return Convert.ToHexString(SHA256.HashData(content));
    }

    /// <summary>
    /// Rows come in a fixed order: main desk first, then docks in key order, heat map regions,
    /// floating windows, and trades sorted by instrument key.
    /// </summary>
    public static IReadOnlyList<PresetWindowPositionRow> Rows(
        WindowLayoutDocument window,
        IReadOnlyList<ResolvedInstrument>? instruments = null)
    {
        var resolution = new WorkspaceWindowPlacementWorkflow().Apply(window);
        var rows = new List<PresetWindowPositionRow>
        {
            Row("Main desk", resolution.Width, resolution.Height, resolution.Position?.X, resolution.Position?.Y, resolution.ShouldMaximize, main: true)
        };
        var docks = DeskWindowLayouts.Normalize(window.DeskWindows);
        // Uses the same HeatMap exclusion as Fingerprint, so both agree on which docks count.
        foreach (var key in DeskWindowLayouts.Keys.Where(key =>
            docks.ContainsKey(key) && (key != "HeatMap" || HeatMapRegionalPositions.Read(window.HeatMap).Count == 0)))
        {
            var row = docks[key];
            var name = key switch
            {
                "Session" => "Clock & session",
                "HeatMap" => "Heatmap",
                "Replay" => "Records",
                "OrderDesk" => "Order ticket",
                "StrategyObservation" => "Strategy observation",
                _ => key
            };
            rows.Add(Row(name, row.Width, row.Height, row.X, row.Y, row.IsMaximized, false));
        }
        foreach (var region in HeatMapRegionalPositions.Read(window.HeatMap))
            rows.Add(new PresetWindowPositionRow("Heatmap · " + region.Region, "keep × keep", $"{region.X}, {region.Y}", "Keep"));
        foreach (var floating in FloatingWindowPositions.Read(window))
            rows.Add(new PresetWindowPositionRow(floating.Window, "keep × keep", $"{floating.X}, {floating.Y}", "Keep"));
        foreach (var trade in FloatingTradePositions.Validate(window.FloatingTrade.Positions)
                     .OrderBy(row => row.InstrumentKey, StringComparer.OrdinalIgnoreCase))
        {
            // Matches an instrument by stable key ignoring case. The label is the display symbol,
            // else the symbol, else the raw key when no instrument matches or none are given.
            var instrument = instruments?.FirstOrDefault(item =>
                item.StableKey.Equals(trade.InstrumentKey, StringComparison.OrdinalIgnoreCase));
            var label = instrument is null
                ? trade.InstrumentKey
                : string.IsNullOrWhiteSpace(instrument.DisplaySymbol)
                    ? instrument.Symbol
                    : instrument.DisplaySymbol;
            // Trade windows always report the fixed size 393 × 471 and never a maximized state.
            rows.Add(Row("Trade · " + label, 393.0, 471.0, trade.X, trade.Y, false, false));
        }
        return rows;
    }

    /// <summary>
    /// Missing values read "automatic" for the main desk and "keep" for other windows. A position
    /// needs both x and y, or it counts as missing.
    /// </summary>
    private static PresetWindowPositionRow Row(string name, double? width, double? height, int? x, int? y, bool maximized, bool main = false)
    {
        // Formats invariantly with up to two decimals: 1280.456 becomes "1280.46" and 1280.0
        // becomes "1280".
        static string Size(double? value) => value?.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) ?? "keep";
        return new PresetWindowPositionRow(
            name,
            $"{(main && width is null ? "automatic" : Size(width))} × {(main && height is null ? "automatic" : Size(height))}",
            x is null || y is null ? (main ? "automatic" : "keep") : $"{x}, {y}",
            maximized ? "Maximized" : "Normal");
    }
}
