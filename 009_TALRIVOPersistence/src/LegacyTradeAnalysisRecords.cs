namespace TALRIVO.Persistence;

/// <summary>
/// Which trades a legacy analysis covers. Empty account/currency/strategy mean
/// "no criterion"; the unknown-only flags pick trades without a currency or strategy.
/// </summary>
public sealed record LegacyTradeSelection(
    string Account,
    string? Currency = null,
    string? Strategy = null,
    DateOnly? FromEntryDate = null,
    DateOnly? ThroughEntryDate = null,
    bool UnknownCurrencyOnly = false,
    bool UnknownStrategyOnly = false);

/// <summary>
/// Totals over a set of trades in one currency, as the legacy analysis reported them.
/// </summary>
public sealed record LegacyTradeTotals(
    string Currency,
    int Count,
    int Positive,
    int Flat,
    int Negative,
    int UnknownNet,
    decimal? Gross,
    decimal? Fees,
    decimal? Net,
    decimal? AverageNet,
    decimal? MaximumNet,
    decimal? MinimumNet,
    decimal? LegacyNonnegativePercent,
    decimal? AverageHoldingMinutes);

/// <summary>
/// Totals for one currency, strategy, type and symbol group.
/// </summary>
public sealed record LegacyTradeGroup(
    string Currency,
    string Strategy,
    string Type,
    string Symbol,
    LegacyTradeTotals Totals);

/// <summary>
/// Totals for one entry date and currency.
/// </summary>
public sealed record LegacyTradeDay(
    DateOnly EntryDate,
    string Currency,
    LegacyTradeTotals Totals);
