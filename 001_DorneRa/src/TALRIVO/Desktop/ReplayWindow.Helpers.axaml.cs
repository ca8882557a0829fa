/*
 * Lookup and formatting helpers for the replay window: index searches over the automated backtest
 * history, plus parsing of time text boxes and labels for evidence counts and money values.
 */
using System.Globalization;
using TALRIVO.Application;
using TALRIVO.Persistence;
using TALRIVO.Desktop.Controls;
using TALRIVO.Domain;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Returns the first history position whose Sequence matches, or -1 when none does.
    /// </summary>
    private int FindAutomatedBacktestIndex(long sequence)
    {
        for (var index = 0; index < _autoHistory.Count; index++)
        {
            if (_autoHistory[index].Sequence == sequence)
                return index;
        }
        return -1;
    }

    private int FindNewestAutomatedExecution()
    {
        // Scans from the end so the newest simulated execution wins; -1 when the history is empty
        // or has none.
        for (var index = _autoHistory.Count - 1; index >= 0; index--)
        {
            if (_autoHistory[index].ExecutionReason == FutureTrendDecisionReason.SimulatedExecution)
                return index;
        }
        return -1;
    }

    internal static string EvidenceRowsLabel(int shown, int total, string label) =>
        $"{shown} of {total} {label}. Full evidence remains in the saved result and exports.";

    /// <summary>
    /// Null text is parsed as empty, so it throws a FormatException like any other unmatched text;
    /// accepts e.g. "09:30", "09:30:15" or "09:30:15.5".
    /// </summary>
    internal static TimeOnly ParseTime(TextBox box) => TimeOnly.ParseExact(box.Text ?? "",
        ["HH:mm", "HH:mm:ss", "HH:mm:ss.FFFFFFF"], CultureInfo.InvariantCulture, DateTimeStyles.None);

    /// <summary>
    /// Null gives "Unavailable"; otherwise two decimals with current-culture grouping, e.g. 1234.5
    /// becomes "1,234.50" under en-US.
    /// </summary>
    internal static string MoneyLabel(decimal? value) => value?.ToString("N2", CultureInfo.CurrentCulture) ?? "Unavailable";
}
