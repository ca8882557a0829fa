/*
 * Finds entries in the automatic decision history and formats replay values for display. Entries
 * are looked up by sequence number, or the newest executed decision is chosen, and both lookups
 * return -1 when nothing matches. The formatting helpers parse typed times and render money and
 * page labels.
 */
#pragma warning disable CS0436
using System;

using System.Text.Json;
using System.Text.Json.Serialization;
using TALRIVO.Application;
using TALRIVO.Commercial;
using DorneRa.Desktop.Controls;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using TALRIVO.Updater;
using Velopack;
using VelopackApp = Velopack.VelopackApp;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Linear scan that returns the first entry whose sequence matches, so if sequences repeat, the
    /// earliest one wins.
    /// </summary>
    private int HistoryIndex(long sequence)
    {
        for (var index = 0; index < _autoHistory.Count; index++) if (_autoHistory[index].Sequence == sequence) return index;
        return -1;
    }

    private int PreferredHistoryIndex()
    {
        // Operators inspecting evidence should land on the newest executed decision;
        // a later background evaluation in another market should not displace it.
        for (var index = _autoHistory.Count - 1; index >= 0; index--)
            if (_autoHistory[index].ExecutionReason == FutureTrendDecisionReason.Executed) return index;
        // Also reached when the history is empty or holds no executed decision.
        return -1;
    }

    internal static string CandidatePageLabel(int shown, int total, string label)
        => Loc.Format("Replay_0_of_1_2_Full_evidence_remains_in_the_saved_r_f2fc14e", shown, total, label);

    /// <summary>
    /// Null text becomes empty and then fails to parse, so both empty and malformed input throw
    /// FormatException; "09:30:15.5" matches the third pattern.
    /// </summary>
    internal static TimeOnly TimeInput(TextBox box)
        => TimeOnly.ParseExact(box.Text ?? "", ["HH:mm", "HH:mm:ss", "HH:mm:ss.FFFFFFF"], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);

    /// <summary>
    /// Null shows the localized unavailable text; otherwise, for example, 1234.5 shows as
    /// "1,234.50" under en-US.
    /// </summary>
    internal static string Money(decimal? value)
        => value?.ToString("N2", System.Globalization.CultureInfo.CurrentCulture) ?? Loc.Text("Replay_Unavailable_2c9c1f7");
}
