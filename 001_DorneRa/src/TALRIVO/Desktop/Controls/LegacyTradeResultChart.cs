/*
 * Draws one bar per legacy trade day on an Avalonia control and shows a tooltip for the day
 * nearest the pointer. SetDays swaps the shared day list, clears any tooltip and requests a
 * redraw. Render and OnPointerMoved both place days horizontally through X, so the hover lookup
 * lines up with the drawn bars. ShowNonnegativeRate switches the plotted value from net result to
 * nonnegative percent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using TALRIVO.Persistence;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TALRIVO.Desktop.Controls;

public sealed class LegacyTradeResultChart : Control
{
    private IReadOnlyList<LegacyTradeDay> _days = Array.Empty<LegacyTradeDay>();
    public bool ShowNonnegativeRate { get; set; }

    public void SetDays(IReadOnlyList<LegacyTradeDay> days)
    {
        _days = days;
        ToolTip.SetTip(this, null);
        InvalidateVisual();
    }

    /// <summary>
    /// Places a day by its calendar distance from the first day, inside a 12-pixel margin on each
    /// side. With width 224 and a 10-day span, a day 5 days in lands at 12 + 200*5/10 = 112.
    /// Math.Max(1, ...) avoids dividing by zero when every day shares one date, which puts them all
    /// at x = 12.
    /// </summary>
    private double X(LegacyTradeDay day) => 12 + (Bounds.Width - 24) * (day.EntryDate.DayNumber - _days[0].EntryDate.DayNumber) / Math.Max(1, _days[^1].EntryDate.DayNumber - _days[0].EntryDate.DayNumber);

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_days.Count == 0 || Bounds.Width <= 24)
        {
            return;
        }

        var pointerX = e.GetPosition(this).X;
        var lo = 0;
        var hi = _days.Count - 1;
        // Binary search for the first day whose x is not left of the pointer. It assumes _days is
        // sorted by entry date, so X only increases along the list.
        while (lo < hi)
        {
            var middle = (lo + hi) / 2;
            if (X(_days[middle]) < pointerX)
            {
                lo = middle + 1;
            }
            else
            {
                hi = middle;
            }
        }

        var index = lo;
        // Steps back one day when the previous day is strictly closer, so the tooltip shows the
        // nearest bar. A tie goes to the right-hand day.
        if (index > 0 && Math.Abs(X(_days[index - 1]) - pointerX) < Math.Abs(X(_days[index]) - pointerX))
        {
            index--;
        }

        var day = _days[index];
        var totals = day.Totals;
        ToolTip.SetTip(this, $"Entry date {day.EntryDate:yyyy-MM-dd}\nSource net: {totals.Net?.ToString("G29", CultureInfo.InvariantCulture) ?? "unknown"} {day.Currency ?? "currency unknown"}\n{totals.Count} trades · {totals.Positive} positive · {totals.Flat} flat · {totals.Negative} negative · {totals.UnknownNet} unknown\nLegacy nonnegative rate: {totals.LegacyNonnegativePercent?.ToString("0.##", CultureInfo.InvariantCulture) ?? "unknown"}% of known net results\nAM/PM, time zone and intraday order unknown");
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // The transparent fill covers the full bounds, so pointer movement registers over empty
        // areas too.
        context.DrawRectangle(Brushes.Transparent, null, new Rect(Bounds.Size));
        if (_days.Count == 0 || Bounds.Width <= 24 || Bounds.Height <= 24)
        {
            return;
        }

        decimal? Value(LegacyTradeDay day) => ShowNonnegativeRate ? day.Totals.LegacyNonnegativePercent : day.Totals.Net;
        // Keep net-mode zero at a fixed point, even when every result has the same sign.
        var known = _days.Where(d => Value(d).HasValue).ToArray();
        var low = ShowNonnegativeRate || known.Length == 0
            ? 0.0
            : Math.Min(0, (double)known.Min(d => Value(d)!.Value));
        var high = ShowNonnegativeRate ? 100.0 : known.Length == 0 ? 0.0 : Math.Max(0, (double)known.Max(d => Value(d)!.Value));
        var range = high - low;
        // Maps values into an 8-pixel vertical margin. A zero range, such as when every value is
        // zero or none is known, puts everything at mid-height.
        double Y(double value) => range == 0 ? Bounds.Height / 2 : 8 + (Bounds.Height - 16) * (high - value) / range;
        var zeroY = Y(0);
        context.DrawLine(new Pen(Brushes.Gray), new Point(8, zeroY), new Point(Bounds.Width - 8, zeroY));
        // Each bar takes 70% of its per-day slot, clamped to 2–16 pixels. With 200 usable pixels
        // and 11 day slots, that is 200/11*0.7 ≈ 12.7.
        var width = Math.Min(16, Math.Max(2, (Bounds.Width - 24) / Math.Max(1, _days[^1].EntryDate.DayNumber - _days[0].EntryDate.DayNumber + 1) * .7));
        foreach (var day in _days)
        {
            var x = X(day);
            if (Value(day) is not { } value)
            {
                // A day with no known value gets a dashed full-height line instead of a bar.
                context.DrawLine(new Pen(Brushes.DarkOrange, 1, DashStyle.Dash), new Point(x, 8), new Point(x, Bounds.Height - 8));
                continue;
            }

            var y = Y((double)value);
            // Bars run from the zero line to the value. The 2-pixel minimum height keeps zero
            // results visible.
            context.DrawRectangle(value >= 0 ? Brushes.DeepSkyBlue : Brushes.IndianRed, null, new Rect(x - width / 2, Math.Min(y, zeroY), width, Math.Max(2, Math.Abs(y - zeroY))));
        }
    }
}
