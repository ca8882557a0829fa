/*
 * Finds sloped channels in a one-minute series and reports each one as anchor indices plus a band:
 * the lower line's value at the first anchor, a slope per minute and a constant width. Find walks
 * the series once and restarts at every timestamp step that is not exactly one minute. It keeps
 * the latest three local extremes of each side and opens a channel when they fit a line. It closes
 * that channel once two consecutive observed minutes lie beyond the same band. FindDashboard
 * instead searches every contiguous run of at least 35 minutes over pivot pairs and keeps one
 * channel, plus an opposing countertrend for the run that reaches the series end.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

internal static class Base100TrendChannels
{
    private static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);
    private const int MinimumMinutes = 20;
    /// <summary>
    /// A pivot is judged only once four minutes exist on its right, and three radii (12 minutes) is
    /// the shortest first-to-last anchor span Find accepts.
    /// </summary>
    private const int PivotRadius = 4;
    private const int MinimumPivotSpan = PivotRadius * 3;
    /// <summary>
    /// TouchTolerance is both the largest allowed miss of a line and the smallest accepted endpoint
    /// move or width, in the series' own value units.
    /// </summary>
    private const double TouchTolerance = 0.05;
    private const double BreakMargin = 0.08;
    private const int BreakMinutes = 2;
    private const int DashboardMinimumSpan = 30;
    private const int DashboardContactSpacing = 8;
    private const int DashboardAnchorLimit = 12;
    private const double DashboardMaximumTolerance = 0.2;
    private const double DashboardWidthTolerance = 0.12;
    private const int CountertrendMinimumSpan = 45;
    private const int CountertrendApproachMinutes = 15;
    private const double CountertrendApproachDistance = 0.1;
    private const double CountertrendToleranceFraction = 0.05;
    private const double CountertrendMaximumTolerance = 0.12;

    /// <summary>
    /// Uses Delta or SourceBase100 as the value and treats every point as observed.
    /// </summary>
    public static Channel[] Find(
        IReadOnlyList<RelativeStrengthPoint> points,
        bool useDelta = false)
        => Find(points, point => point.TimestampUtc, point => StableNumerics.ToDouble(useDelta ? point.Delta : point.SourceBase100));

    /// <summary>
    /// When hasObservation is given, unobserved points cannot be pivots, are ignored as pivot
    /// neighbours and in band checks, and cannot count toward a break.
    /// </summary>
    internal static Channel[] Find<T>(
        IReadOnlyList<T> points,
        Func<T, DateTimeOffset> time,
        Func<T, double> value,
        Func<T, bool>? hasObservation = null)
    {
        if (points.Count < MinimumMinutes)
        {
            return [];
        }

        var values = points.Select(value).ToArray();
        var observations = hasObservation is null ? null : points.Select(hasObservation).ToArray();
        var channels = new List<Channel>();
        // Each queue holds at most the three newest pivots of one side since the last gap or
        // break, and TryFormChannel uses exactly those three as anchors.
        var highPivots = new Queue<int>(3);
        var lowPivots = new Queue<int>(3);
        // regimeStart is the first index after the latest gap; searchStart is the first index that
        // may become a pivot and moves past each break, so a new channel cannot reuse the broken
        // channel's anchors.
        int regimeStart = 0, searchStart = 0, exitRun = 0;
        var exitSide = Exit.None;
        Channel? channel = null;
        for (var index = 0; index < values.Length; index++)
        {
            // The gap check runs first, so an open channel ends at the previous point with Break
            // left at None, and the search starts again at this index.
            if (index > 0 && time(points[index]) - time(points[index - 1]) != Minute)
            {
                if (channel is { } closedAtGap)
                {
                    channels.Add(closedAtGap with { End = index - 1 });
                }

                regimeStart = searchStart = index;
                channel = null;
                highPivots.Clear();
                lowPivots.Clear();
                exitRun = 0;
                exitSide = Exit.None;
            }

            if (channel is { } active)
            {
                // Unobserved minutes neither extend nor reset the exit run, so observed exits
                // separated only by unobserved minutes still count as consecutive.
                if (observations is null || observations[index])
                {
                    var exit = ExitAt(active, index, values[index]);
                    // Example: Above then Above gives runs of 1 and 2 and breaks; Above then Below
                    // restarts at 1; any minute inside the band resets to 0.
                    exitRun = exit == Exit.None ? 0 : exit == exitSide ? exitRun + 1 : 1;
                    exitSide = exit;
                    if (exitRun == BreakMinutes)
                    {
                        channels.Add(active with { End = index, Break = exit });
                        channel = null;
                        searchStart = index + 1;
                        highPivots.Clear();
                        lowPivots.Clear();
                        exitRun = 0;
                        exitSide = Exit.None;
                    }
                }
            }
            else
            {
                // A candidate is tested four minutes after it occurs, when its right window is
                // complete; the left window must stay in the regime and the pivot must come after
                // the last break.
                var pivotIndex = index - PivotRadius;
                var newPivot = false;
                if (pivotIndex >= regimeStart + PivotRadius && pivotIndex >= searchStart)
                {
                    // The non-short-circuit | makes both queues update even when the first call
                    // already finds a pivot.
                    newPivot = TrackPivot(values, observations, pivotIndex, 1, highPivots)
                        | TrackPivot(values, observations, pivotIndex, -1, lowPivots);
                }

                var observedMinutes = index - regimeStart + 1;
                // Formation is first tried when the regime reaches 20 minutes and later only on a
                // new pivot; a regime starting at index 100 gets its first attempt at 119.
                if (observedMinutes == MinimumMinutes || (observedMinutes > MinimumMinutes && newPivot))
                {
                    var high = TryFormChannel(values, observations, highPivots, index, 1);
                    var low = TryFormChannel(values, observations, lowPivots, index, -1);
                    // When both sides form, the longer first-to-last pivot span wins, and equal
                    // spans go to the side 1 channel.
                    channel = high is null ? low
                        : low is null ? high
                        : high.Value.LastPivot - high.Value.FirstPivot >= low.Value.LastPivot - low.Value.FirstPivot ? high : low;
                }
            }
        }

        if (channel is { } open)
        {
            channels.Add(open with { End = values.Length - 1 });
        }

        return [.. channels];
    }

    /// <summary>
    /// Above needs the value at least margin over the upper band and Below at least margin under
    /// the lower band; with margin 0.08 and an upper band of 100.50, 100.58 is Above.
    /// </summary>
    private static Exit ExitAt(Channel channel, int index, double value, double margin = BreakMargin)
        => value - channel.UpperAt(index) >= margin ? Exit.Above
            : channel.LowerAt(index) - value >= margin ? Exit.Below
            : Exit.None;

    private static bool TrackPivot(double[] values, bool[]? observations, int index, int side, Queue<int> pivots)
    {
        if (!IsPivot(values, observations, index, side))
        {
            return false;
        }

        if (pivots.Count == 3)
        {
            pivots.Dequeue();
        }

        pivots.Enqueue(index);
        return true;
    }

    /// <summary>
    /// For side 1 the value must be strictly lower than every observed neighbour within four
    /// minutes each way, and for side -1 strictly higher; at least one observed neighbour must
    /// exist on each side.
    /// </summary>
    private static bool IsPivot(double[] values, bool[]? observations, int pivot, int side)
    {
        if (observations is not null && !observations[pivot])
        {
            return false;
        }

        var hasLeftCompetitor = false;
        var hasRightCompetitor = false;
        for (var index = pivot - PivotRadius; index <= pivot + PivotRadius; index++)
        {
            if (index == pivot || (observations is not null && !observations[index]))
            {
                continue;
            }

            if (side * values[pivot] >= side * values[index])
            {
                return false;
            }

            hasLeftCompetitor |= index < pivot;
            hasRightCompetitor |= index > pivot;
        }

        return hasLeftCompetitor && hasRightCompetitor;
    }

    /// <summary>
    /// Accepts a line through the first and last queued anchors only if the middle anchor lies on
    /// it and no observed point crosses it by more than the tolerance up to confirmedAt.
    /// </summary>
    private static Channel? TryFormChannel(
        double[] values,
        bool[]? observations,
        Queue<int> anchors,
        int confirmedAt,
        int side)
    {
        if (anchors.Count != 3)
        {
            return null;
        }

        var pivots = anchors.ToArray();
        var first = pivots[0];
        var last = pivots[2];
        var endpointDistance = values[last] - values[first];
        // The endpoint move multiplied by side must reach 0.05, so side 1 lines rise and side -1
        // lines fall.
        if (last - first < MinimumPivotSpan || side * endpointDistance < TouchTolerance)
        {
            return null;
        }

        // Example: side 1 anchors at index 10 (100.00) and 30 (100.40) give 0.02 per minute; a
        // middle anchor of 100.21 at index 20 misses the line's 100.20 by 0.01 and passes.
        var slope = endpointDistance / (last - first);
        // Positive distance means away from the anchors: above the line for side 1, below it for
        // side -1.
        double Distance(int index) => side * (values[index] - (values[first] + (slope * (index - first))));
        if (Math.Abs(Distance(pivots[1])) > TouchTolerance)
        {
            return null;
        }

        var middle = -1;
        double middleDistance = 0, maximumDistance = 0;
        for (var index = first + 1; index <= confirmedAt; index++)
        {
            if (observations is not null && !observations[index])
            {
                continue;
            }

            var distance = Distance(index);
            if (distance < -TouchTolerance)
            {
                return null;
            }

            maximumDistance = Math.Max(maximumDistance, distance);
            // Only points at least four minutes before confirmedAt can be opposite pivots, since
            // IsPivot reads four values to the right; the farthest one sets the width.
            if (index <= confirmedAt - PivotRadius && distance > middleDistance && IsPivot(values, observations, index, -side))
            {
                middleDistance = distance;
                middle = index;
            }
        }

        // Rejects when no opposite pivot lies at least 0.05 from the line, or when some point lies
        // more than 0.05 beyond that pivot.
        if (middle < 0 || middleDistance < TouchTolerance || maximumDistance - middleDistance > TouchTolerance)
        {
            return null;
        }

        // For side 1 the anchor line is the lower band; for side -1 it is the upper band, so the
        // lower band starts one width below it.
        var lower = side > 0 ? values[first] : values[first] - middleDistance;
        return new(first, pivots[1], last, middle, confirmedAt, confirmedAt, lower, slope, middleDistance, Exit.None);
    }

    /// <summary>
    /// Uses Delta values and returns at most one channel, the one accepted for the latest run of at
    /// least 35 contiguous minutes; a later run without a channel leaves an earlier result in
    /// place.
    /// </summary>
    internal static Channel[] FindDashboard(
        IReadOnlyList<RelativeStrengthPoint> points,
        out DashboardCountertrend? countertrend)
    {
        countertrend = null;
        if (points.Count < 35)
        {
            return [];
        }

        var values = points.Select(point => StableNumerics.ToDouble(point.Delta)).ToArray();
        Channel? final = null;
        var runStart = 0;
        // The loop runs one past the last point so that the final run is closed by the same code
        // as a run ending at a gap.
        for (var index = 1; index <= points.Count; index++)
        {
            if (index < points.Count && points[index].TimestampUtc - points[index - 1].TimestampUtc == Minute)
            {
                continue;
            }

            if (index - runStart >= 35)
            {
                var channel = FindDashboardRun(values, runStart, index - 1);
                if (channel is { } accepted)
                {
                    final = accepted;
                    // The counter-trend is evidence about the end of the visible session. Do not draw it if a later
                    // observation gap removed that ending from the contract.
                    if (index == points.Count)
                    {
                        countertrend = FindDashboardCountertrend(values, runStart, index - 1, accepted);
                    }
                }
            }

            runStart = index;
        }

        return final is { } result ? [result] : [];
    }

    /// <summary>
    /// Fits a line against the dominant slope, from the run's most extreme value to its end, using
    /// a median pace instead of pivots.
    /// </summary>
    private static DashboardCountertrend? FindDashboardCountertrend(
        double[] values,
        int start,
        int end,
        Channel dominant)
    {
        if (end - start < CountertrendMinimumSpan)
        {
            return null;
        }

        // The dominant slope is never zero because its endpoint move is at least 0.05, so side is
        // 1 for a falling dominant channel and -1 for a rising one.
        var side = -Math.Sign(dominant.Slope);
        // A broken dominant channel qualifies only when it broke toward the countertrend: Above
        // when falling, Below when rising.
        if (dominant.Break == Exit.None)
        {
            // A countertrend draws only after the active dominant channel has reached or nearly reached the opposite band recently.
            var approachStart = Math.Max(dominant.FirstPivot, end - CountertrendApproachMinutes + 1);
            // The window covers the last 15 minutes, but no earlier than the dominant first pivot;
            // for a rising channel any value within 0.1 of the lower band, or under it, qualifies.
            var reachedOpposite = false;
            for (var index = approachStart; index <= end && !reachedOpposite; index++)
            {
                var opposite = side > 0 ? dominant.UpperAt(index) : dominant.LowerAt(index);
                reachedOpposite = side * (values[index] - opposite) >= -CountertrendApproachDistance;
            }

            if (!reachedOpposite)
            {
                return null;
            }
        }
        else if (dominant.Break != (side > 0 ? Exit.Above : Exit.Below))
        {
            return null;
        }

        // The origin is the run's lowest value for side 1 or highest for side -1, the earliest on
        // ties, so every move measured from it is zero or more.
        var first = start;
        for (var index = start + 1; index <= end; index++)
        {
            if (side * values[index] < side * values[first])
            {
                first = index;
            }
        }

        var spanMinutes = end - first;
        if (spanMinutes < CountertrendMinimumSpan)
        {
            return null;
        }

        // Use the median of endpoint paces, then lower it only as far as every point requires within the tolerance.
        double MoveAt(int offset) => side * (values[first + offset] - values[first]);
        // One pace sample per offset from 6 up to the span; a 45-minute span gives 40 samples, and
        // with an even count the upper middle sample is taken.
        var slopeSamples = new double[spanMinutes - 6 + 1];
        for (var offset = 6; offset <= spanMinutes; offset++)
        {
            slopeSamples[offset - 6] = MoveAt(offset) / offset;
        }

        Array.Sort(slopeSamples);
        var slope = slopeSamples[slopeSamples.Length / 2];
        // Example: a total move of 2.0 gives tolerance 0.1; a move of 1.0 gives 0.05, and a move
        // of 4.0 is capped at 0.12.
        var tolerance = Math.Clamp(MoveAt(spanMinutes) * CountertrendToleranceFraction, TouchTolerance, CountertrendMaximumTolerance);
        for (var offset = 1; offset <= spanMinutes; offset++)
        {
            // Afterwards the line from the origin runs at most tolerance beyond every point's
            // move; with tolerance 0.05 and no move by minute 2, the slope cannot exceed 0.025.
            slope = Math.Min(slope, (MoveAt(offset) + tolerance) / offset);
        }

        if (slope * spanMinutes < BreakMargin)
        {
            return null;
        }

        // Width is the largest move past the line, so every point lies between the line less
        // tolerance and the line plus width.
        var width = 0.0;
        for (var offset = 1; offset <= spanMinutes; offset++)
        {
            width = Math.Max(width, MoveAt(offset) - (slope * offset));
        }

        if (width < TouchTolerance)
        {
            return null;
        }

        // Multiplying by side turns the slope back into value direction; for side -1 the origin
        // line is the upper band.
        var lowerAtFirstPivot = side > 0 ? values[first] : values[first] - width;
        return new DashboardCountertrend(first, end, lowerAtFirstPivot, side * slope, width);
    }

    private static Channel? FindDashboardRun(double[] values, int start, int end)
    {
        var highPivots = new List<int>();
        var lowPivots = new List<int>();
        // Near the run start the left window shrinks, so early minutes can be pivots; stopping
        // four minutes before end keeps the right window full.
        for (var index = start; index <= end - PivotRadius; index++)
        {
            var leftRadius = Math.Min(PivotRadius, index - start);
            if (IsDashboardPivot(values, index, leftRadius, 1))
            {
                highPivots.Add(index);
            }

            if (IsDashboardPivot(values, index, leftRadius, -1))
            {
                lowPivots.Add(index);
            }
        }

        var high = FindDashboardSide(values, highPivots, lowPivots, end, 1);
        var low = FindDashboardSide(values, lowPivots, highPivots, end, -1);
        // The side -1 channel is returned only when ranked above the side 1 result, so equal
        // ranking keeps side 1.
        return low is { } weakLow && PreferDashboardChannel(weakLow, high) ? weakLow : high;
    }

    /// <summary>
    /// Tries up to 12 anchors, the lowest values first for side 1 or the highest for side -1,
    /// against later pivots as endpoints, longest span first, keeping the best-ranked candidate.
    /// </summary>
    private static Channel? FindDashboardSide(
        double[] values,
        List<int> pivots,
        List<int> oppositePivots,
        int end,
        int side)
    {
        Channel? best = null;

        // Try the most extreme pivots first as anchors.
        foreach (var first in pivots.OrderBy(pivot => side * values[pivot]).Take(DashboardAnchorLimit))
        {
            // Iterating later pivots first performs the outer maximum-span search before checking shorter endpoints.
            for (var pivotIndex = pivots.Count - 1; pivotIndex >= 0; pivotIndex--)
            {
                var last = pivots[pivotIndex];
                var span = last - first;
                // Pivots are in index order, so once a span drops below 30 every remaining
                // endpoint is shorter, including those before the anchor.
                if (span < DashboardMinimumSpan)
                {
                    break;
                }

                // An unbroken best can only be beaten by a longer span, so shorter endpoints are
                // skipped for this anchor.
                if (best is { Break: Exit.None } active && span <= active.LastPivot - active.FirstPivot)
                {
                    break;
                }

                var channel = TryFormDashboardChannel(values, pivots, oppositePivots, first, last, end, side);
                if (channel is { } candidate && PreferDashboardChannel(candidate, best))
                {
                    best = candidate;
                }
            }
        }

        return best;
    }

    private static Channel? TryFormDashboardChannel(
        double[] values,
        List<int> pivots,
        List<int> oppositePivots,
        int first,
        int last,
        int end,
        int side)
    {
        var endpointDistance = values[last] - values[first];
        if (side * endpointDistance < TouchTolerance)
        {
            return null;
        }

        var slope = endpointDistance / (last - first);
        double Distance(int index) => side * (values[index] - (values[first] + (slope * (index - first))));

        var middle = -1;
        var middleTolerance = DashboardMaximumTolerance;
        // The middle contact must be at least 8 minutes from both anchors; the pivot closest to
        // the line within 0.2 wins, and later pivots win ties.
        foreach (var pivot in pivots)
        {
            if (pivot < first + DashboardContactSpacing)
            {
                continue;
            }

            if (pivot > last - DashboardContactSpacing)
            {
                break;
            }

            var distance = Math.Abs(Distance(pivot));
            if (distance <= middleTolerance)
            {
                middle = pivot;
                middleTolerance = distance;
            }
        }

        if (middle < 0)
        {
            return null;
        }

        var opposite = -1;
        var width = 0.0;
        // Only opposite pivots after first and up to last count, and the one farthest past the
        // line sets the width.
        foreach (var pivot in oppositePivots)
        {
            if (pivot <= first)
            {
                continue;
            }

            if (pivot > last)
            {
                break;
            }

            var distance = Distance(pivot);
            if (distance > width)
            {
                opposite = pivot;
                width = distance;
            }
        }

        if (opposite < 0 || width < TouchTolerance)
        {
            return null;
        }

        // Tolerance is 12% of the channel width, clamped between the touch tolerance and the 0.2-point ceiling.
        var tolerance = Math.Clamp(width * DashboardWidthTolerance, TouchTolerance, DashboardMaximumTolerance);
        if (middleTolerance > tolerance)
        {
            return null;
        }

        // Pivots lie at most four minutes before end, so confirmedAt never passes end; every point
        // from first to here must stay inside the band widened by tolerance.
        var confirmedAt = last + PivotRadius;
        for (var index = first + 1; index <= confirmedAt; index++)
        {
            var distance = Distance(index);
            if (distance < -tolerance || distance > width + tolerance)
            {
                return null;
            }
        }

        var lower = side > 0 ? values[first] : values[first] - width;
        var channel = new Channel(first, middle, last, opposite, confirmedAt, end, lower, slope, width, Exit.None);

        // The channel breaks once two consecutive minutes close beyond the same band by more than the exit margin.
        var exitMargin = Math.Max(BreakMargin, tolerance);
        var exitSide = Exit.None;
        // A minute back inside the band resets exitSide; wide channels raise the margin above 0.08
        // through their tolerance.
        for (var index = confirmedAt + 1; index <= end; index++)
        {
            var exit = ExitAt(channel, index, values[index], exitMargin);
            if (exit != Exit.None && exit == exitSide)
            {
                return channel with { End = index, Break = exit };
            }

            exitSide = exit;
        }

        return channel;
    }

    private static bool PreferDashboardChannel(Channel candidate, Channel? current)
    {
        if (current is not { } accepted)
        {
            return true;
        }

        // An unbroken channel is preferred over a broken one, even if the broken one spans more observations.
        if (candidate.Break == Exit.None && accepted.Break != Exit.None)
        {
            return true;
        }

        if (candidate.Break != Exit.None && accepted.Break == Exit.None)
        {
            return false;
        }

        // Between two broken channels, the later break wins.
        if (candidate.Break != Exit.None && candidate.End != accepted.End)
        {
            return candidate.End > accepted.End;
        }

        // Otherwise the longer first-to-last pivot span wins, and an equal span keeps the current
        // channel.
        return candidate.LastPivot - candidate.FirstPivot > accepted.LastPivot - accepted.FirstPivot;
    }

    /// <summary>
    /// Same strict rule as IsPivot without observation flags, with a left radius that may be
    /// shorter than four.
    /// </summary>
    private static bool IsDashboardPivot(double[] values, int pivot, int leftRadius, int side)
    {
        var value = side * values[pivot];
        for (var index = pivot - leftRadius; index <= pivot + PivotRadius; index++)
        {
            if (index != pivot && value >= side * values[index])
            {
                return false;
            }
        }

        return true;
    }

    internal enum Exit { None, Above, Below }

    /// <summary>
    /// FirstPivot, LowerAtFirstPivot, Slope and Width give the band at any index; Break names the
    /// band that ended the channel, or None when it is still open or was cut by a gap.
    /// </summary>
    internal readonly record struct Channel(
        int FirstPivot,
        int MiddlePivot,
        int LastPivot,
        int OppositePivot,
        int ConfirmedAt,
        int End,
        double LowerAtFirstPivot,
        double Slope,
        double Width,
        Exit Break)
    {
        public double LowerAt(int index) => LowerAtFirstPivot + (Slope * (index - FirstPivot));
        public double UpperAt(int index) => LowerAt(index) + Width;
    }

    internal readonly record struct DashboardCountertrend(
        int First,
        int End,
        double Lower,
        double Slope,
        double Width)
    {
        public double LowerAt(int index) => Lower + (Slope * (index - First));
        public double UpperAt(int index) => LowerAt(index) + Width;
    }
}
