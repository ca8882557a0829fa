/*
 * Picks one regular session for the instrument's exchange-local date and measures how far the
 * opening gap from the previous daily close has been filled. A session that contains now is
 * preferred; otherwise the latest session that has closed on that local date is used. The previous
 * daily close before the session's close date becomes the reference. Completed five-second bars
 * aligned to the session windows are snapshotted and then scanned for traded range, coverage and
 * the earliest bar reaching the reference. The result is built through successive
 * with-expressions, and each early return keeps whatever fields were set so far.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Computes observed opening-gap fill progress from one recorded regular-session window. The previous
/// known close is compared with the first completed five-second open inside the session calendar.
/// Coverage is deliberately separated from the filled amount: missing intervals and unobserved maturity
/// may produce a bounded lower estimate, but never claim that the gap did not fill.
/// </summary>
public static class OpeningGapAnalyzer
{
    /// <summary>
    /// A bar counts as completed only once its start is at least this long before now. It must also
    /// start on a multiple of this duration from its window start.
    /// </summary>
    private static readonly TimeSpan BarDuration = TimeSpan.FromSeconds(5);

    public static OpeningGapAnalysis Analyze(
        InstrumentRuntimeState state,
        DateTimeOffset now,
        CancellationToken token = default)
    {
        const int hundredPercent = 100;
        token.ThrowIfCancellationRequested();
        var zone = MarketSessionResolver.ResolveTimeZone(state.Instrument.TimeZoneId);
        if (zone is null)
        {
            return Unknown("Instrument time zone unavailable.");
        }

        // The exchange-local day of now is used only in the fallback below, to keep sessions that
        // closed on that same local day.
        var localDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, zone).DateTime);
        // Each ';'-separated segment contributes its text before the first ':' as a date label.
        // Labels that are not exact yyyyMMdd dates are dropped, repeated dates collapse, and dates
        // with no regular windows are discarded.
        var sessions = state.Instrument.LiquidHours.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(segment => segment.Split(':', 2)[0])
            .Select(label => DateOnly.TryParseExact(label, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateOnly?)null)
            .Where(date => date.HasValue)
            .Select(date => date!.Value)
            .Distinct()
            .Select(date => MarketSessionResolver.GetRegularSessionWindows(state.Instrument, date))
            .Where(windows => windows.Count > 0)
            .ToArray();
        // A session is current when now lies between its first window start (inclusive) and its
        // last window end (exclusive); gaps between its windows still count as inside.
        var current = sessions.Where(w => w[0].StartUtc <= now && now < w[^1].EndUtc).ToArray();
        if (current.Length > 1)
        {
            return Unknown("Overlapping regular sessions cannot identify one opening.");
        }

        // With no current session, the latest already closed session whose close falls on today's
        // local date is taken. A session that closed on an earlier local day yields null.
        var session = current.SingleOrDefault()
            ?? sessions.Where(w => w[^1].EndUtc <= now
                && DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(w[^1].EndUtc, zone).DateTime) == localDate)
                .OrderByDescending(w => w[^1].EndUtc)
                .FirstOrDefault();
        if (session is null)
        {
            return Unknown("No started regular session in the recorded contract calendar.");
        }

        var result = new OpeningGapAnalysis
        {
            ScheduleDate = session[0].SessionDate,
            SessionStartUtc = session[0].StartUtc,
            SessionEndUtc = session[^1].EndUtc
        };
        // The exchange date is derived from the session's own UTC close.
        var closeDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(session[^1].EndUtc, zone).DateTime);
        // The reference is the latest daily bar for the same contract key, compared
        // case-insensitively, dated strictly before the close date and already stamped by now.
        var previous = state.DailyBars.Where(b => b.InstrumentKey.Equals(state.Instrument.StableKey, StringComparison.OrdinalIgnoreCase)
                && b.Date < closeDate && b.TimestampUtc <= now)
            .OrderBy(b => b.Date).LastOrDefault();
        // A non-positive close still records ReferenceDate but leaves ReferenceClose null, which
        // later ends in the unavailable-reference detail.
        var reference = previous is not null && previous.Close > 0m ? previous : null;
        result = result with { ReferenceDate = previous?.Date, ReferenceClose = reference?.Close };
        // This returns before any bar scan, so the bar counts and coverage fields stay unset.
        if (session[^1].EndUtc - session[0].StartUtc > TimeSpan.FromHours(48))
        {
            return result with { Detail = "Regular-session calendar spans more than 48 hours; opening identity is ambiguous." };
        }

        // Whole elapsed intervals are counted per window, clipped to now. A window starting
        // 09:30:00 with now at 09:30:27 gives 27s / 5s = 5; windows not yet started are clamped to
        // 0.
        var expected = session.Sum(w => (int)(Math.Max(0, (((now < w.EndUtc ? now : w.EndUtc) - w.StartUtc).Ticks) / BarDuration.Ticks)));
        var bars = new Dictionary<DateTimeOffset, RealtimeBarSnapshot>(Math.Min(state.Bars.Count, expected));
        var contractKey = state.Instrument.StableKey;
        // Bars starting after now minus five seconds are still forming and are skipped. A bar
        // starting exactly then ended at now and counts.
        var oldest = now - BarDuration;
        // Snapshot only the requested calendar.
        var scanned = 0;
        foreach (var candidate in state.Bars)
        {
            // The check runs on every 256th item (0, 256, 512…). The counter carries into the
            // second loop, so checks keep the same cadence there.
            if ((scanned++ & 255) == 0)
            {
                token.ThrowIfCancellationRequested();
            }
            if (candidate.TimestampUtc > oldest || !candidate.InstrumentKey.Equals(contractKey, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // A bar is accepted only if it starts on the window's five-second grid and leaves a
            // full bar before the window closes. For a 09:30–16:00 window, 15:59:55 is accepted
            // but 16:00:00 is not. The first matching window wins.
            foreach (var window in session)
            {
                // A window's exclusive close can coincide with the next window start in another
                // calendar (for example adjacent days). Only one owner may occupy that boundary.
                if (candidate.TimestampUtc >= window.StartUtc && candidate.TimestampUtc <= window.EndUtc - BarDuration
                    && (candidate.TimestampUtc - window.StartUtc).Ticks % BarDuration.Ticks == 0)
                {
                    bars[candidate.TimestampUtc] = candidate; // Storage replays must not duplicate a completed bar.
                    break;
                }
            }
        }

        // The opening is only the bar starting exactly at the first window start; an opening with
        // inconsistent prices is discarded.
        bars.TryGetValue(session[0].StartUtc, out var opening);
        if (opening is not null && !Valid(opening))
        {
            opening = null;
        }
        var observed = 0;
        // This holds the latest end among valid bars, whether or not earlier intervals are
        // missing, and becomes ObservedThroughUtc.
        DateTimeOffset? contiguous = null;
        DateTimeOffset? firstFill = null;
        decimal? gapLow = null, gapHigh = null;
        // A positive gap means the open is above the reference, so a fill needs a low at or below
        // it; otherwise a high at or above it.
        var gap = opening is null || reference is null ? 0m : opening.Open - reference.Close;
        foreach (var bar in bars.Values)
        {
            if ((scanned++ & 255) == 0)
            {
                token.ThrowIfCancellationRequested();
            }

            if (!Valid(bar))
            {
                continue;
            }
            observed++;
            var end = bar.TimestampUtc + BarDuration;
            if (!contiguous.HasValue || end > contiguous.Value)
            {
                contiguous = end;
            }
            // Bars without trades still count as observed but add nothing to the traded range or
            // the fill search.
            if (bar.TradeCount > 0)
            {
                gapLow = gapLow.HasValue ? Math.Min(gapLow.Value, bar.Low) : bar.Low;
                gapHigh = gapHigh.HasValue ? Math.Max(gapHigh.Value, bar.High) : bar.High;
                if (reference is not null && (gap > 0 ? bar.Low <= reference.Close : bar.High >= reference.Close)
                    && (!firstFill.HasValue || bar.TimestampUtc < firstFill.Value))
                {
                    firstFill = bar.TimestampUtc;
                }
            }
        }

        result = result with { ExpectedBars = expected, ObservedBars = observed, ObservedThroughUtc = contiguous };
        if (reference is null)
        {
            return result with { Detail = "Previous recorded daily close unavailable." };
        }
        if (opening is null || opening.TradeCount == 0)
        {
            return result with { Detail = "Completed opening five-second bar with trades unavailable; later bars do not establish the opening." };
        }
        result = result with { Open = opening.Open, SignedPoints = gap };
        if (gap == 0m)
        {
            return result with { State = OpeningGapState.Filled, RemainingPoints = 0m, FilledPercent = hundredPercent,
                Detail = "Recorded regular-session open equals the reference close." };
        }
        // For a gap up with reference 100, open 104 and a lowest traded low of 101, this gives
        // min(4, 1) = 1 remaining and FilledPercent (1 − 1/4) × 100 = 75. The valid traded opening
        // guarantees gapLow and gapHigh are set.
        var towardReference = firstFill.HasValue ? 0m : Math.Min(Math.Abs(gap),
            gap > 0 ? gapLow!.Value - reference.Close : reference.Close - gapHigh!.Value);
        result = result with { RemainingPoints = towardReference, FilledPercent = (1m - towardReference / Math.Abs(gap)) * 100m,
            FirstObservedFillBarUtc = firstFill };
        if (firstFill.HasValue)
        {
            return result with { State = OpeningGapState.Filled,
                Detail = "Reference reached or crossed in an observed traded bar; time identifies that bar, not the exact trade or an execution." };
        }
        // An incomplete-coverage return assigns no State, so the progress computed above stands
        // only as a lower bound.
        if (!result.HasCompleteCoverage)
        {
            return result with { Detail = "Missing or invalid five-second bars: observed progress is a lower bound; an unobserved fill cannot be excluded." };
        }
        // Open means no traded bar moved past the opening price toward the reference. For example,
        // after a gap up the lowest traded low equals the open.
        return result with { State = towardReference == Math.Abs(gap)
                ? OpeningGapState.Open : OpeningGapState.PartiallyFilled,
            Detail = "Complete five-second bar coverage through the last completed interval; no observed fill." };
    }

    /// <summary>
    /// Positive prices and open and close inside the low–high range are required. Rejected bars
    /// still count toward ExpectedBars but not ObservedBars.
    /// </summary>
    private static bool Valid(RealtimeBarSnapshot bar) => bar.Open > 0m && bar.Close > 0m && bar.Low > 0m && bar.High >= bar.Low
        && bar.Open >= bar.Low && bar.Open <= bar.High && bar.Close >= bar.Low && bar.Close <= bar.High
        && bar.Volume >= 0 && bar.TradeCount >= 0;
    private static OpeningGapAnalysis Unknown(string detail) => new() { Detail = detail };
}
