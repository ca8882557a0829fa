/*
 * Adds a private record pairing a key and label with a portfolio snapshot.
 */
using TALRIVO.Domain;
using Avalonia.Controls;

namespace DorneRa.Desktop.Controls;

public partial class AccountDashboardView : UserControl
{
    /// <summary>
    /// As a record, two choices are equal when all three values match.
    /// </summary>
    private sealed record PortfolioChoice(
        string Key,
        string Label,
        RecordedPortfolioSnapshot Item);
}
