/*
 * Turns per-instrument runtime state into tape rows for one of three market pages: futures and
 * cash, euro stocks, or dollar stocks. Any price, change, close or volume that is not from the
 * current market date, or not from a live, fresh feed, is left null. Build drops system
 * instruments, instruments outside the page and a small excluded-symbol set, then projects each
 * remaining state through Project and orders the rows by name, then symbol. For the stock pages it
 * also counts gainers and non-gainers. SortRows re-sorts a built row list by a column label, and
 * Next cycles through the pages.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>One row of the legacy markets tape.</summary>
/// <param name="InstrumentKey">Stable configured instrument key.</param>
/// <param name="Symbol">Displayed symbol.</param>
/// <param name="Name">Display/reference name.</param>
/// <param name="Last">Fresh last price, or <c>null</c> when no fresh positive quote exists.</param>
/// <param name="ChangePercent">Day change in percentage points.</param>
/// <param name="PreviousClose">Positive previous close for the current market date, or <c>null</c>.</param>
/// <param name="Volume">Volume of a bar on the current market date, or <c>null</c>.</param>
public sealed record LegacyMarketsTapeRow(
    string InstrumentKey,
    string Symbol,
    string Name,
    decimal? Last,
    decimal? ChangePercent,
    decimal? PreviousClose,
    long? Volume);

/// <summary>Tape snapshot for one market page.</summary>
public sealed record LegacyMarketsTapeSnapshot(
    LegacyMarketsPage Page,
    IReadOnlyList<LegacyMarketsTapeRow> Rows,
    int? Gainers,
    int? NonGainers);

/// <summary>Builds and sorts the legacy markets tape.</summary>
public static class LegacyMarketsTapeProjection
{
    /// <summary>
    /// Cycles Futures → France → UnitedStates → Futures; any other page value also yields Futures.
    /// </summary>
    public static LegacyMarketsPage Next(LegacyMarketsPage page) => page switch
    {
        LegacyMarketsPage.Futures => LegacyMarketsPage.France,
        LegacyMarketsPage.France => LegacyMarketsPage.UnitedStates,
        _ => LegacyMarketsPage.Futures
    };

    /// <summary>
    /// Any unrecognised column label falls back to a name sort that uses the current culture and
    /// ignores case. Volume is widened to decimal so that it can share SortNumbers.
    /// </summary>
    public static IReadOnlyList<LegacyMarketsTapeRow> SortRows(IReadOnlyList<LegacyMarketsTapeRow> rows, string column, bool ascending) => column switch
    {
        "Symbol" => ascending
            ? rows.OrderBy(row => row.Symbol, StringComparer.CurrentCultureIgnoreCase).ToArray()
            : rows.OrderByDescending(row => row.Symbol, StringComparer.CurrentCultureIgnoreCase).ToArray(),
        "Last" => SortNumbers(rows, row => row.Last, ascending).ToArray(),
        "%" => SortNumbers(rows, row => row.ChangePercent, ascending).ToArray(),
        "Close" => SortNumbers(rows, row => row.PreviousClose, ascending).ToArray(),
        "Volume" => SortNumbers(rows, row => row.Volume is long value ? value : default(decimal?), ascending).ToArray(),
        _ => ascending
            ? rows.OrderBy(row => row.Name, StringComparer.CurrentCultureIgnoreCase).ToArray()
            : rows.OrderByDescending(row => row.Name, StringComparer.CurrentCultureIgnoreCase).ToArray()
    };

    private static IOrderedEnumerable<LegacyMarketsTapeRow> SortNumbers(IReadOnlyList<LegacyMarketsTapeRow> rows, Func<LegacyMarketsTapeRow, decimal?> value, bool ascending)
    {
        // The first key puts rows that have a value (false) before rows without one (true), so
        // missing values sort last in both directions. Ties fall back to symbol ascending either
        // way, e.g. two rows at 10.5 stay in symbol order even when sorting descending.
        return ascending
            ? rows.OrderBy(row => !value(row).HasValue).ThenBy(value).ThenBy(row => row.Symbol, StringComparer.OrdinalIgnoreCase)
            : rows.OrderBy(row => !value(row).HasValue).ThenByDescending(value).ThenBy(row => row.Symbol, StringComparer.OrdinalIgnoreCase);
    }

    public static LegacyMarketsTapeSnapshot Build(IReadOnlyList<InstrumentRuntimeState> states, DateTimeOffset nowUtc, LegacyMarketsPage page, TimeSpan? maximumQuoteAge = null)
    {
        // Thirty seconds is the default age limit handed to QuoteFreshness.Last when the caller
        // passes none.
        var age = maximumQuoteAge ?? TimeSpan.FromSeconds(30);
        // The exclusion check uses Symbol, or DisplaySymbol when Symbol is blank, trimmed and
        // compared without regard to case.
        LegacyMarketsTapeRow[] rows = states
            .Where(state => !state.IsSystemInstrument && Match(state.Instrument, page)
                && !new[] { "SPX", "GC", "COMP" }.Contains((string.IsNullOrWhiteSpace(state.Instrument.Symbol) ? state.Instrument.DisplaySymbol : state.Instrument.Symbol).Trim(), StringComparer.OrdinalIgnoreCase))
            .Select(state => Project(state, nowUtc, age))
            .OrderBy(row => row.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(row => row.Symbol, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // The futures page carries no gainer counts.
        if (page == LegacyMarketsPage.Futures)
        {
            return new LegacyMarketsTapeSnapshot(page, rows, null, null);
        }

        // Rows with no change are left out of both counts, so changes of +1.2, 0, -0.5 and null
        // give 1 gainer and 2 non-gainers; a change of exactly zero counts as a non-gainer.
        var cover = rows.Where(row => row.ChangePercent.HasValue).ToArray();
        var gainers = cover.Count(row => row.ChangePercent > 0m);
        return new LegacyMarketsTapeSnapshot(page, rows, gainers, cover.Length - gainers);
    }

    /// <summary>
    /// The stock pages split by currency, while every other page takes FUT or CASH instruments.
    /// </summary>
    private static bool Match(ResolvedInstrument instrument, LegacyMarketsPage page) => page switch
    {
        LegacyMarketsPage.France => instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
            && instrument.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase),
        LegacyMarketsPage.UnitedStates => instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
            && instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase),
        _ => instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) || instrument.SecurityType.Equals("CASH", StringComparison.OrdinalIgnoreCase)
    };

    private static LegacyMarketsTapeRow Project(InstrumentRuntimeState state, DateTimeOffset nowUtc, TimeSpan age)
    {
        var instrument = state.Instrument;
        // The EUR cash instrument gets a row with only its key, symbol and name, and all market
        // values set to null.
        if (instrument.SecurityType.Equals("CASH", StringComparison.OrdinalIgnoreCase)
            && instrument.Symbol.Equals("EUR", StringComparison.OrdinalIgnoreCase))
        {
            return new LegacyMarketsTapeRow(instrument.StableKey, instrument.DisplaySymbol,
                string.IsNullOrWhiteSpace(instrument.LongName) ? instrument.DisplaySymbol : instrument.LongName.Trim(), null, null, null, null);
        }
        QuoteTick? quote = state.Quote;
        // A quote counts for today only if it is not stamped after now and falls on the same
        // instrument market date as now.
        var today = quote is not null && quote.TimestampUtc <= nowUtc
            && MarketAnalysisService.MarketDate(instrument, quote.TimestampUtc) == MarketAnalysisService.MarketDate(instrument, nowUtc);
        // When a quote exists, its own feed state takes precedence over the status state.
        var active = state.IsSubscribed && !state.IsStale && (quote?.FeedState ?? state.QuoteStatus.State) == InstrumentFeedStateKind.Live;
        var fresh = today && active && quote is not null
            && quote.Last > decimal.Zero && QuoteFreshness.Last(quote, nowUtc, age);
        // The previous close needs only a same-day quote, not a live or fresh one.
        decimal? previous = today && quote?.PreviousClose is > decimal.Zero ? quote.PreviousClose : null;
        decimal? last = fresh ? quote!.Last : null;
        // Change is computed only when both a fresh last price and a positive previous close
        // exist; for example, last 102 over previous 100 gives (1.02 - 1) × 100 = 2.
        decimal? change = last is not null && previous is > decimal.Zero ? (last.Value / previous.Value - 1m) * 100m : null;
        DateTimeOffset? bar = quote is null ? null : QuoteFreshness.VolumeAt(quote);
        // Volume needs a same-day, active feed and a positive volume, plus a bar time from
        // QuoteFreshness.VolumeAt that is not after now and falls on the current market date. It
        // does not need the last price to be fresh.
        long? volume = today && active && quote is not null && quote.Volume > 0 && quote.TimestampUtc <= nowUtc && bar is not null
            && bar.Value <= nowUtc && MarketAnalysisService.MarketDate(instrument, bar.Value) == MarketAnalysisService.MarketDate(instrument, nowUtc)
            ? quote.Volume : null;
        var name = string.IsNullOrWhiteSpace(instrument.LongName) ? instrument.DisplaySymbol : instrument.LongName.Trim();
        return new LegacyMarketsTapeRow(instrument.StableKey, instrument.DisplaySymbol, name, last, change, previous, volume);
    }
}
