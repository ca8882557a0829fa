/*
 * Turns replay data into display strings for the replay window: fee maps, boundary times,
 * comparison flags, counts, metrics, run summaries, archive path lists and times of day. Most
 * helpers are static and read only their arguments plus Loc for localized text. The instance
 * members read the window's ledger selection, campaign queue and missing-stock list. Missing
 * nullable values fall back to a dash or a localized placeholder.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Text.Json;
namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    internal static string FormatFees(IReadOnlyDictionary<string, decimal> fees)
    {
        // An empty map shows "0". Keys are sorted ordinally so the order does not depend on
        // culture; for example {USD: 1.5, EUR: 2} becomes "2.00 EUR, 1.50 USD" in an en-US
        // culture.
        return fees.Count == 0
            ? "0"
            : string.Join(", ", fees.OrderBy(row => row.Key, StringComparer.Ordinal)
                .Select(row => $"{row.Value:N2} {row.Key}"));
    }

    /// <summary>
    /// The time is converted to UTC and formatted with a localized pattern. A null time gets a
    /// localized label instead.
    /// </summary>
    internal static string FormatBoundaryTime(DateTimeOffset? time)
        => time?.ToUniversalTime().ToString(
            Loc.Text("Replay_yyyy_MM_dd_HH_mm_ss_57d29d2")) ?? Loc.Text("Replay_recording_boundary_4630618");

    /// <summary>
    /// If the selection is not a TradingChoice, its key is treated as null in the comparison.
    /// </summary>
    private bool IsSelectedLedger(TradingChoice item)
        => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key;

    internal static string FormatComparison(bool? value)
        => value switch
        {
            true => Loc.Text("Replay_identical_d3f2311"),
            false => Loc.Text("Replay_different_517d5a7"),
            _ => Loc.Text("Replay_unavailable_historical_index_5bb84ee"),
        };

    internal static string FormatCount(int? value)
        => value?.ToString("N0", System.Globalization.CultureInfo.CurrentCulture) ?? "—";

    /// <summary>
    /// A "count" unit shows no decimals, a unit starting with '%' shows four, and any other unit
    /// shows two. For example, 12.34567 with a "%" unit shows 12.3457.
    /// </summary>
    internal static string FormatMetric(decimal? value, string unit)
        => value?.ToString(unit == "count" ? "N0" : unit.StartsWith('%') ? "N4" : "N2",
            System.Globalization.CultureInfo.CurrentCulture) ?? "—";

    /// <summary>
    /// The warnings are joined by newlines and appended directly after the last fragment, with no
    /// separator between them.
    /// </summary>
    internal static string DescribeRun(string side, BacktestRunSummary run)
        => Loc.Format("Replay_0_1_IB_Desk_2_71db1aa", side, run.Label, run.ProductVersion) +
            Loc.Format("Replay_Study_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_m_ec24ae5",
                run.StudyStartUtc, run.StudyEndUtc, run.Study.StudyEvents) +
            Loc.Format("Replay_Signals_FTF_0_AutoTrade_1_brackets_2_order_ev_79713d8",
                FormatCount(run.FutureTrendDecisions), FormatCount(run.AutoTradeDecisions),
                FormatCount(run.Brackets), FormatCount(run.OrderEvents)) +
            Loc.Format("Replay_Last_observed_event_0_UTC_e3c7cd2",
                run.Study.LastStudyEventUtc?.ToUniversalTime().ToString(
                    Loc.Text("Replay_yyyy_MM_dd_HH_mm_ss_57d29d2")) ??
                    Loc.Text("Replay_none_71f8e79")) +
            string.Join("\n", run.Warnings.Select(ReplayLocalization.Text));

    /// <summary>
    /// Flattens the descriptor recursively, so a node with parts yields only its leaves' paths and
    /// never its own Path.
    /// </summary>
    internal static IEnumerable<string> ExpandArchivePaths(ReplayArchiveDescriptor? archive)
        => archive is null
            ? Array.Empty<string>()
            : archive.Parts.Count > 0
                ? archive.Parts.SelectMany(ExpandArchivePaths)
                : [archive.Path];

    private string DescribeCampaignQueue()
        => Loc.Format("Replay_0_cases_queued_Creation_uses_the_current_reco_d7ae7b3", _campaignCases.Count);

    internal static IEnumerable<string> ExpandDescriptorPaths(ReplayArchiveDescriptor? descriptor)
        => descriptor is null
            ? Array.Empty<string>()
            : descriptor.Parts.Count > 0
                ? descriptor.Parts.SelectMany(ExpandDescriptorPaths)
                : [descriptor.Path];

    /// <summary>
    /// The count covers every missing stock, but only the first 20 names are listed.
    /// </summary>
    private string DescribeMissingSettingsStocks() =>
        _missingSettingsStocks.Length == 0
            ? ""
            : Loc.Format("Replay_0_configured_stocks_unavailable_here_1_Load_t_941b7c5",
                _missingSettingsStocks.Length,
                string.Join(", ", _missingSettingsStocks.Take(20)));

    /// <summary>
    /// Whole-minute times show as HH:mm. Any time with seconds or smaller shows all seven fraction
    /// digits, so 09:30:15 becomes "09:30:15.0000000".
    /// </summary>
    internal static string FormatTime(TimeOnly t)
        => t.ToString(t.Ticks % TimeSpan.TicksPerMinute == 0
            ? "HH:mm"
            : "HH:mm:ss.fffffff",
            System.Globalization.CultureInfo.InvariantCulture);
}
