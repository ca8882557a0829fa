/*
 * Builds a queued request to backfill daily bars for one instrument, tied to the weekday before
 * today in the workspace time zone. Create fills it from a clock reading, a time zone and backfill
 * options. ToHistoricalRequest maps it onto the general historical bar request, tagged with a
 * fixed reason. RequestKey gives the same key to requests for the same instrument and date.
 */
using System.Threading.Channels;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record DailyBarBackfillRequest
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateOnly Date { get; init; }
    public DateTimeOffset EndTimestampUtc { get; init; } = DateTimeOffset.UtcNow;
    public TimeSpan Duration { get; init; } = TimeSpan.FromDays(7);
    public string BarSize { get; init; } = "1 day";
    public string WhatToShow { get; init; } = "TRADES";
    public bool UseRegularTradingHours { get; init; } = true;
    public int DateFormat { get; init; } = 1;
    public string TimeZoneId { get; init; } = WorkspaceTimeZone.DefaultId;
    public DateTimeOffset EnqueuedAtUtc { get; init; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Recomputed on each read from InstrumentKey and Date, so changing either through a
    /// with-expression changes the key too.
    /// </summary>
    public string RequestKey => CreateRequestKey(InstrumentKey, Date);

    public static DailyBarBackfillRequest Create(
        string instrumentKey,
        DateTimeOffset nowUtc,
        string? timeZoneId = null,
        Base100AnchorBackfillOptions? options = null)
    {
        // Null options fall back to the defaults, and the result is normalized before WhatToShow
        // and DateFormat are copied from it.
        var normalizedOptions = (options ?? Base100AnchorBackfillOptions.Default).Normalize();
        var workspaceTimeZoneId = string.IsNullOrWhiteSpace(timeZoneId)
            ? WorkspaceTimeZone.DefaultId
            : timeZoneId;
        var zone = WorkspaceTimeZone.Resolve(workspaceTimeZoneId);
        // The day is taken in the workspace zone, not UTC, so an instant near midnight UTC can
        // fall on a different calendar day.
        var currentDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(nowUtc, zone).Date);

        return new DailyBarBackfillRequest
        {
            InstrumentKey = Base100AnchorBackfillRequest.NormalizeInstrumentKey(instrumentKey),
            Date = PreviousBusinessDate(currentDate),
            EndTimestampUtc = nowUtc.ToUniversalTime(),
            Duration = TimeSpan.FromDays(7),
            BarSize = "1 day",
            WhatToShow = normalizedOptions.WhatToShow,
            UseRegularTradingHours = true,
            DateFormat = normalizedOptions.DateFormat,
            TimeZoneId = workspaceTimeZoneId,
            EnqueuedAtUtc = nowUtc.ToUniversalTime()
        };
    }

    public HistoricalRealtimeBarBackfillRequest ToHistoricalRequest()
    {
        return new HistoricalRealtimeBarBackfillRequest
        {
            InstrumentKey = Base100AnchorBackfillRequest.NormalizeInstrumentKey(InstrumentKey),
            EndTimestampUtc = EndTimestampUtc,
            Duration = Duration,
            BarSize = BarSize,
            WhatToShow = WhatToShow,
            UseRegularTradingHours = UseRegularTradingHours,
            DateFormat = DateFormat,
            TimeZoneId = TimeZoneId,
            Reason = "daily-bar-backfill"
        };
    }

    public static string CreateRequestKey(string instrumentKey, DateOnly date)
    {
        // The date is always formatted yyyy-MM-dd, so equal dates give equal keys whatever the
        // culture.
        return $"{Base100AnchorBackfillRequest.NormalizeInstrumentKey(instrumentKey)}|DAILY-BAR|{date:yyyy-MM-dd}";
    }

    private static DateOnly PreviousBusinessDate(DateOnly date)
    {
        // Always steps back at least one day, then skips Saturdays and Sundays only. Monday and
        // Sunday go back to Friday, and Tuesday goes back to Monday.
        var current = date.AddDays(-1);

        while (current.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday)
        {
            current = current.AddDays(-1);
        }

        return current;
    }
}
