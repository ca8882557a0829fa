/*
 * Builds display text for the replay window from fees, times, counts, metrics and run summaries,
 * with missing values shown as a dash or a fixed phrase. Archive descriptors are flattened
 * recursively into the file paths of their leaf parts. Only one member reads window state,
 * checking a choice against the trading ledger selector.
 */
using TALRIVO.Domain;

using TALRIVO.Persistence;

using Avalonia.Controls;

using Avalonia.Controls.ApplicationLifetimes;

using Avalonia.Media;

using System;

using System.Collections.Generic;


using System.Globalization;

using System.IO;

using System.IO.Compression;

using System.Linq;





namespace TALRIVO.Desktop;



public partial class ReplayWindow : Window
{
    /// <summary>
    /// Keys are sorted ordinally so the text is stable across runs, e.g. {"USD": 1.5} gives "1.50
    /// USD".
    /// </summary>
    internal static string FormatFees(IReadOnlyDictionary<string, decimal> fees) => fees.Count == 0 ? "0" : string.Join(", ", fees.OrderBy(row => row.Key, StringComparer.Ordinal).Select(row => $"{row.Value:N2} {row.Key}"));

    internal static string FormatBoundaryTime(DateTimeOffset? time) => time?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "recording boundary";

    /// <summary>
    /// Compares keys, not references, so an equal choice built elsewhere still counts as selected.
    /// </summary>
    private bool IsSelectedTradingLedger(TradingChoice item) => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key;
    internal static string FormatIdentity(bool? value) => value switch { true => "identical", false => "different", _ => "unavailable (historical index)" };

    internal static string FormatCount(int? value) => value?.ToString("N0", CultureInfo.CurrentCulture) ?? "—";
    /// <summary>
    /// "count" gives whole numbers, a unit starting with '%' gives four decimals, and anything else
    /// gives two, e.g. 12.5 with "%" gives "12.5000".
    /// </summary>
    internal static string FormatMetric(decimal? value, string unit) => value?.ToString(unit == "count" ? "N0" : unit.StartsWith('%') ? "N4" : "N2", CultureInfo.CurrentCulture) ?? "—";
    internal static string FormatRunSummary(string side, BacktestRunSummary run) => $"{side}: {run.Label} · DorneRa {run.ProductVersion}\nStudy {run.StudyStartUtc:yyyy-MM-dd HH:mm:ss} → {run.StudyEndUtc:yyyy-MM-dd HH:mm:ss} UTC · {run.Study.StudyEvents:N0} study events\nSignals: FTF {FormatCount(run.FutureTrendDecisions)} · AutoTrade {FormatCount(run.AutoTradeDecisions)} · brackets {FormatCount(run.Brackets)} · order events {FormatCount(run.OrderEvents)}\nLast observed event: {run.Study.LastStudyEventUtc?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "none"} UTC\n" + string.Join("\n", run.Warnings);

    /// <summary>
    /// A descriptor with parts adds none of its own path, only the paths of its nested leaves.
    /// </summary>
    internal static IEnumerable<string> ExpandArchivePaths(ReplayArchiveDescriptor? archive) => archive is { Parts.Count: > 0 } ? archive.Parts.SelectMany(ExpandArchivePaths) : archive is null ? [] : [archive.Path];
    internal static IEnumerable<string> ExpandDescriptorPaths(ReplayArchiveDescriptor? descriptor) => descriptor is null ? [] : descriptor.Parts.Count == 0 ? [descriptor.Path] : descriptor.Parts.SelectMany(ExpandDescriptorPaths);
    /// <summary>
    /// 600000000 ticks is one minute, so 09:30 prints "09:30" but 09:30:00.5 prints
    /// "09:30:00.5000000".
    /// </summary>
    internal static string FormatTime(TimeOnly t) => t.ToString(t.Ticks % 600000000L == 0 ? "HH:mm" : "HH:mm:ss.fffffff", CultureInfo.InvariantCulture);

}
