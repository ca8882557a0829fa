/*
 * Immutable record holding preformatted display strings for one trade dashboard card.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record TradeDashboardCard(
    string Title,
    string Currency,
    string Net,
    string GrossAndFees,
    string Closed,
    string Outcomes,
    string WinRate,
    string Remaining);
