using System.Globalization;
using IBApi;
using TALRIVO.Domain;

namespace TALRIVO.IB.Transport.Official;

/// <summary>
/// Converts between IB's native contracts and the resolved instruments the workstation keeps.
/// </summary>
public static class OfficialIbContracts
{
    public static ResolvedInstrument ToInstrument(Contract contract, ContractDetails? details = null) => new()
    {
        ConId = contract.ConId,
        Symbol = contract.Symbol,
        LocalSymbol = contract.LocalSymbol,
        // A future is known by its local symbol (e.g. ESM6), a stock by its ticker.
        DisplaySymbol = contract.SecType == "FUT" && contract.LocalSymbol.Length > 0 ? contract.LocalSymbol : contract.Symbol,
        LongName = details?.LongName ?? "",
        SecurityType = contract.SecType,
        Exchange = contract.Exchange,
        PrimaryExchange = contract.PrimaryExch,
        Currency = contract.Currency,
        TradingClass = contract.TradingClass,
        Multiplier = contract.Multiplier,
        MinTick = details is null ? 0 : Decimal(details.MinTick) ?? 0,
        LastTradeDateOrContractMonth = contract.LastTradeDateOrContractMonth,
        ContractMonth = details?.ContractMonth ?? "",
        TimeZoneId = details?.TimeZoneId ?? "",
        TradingHours = details?.TradingHours ?? "",
        LiquidHours = details?.LiquidHours ?? ""
    };

    /// <summary>A known contract id alone identifies the contract; the other fields narrow a search.</summary>
    public static Contract ToContract(ResolvedInstrument instrument) => new()
    {
        ConId = instrument.ConId,
        Symbol = instrument.Symbol,
        SecType = instrument.SecurityType,
        Exchange = instrument.Exchange,
        PrimaryExch = instrument.PrimaryExchange,
        Currency = instrument.Currency,
        LocalSymbol = instrument.LocalSymbol,
        TradingClass = instrument.TradingClass,
        Multiplier = instrument.Multiplier,
        LastTradeDateOrContractMonth = instrument.LastTradeDateOrContractMonth
    };

    /// <summary>IB marks an unset price with double.MaxValue; that, and any non-finite value, reads as null.</summary>
    public static decimal? Decimal(double value) =>
        double.IsFinite(value) && Math.Abs(value) < 7.9e27 ? (decimal)value : null;

    public static decimal? Number(string value) =>
        decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : null;
}
