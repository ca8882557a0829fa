/*
 * Turns an optional number into display text, falling back to localized wording when no value is
 * set.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class WorkstationBackupWindow : Window
{
    /// <summary>
    /// Invariant culture, up to two decimals: 3.456 gives "3.46" and 2.0 gives "2"; null picks the
    /// text by isMain.
    /// </summary>
    private static string FormatOptionalNumber(double? value, bool isMain) =>
        value?.ToString("0.##", CultureInfo.InvariantCulture)
        ?? (isMain ? Loc.Text("Replay_automatic_ebe8872") : Loc.Text("Replay_keep_1264bdf"));
}
