/*
 * Builds the list of source-to-benchmark instrument links. Configured relations take priority: any
 * missing either key are dropped, and both keys are trimmed and upper-cased. Only when none remain
 * are links inferred from the instrument list. FCE-family futures are paired with the first
 * YM-family future. Stocks are paired with that YM future when quoted in USD and with the first
 * FCE-family future otherwise.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class LegacyBenchmarkRelationResolver
{
    public static IReadOnlyList<BenchmarkRelation> Resolve(IReadOnlyList<BenchmarkRelation> configuredRelations, IReadOnlyList<ResolvedInstrument> instruments)
    {
        // Relations with a blank key are discarded before normalization, so a list holding only
        // blank entries falls through to inference.
        BenchmarkRelation[] normalized = configuredRelations
            .Where(relation => !string.IsNullOrWhiteSpace(relation.SourceInstrumentKey) && !string.IsNullOrWhiteSpace(relation.BenchmarkInstrumentKey))
            .Select(relation => relation with
            {
                SourceInstrumentKey = NormalizeKey(relation.SourceInstrumentKey),
                BenchmarkInstrumentKey = NormalizeKey(relation.BenchmarkInstrumentKey)
            })
            .ToArray();
        if (normalized.Length > 0)
        {
            return normalized;
        }

        // Only the first matching instrument of each family is used as benchmark. Either one is
        // null when the list has no instrument of that family.
        ResolvedInstrument? fce = instruments.FirstOrDefault(IsFceFamily);
        ResolvedInstrument? ym = instruments.FirstOrDefault(IsYmFamily);
        var inferred = new List<BenchmarkRelation>();
        foreach (ResolvedInstrument instrument in instruments)
        {
            ResolvedInstrument? benchmark = ResolveLegacyBenchmark(instrument, fce, ym);
            // Skips instruments that get no benchmark and stops an instrument from being linked to
            // itself, comparing keys case-insensitively.
            if (benchmark is null || instrument.StableKey.Equals(benchmark.StableKey, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            inferred.Add(new BenchmarkRelation
            {
                SourceInstrumentKey = instrument.StableKey,
                BenchmarkInstrumentKey = benchmark.StableKey,
                BenchmarkDisplaySymbol = benchmark.DisplaySymbol
            });
        }

        return inferred;
    }

    /// <summary>
    /// FCE-family futures get the YM candidate. Stocks get YM when Currency is USD in any case, and
    /// the FCE candidate otherwise. Every other instrument gets null.
    /// </summary>
    private static ResolvedInstrument? ResolveLegacyBenchmark(ResolvedInstrument source, ResolvedInstrument? fce, ResolvedInstrument? ym)
    {
        if (IsFceFamily(source))
        {
            return ym;
        }

        if (!IsStock(source))
        {
            return null;
        }

        return source.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase) ? ym : fce;
    }

    private static bool IsStock(ResolvedInstrument instrument)
    {
        return instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A future belongs to the family when its trading class, its symbol or its display-symbol
    /// prefix matches, all compared case-insensitively.
    /// </summary>
    private static bool IsFceFamily(ResolvedInstrument instrument)
    {
        return instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
            && (instrument.TradingClass.Equals("FCE", StringComparison.OrdinalIgnoreCase)
                || instrument.Symbol.Equals("CAC40", StringComparison.OrdinalIgnoreCase)
                || instrument.DisplaySymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsYmFamily(ResolvedInstrument instrument)
    {
        return instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
            && (instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase)
                || instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase)
                || instrument.DisplaySymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase));
    }

    private static string NormalizeKey(string instrumentKey)
    {
        return instrumentKey.Trim().ToUpperInvariant();
    }
}
