/*
 * Plans recovery of archived five-second trade bars for an instrument's current or latest trading
 * session, and measures how complete that archive is. Schedule strings are parsed into UTC windows
 * in the instrument's time zone. TryResolveWindow picks one session and trims it to aligned slot
 * starts that end a little before now. Evaluate compares the archived timestamps in that window
 * with the expected slot count and builds at most one historical-data request for a gap, padded to
 * at least a minute. EvaluateVolume sums archived volume per slot and lets one-minute trade bars
 * vouch for missing slots. All members are static and share only constants.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class IntradayRealtimeBarBackfillPlanner
{
    /// <summary>
    /// Reason stamped on five-second repair requests built by CreateRequest.
    /// </summary>
    public const string Operation = "intraday-bars-backfill";
    /// <summary>
    /// Reason stamped on the one-minute request built by CreateMinuteValidationRequest.
    /// </summary>
    public const string MinuteValidationOperation = "intraday-minute-validation";
    /// <summary>
    /// Zone id used whenever the instrument carries a blank TimeZoneId, here and in
    /// RecoveryWindows.
    /// </summary>
    private const string LegacyTimeZoneId = "Europe/Paris";
    /// <summary>
    /// Width of one archived bar. Every slot start is a multiple of it in UTC ticks, and a window
    /// end names the start of the last slot, not its close.
    /// </summary>
    private static readonly TimeSpan BarInterval = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan MinuteInterval = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Floor for a request's duration. Shorter repair spans are widened forward from their start to
    /// this length.
    /// </summary>
    private static readonly TimeSpan MinimumRequestDuration = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Bars starting in the last 15 seconds before now are left out of windows, so the newest slots
    /// are not counted as missing.
    /// </summary>
    private static readonly TimeSpan RecentSafetyDelay = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Zero tolerance: any absent slot at the opening or closing edge of the window triggers a
    /// repair request in Evaluate.
    /// </summary>
    private static readonly TimeSpan OpeningCoverageTolerance = TimeSpan.Zero;
    private static readonly TimeSpan EndCoverageTolerance = TimeSpan.Zero;

    public static bool TryResolveWindow(
        ResolvedInstrument instrument,
        DateTimeOffset nowUtc,
        out IntradayRealtimeBarBackfillWindow window)
    {
        // Assigned first so every false return leaves the out value at its default.
        window = default;
        var timeZoneId = string.IsNullOrWhiteSpace(instrument.TimeZoneId)
            ? LegacyTimeZoneId
            : instrument.TimeZoneId;
        var timeZone = WorkspaceTimeZone.Resolve(timeZoneId);
        // Local now is used only for the fallback match on the local calendar date below.
        var nowLocal = TimeZoneInfo.ConvertTime(nowUtc.ToUniversalTime(), timeZone);
        // Keeps sessions that have already started and have positive length, newest start first,
        // so both FirstOrDefault calls below prefer the most recent session.
        ScheduleWindow[] windows = [.. ParseWindows(ResolveSchedule(instrument), timeZone)
            .Where(candidate => candidate.StartUtc <= nowUtc.ToUniversalTime()
                && candidate.EndUtc > candidate.StartUtc)
            .OrderByDescending(candidate => candidate.StartUtc)];
        // First choice: a session that contains now, with both ends inclusive.
        var selected = windows.FirstOrDefault(candidate =>
            candidate.StartUtc <= nowUtc.ToUniversalTime()
            && candidate.EndUtc >= nowUtc.ToUniversalTime());
        if (selected == default)
        {
            // Fallback when now lies outside every session, such as after today's close: take the
            // newest started session that begins or ends on today's local date. When no started
            // session touches that date, the method returns false.
            var localDate = DateOnly.FromDateTime(nowLocal.DateTime);
            selected = windows.FirstOrDefault(candidate =>
                DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(candidate.StartUtc, timeZone).DateTime) == localDate
                || DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(candidate.EndUtc, timeZone).DateTime) == localDate);
        }

        if (selected == default)
        {
            return false;
        }

        var recentCutoffUtc = nowUtc.ToUniversalTime().Subtract(RecentSafetyDelay);
        // The last slot start is one bar before the session close, because a bar starting at the
        // close would lie outside the session. Example: close 16:00:00, now 15:00:07 gives
        // min(15:59:55, 14:59:52) = 14:59:52, aligned down to 14:59:50.
        var effectiveEndUtc = Min(selected.EndUtc.Subtract(BarInterval), recentCutoffUtc);
        effectiveEndUtc = AlignDown(effectiveEndUtc);
        // The start is rounded up, so the window holds only whole slots inside the session.
        var effectiveStartUtc = AlignUp(selected.StartUtc);
        // No slot can be requested yet. Example: open 09:30:00, now 09:30:10 gives a cutoff of
        // 09:29:55, which is not after 09:30:00.
        if (effectiveEndUtc <= effectiveStartUtc)
        {
            return false;
        }

        window = new IntradayRealtimeBarBackfillWindow(effectiveStartUtc, effectiveEndUtc, timeZoneId);
        return true;
    }

    /// <summary>
    /// The started trading intervals of the instrument's latest session day, each cut at now less
    /// the safety delay. Extended hours follow the feed preference when one is given.
    /// </summary>
    public static IReadOnlyList<(DateTimeOffset From, DateTimeOffset To)> RecoveryWindows(
        ResolvedInstrument instrument,
        DateTimeOffset nowUtc,
        QuoteFeedPreferences? feeds = null)
    {
        // Same blank-zone fallback as TryResolveWindow.
        var timeZone = WorkspaceTimeZone.Resolve(string.IsNullOrWhiteSpace(instrument.TimeZoneId)
            ? LegacyTimeZoneId
            : instrument.TimeZoneId);
        // Without feed preferences the instrument's default schedule is used. With them, extended
        // sessions prefer TradingHours and regular sessions prefer LiquidHours, each falling back
        // to the other when blank.
        var schedule = feeds is null ? ResolveSchedule(instrument)
            : feeds.ExtendedSessionEnabled
                ? string.IsNullOrWhiteSpace(instrument.TradingHours) ? instrument.LiquidHours : instrument.TradingHours
                : string.IsNullOrWhiteSpace(instrument.LiquidHours) ? instrument.TradingHours : instrument.LiquidHours;
        // Keeps windows started before now less the safety delay, in ascending order. Unlike
        // TryResolveWindow, nothing here is aligned to the five-second grid.
        var cutoff = nowUtc.ToUniversalTime().Subtract(RecentSafetyDelay);
        ScheduleWindow[] started = [.. ParseWindows(schedule, timeZone)
            .Where(window => window.StartUtc < cutoff && window.EndUtc > window.StartUtc)
            .OrderBy(window => window.StartUtc)];
        if (started.Length == 0) return [];
        DateOnly LocalDate(DateTimeOffset value) => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(value, timeZone).DateTime);
        // The session day is the local date of the newest started window. Every started window
        // whose local start shares that date is returned, with its end clipped at the cutoff.
        // Example: local windows 04:00–09:30 and 09:30–16:00 at now 10:00:00 both return, the
        // second ending 09:59:45.
        var sessionDay = LocalDate(started[^1].StartUtc);
        return [.. started.Where(window => LocalDate(window.StartUtc) == sessionDay)
            .Select(window => (window.StartUtc, Min(window.EndUtc, cutoff)))];
    }

    /// <summary>
    /// Returns only the request part of Evaluate, which is null when no repair is needed.
    /// </summary>
    public static HistoricalRealtimeBarBackfillRequest? Plan(
        ResolvedInstrument instrument,
        IntradayRealtimeBarBackfillWindow window,
        IReadOnlyList<RealtimeBarSnapshot> existingBars) =>
        Evaluate(instrument, window, existingBars).Request;

    public static ReconstructedVolumeSnapshot EvaluateVolume(
        ResolvedInstrument instrument,
        DateTimeOffset nowUtc,
        IReadOnlyList<RealtimeBarSnapshot> bars,
        IReadOnlyList<HistoricalBarSnapshot>? historicalBars = null)
    {
        // Without a session window there are no volume figures, and the empty snapshot is
        // returned.
        if (!TryResolveWindow(instrument, nowUtc, out var window))
        {
            return ReconstructedVolumeSnapshot.Empty;
        }

        var decision = Evaluate(instrument, window, bars);
        // Bars are keyed by their aligned slot start. When several bars fall in one slot, only the
        // one with the latest timestamp is kept, so a repeated bar is not summed twice.
        var volumeByBucket = bars
            .Where(bar => bar.TimestampUtc >= window.StartUtc && bar.TimestampUtc <= window.EndUtc)
            .GroupBy(bar => AlignDown(bar.TimestampUtc.ToUniversalTime()))
            .ToDictionary(group => group.Key, group => group.OrderByDescending(bar => bar.TimestampUtc).First());
        var totalVolume = volumeByBucket.Values.Sum(bar => bar.Volume);
        var minuteValidation = ValidateMissingBars(window, volumeByBucket, historicalBars ?? []);
        // Validated slots are taken off Evaluate's missing count, floored at zero.
        var unresolvedMissingBars = Math.Max(0, decision.MissingCount - minuteValidation.ValidatedMissingBarCount);
        // AllowedMissingCount is always zero, so the volume is complete only when every missing
        // slot has been validated.
        var isComplete = unresolvedMissingBars <= decision.AllowedMissingCount;
        // IsFinal follows the resolver's Closed state at now.
        var marketState = MarketSessionResolver.Resolve(instrument, nowUtc);
        var status = isComplete
            ? minuteValidation.ValidatedMissingBarCount > 0
                ? $"Complete 5-sec volume; {minuteValidation.ValidatedMissingBarCount} missing bars validated by 1-min bars"
                : "Complete 5-sec volume"
            : minuteValidation.ValidatedMissingBarCount > 0
                ? $"{unresolvedMissingBars} missing 5-sec bars; {minuteValidation.ValidatedMissingBarCount} validated by 1-min bars"
                : minuteValidation.MismatchedMinuteCount > 0
                    ? $"{unresolvedMissingBars} missing 5-sec bars; {minuteValidation.MismatchedMinuteCount} 1-min mismatches"
                    : $"{unresolvedMissingBars} missing 5-sec bars";

        return new ReconstructedVolumeSnapshot
        {
            TotalVolume = totalVolume,
            ObservedBars = decision.ExistingCount + minuteValidation.ValidatedMissingBarCount,
            ExpectedBars = decision.ExpectedCount,
            MissingBars = unresolvedMissingBars,
            WindowStartUtc = window.StartUtc,
            WindowEndUtc = window.EndUtc,
            IsComplete = isComplete,
            IsFinal = marketState is MarketSessionState.Closed,
            Status = status
        };
    }

    public static HistoricalRealtimeBarBackfillRequest CreateMinuteValidationRequest(
        ResolvedInstrument instrument,
        IntradayRealtimeBarBackfillWindow window)
    {
        // The request spans whole minutes, from the minute holding the window start through the
        // end of the minute holding the window end. Example: window 09:30:00–09:59:50 gives 09:30
        // to 10:00, a 30-minute duration.
        var minuteStart = FloorToMinute(window.StartUtc);
        var minuteEnd = FloorToMinute(window.EndUtc).Add(MinuteInterval);
        var duration = minuteEnd - minuteStart;
        if (duration < MinimumRequestDuration)
        {
            duration = MinimumRequestDuration;
            minuteEnd = minuteStart.Add(duration);
        }

        return new HistoricalRealtimeBarBackfillRequest
        {
            InstrumentKey = instrument.StableKey,
            EndTimestampUtc = minuteEnd,
            Duration = duration,
            BarSize = "1 min",
            WhatToShow = "TRADES",
            UseRegularTradingHours = false,
            DateFormat = 1,
            TimeZoneId = window.TimeZoneId,
            Reason = MinuteValidationOperation
        };
    }

    public static IntradayRealtimeBarBackfillDecision Evaluate(
        ResolvedInstrument instrument,
        IntradayRealtimeBarBackfillWindow window,
        IReadOnlyList<RealtimeBarSnapshot> existingBars)
    {
        // Bars outside the window are dropped on their raw timestamp, then snapped down to slot
        // starts and de-duplicated. Two bars in one slot count once, and the array is sorted
        // ascending.
        var timestamps = existingBars
            .Where(bar => bar.TimestampUtc >= window.StartUtc && bar.TimestampUtc <= window.EndUtc)
            .Select(bar => AlignDown(bar.TimestampUtc.ToUniversalTime()))
            .Distinct()
            .Order()
            .ToArray();
        var existingTimestamps = timestamps.ToHashSet();

        // Empty archive: the whole window is requested, and every expected slot is missing.
        if (timestamps.Length == 0)
        {
            var expected = ComputeExpectedBarCount(window);
            return new IntradayRealtimeBarBackfillDecision(
                CreateRequest(instrument, window),
                0,
                expected,
                expected,
                0,
                null,
                null,
                window.StartUtc,
                window.EndUtc,
                false,
                "archive empty");
        }

        var firstBarUtc = timestamps[0];
        var lastBarUtc = timestamps[^1];
        var expectedCount = ComputeExpectedBarCount(window);
        var existingCount = timestamps.Length;
        var missingCount = Math.Max(0, expectedCount - existingCount);
        var allowedMissingCount = ComputeAllowedMissingCount(expectedCount);

        // Checks run in a fixed order and return at most one request: a gap before the first
        // archived slot, then a gap after the last, then the first interior hole. Example: window
        // 09:30:00–10:00:00 with first bar 09:31:00 repairs 09:30:00–09:30:55.
        if (firstBarUtc > window.StartUtc.Add(OpeningCoverageTolerance))
        {
            var repairWindow = new IntradayRealtimeBarBackfillWindow(
                window.StartUtc,
                firstBarUtc.Subtract(BarInterval),
                window.TimeZoneId);
            return new IntradayRealtimeBarBackfillDecision(
                CreateRequest(instrument, repairWindow),
                existingCount,
                expectedCount,
                missingCount,
                allowedMissingCount,
                firstBarUtc,
                lastBarUtc,
                window.StartUtc,
                window.EndUtc,
                false,
                "first bar after opening tolerance");
        }

        if (lastBarUtc < window.EndUtc.Subtract(EndCoverageTolerance))
        {
            var repairWindow = new IntradayRealtimeBarBackfillWindow(
                lastBarUtc.Add(BarInterval),
                window.EndUtc,
                window.TimeZoneId);
            return new IntradayRealtimeBarBackfillDecision(
                CreateRequest(instrument, repairWindow),
                existingCount,
                expectedCount,
                missingCount,
                allowedMissingCount,
                firstBarUtc,
                lastBarUtc,
                window.StartUtc,
                window.EndUtc,
                false,
                "last bar before end tolerance");
        }

        // Past both edge checks, the effective window is the overlap of the archived span and the
        // window, and the counts are redone on it.
        var effectiveStartUtc = firstBarUtc > window.StartUtc ? firstBarUtc : window.StartUtc;
        var effectiveEndUtc = lastBarUtc < window.EndUtc ? lastBarUtc : window.EndUtc;
        var effectiveWindow = new IntradayRealtimeBarBackfillWindow(
            effectiveStartUtc,
            effectiveEndUtc,
            window.TimeZoneId);
        var effectiveExpectedCount = ComputeExpectedBarCount(effectiveWindow);
        var effectiveExistingCount = timestamps.Count(timestamp =>
            timestamp >= effectiveStartUtc && timestamp <= effectiveEndUtc);
        var effectiveMissingCount = Math.Max(0, effectiveExpectedCount - effectiveExistingCount);
        var effectiveAllowedMissingCount = ComputeAllowedMissingCount(effectiveExpectedCount);
        // A window with no expected slots, or missing no more than the zero allowance, is complete
        // and gets no request.
        if (effectiveExpectedCount <= 0 || effectiveMissingCount <= effectiveAllowedMissingCount)
        {
            return new IntradayRealtimeBarBackfillDecision(
                null,
                effectiveExistingCount,
                effectiveExpectedCount,
                effectiveMissingCount,
                effectiveAllowedMissingCount,
                firstBarUtc,
                lastBarUtc,
                effectiveStartUtc,
                effectiveEndUtc,
                true,
                effectiveMissingCount == 0 ? "archive complete" : "archive within tolerance");
        }

        // Only the first run of consecutive absent slots is requested. The whole window is the
        // fallback if the scan finds none.
        var missingWindow = FindFirstMissingWindow(
            existingTimestamps,
            effectiveStartUtc,
            effectiveEndUtc,
            window.TimeZoneId);
        return new IntradayRealtimeBarBackfillDecision(
            CreateRequest(instrument, missingWindow ?? window),
            effectiveExistingCount,
            effectiveExpectedCount,
            effectiveMissingCount,
            effectiveAllowedMissingCount,
            firstBarUtc,
            lastBarUtc,
            effectiveStartUtc,
            effectiveEndUtc,
            false,
            "archive incomplete");
    }

    private static IntradayRealtimeBarBackfillWindow? FindFirstMissingWindow(
        IReadOnlySet<DateTimeOffset> existingTimestamps,
        DateTimeOffset startUtc,
        DateTimeOffset endUtc,
        string timeZoneId)
    {
        // Walks slot starts from startUtc to endUtc inclusive. The first absent slot opens the
        // run, each further absent slot extends it, and the first present slot after that ends the
        // scan. Example: present 09:30:00, 09:30:05 and 09:30:20 gives 09:30:10–09:30:15.
        DateTimeOffset? repairStartUtc = null;
        DateTimeOffset? repairEndUtc = null;
        for (var timestamp = startUtc; timestamp <= endUtc; timestamp = timestamp.Add(BarInterval))
        {
            if (existingTimestamps.Contains(timestamp))
            {
                if (repairStartUtc is not null)
                {
                    break;
                }

                continue;
            }

            repairStartUtc ??= timestamp;
            repairEndUtc = timestamp;
        }

        return repairStartUtc is null || repairEndUtc is null
            ? null
            : new IntradayRealtimeBarBackfillWindow(repairStartUtc.Value, repairEndUtc.Value, timeZoneId);
    }

    private static HistoricalRealtimeBarBackfillRequest CreateRequest(
        ResolvedInstrument instrument,
        IntradayRealtimeBarBackfillWindow window)
    {
        // The end moves one bar past the window end, so the last slot's full five seconds lie
        // inside the request. Example: 09:30:10–09:30:15 gives end 09:30:20 and 10 seconds, raised
        // to 60 seconds ending 09:31:10.
        var repairEndUtc = window.EndUtc.Add(BarInterval);
        var duration = repairEndUtc - window.StartUtc;
        if (duration < MinimumRequestDuration)
        {
            duration = MinimumRequestDuration;
            repairEndUtc = window.StartUtc.Add(duration);
        }

        return new HistoricalRealtimeBarBackfillRequest
        {
            InstrumentKey = instrument.StableKey,
            EndTimestampUtc = repairEndUtc,
            Duration = duration,
            BarSize = "5 secs",
            WhatToShow = "TRADES",
            UseRegularTradingHours = false,
            DateFormat = 1,
            TimeZoneId = window.TimeZoneId,
            Reason = Operation
        };
    }

    private static int ComputeAllowedMissingCount(int expectedCount)
    {
        // Zero for every input, so any missing slot makes a window incomplete in Evaluate and
        // EvaluateVolume.
        return 0;
    }

    public static int ComputeExpectedBarCount(IntradayRealtimeBarBackfillWindow window)
    {
        // Counts slot starts with both ends included: equal ends give 1, a reversed window gives
        // 0.
        if (window.EndUtc < window.StartUtc)
        {
            return 0;
        }

        // Example: 09:30:00–09:59:50 is 1,790 seconds, or 358 steps, plus one for 359 slots.
        return (int)((window.EndUtc - window.StartUtc).Ticks / BarInterval.Ticks) + 1;
    }

    private static MinuteValidationSummary ValidateMissingBars(
        IntradayRealtimeBarBackfillWindow window,
        IReadOnlyDictionary<DateTimeOffset, RealtimeBarSnapshot> fiveSecondBars,
        IReadOnlyList<HistoricalBarSnapshot> historicalBars)
    {
        if (historicalBars.Count == 0)
        {
            return MinuteValidationSummary.Empty;
        }

        // Only one-minute TRADES bars are used, keyed by minute. If several land in one minute,
        // the latest is kept.
        var minuteBars = historicalBars
            .Where(bar => bar.BarSize.Equals("1 min", StringComparison.OrdinalIgnoreCase)
                && bar.WhatToShow.Equals("TRADES", StringComparison.OrdinalIgnoreCase))
            .GroupBy(bar => FloorToMinute(bar.TimestampUtc.ToUniversalTime()))
            .ToDictionary(group => group.Key, group => group.OrderByDescending(bar => bar.TimestampUtc).First());
        if (minuteBars.Count == 0)
        {
            return MinuteValidationSummary.Empty;
        }

        var validated = 0;
        var mismatched = 0;
        var firstMinuteUtc = FloorToMinute(window.StartUtc);
        var lastMinuteUtc = FloorToMinute(window.EndUtc);
        // For each minute the window touches, counts that minute's five-second slots inside the
        // window and sums the volume of the ones present.
        for (var minuteUtc = firstMinuteUtc; minuteUtc <= lastMinuteUtc; minuteUtc = minuteUtc.Add(MinuteInterval))
        {
            // +55 seconds is the start of the minute's last slot. At the window edges the minute
            // is clipped to the window, so a partial first or last minute expects fewer slots.
            var minuteEndUtc = Min(minuteUtc.AddSeconds(55), window.EndUtc);
            var constrainedMinuteStartUtc = minuteUtc < window.StartUtc ? window.StartUtc : minuteUtc;
            if (minuteEndUtc < constrainedMinuteStartUtc)
            {
                continue;
            }

            var expectedCount = 0;
            var actualCount = 0;
            long actualVolume = 0;
            for (var fiveSecondUtc = AlignUp(constrainedMinuteStartUtc);
                 fiveSecondUtc <= minuteEndUtc;
                 fiveSecondUtc = fiveSecondUtc.Add(BarInterval))
            {
                expectedCount++;
                if (fiveSecondBars.TryGetValue(fiveSecondUtc, out var bar))
                {
                    actualCount++;
                    actualVolume += bar.Volume;
                }
            }

            var missingInMinute = expectedCount - actualCount;
            // Minutes with no missing slot, or with no one-minute bar, count as neither validated
            // nor mismatched.
            if (missingInMinute <= 0 || !minuteBars.TryGetValue(minuteUtc, out var minuteBar))
            {
                continue;
            }

            // A one-minute volume equal to the sum of the present slots means the absent slots add
            // no volume, so they count as validated. Example: 12 slots, 10 present totalling
            // 4,200, one-minute bar 4,200 adds 2 validated; a bar of 4,250 adds one mismatched
            // minute instead.
            if (minuteBar.Volume == actualVolume)
            {
                validated += missingInMinute;
            }
            else
            {
                mismatched++;
            }
        }

        return new MinuteValidationSummary(validated, mismatched);
    }

    private static string ResolveSchedule(ResolvedInstrument instrument)
    {
        // Stocks (STK) take LiquidHours when it is set. Everything else prefers TradingHours and
        // falls back to LiquidHours when that is blank.
        if (instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(instrument.LiquidHours))
        {
            return instrument.LiquidHours;
        }

        return string.IsNullOrWhiteSpace(instrument.TradingHours)
            ? instrument.LiquidHours
            : instrument.TradingHours;
    }

    private static IEnumerable<ScheduleWindow> ParseWindows(string schedule, TimeZoneInfo timeZone)
    {
        // Reads segments separated by ';', each a yyyyMMdd date and a colon followed by CLOSED or
        // by comma-separated HHmm-HHmm ranges. Malformed segments and ranges are skipped, and
        // windows are yielded lazily in UTC.
        if (string.IsNullOrWhiteSpace(schedule))
        {
            yield break;
        }

        foreach (var segment in schedule.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // The first colon splits the date from the ranges. A segment with no date, or nothing
            // after the colon, is skipped.
            var colon = segment.IndexOf(':');
            if (colon <= 0 || colon == segment.Length - 1 || !TryParseDate(segment[..colon], out var segmentDate))
            {
                continue;
            }

            var value = segment[(colon + 1)..];
            if (value.Equals("CLOSED", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            foreach (var window in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (TryParseWindow(segmentDate, window, timeZone, out var startUtc, out var endUtc))
                {
                    yield return new ScheduleWindow(startUtc.ToUniversalTime(), endUtc.ToUniversalTime());
                }
            }
        }
    }

    private static bool TryParseWindow(
        DateOnly segmentDate,
        string window,
        TimeZoneInfo timeZone,
        out DateTimeOffset start,
        out DateTimeOffset end)
    {
        start = default;
        end = default;
        // Splits on the first dash only. Each bound may carry its own yyyyMMdd: date prefix;
        // otherwise the segment date applies.
        var bounds = window.Split('-', 2, StringSplitOptions.TrimEntries);
        if (bounds.Length != 2
            || !TryParseSchedulePoint(segmentDate, bounds[0], timeZone, out start)
            || !TryParseSchedulePoint(segmentDate, bounds[1], timeZone, out end))
        {
            return false;
        }

        // An end earlier than its start moves a day forward, so 2200-0500 runs overnight into the
        // next date.
        if (end < start)
        {
            end = end.AddDays(1);
        }

        return true;
    }

    private static bool TryParseSchedulePoint(
        DateOnly fallbackDate,
        string value,
        TimeZoneInfo timeZone,
        out DateTimeOffset point)
    {
        point = default;
        var segment = value.Trim();
        DateOnly date;
        string time;
        var colon = segment.IndexOf(':');
        if (colon > 0)
        {
            if (!TryParseDate(segment[..colon], out date))
            {
                return false;
            }

            time = segment[(colon + 1)..];
        }
        else
        {
            date = fallbackDate;
            time = segment;
        }

        // The time must be exactly four digits, HHmm, with hour 0–23 and minute 0–59.
        // NumberStyles.None rejects signs and spaces.
        if (time.Length != 4
            || !int.TryParse(time[..2], NumberStyles.None, CultureInfo.InvariantCulture, out var hour)
            || !int.TryParse(time[2..], NumberStyles.None, CultureInfo.InvariantCulture, out var minute)
            || hour is < 0 or > 23
            || minute is < 0 or > 59)
        {
            return false;
        }

        var local = new DateTime(date.Year, date.Month, date.Day, hour, minute, 0, DateTimeKind.Unspecified);
        // Wall time is converted using the zone's offset at that local moment, so daylight saving
        // applies per date.
        point = new DateTimeOffset(local, timeZone.GetUtcOffset(local));
        return true;
    }

    private static bool TryParseDate(string value, out DateOnly date)
    {
        // Accepts only an exact yyyyMMdd date in the invariant culture.
        if (DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
        {
            date = DateOnly.FromDateTime(dateTime);
            return true;
        }

        date = default;
        return false;
    }

    private static DateTimeOffset AlignUp(DateTimeOffset timestamp)
    {
        var ticks = timestamp.UtcTicks;
        // Ceiling division on UTC ticks, leaving exact multiples unchanged. Example: 09:30:07.2
        // rounds up to 09:30:10, while AlignDown gives 09:30:05.
        var aligned = ((ticks + BarInterval.Ticks - 1) / BarInterval.Ticks) * BarInterval.Ticks;
        return new DateTimeOffset(aligned, TimeSpan.Zero);
    }

    private static DateTimeOffset AlignDown(DateTimeOffset timestamp)
    {
        var ticks = timestamp.UtcTicks;
        // Truncates UTC ticks to the slot start. The offset is dropped, and the result is returned
        // in UTC.
        var aligned = ticks / BarInterval.Ticks * BarInterval.Ticks;
        return new DateTimeOffset(aligned, TimeSpan.Zero);
    }

    private static DateTimeOffset FloorToMinute(DateTimeOffset timestamp)
    {
        var utc = timestamp.ToUniversalTime();
        // Truncates to the start of the UTC minute.
        var aligned = utc.Ticks / MinuteInterval.Ticks * MinuteInterval.Ticks;
        return new DateTimeOffset(aligned, TimeSpan.Zero);
    }

    private static DateTimeOffset Min(DateTimeOffset left, DateTimeOffset right) =>
        left <= right ? left : right;

    /// <summary>
    /// One parsed session range in UTC. The end can fall on the next day for overnight ranges.
    /// </summary>
    private readonly record struct ScheduleWindow(DateTimeOffset StartUtc, DateTimeOffset EndUtc);

    /// <summary>
    /// Missing slots vouched for by matching one-minute volume, and minutes whose volume disagreed.
    /// </summary>
    private readonly record struct MinuteValidationSummary(int ValidatedMissingBarCount, int MismatchedMinuteCount)
    {
        public static MinuteValidationSummary Empty { get; } = new(0, 0);
    }
}

/// <summary>
/// A span of five-second bar start times, both ends included, in the instrument's zone.
/// </summary>
public readonly record struct IntradayRealtimeBarBackfillWindow(
    DateTimeOffset StartUtc,
    DateTimeOffset EndUtc,
    string TimeZoneId);

/// <summary>
/// Request is null when the archive covers the window within tolerance.
/// </summary>
public sealed record IntradayRealtimeBarBackfillDecision(
    HistoricalRealtimeBarBackfillRequest? Request,
    int ExistingCount,
    int ExpectedCount,
    int MissingCount,
    int AllowedMissingCount,
    DateTimeOffset? FirstArchivedUtc,
    DateTimeOffset? LastArchivedUtc,
    DateTimeOffset EffectiveStartUtc,
    DateTimeOffset EffectiveEndUtc,
    bool IsComplete,
    string Reason);
