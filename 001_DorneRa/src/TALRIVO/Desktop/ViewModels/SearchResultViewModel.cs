/*
 * Wraps a resolved instrument and derives read-only display text from it on every read, without
 * caching or change notification.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed class SearchResultViewModel
{
    public SearchResultViewModel(ResolvedInstrument instrument, bool isCurrentContract = false)
    {
        Instrument = instrument;
        IsCurrentContract = isCurrentContract;
    }

    public ResolvedInstrument Instrument { get; }

    public bool IsCurrentContract { get; }

    /// <summary>
    /// Non-current contracts get an empty string rather than null.
    /// </summary>
    public string CurrentContractBadge => IsCurrentContract ? "Current" : string.Empty;

    public string DisplaySymbol => Instrument.DisplaySymbol;

    /// <summary>
    /// A contract month is appended after one space only when it is not blank.
    /// </summary>
    public string MarketText =>
        $"{Instrument.SecurityType} {Instrument.MarketCode} {Instrument.Currency}" +
        (string.IsNullOrWhiteSpace(Instrument.LastTradeDateOrContractMonth) ? string.Empty : " " + Instrument.LastTradeDateOrContractMonth);

    /// <summary>
    /// A blank LongName falls back to symbol and ConId, e.g. ABC with ConId 42 gives "ABC #42".
    /// </summary>
    public string Description =>
        string.IsNullOrWhiteSpace(Instrument.LongName)
            ? $"{Instrument.Symbol} #{Instrument.ConId}"
            : Instrument.LongName;
}
