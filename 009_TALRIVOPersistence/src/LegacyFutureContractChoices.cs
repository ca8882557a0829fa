/*
 * Turns a legacy future contract row into a concrete contract choice, built either from a typed
 * expiry and exchange or from a broker-supplied instrument. ExactExpiry and BrokerContract each
 * build a LegacyFutureContractChoice and pass it to Validate. Validate throws ArgumentException
 * when the choice leaves the seed's future family or breaks its method's identity rules.
 * Candidates runs each broker instrument through BrokerContract and drops those that throw or
 * expire before today. It returns the rest deduplicated by ConId and sorted by expiry.
 */
using System.Collections.Immutable;
using System.Data;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// A legacy contract row whose future needs a concrete contract, with the instrument read from it.
/// </summary>
public sealed record LegacyFutureContractRequest(string SourceSha256, LegacyContractPresetRow Source, ResolvedInstrument Seed);

/// <summary>
/// The contract chosen for one source row, and how it was chosen.
/// </summary>
public sealed record LegacyFutureContractChoice(
    string SourceSha256, int Row, LegacyFutureChoiceMethod Method, ResolvedInstrument Instrument, DateTimeOffset ChosenUtc);

public static class LegacyFutureContractChoices
{
    /// <summary>
    /// A FUT whose symbol is FCE in any case is rewritten to symbol CAC40 with trading class FCE.
    /// Every other instrument is returned unchanged.
    /// </summary>
    public static ResolvedInstrument NormalizeFceLookup(ResolvedInstrument seed)
    {
        if (seed.SecurityType != "FUT"
            || !seed.Symbol.Equals("FCE", StringComparison.OrdinalIgnoreCase))
            return seed;
        return seed with { Symbol = "CAC40", TradingClass = "FCE" };
    }
    public static string LookupKey(ResolvedInstrument instrument)
    {
        // Each field is prefixed with its length so that neighbouring fields cannot blur together.
        // For example, symbol "AB" with exchange "C" gives "2:AB1:C", while "A" with "BC" gives
        // "1:A2:BC".
        var material = string.Concat(new[] { instrument.SecurityType, instrument.Symbol,
            instrument.Exchange, instrument.Currency, instrument.LastTradeDateOrContractMonth,
            instrument.Multiplier }.Select(value => value.Length + ":" + value));
        // The key is the fixed prefix followed by 64 uppercase hex characters of the SHA-256 of
        // the UTF-8 material.
        return "LEGACY:CONTRACT:" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(material)));
    }
    public static bool ValidExpiry(string value)
    {
        // A six-character month such as 202512 is checked by appending day 01. Eight characters
        // must parse as a full yyyyMMdd date, and any other length is invalid.
        if (value.Length == 6) return DateOnly.TryParseExact(value + "01", "yyyyMMdd",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _);
        return value.Length == 8 && DateOnly.TryParseExact(value, "yyyyMMdd",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _);
    }
    public static LegacyFutureContractChoice ExactExpiry(LegacyFutureContractRequest request, string expiry,
        string exchange, DateTimeOffset now)
    {
        // Trimming and upper-casing happen before hashing, so " eurex " and "EUREX" produce the
        // same lookup key.
        expiry = expiry.Trim(); exchange = exchange.Trim().ToUpperInvariant();
        // ConId is forced to 0 because Validate rejects an exact-expiry choice that carries a
        // broker identity.
        var instrument = NormalizeFceLookup(request.Seed) with
        { LastTradeDateOrContractMonth = expiry, Exchange = exchange, ConId = 0, PersistenceKey = "" };
        instrument = instrument with { PersistenceKey = LookupKey(instrument) };
        var choice = new LegacyFutureContractChoice(request.SourceSha256, request.Source.Row,
            LegacyFutureChoiceMethod.ExactExpiry, instrument, now);
        Validate(request, choice); return choice;
    }
    public static LegacyFutureContractChoice BrokerContract(LegacyFutureContractRequest request,
        ResolvedInstrument instrument, DateTimeOffset now)
    {
        var expiry = instrument.LastTradeDateOrContractMonth.Trim();
        // The expiry is repaired in a fixed order. A longer value whose first eight characters
        // form a valid date is cut to them, so "20251219 14:00" becomes "20251219". Failing that,
        // RealExpirationDate is tried, then ContractMonth. If none of these is valid, the raw
        // value stays and Validate rejects it.
        if (!ValidExpiry(expiry) && expiry.Length >= 8 && ValidExpiry(expiry[..8])) expiry = expiry[..8];
        else if (!ValidExpiry(expiry) && ValidExpiry(instrument.RealExpirationDate.Trim()))
            expiry = instrument.RealExpirationDate.Trim();
        else if (!ValidExpiry(expiry) && ValidExpiry(instrument.ContractMonth.Trim()))
            expiry = instrument.ContractMonth.Trim();
        var choice = new LegacyFutureContractChoice(request.SourceSha256, request.Source.Row,
            LegacyFutureChoiceMethod.BrokerContract, instrument with { LastTradeDateOrContractMonth = expiry }, now);
        Validate(request, choice); return choice;
    }
    public static void Validate(LegacyFutureContractRequest request, LegacyFutureContractChoice choice)
    {
        // A choice is only accepted for the exact source hash and row it was made for.
        if (choice.SourceSha256 != request.SourceSha256 || choice.Row != request.Source.Row)
            throw new ArgumentException("The future choice belongs to a different source or row. Review this source again.");
        var source = request.Seed; var selected = choice.Instrument;
        if (source.SecurityType != "FUT"
            || !selected.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Choose a future contract.");
        var sameSymbol = source.Symbol.Equals(selected.Symbol, StringComparison.OrdinalIgnoreCase);
        var sameFce = FutureTrendContractPairResolver.IsFceFamily(source)
            && FutureTrendContractPairResolver.IsFceFamily(selected);
        if (!sameSymbol && !sameFce) throw new ArgumentException("The chosen contract is not in the source future family.");
        if (!source.Currency.Equals(selected.Currency, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("The chosen currency differs from the source future.");
        // Multipliers are compared only when the source has one. They are compared as decimals, so
        // "10" matches "10.0". AllowDecimalPoint alone means signs or thousands separators fail
        // the parse and count as a mismatch.
        if (source.Multiplier.Length > 0 && (!decimal.TryParse(source.Multiplier,
                System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture,
                out var sourceMultiplier) || !decimal.TryParse(selected.Multiplier,
                    System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture,
                    out var selectedMultiplier) || sourceMultiplier != selectedMultiplier))
            throw new ArgumentException("The chosen multiplier differs from the source future.");
        if (!ValidExpiry(selected.LastTradeDateOrContractMonth))
            throw new ArgumentException("Choose a valid yyyyMM contract month or yyyyMMdd expiry.");
        // The literal text NULL, in any case, is treated like a missing exchange.
        if (string.IsNullOrWhiteSpace(selected.Exchange) || selected.Exchange.Length > 40
            || selected.Exchange.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Enter the contract exchange.");
        if (choice.Method == LegacyFutureChoiceMethod.BrokerContract)
        {
            if (!decimal.TryParse(selected.Multiplier, System.Globalization.NumberStyles.AllowDecimalPoint,
                    System.Globalization.CultureInfo.InvariantCulture, out var multiplier) || multiplier <= 0)
                throw new ArgumentException("The broker future must supply a positive multiplier.");
            // A broker choice needs a positive ConId and a StableKey written as "IB:" plus that
            // ConId. For example, ConId 12345 requires "IB:12345".
            if (selected.ConId <= 0 || selected.StableKey != "IB:" + selected.ConId.ToString(
                    System.Globalization.CultureInfo.InvariantCulture))
                throw new ArgumentException("The broker choice must have a canonical identified IB contract.");
        }
        else if (choice.Method == LegacyFutureChoiceMethod.ExactExpiry)
        {
            // An exact-expiry choice must carry a StableKey equal to the hash LookupKey recomputes
            // from its own fields.
            if (selected.ConId != 0 || selected.StableKey != LookupKey(selected))
                throw new ArgumentException("An exact-expiry lookup must not claim an IB identity.");
        }
        else throw new ArgumentException("Unsupported future-choice method.");
    }
    public static IReadOnlyList<ResolvedInstrument> Candidates(LegacyFutureContractRequest request,
        IReadOnlyList<ResolvedInstrument> instruments, DateOnly today)
    {
        var candidates = new List<ResolvedInstrument>();
        foreach (var instrument in instruments)
        {
            try
            {
                // The timestamp is a placeholder because only choice.Instrument is kept from the
                // result.
                var choice = BrokerContract(request, instrument, DateTimeOffset.UnixEpoch);
                // Only contracts whose expiry resolves to today or later are kept. An unresolvable
                // expiry drops the instrument.
                if (FuturesRolloverService.TryResolveFutureExpiryDate(choice.Instrument, out var expiry)
                    && DateOnly.FromDateTime(expiry) >= today) candidates.Add(choice.Instrument);
            }
            catch (ArgumentException)
            {
            }
        }
        // Within each ConId the first instrument in input order survives. Results sort by resolved
        // expiry and then by DisplaySymbol, ignoring case.
        return candidates.GroupBy(item => item.ConId).Select(group => group.First())
            .OrderBy(item => FuturesRolloverService.TryResolveFutureExpiryDate(item, out var expiry)
                ? expiry : DateTime.MaxValue).ThenBy(item => item.DisplaySymbol,
                StringComparer.OrdinalIgnoreCase).ToArray();
    }
}
