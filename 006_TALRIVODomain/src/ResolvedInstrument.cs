namespace TALRIVO.Domain;

/// <summary>
/// One broker contract as resolved from the contract details. Text fields default to empty, never
/// null.
/// </summary>
public sealed record ResolvedInstrument
{
    public int ConId { get; init; }
    public string Symbol { get; init; } = string.Empty;
    public string LocalSymbol { get; init; } = string.Empty;
    public string DisplaySymbol { get; init; } = string.Empty;
    public string LongName { get; init; } = string.Empty;
    public string SecurityType { get; init; } = string.Empty;
    public string Exchange { get; init; } = string.Empty;
    public string PrimaryExchange { get; init; } = string.Empty;
    public string Currency { get; init; } = string.Empty;
    public string TradingClass { get; init; } = string.Empty;
    public string Multiplier { get; init; } = string.Empty;
    public decimal MinTick { get; init; }
    public ContractPriceRule? PriceRule { get; init; }
    public string LastTradeDateOrContractMonth { get; init; } = string.Empty;
    public string ContractMonth { get; init; } = string.Empty;
    public string RealExpirationDate { get; init; } = string.Empty;
    public string TimeZoneId { get; init; } = string.Empty;
    public string TradingHours { get; init; } = string.Empty;
    public string LiquidHours { get; init; } = string.Empty;
    public string Industry { get; init; } = string.Empty;
    public string Category { get; init; } = string.Empty;
    public string Subcategory { get; init; } = string.Empty;
    public string SessionScheduleSource { get; init; } = string.Empty;
    public string SessionScheduleEvidence { get; init; } = string.Empty;

    /// <summary>
    /// Key kept for an instrument without a broker contract id (for example a legacy lookup).
    /// </summary>
    public string PersistenceKey { get; init; } = string.Empty;

    /// <summary>
    /// "IB:" plus the contract id when the broker identified the contract, otherwise the
    /// persistence key, otherwise security type and symbol.
    /// </summary>
    public string StableKey => ConId > 0
        ? "IB:" + ConId.ToString(System.Globalization.CultureInfo.InvariantCulture)
        : !string.IsNullOrWhiteSpace(PersistenceKey) ? PersistenceKey
        : $"{SecurityType}:{Symbol}".ToUpperInvariant();

    public string DisplayName => string.IsNullOrWhiteSpace(DisplaySymbol) ? Symbol : DisplaySymbol;

    public string MarketCode => string.IsNullOrWhiteSpace(PrimaryExchange) ? Exchange : PrimaryExchange;
}
