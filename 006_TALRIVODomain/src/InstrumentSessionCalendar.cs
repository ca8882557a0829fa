using System.Globalization;

namespace TALRIVO.Domain;

/// <summary>Where the instrument's tracked session stands.</summary>
public enum TrackedSessionPhase
{
    Undefined,
    Closed,
    PreMarket,
    Regular,
    AfterHours,
    Extended = PreMarket
}

/// <summary>One session date of a schedule: unknown, closed, or open in the listed windows.</summary>
public sealed record InstrumentSessionDay(DateOnly Date, bool Known, bool Closed, IReadOnlyList<MarketSessionWindow> Windows);

/// <summary>A liquid session that began on an earlier local date and is still running.</summary>
public sealed record InstrumentOvernightSession(
    DateOnly Date,
    DateTimeOffset StartUtc,
    IReadOnlyList<MarketSessionWindow> Liquid,
    IReadOnlyList<MarketSessionWindow> Trading);

/// <summary>Which schedule feeds an instrument's data: liquid hours, or trading hours with extended sessions.</summary>
public static class InstrumentAcquisitionHours
{
    public static string Name(QuoteFeedPreferences feeds) => feeds.ExtendedSessionEnabled ? "TradingHours" : "LiquidHours";
}

/// <summary>
/// The session calendar of one instrument, read from its liquid and trading hours in its time
/// zone. The tracked session is the liquid one, or the trading one when extended sessions are on.
/// </summary>
public sealed class InstrumentSessionCalendar(ResolvedInstrument instrument)
{
    public TimeZoneInfo? TimeZone { get; } = MarketSessionResolver.ResolveTimeZone(instrument.TimeZoneId);

    /// <summary>The session date of the trading window holding now, else the local date.</summary>
    public DateOnly DisplayDate(DateTimeOffset now) => MarketSessionResolver.ResolveTradingSessionDate(instrument, now);

    public InstrumentSessionDay Day(bool extended, DateOnly date)
    {
        var schedule = extended ? instrument.TradingHours : instrument.LiquidHours;
        var windows = extended
            ? MarketSessionResolver.GetTradingSessionWindows(instrument, date)
            : MarketSessionResolver.GetRegularSessionWindows(instrument, date);
        var listed = TimeZone is not null && (schedule ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(entry => entry.StartsWith(date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ":", StringComparison.Ordinal));
        return new InstrumentSessionDay(date, listed, listed && windows.Count == 0, windows);
    }

    /// <summary>The running liquid session that started on an earlier local date, if any.</summary>
    public InstrumentOvernightSession? OvernightSession(DateTimeOffset now)
    {
        if (TimeZone is null) return null;
        var localDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, TimeZone).DateTime);
        foreach (var date in new[] { localDate.AddDays(-1), localDate, localDate.AddDays(1) })
        {
            var liquid = MarketSessionResolver.GetRegularSessionWindows(instrument, date);
            if (liquid.Count > 0 && liquid[0].StartUtc <= now && now < liquid[^1].EndUtc
                && DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(liquid[0].StartUtc, TimeZone).DateTime) < localDate)
                return new InstrumentOvernightSession(date, liquid[0].StartUtc, liquid, MarketSessionResolver.GetTradingSessionWindows(instrument, date));
        }
        return null;
    }

    /// <summary>The tracked windows of the running overnight session; empty when there is none.</summary>
    public IReadOnlyList<MarketSessionWindow> OvernightDisplayWindows(QuoteFeedPreferences feeds, DateTimeOffset now) =>
        OvernightSession(now) is { } overnight ? feeds.ExtendedSessionEnabled ? overnight.Trading : overnight.Liquid : [];

    /// <summary>
    /// True when the time falls in a tracked window of the displayed session; everything shows
    /// while that session's schedule is unknown.
    /// </summary>
    public bool IsDisplayed(QuoteFeedPreferences feeds, DateTimeOffset timestamp, DateTimeOffset now)
    {
        var overnight = OvernightDisplayWindows(feeds, now);
        var windows = overnight.Count > 0 ? overnight : Day(feeds.ExtendedSessionEnabled, DisplayDate(now)) is { Known: true } day ? day.Windows : null;
        return windows is null || windows.Any(window => window.StartUtc <= timestamp && timestamp < window.EndUtc);
    }

    /// <summary>True when the time falls in a tracked window of its own session date, or that date's schedule is unknown.</summary>
    public bool Includes(QuoteFeedPreferences feeds, DateTimeOffset timestamp) =>
        Day(feeds.ExtendedSessionEnabled, DisplayDate(timestamp)) is not { Known: true } day
        || day.Windows.Any(window => window.StartUtc <= timestamp && timestamp < window.EndUtc);

    public IReadOnlyList<T> SelectDisplayed<T>(QuoteFeedPreferences feeds, DateTimeOffset now, IReadOnlyList<T> source, Func<T, DateTimeOffset> timestamp) =>
        source.Where(item => IsDisplayed(feeds, timestamp(item), now)).ToArray();

    /// <summary>
    /// Regular inside liquid hours; with extended sessions, PreMarket or AfterHours inside trading
    /// hours before or after them; Closed otherwise; Undefined without a zone or schedule.
    /// </summary>
    public TrackedSessionPhase Resolve(QuoteFeedPreferences feeds, DateTimeOffset now)
    {
        var state = MarketSessionResolver.Resolve(instrument, now);
        if (state == MarketSessionState.Unknown) return TrackedSessionPhase.Undefined;
        if (state == MarketSessionState.Open) return TrackedSessionPhase.Regular;
        if (state != MarketSessionState.AfterHours || !feeds.ExtendedSessionEnabled) return TrackedSessionPhase.Closed;
        var regular = MarketSessionResolver.GetRegularSessionWindows(instrument, DisplayDate(now));
        return regular.Count > 0 && now < regular[0].StartUtc ? TrackedSessionPhase.PreMarket : TrackedSessionPhase.AfterHours;
    }
}
