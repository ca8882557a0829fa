/*
 * Draws a 24-hour dial showing a contract's scheduled session windows and how far each of three
 * data streams has been saved within them. SessionClockProjection turns absolute windows into
 * per-day hour arcs in the exchange's zone and builds the text listing of hours. SessionClock
 * keeps the latest and the previously shown contract, and Update eases between them when the
 * contract id is unchanged. Render draws hour ticks, one ring per stream with scheduled arcs,
 * saved arcs and an active-edge marker, then the average processed percentage.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Automation;
using Avalonia.Media;
using Avalonia.Threading;

namespace TALRIVO.Collector.Desktop;

/// <summary>
/// Hours are offsets from local midnight of one day, so StartHour and EndHour lie within 0 to 24.
/// </summary>
public sealed record ClockArc(double StartHour, double EndHour);

/// <summary>Presentation-only projection of exchange session windows onto a 24-hour wall clock.</summary>
public static class SessionClockProjection
{
    /// <summary>
    /// The lambda is invoked immediately so the expression-bodied member can hold a try/catch. Any
    /// unknown or invalid id falls back to UTC instead of throwing.
    /// </summary>
    public static TimeZoneInfo Zone(string id) => new Func<TimeZoneInfo>(() =>
    {
        try
        {
            // .NET uses IANA zone names on all platforms; keep common IB labels meaningful here.
            var name = id switch
            {
                "MET" or "CET" => "Europe/Paris",
                "US/Central" => "America/Chicago",
                "US/Eastern" => "America/New_York",
                "GB-Eire" => "Europe/London",
                _ => id
            };
            return TimeZoneInfo.FindSystemTimeZoneById(name);
        }
        catch (Exception exception) when (exception is TimeZoneNotFoundException or InvalidTimeZoneException or ArgumentException)
        {
            return TimeZoneInfo.Utc;
        }
    })();

    /// <summary>
    /// Splits each window at local midnights so that no arc crosses the top of the dial. For
    /// example, 22:00 to 02:00 the next day yields two arcs: 22–24 and 0–2.
    /// </summary>
    public static ClockArc[] Arcs(IEnumerable<CollectionWindow> windows, TimeZoneInfo zone)
    {
        List<ClockArc> result = [];
        // Empty or reversed windows are dropped, so they can never produce arcs.
        foreach (var window in windows.Where(w => w.End > w.Start))
        {
            // Exchange-local naive date/time: a DST-skipped local hour stays unavailable.
            var local = TimeZoneInfo.ConvertTime(window.Start, zone).DateTime;
            var localEnd = TimeZoneInfo.ConvertTime(window.End, zone).DateTime;
            // Stops after eight local days, which bounds the work for very long windows.
            for (var day = local.Date; day <= localEnd.Date && day <= local.Date.AddDays(7); day = day.AddDays(1))
            {
                // Clips the window to this day. A window ending exactly at midnight gives end ==
                // start on the next day, which the guard below skips.
                var start = local > day ? local : day;
                var end = localEnd < day.AddDays(1) ? localEnd : day.AddDays(1);
                if (end > start) result.Add(new ClockArc((start - day).TotalHours, (end - day).TotalHours));
            }
        }
        return result.ToArray();
    }

    public static string Hours(ContractProgress contract)
    {
        var zone = Zone(contract.TimeZoneId);
        // With no windows, a waiting message is shown; otherwise each window gets its own line,
        // followed by the zone id.
        return contract.Windows.Length == 0 ? "Waiting for the IB session schedule…" :
            string.Join("\n", contract.Windows.Select(w =>
            {
                var local = TimeZoneInfo.ConvertTime(w.Start, zone);
                var localEnd = TimeZoneInfo.ConvertTime(w.End, zone);
                // When both ends fall on the same local date, the end shows only its time, e.g.
                // "03 Mar 09:30 – 16:00".
                var same = local.Date == localEnd.Date;
                return local.ToString("dd MMM HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                    + " – " + localEnd.ToString(same ? "HH:mm" : "dd MMM HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            })) + "\n" + zone.Id + " · 24-hour dial";
    }
}

public sealed class SessionClock : Control
{
    /// <summary>
    /// The order sets both ring position and colour: index 0 is the outermost ring and uses
    /// Colors[0].
    /// </summary>
    public static readonly string[] Streams = ["BID_ASK", "TRADES", "BARS"];
    private static readonly IBrush[] Colors = [CollectorStyle.Brush("#245C49"), CollectorStyle.Brush("#53876A"), CollectorStyle.Brush("#B28032")];
    /// <summary>
    /// _previous holds what was on screen when Update last ran, so an update that arrives
    /// mid-animation continues from the current frame rather than jumping.
    /// </summary>
    private ContractProgress? _contract, _previous;
    private long _animationStart;
    /// <summary>
    /// Ticks about every 16 ms. Each tick only forces a redraw; the frame itself is computed from
    /// elapsed time.
    /// </summary>
    private readonly DispatcherTimer _animation = new() { Interval = TimeSpan.FromMilliseconds(16) };

    public SessionClock()
    {
        Width = 220; Height = 220; HorizontalAlignment = HorizontalAlignment.Center;
        _animation.Tick += (_, _) =>
        {
            InvalidateVisual();
            // The timer stops once the 240 ms animation finishes or the control is no longer
            // visible, so redraws don't continue indefinitely.
            if (AnimationFraction >= 1 || !IsEffectivelyVisible) _animation.Stop();
        };
        DetachedFromVisualTree += (_, _) => _animation.Stop();
    }

    /// <summary>
    /// Reduced motion reports the animation as already finished, so DisplayContract returns the
    /// target contract directly.
    /// </summary>
    private double AnimationFraction => CollectorMotion.Reduced
        ? 1d
        : Math.Clamp(Stopwatch.GetElapsedTime(_animationStart).TotalMilliseconds / 240, 0, 1);

    private ContractProgress? DisplayContract()
    {
        // Interpolation is skipped when either state is missing, when the contract id changed, or
        // when the animation is done.
        if (_contract is not { } next || _previous is not { } prior || prior.ConId != next.ConId || AnimationFraction >= 1)
            return _contract;
        // Cubic ease-out. At half the elapsed time the value is 1 − 0.5³ = 0.875, so most of the
        // movement happens early.
        var fraction = 1 - Math.Pow(1 - AnimationFraction, 3);
        return next with
        {
            Streams = next.Streams.Select(stream =>
            {
                var previous = prior.Streams.FirstOrDefault(s => s.Name == stream.Name);
                return stream with
                {
                    Fraction = (previous?.Fraction ?? 0) + (stream.Fraction - (previous?.Fraction ?? 0)) * fraction,
                    SavedWindows = stream.SavedWindows.Select(window =>
                    {
                        // Old windows are matched by Start for BARS and by End for the other
                        // streams. That shared edge stays fixed while the other edge moves.
                        var old = previous?.SavedWindows.FirstOrDefault(w =>
                            stream.Name == "BARS" ? w.Start == window.Start : w.End == window.End);
                        // A window with no match starts collapsed to a point, at Start for BARS
                        // and at End otherwise, and grows out from there.
                        var start = old?.Start ?? (stream.Name == "BARS" ? window.Start : window.End);
                        var end = old?.End ?? (stream.Name == "BARS" ? window.Start : window.End);
                        return new CollectionWindow(
                            start + TimeSpan.FromTicks((long)((window.Start - start).Ticks * fraction)),
                            end + TimeSpan.FromTicks((long)((window.End - end).Ticks * fraction)));
                    }).ToArray()
                };
            }).ToArray()
        };
    }

    /// <summary>
    /// An unknown name gives IndexOf −1, which Math.Max turns into 0, so it gets the first colour.
    /// </summary>
    public static IBrush StreamColor(string stream) => Colors[Math.Max(0, Array.IndexOf(Streams, stream))];

    public void Update(ContractProgress? contract)
    {
        // The state displayed right now, possibly mid-interpolation, is captured before the new
        // contract replaces it.
        _previous = DisplayContract(); _contract = contract;
        _animationStart = Stopwatch.GetTimestamp();
        // Only a change within the same contract animates. A different contract, or null, is drawn
        // directly.
        if (!CollectorMotion.Reduced && _previous?.ConId == contract?.ConId) _animation.Start();
        // The same summary text serves as both the accessible name and the tooltip.
        var text = contract is null ? "Waiting for session hours" : contract.Symbol + ". " +
            SessionClockProjection.Hours(contract) + ". Outer ring: bid/ask. Middle ring: trades. Inner ring: 5-second bars. " +
            string.Join(". ", contract.Streams.Select(s => $"{s.Name}: {s.Fraction:P0} processed, {s.Status}"));
        AutomationProperties.SetName(this, text);
        ToolTip.SetTip(this, text);
        InvalidateVisual();
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
        // Leaves 28 px outside the outer ring for tick marks and hour labels.
        var outer = Math.Min(Bounds.Width, Bounds.Height) / 2 - 28;

        Point Point(double hour, double r)
        {
            // Subtracting π/2 puts hour 0 at the top and runs the dial clockwise. For example,
            // hour 6 gives angle 0, which is the right side.
            var angle = hour / 24d * 2 * Math.PI - Math.PI / 2;
            return new Point(center.X + r * Math.Cos(angle), center.Y + r * Math.Sin(angle));
        }

        void Text(string text, Point point, double size, IBrush brush, FontWeight weight = FontWeight.Regular)
        {
            var formatted = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new Typeface(new FontFamily("Aptos, Avenir Next, Segoe UI, sans-serif"), weight: weight), size, brush);
            context.DrawText(formatted, new Point(point.X - formatted.Width / 2, point.Y - formatted.Height / 2));
        }

        for (var hour = 0; hour < 24; hour++)
        {
            // Every third hour gets a longer, thicker tick and a two-digit label.
            context.DrawLine(new Pen(CollectorStyle.Line, hour % 3 == 0 ? 1.5 : 1), Point(hour, outer + 7), Point(hour, outer + (hour % 3 == 0 ? 13 : 10)));
            if (hour % 3 == 0) Text(hour.ToString("00"), Point(hour, outer + 23), 11, CollectorStyle.Muted);
        }

        // With no contract, or one with no windows, only a placeholder label is drawn.
        if (DisplayContract() is not { Windows.Length: > 0 } contract)
        {
            Text("Session hours", center, 14, CollectorStyle.Muted);
            return;
        }

        var zone = SessionClockProjection.Zone(contract.TimeZoneId);
        var scheduled = SessionClockProjection.Arcs(contract.Windows, zone);

        for (var ring = 0; ring < Streams.Length; ring++)
        {
            // Rings step inward by 13 px. Their 8 px strokes leave a 5 px gap between rings.
            var radius = outer - ring * 13;
            context.DrawEllipse(null, new Pen(CollectorStyle.Brush("#EBEEE6")), center, radius, radius);
            foreach (var arc in scheduled) DrawArc(context, Point, radius, arc, CollectorStyle.Brush("#D3DCCD"), 8);

            var stream = contract.Streams.FirstOrDefault(s => s.Name == Streams[ring]);
            foreach (var arc in SessionClockProjection.Arcs(stream?.SavedWindows ?? [], zone))
                DrawArc(context, Point, radius, arc, Colors[ring], 8);
            // The marker is drawn only for an ACTIVE stream with saved windows. It shows the edge
            // that is currently advancing: End for BARS, Start for the others, matching the
            // animation anchors.
            if (stream?.Status == "ACTIVE" && stream.SavedWindows.Length > 0)
            {
                var edge = Streams[ring] == "BARS" ? stream.SavedWindows[^1].End : stream.SavedWindows[^1].Start;
                var hour = TimeZoneInfo.ConvertTime(edge, zone).TimeOfDay.TotalHours;
                var point = Point(hour, radius);
                // A spoke runs from radius 48 to the ring, ending at the marker dot.
                context.DrawLine(new Pen(Colors[ring], 1.5), Point(hour, 48), point);
                context.DrawEllipse(Colors[ring], new Pen(CollectorStyle.Paper, 1.5), point, 4.5, 4.5);
            }
        }

        // This is the plain mean of the stream fractions, floored. For example, 0.5, 0.75 and 1.0
        // average to 0.75, which is shown as "75%".
        var complete = contract.Streams.Length == 0 ? 0 : contract.Streams.Average(s => s.Fraction) * 100;
        Text($"{Math.Floor(complete):0}%", new Point(center.X, center.Y - 5), 26,
            contract.Incomplete ? Colors[2] : CollectorStyle.Ink, FontWeight.SemiBold);
        Text("processed", new Point(center.X, center.Y + 19), 11, CollectorStyle.Muted);
    }

    private static void DrawArc(DrawingContext context, Func<double, double, Point> at, double radius, ClockArc arc, IBrush brush, double width)
    {
        StreamGeometry geometry = new();
        using (var path = geometry.Open())
        {
            path.BeginFigure(at(arc.StartHour, radius), false);
            // The arc is approximated with 12 straight segments per hour, with at least one. For
            // example, a 2.5-hour arc uses 30 segments.
            var segments = Math.Max(1, (int)Math.Ceiling((arc.EndHour - arc.StartHour) * 12));
            for (var segment = 1; segment <= segments; segment++)
                path.LineTo(at(arc.StartHour + (arc.EndHour - arc.StartHour) * segment / segments, radius), true);
            path.EndFigure(false);
        }
        // Round caps give each arc rounded ends. The geometry is unfilled and only stroked.
        context.DrawGeometry(null, new Pen(brush, width, lineCap: PenLineCap.Round), geometry);
    }
}
