/*
 * Derives three clock-panel values from broker and instrument state: an estimated broker time, one
 * trend figure, and a brief up/down flash direction. BrokerClockProjection yields a reading only
 * while connected and the server-time response is recent. ClockTrendProjection takes the trend
 * from exactly one matching FCE/YM pairing. ClockValueFlash keeps state between calls, so each
 * instance should see the successive values of a single series.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public static class BrokerClockProjection
{
    /// <summary>
    /// Exclusive bound: an age of 4.9 s passes, while 5 s is rejected.
    /// </summary>
    public static readonly TimeSpan MaximumResponseAge = TimeSpan.FromSeconds(5);

    public static bool TryResolve(
        BrokerSessionSnapshot session,
        DateTimeOffset nowUtc,
        out BrokerClockReading reading)
    {
        reading = default;
        if (session.State != BrokerConnectionState.Connected
            || session.ServerTimeReceivedAtUtc is not { } receivedAt)
        {
            return false;
        }
        var age = nowUtc - receivedAt;
        // A negative age means the receipt stamp is later than nowUtc and is rejected; the server
        // time must parse in round-trip "O" format.
        if (age < TimeSpan.Zero
            || age >= MaximumResponseAge
            || !DateTimeOffset.TryParseExact(
                   session.ServerTime,
                   "O",
                   System.Globalization.CultureInfo.InvariantCulture,
                   System.Globalization.DateTimeStyles.None,
                   out var brokerTime))
        {
            return false;
        }
        // Adds the elapsed age to the broker's stamp, e.g. server time 10:00:00 received 2 s ago
        // gives 10:00:02 UTC.
        reading = new BrokerClockReading(brokerTime.ToUniversalTime() + age, age);
        return true;
    }
}

public readonly record struct BrokerClockReading(DateTimeOffset TimeUtc, TimeSpan ResponseAge);

public static class ClockTrendProjection
{
    public static decimal? Resolve(IReadOnlyList<InstrumentRuntimeState> states)
    {
        // When stable keys repeat, only the first state is kept, so ToDictionary cannot throw on
        // duplicates.
        var byKey = states.GroupBy(
                state => state.Instrument.StableKey,
                StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.First(),
                StringComparer.OrdinalIgnoreCase);
        // The candidate's benchmark key must resolve, case-insensitively, to a YM future within
        // the same list.
        var candidates = states.Where(state =>
                IsFce(state.Instrument)
                && state.Indicators.MainTrendUsesBase100
                && state.Indicators.RelativeStrengthAnchorId == "fce-ym-0800"
                && state.Indicators.MainTrend is not null
                && byKey.TryGetValue(state.Indicators.BenchmarkInstrumentKey, out var benchmark)
                && IsYm(benchmark.Instrument))
            .ToArray();
        // No match or several matches both give null rather than an arbitrary pick.
        return candidates.Length == 1 ? candidates[0].Indicators.MainTrend : null;
    }

    private static bool IsFce(ResolvedInstrument instrument) =>
        instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
            && (instrument.TradingClass.Equals("FCE", StringComparison.OrdinalIgnoreCase)
                || instrument.Symbol.Equals("CAC40", StringComparison.OrdinalIgnoreCase)
                || instrument.DisplaySymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase)
                || instrument.LocalSymbol.StartsWith("FCE", StringComparison.OrdinalIgnoreCase));

    private static bool IsYm(ResolvedInstrument instrument) =>
        instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
            && (instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase)
                || instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase)
                || instrument.DisplaySymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase)
                || instrument.LocalSymbol.StartsWith("YM", StringComparison.OrdinalIgnoreCase));
}

public sealed class ClockValueFlash
{
    private decimal? _previous;
    private int _direction;
    private DateTimeOffset _expiresAtUtc;

    /// <summary>
    /// Returns 1 or -1 while a change flash is active, else 0; null clears history so the next
    /// value only seeds it.
    /// </summary>
    public int Observe(decimal? value, DateTimeOffset nowUtc, TimeSpan duration)
    {
        if (value is not { } next)
        {
            _previous = null;
            _direction = 0;
            return 0;
        }
        // Example: 10 then 12 with a 2 s duration returns 1 until 2 s pass; equal values leave the
        // timer running.
        if (_previous is { } previous && next != previous)
        {
            _direction = next > previous ? 1 : -1;
            _expiresAtUtc = nowUtc + duration;
        }
        _previous = next;
        // A non-positive duration suppresses the flash entirely.
        if (duration <= TimeSpan.Zero || nowUtc >= _expiresAtUtc)
        {
            _direction = 0;
        }
        return _direction;
    }
}
