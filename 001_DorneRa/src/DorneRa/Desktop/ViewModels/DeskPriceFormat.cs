/*
 * Turns decimal prices into display text and chooses how many decimals each instrument shows.
 * Format prints the exact value when Decimals is null; otherwise it rounds, or truncates, to that
 * many places. Both paths use a space as the group separator and a dot as the decimal separator.
 * Resolve derives a resolution from the applicable price increment, or from the digits in the
 * data, and then applies the instrument's display preference. ForInstruments caches one format per
 * stable key, and ApplyWorkspacePreferences copies workspace display settings onto a replay
 * snapshot.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>Completely presentation-only price formatting.</summary>
public readonly record struct DeskPriceFormat(int? Decimals, bool Truncate = false)
{
    /// <summary>
    /// Optional digits drop trailing zeros, so 1234.50 prints as "1 234.5".
    /// </summary>
    private const string ExactPattern = "#,##0.############################";
    private static readonly NumberFormatInfo NumberFormat = new() { NumberGroupSeparator = " ", NumberDecimalSeparator = "." };

    public string Format(decimal? value, string missing = "—")
    {
        if (!value.HasValue) return missing;
        // default(DeskPriceFormat) has null Decimals and takes this exact path.
        if (Decimals is not { } digits) return value.Value.ToString(ExactPattern, NumberFormat);
        // With digits 2, truncation turns 1.239 into 1.23, and away-from-zero rounding turns 1.235
        // into 1.24.
        var rounded = decimal.Round(value.Value, digits,
            Truncate ? MidpointRounding.ToZero : MidpointRounding.AwayFromZero);
        return rounded.ToString("N" + digits.ToString(CultureInfo.InvariantCulture), NumberFormat);
    }

    internal static (DeskPriceFormat Format, int Resolution) Resolve(InstrumentRuntimeState state)
    {
        var quote = state.Quote;
        // A missing quote counts as zero on every side.
        var bid = quote?.Bid ?? 0;
        var ask = quote?.Ask ?? 0;
        var last = quote?.Last ?? 0;
        // The quote is live only when bid is positive and ask is strictly above it. A locked or
        // crossed quote does not count.
        var liveQuote = bid > 0 && ask > bid;
        // Keep premarket indications while no real quote is available; once a
        // quote exists, its current values dominate stale premarket history.
        decimal[] indications = last <= 0 && bid <= 0 && ask <= 0
            ? [.. RecentPrices(state).Where(price => price > 0)]
            : [];
        // Picks the first positive value among last, bid, ask and the first indication, else 0.
        // ApplicableStep then falls back to MinTick.
        var representative = last > 0 ? last : bid > 0 ? bid : ask > 0 ? ask : indications.FirstOrDefault();
        var step = ApplicableStep(state.Instrument, representative);
        var data = Math.Max(DecimalPlaces(last), Math.Max(DecimalPlaces(bid), DecimalPlaces(ask)));
        foreach (var indication in indications) data = Math.Max(data, DecimalPlaces(indication));
        // A step of 0.005 gives 3. Without a positive step, the most decimals seen in the data are
        // used.
        var resolution = step > 0 ? DecimalPlaces(step) : data;
        var settings = state.Preferences.Display.PriceDisplay;
        // Full mode always prints the exact value.
        if (settings?.Mode == QuotePriceDisplayMode.Full) return (default(DeskPriceFormat), resolution);
        if (settings?.Mode == QuotePriceDisplayMode.CustomDecimals)
            return (new(Math.Clamp(settings.Decimals, 0, resolution)), resolution);
        // With no usable step, the exact value is printed.
        if (step <= 0) return (default(DeskPriceFormat), resolution);

        // A tiered rule can give bid and ask different increments, so the finer of the two widens
        // the decimals.
        var aligned = liveQuote
            ? Math.Max(resolution, Math.Max(
                DecimalPlaces(ApplicableStep(state.Instrument, bid)),
                DecimalPlaces(ApplicableStep(state.Instrument, ask))))
            : resolution;
        if (liveQuote && aligned > 0)
        {
            // Drops one digit, with truncation, when the spread is at least one unit at that place
            // and the truncated bid and ask still differ. For example, bid 10.10 and ask 10.25
            // give 1 truncated decimal, while bid 10.12 and ask 10.15 keep 2.
            var places = aligned - 1;
            if (ask - bid >= UnitAt(places)
                && decimal.Round(bid, places, MidpointRounding.ToZero) != decimal.Round(ask, places, MidpointRounding.ToZero))
                return (new(places, Truncate: true), resolution);
        }
        return (new(aligned), resolution);
    }

    internal static Func<string, DeskPriceFormat> ForInstruments(IEnumerable<InstrumentRuntimeState> states)
    {
        // Keys compare case-insensitively. ToDictionary throws ArgumentException on a duplicate
        // key.
        var formats = states.ToDictionary(
            state => state.Instrument.StableKey,
            state => Resolve(state).Format,
            StringComparer.OrdinalIgnoreCase);
        // An unknown key yields the default format, which prints the exact value.
        return key => formats.GetValueOrDefault(key);
    }

    /// <summary>Apply the current workspace's instrument-local settings to a restored Replay snapshot.</summary>
    internal static ReplaySnapshot ApplyWorkspacePreferences(
        ReplaySnapshot snapshot, Func<IReadOnlyList<InstrumentRuntimeState>>? workspace)
    {
        // The snapshot is returned unchanged when there is no workspace or no instrument.
        if (workspace is null || snapshot.Instruments.Count == 0) return snapshot;
        var settings = workspace().ToDictionary(state => state.Instrument.StableKey,
            state => state.Preferences.Display.PriceDisplay, StringComparer.OrdinalIgnoreCase);
        // Only instruments whose workspace setting differs are rebuilt; all others keep their
        // original instance.
        return snapshot with { Instruments = [.. snapshot.Instruments.Select(state =>
            settings.TryGetValue(state.Instrument.StableKey, out var display) && display != state.Preferences.Display.PriceDisplay
                ? state with { Preferences = state.Preferences with { Display = state.Preferences.Display with { PriceDisplay = display } } }
                : state)] };
    }

    /// <summary>
    /// At most the first 8 prices. In bar mode, bars with zero volume are skipped.
    /// </summary>
    private static IEnumerable<decimal> RecentPrices(InstrumentRuntimeState state) =>
        state.Preferences.Tape.DisplayMode == QuoteTapeDisplayMode.FiveSecondBars
            ? state.Bars.Where(bar => bar.Volume > 0).Take(8).Select(bar => bar.Close)
            : state.Tape.Take(8).Select(trade => trade.Price);

    /// <summary>Publisher's current tier when it covers this instrument, otherwise ContractDetails.</summary>
    private static decimal ApplicableStep(ResolvedInstrument instrument, decimal price) =>
        price > 0 && instrument.PriceRule is { IsValid: true } rule
            && rule.Exchange.Equals(instrument.Exchange, StringComparison.OrdinalIgnoreCase)
                ? rule.Increments.LastOrDefault(tier => tier.LowEdge <= price)?.Increment ?? instrument.MinTick
                : instrument.MinTick;

    /// <summary>
    /// Whole values give 0. Otherwise the digits after the dot in the exact form are counted, so
    /// 0.0050 gives 3.
    /// </summary>
    private static int DecimalPlaces(decimal value)
    {
        if (decimal.Truncate(value) == value) return 0;
        var exact = value.ToString(ExactPattern, NumberFormat);
        return exact.Length - exact.IndexOf('.') - 1;
    }

    /// <summary>
    /// Repeated division is exact in decimal, so UnitAt(2) is 0.01.
    /// </summary>
    private static decimal UnitAt(int digits)
    {
        var result = 1m;
        for (var index = 0; index < digits; index++) result /= 10m;
        return result;
    }
}
