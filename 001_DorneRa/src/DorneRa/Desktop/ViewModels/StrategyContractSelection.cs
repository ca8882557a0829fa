/*
 * Checks that a strategy's market source and benchmark pick out usable futures from the loaded
 * instruments, and turns the outcome into a readiness flag plus a message. Project resolves each
 * side through ResolveSelected, using the family predicate the strategy calls for. It then reports
 * the first missing side through Missing, validates the pair and formats it with Describe. A
 * missing side, a rejected pair or an ArgumentException from the pair checks comes back as a
 * record with IsReady false and a message.
 */
using System.Globalization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Resolves the market source and benchmark futures a strategy needs from the instrument universe.
/// Future-trend strategies need an FCE / CAC40 source against a YM benchmark; the others need an
/// EUR future against a USD future.
/// </summary>
public sealed record StrategyContractSelection(
    ResolvedInstrument? Source,
    ResolvedInstrument? Benchmark,
    bool IsReady,
    string Message)
{
    public static StrategyContractSelection Project(
        IReadOnlyList<ResolvedInstrument> instruments,
        BacktestStrategy strategy,
        string sourceKey,
        string benchmarkKey,
        bool suggestDefaults = false)
    {
        // Only FutureTrendFollowing takes the FCE / YM families; the other strategies are held
        // to EUR and USD futures.
        var ftf = strategy is BacktestStrategy.FutureTrendFollowing;
        // The family predicate only matters when the key is blank and defaults are suggested; an
        // explicit key is matched by StableKey alone, whatever its family.
        var source = ResolveSelected(instruments, sourceKey, ftf ? FutureTrendContractPairResolver.IsFceFamily : IsEuroFuture, suggestDefaults, ftf);
        var benchmark = ResolveSelected(instruments, benchmarkKey, ftf ? FutureTrendContractPairResolver.IsYmFamily : IsDollarFuture, suggestDefaults, ftf);
        // The source is checked first, so when both sides are missing the message names only the
        // source.
        if (source is null)
        {
            return new StrategyContractSelection(source, benchmark, false, Missing(sourceKey, ftf ? "FCE / CAC40" : "EUR future", ftf ? FutureTrendContractPairResolver.IsFceFamily : IsEuroFuture, instruments));
        }
        if (benchmark is null)
        {
            return new StrategyContractSelection(source, benchmark, false, Missing(benchmarkKey, ftf ? "YM" : "USD future", ftf ? FutureTrendContractPairResolver.IsYmFamily : IsDollarFuture, instruments));
        }

        try
        {
            if (ftf)
            {
                // The resolved pair is discarded; the call serves as validation, and if it raises
                // an ArgumentException, that message becomes the not-ready result below.
                _ = FutureTrendContractPairResolver.Resolve(instruments, source.StableKey, benchmark.StableKey);
            }

            // Explicit keys skip the family filter, so this catches a hand-picked non-EUR source
            // or non-USD benchmark; it applies only to TrendFollowing and MeanReversion.
            if (strategy is BacktestStrategy.TrendFollowing or BacktestStrategy.MeanReversion && (!IsEuroFuture(source) || !IsDollarFuture(benchmark)))
            {
                return new StrategyContractSelection(source, benchmark, false, "AutoTrade needs an EUR future as market source and a USD future as benchmark.");
            }

            var title = ftf ? "FTF pair" : "AutoTrade market";
            return new StrategyContractSelection(source, benchmark, true, $"{title} · {Describe(source)} / {Describe(benchmark)}");
        }
        catch (ArgumentException exception)
        {
            return new StrategyContractSelection(source, benchmark, false, exception.Message);
        }
    }

    /// <summary>
    /// An expiry of 20250321 becomes 2025-03-21, any other non-blank expiry is shown as is, and a
    /// multiplier of 5 in EUR ends the label with "× 5 EUR".
    /// </summary>
    public static string Describe(ResolvedInstrument instrument)
    {
        var expiry = instrument.LastTradeDateOrContractMonth;
        var formattedExpiry = DateOnly.TryParseExact(
            expiry, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : string.IsNullOrWhiteSpace(expiry) ? "expiry unavailable" : expiry;
        var multiplier = string.IsNullOrWhiteSpace(instrument.Multiplier) ? "multiplier unavailable" : $"× {instrument.Multiplier}";
        return $"{instrument.DisplaySymbol} · {formattedExpiry} · {multiplier} {instrument.Currency}";
    }

    /// <summary>
    /// Security type and currency are compared ignoring case, so "fut" and "eur" also match.
    /// </summary>
    private static bool IsEuroFuture(ResolvedInstrument instrument)
        => instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) && instrument.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase);

    private static bool IsDollarFuture(ResolvedInstrument instrument)
        => instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) && instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A non-blank key must match exactly one instrument by StableKey, ignoring case; no match or a
    /// duplicate gives null. With a blank key a default comes only when suggestDefaults is set:
    /// future-trend pairs need a single family member, other strategies take the first match in
    /// list order.
    /// </summary>
    private static ResolvedInstrument? ResolveSelected(
        IReadOnlyList<ResolvedInstrument> instruments,
        string stableKey,
        Func<ResolvedInstrument, bool> family,
        bool suggestDefaults,
        bool futureTrendFollowing)
    {
        if (!string.IsNullOrWhiteSpace(stableKey))
        {
            var exact = instruments.Where(item => item.StableKey.Equals(stableKey, StringComparison.OrdinalIgnoreCase)).ToArray();
            return exact.Length == 1 ? exact[0] : null;
        }

        if (!suggestDefaults) return null;
        var candidates = instruments.Where(family).ToArray();
        return futureTrendFollowing
            ? candidates.Length == 1 ? candidates[0] : null
            : candidates.FirstOrDefault();
    }

    /// <summary>
    /// A non-blank key means the chosen contract is gone or duplicated; otherwise the family count
    /// picks the hint: 0 asks to add it, 2 or more asks for the expiry, 1 just asks for a
    /// selection.
    /// </summary>
    private static string Missing(string requested, string role, Func<ResolvedInstrument, bool> family, IReadOnlyList<ResolvedInstrument> instruments)
    {
        if (!string.IsNullOrWhiteSpace(requested))
        {
            return $"The selected {role} contract is missing or ambiguous in the workspace. Select its exact contract again.";
        }

        var matches = instruments.Count(family);
        return matches == 0
            ? $"No {role} contract is available. Add it to the desk, then reload the instruments."
            : matches > 1 ? $"Several {role} contracts are available. Select the exact expiry." : $"Select the {role} contract.";
    }
}
