using System.Globalization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Dashboard of one trade-accounting selection: a card per currency (Global) and a card per
/// currency and opening strategy (Strategies). Remaining counts the selection's open lots.
/// </summary>
public sealed record TradeDashboardReadout(
    string Scope,
    IReadOnlyList<TradeDashboardCard> Global,
    IReadOnlyList<TradeDashboardCard> Strategies)
{
    public static TradeDashboardReadout Project(TradeAccountingSelection selection)
    {
        var filter = selection.Filter;
        // Missing filter parts show as "*" and an open day bound as "…", so a filter with only a
        // currency set reads "EUR · * · … – …".
        var scope = string.Join(" · ",
            filter.Currency ?? "*",
            filter.OpeningStrategy ?? "*",
            $"{Day(filter.FromDay)} – {Day(filter.ThroughDay)}");
        // A global card counts the remaining lots of its currency across every strategy, while a
        // strategy card below also matches the strategy.
        var global = selection.Totals
            .Select(row => Card(selection, row, row.Currency, lot => lot.Currency == row.Currency))
            .ToArray();
        var strategies = selection.Strategies
            .Select(row => Card(selection, row, row.Strategy,
                lot => lot.Currency == row.Currency && lot.Strategy == row.Strategy))
            .ToArray();
        return new TradeDashboardReadout(scope, global, strategies);
    }

    /// <summary>
    /// The remaining predicate is applied to the whole selection's open lots, not to the row, so
    /// cards can share lots.
    /// </summary>
    private static TradeDashboardCard Card(
        TradeAccountingSelection selection,
        TradeAccountingAggregate row,
        string title,
        Func<AccountedOpenLot, bool> remaining) => new(
        title,
        row.Currency,
        Number(row.NetProfit),
        $"{Number(row.GrossProfit)} / {Number(row.Fees)}",
        $"{row.MatchedLots} · {Number(row.MatchedQuantity)}",
        $"{row.WinningLots} / {row.LosingLots} / {row.BreakEvenLots} / {row.UnknownNetLots}",
        row.WinningLotPercent is { } percent ? Number(percent) + " %" : "—",
        selection.RemainingLots.Count(remaining).ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Shows up to four decimals without group separators, so 1234.56789 becomes "1234.5679" and
    /// 2.50 becomes "2.5". Null becomes "—".
    /// </summary>
    private static string Number(decimal? value) =>
        value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";

    private static string Day(DateOnly? day) =>
        day?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "…";
}
