/*
 * Picks the source contract from the FCE/CAC40 family and the benchmark from the YM family out of
 * a replay's resolved instruments. Each role is resolved on its own by ResolveRole, either from an
 * explicitly requested stable key or, when none is given, by requiring exactly one distinct family
 * member; the two results must then have different stable keys.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record FutureTrendContractPair(ResolvedInstrument Source, ResolvedInstrument Benchmark)
{
    public string Label => $"{Source.DisplaySymbol} / {Benchmark.DisplaySymbol}";
}

/// <summary>
/// Resolves the FCE/YM contract pair while allowing an explicit contract
/// selection in a replay containing multiple expiries.
/// </summary>
public static class FutureTrendContractPairResolver
{
    public static FutureTrendContractPair Resolve(IReadOnlyList<ResolvedInstrument> instruments,
        string? sourceKey = null, string? benchmarkKey = null)
    {
        ArgumentNullException.ThrowIfNull(instruments);
        var source = ResolveRole(instruments, sourceKey, IsFceFamily, "FCE/CAC40", "source");
        var benchmark = ResolveRole(instruments, benchmarkKey, IsYmFamily, "YM", "benchmark");
        if (source.StableKey.Equals(benchmark.StableKey, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("The FTF source and benchmark must be two different contracts.");
        return new FutureTrendContractPair(source, benchmark);
    }

    private static ResolvedInstrument ResolveRole(IReadOnlyList<ResolvedInstrument> instruments,
        string? requestedKey, Func<ResolvedInstrument, bool> family, string familyLabel, string roleLabel)
    {
        if (!string.IsNullOrWhiteSpace(requestedKey))
        {
            // An explicit key is trimmed and matched case-insensitively against StableKey; it must
            // match exactly one entry and that entry must belong to the role's family, otherwise
            // an ArgumentException names the problem.
            var requested = instruments
                .Where(item => item.StableKey.Equals(requestedKey.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (requested.Length == 0)
                throw new ArgumentException($"The selected FTF {roleLabel} contract '{requestedKey.Trim()}' is not present in the replay.");
            // Unlike the implicit path below, two entries sharing the requested key are an error
            // rather than being merged.
            if (requested.Length > 1)
                throw new ArgumentException($"The selected FTF {roleLabel} key '{requestedKey.Trim()}' resolves to multiple contracts.");
            if (!family(requested[0]))
                throw new ArgumentException($"The FTF {roleLabel} must be a {familyLabel} future; '{requested[0].DisplaySymbol}' is not in that family.");
            return requested[0];
        }

        // Entries with the same stable key collapse to the first, so a replay listing one contract
        // twice still resolves; two different expiries of the family give two matches and force an
        // explicit key.
        var matches = instruments.Where(family)
            .GroupBy(item => item.StableKey, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToArray();
        return matches.Length switch
        {
            0 => throw new ArgumentException($"The replay does not contain a {familyLabel} future for the FTF {roleLabel}."),
            1 => matches[0],
            _ => throw new ArgumentException($"The replay contains multiple {familyLabel} contracts; select the exact FTF {roleLabel} expiry explicitly.")
        };
    }

    /// <summary>
    /// A future belongs to the family if its trading class or symbol equals the family code or its
    /// display or local symbol starts with it; a security type other than FUT always fails.
    /// </summary>
    public static bool IsFceFamily(ResolvedInstrument instrument) =>
        instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
        && (instrument.TradingClass.Equals("FCE", StringComparison.OrdinalIgnoreCase)
            || instrument.Symbol.Equals("CAC40", StringComparison.OrdinalIgnoreCase)
            || instrument.DisplaySymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase)
            || instrument.LocalSymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase));

    public static bool IsYmFamily(ResolvedInstrument instrument) =>
        instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
        && (instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase)
            || instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase)
            || instrument.DisplaySymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase)
            || instrument.LocalSymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase));
}
