using System.Globalization;

namespace TALRIVO.Domain;

/// <summary>
/// Reads IB contract schedules ("20240304:0930-20240304:1600;20240305:CLOSED") in the contract's
/// time zone. Each window belongs to the date written before its start time.
/// </summary>
public static class MarketSessionResolver
{
    /// <summary>The system zone for an IB or IANA id; null when blank or unknown.</summary>
    public static TimeZoneInfo? ResolveTimeZone(string? timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId)) return null;
        try { return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId.Trim()); }
        catch (TimeZoneNotFoundException) { return null; }
        catch (InvalidTimeZoneException) { return null; }
    }

    /// <summary>
    /// Open inside a liquid-hours window, AfterHours inside trading hours only, Closed outside a
    /// known schedule, Unknown without a time zone or schedule.
    /// </summary>
    public static MarketSessionState Resolve(ResolvedInstrument instrument, DateTimeOffset nowUtc)
    {
        var zone = ResolveTimeZone(instrument.TimeZoneId);
        if (zone is null || string.IsNullOrWhiteSpace(instrument.LiquidHours) && string.IsNullOrWhiteSpace(instrument.TradingHours))
            return MarketSessionState.Unknown;
        if (Parse(instrument.LiquidHours, zone).Any(window => window.StartUtc <= nowUtc && nowUtc < window.EndUtc))
            return MarketSessionState.Open;
        if (Parse(instrument.TradingHours, zone).Any(window => window.StartUtc <= nowUtc && nowUtc < window.EndUtc))
            return MarketSessionState.AfterHours;
        return MarketSessionState.Closed;
    }

    /// <summary>Liquid-hours windows of one session date, in start order.</summary>
    public static IReadOnlyList<MarketSessionWindow> GetRegularSessionWindows(ResolvedInstrument instrument, DateOnly sessionDate)
        => Windows(instrument, instrument.LiquidHours, sessionDate);

    /// <summary>Trading-hours windows of one session date, in start order.</summary>
    public static IReadOnlyList<MarketSessionWindow> GetTradingSessionWindows(ResolvedInstrument instrument, DateOnly sessionDate)
        => Windows(instrument, instrument.TradingHours, sessionDate);

    /// <summary>
    /// The session date of the trading window holding the time; outside every window, the local
    /// date in the contract's zone (UTC when the zone is unknown).
    /// </summary>
    public static DateOnly ResolveTradingSessionDate(ResolvedInstrument instrument, DateTimeOffset timestampUtc)
    {
        var zone = ResolveTimeZone(instrument.TimeZoneId);
        if (zone is null) return DateOnly.FromDateTime(timestampUtc.UtcDateTime);
        var window = Parse(instrument.TradingHours, zone).FirstOrDefault(item => item.StartUtc <= timestampUtc && timestampUtc < item.EndUtc);
        return window?.SessionDate ?? DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(timestampUtc, zone).DateTime);
    }

    /// <summary>Local midnight to the next local midnight of a date, as UTC instants.</summary>
    public static (DateTimeOffset StartUtc, DateTimeOffset EndUtc) GetLocalDateUtcWindow(string? timeZoneId, DateOnly date)
    {
        var zone = ResolveTimeZone(timeZoneId) ?? TimeZoneInfo.Utc;
        return (ToUtc(date.ToDateTime(TimeOnly.MinValue), zone), ToUtc(date.AddDays(1).ToDateTime(TimeOnly.MinValue), zone));
    }

    private static IReadOnlyList<MarketSessionWindow> Windows(ResolvedInstrument instrument, string schedule, DateOnly sessionDate)
    {
        var zone = ResolveTimeZone(instrument.TimeZoneId);
        return zone is null ? [] : Parse(schedule, zone).Where(window => window.SessionDate == sessionDate).OrderBy(window => window.StartUtc).ToArray();
    }

    private static IEnumerable<MarketSessionWindow> Parse(string schedule, TimeZoneInfo zone)
    {
        foreach (var entry in (schedule ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // A CLOSED day or an entry that does not parse adds no window.
            var parts = entry.Split('-', 2);
            if (parts.Length != 2 || !TryParsePoint(parts[0], null, out var start) || !TryParsePoint(parts[1], start.Date, out var end))
                continue;
            var startUtc = ToUtc(start, zone);
            var endUtc = ToUtc(end, zone);
            if (endUtc > startUtc) yield return new MarketSessionWindow(DateOnly.FromDateTime(start), startUtc, endUtc);
        }
    }

    /// <summary>Reads "yyyyMMdd:HHmm", or "HHmm" on the given date (the older single-day form).</summary>
    private static bool TryParsePoint(string text, DateTime? date, out DateTime value)
    {
        if (DateTime.TryParseExact(text, "yyyyMMdd:HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out value)) return true;
        if (date is { } day && TimeOnly.TryParseExact(text, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
        {
            value = day.Date + time.ToTimeSpan();
            return true;
        }
        return false;
    }

    private static DateTimeOffset ToUtc(DateTime local, TimeZoneInfo zone)
    {
        var unspecified = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        // A local time skipped by a daylight-saving jump is moved forward by the jump.
        if (zone.IsInvalidTime(unspecified)) unspecified = unspecified.AddHours(1);
        return new DateTimeOffset(unspecified, zone.GetUtcOffset(unspecified)).ToUniversalTime();
    }
}
