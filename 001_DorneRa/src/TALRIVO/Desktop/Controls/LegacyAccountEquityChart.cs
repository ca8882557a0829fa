/*
 * Draws one account's net value over time as a line chart and shows a tooltip for the date nearest
 * the pointer. SetDates replaces the list, clears any stale tooltip and requests a redraw. Drawing
 * and hit-testing share one mapping from day number to x inside an 8-pixel margin, spanning the
 * first to the last entry, so the list must be sorted by date. Dates with no net value break the
 * line and get a dashed orange marker.
 */
using System.Globalization;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace TALRIVO.Desktop.Controls;

public sealed class LegacyAccountEquityChart : Control
{
    private IReadOnlyList<LegacyAccountDate> _dates = Array.Empty<LegacyAccountDate>();

    public void SetDates(IReadOnlyList<LegacyAccountDate> dates)
    {
        _dates = dates;
        ToolTip.SetTip(this, null);
        InvalidateVisual();
    }

    protected override void OnPointerMoved(Avalonia.Input.PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_dates.Count == 0 || Bounds.Width <= 16) return;
        var days = Math.Max(1, _dates[^1].Date.DayNumber - _dates[0].Date.DayNumber);
        // Inverts the x mapping to a fractional day: with width 216, a 10-day span and the pointer
        // at x 108, (100 / 200) * 10 gives 5 days after the first date.
        double requestedDay = _dates[0].Date.DayNumber + ((e.GetPosition(this).X - 8) / (Bounds.Width - 16)) * days;
        int low = 0, high = _dates.Count - 1;
        // Lower-bound binary search that ends on the first entry whose day is at or after the
        // requested day, or the last entry.
        while (low < high)
        {
            var middle = (low + high) / 2;
            if (_dates[middle].Date.DayNumber < requestedDay) low = middle + 1;
            else high = middle;
        }
        int nearest = low;
        // Steps back when the earlier neighbour is strictly closer; on a tie the later date is
        // kept.
        if (nearest > 0 && Math.Abs(_dates[nearest - 1].Date.DayNumber - requestedDay) < Math.Abs(_dates[nearest].Date.DayNumber - requestedDay)) nearest--;
        var d = _dates[nearest];
        var net = d.CommonValues.NetValue?.ToString("G29", CultureInfo.InvariantCulture) ?? "unknown / conflicting";
        ToolTip.SetTip(this, $"{d.Date:yyyy-MM-dd}\nNet value: {net}\nCurrency unknown · {d.Observations.Count} source observations\nIntraday order and reception time unknown");
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        context.DrawRectangle(Brushes.Transparent, null, new Rect(Bounds.Size));
        if (_dates.Count == 0 || Bounds.Width < 20 || Bounds.Height < 20) return;
        var values = _dates.Where(d => d.CommonValues.NetValue.HasValue).ToArray();
        if (values.Length == 0) return;
        var min = (double)values.Min(d => d.CommonValues.NetValue!.Value);
        var max = (double)values.Max(d => d.CommonValues.NetValue!.Value);
        // A zero range would divide by zero, so a flat series uses 1 and is drawn at mid-height.
        var range = max > min ? max - min : 1;
        var minDay = _dates[0].Date.DayNumber;
        var days = Math.Max(1, _dates[^1].Date.DayNumber - minDay);
        var pen = new Pen(Brushes.DeepSkyBlue, 2);
        var missing = new Pen(Brushes.DarkOrange, 1, DashStyle.Dash);
        Point? previous = null;
        foreach (var date in _dates)
        {
            var x = 8 + (Bounds.Width - 16) * (date.Date.DayNumber - minDay) / days;
            if (date.CommonValues.NetValue is not decimal value)
            {
                context.DrawLine(missing, new Point(x, 8), new Point(x, Bounds.Height - 8));
                // Clears the previous point so no segment bridges a missing value.
                previous = null;
                continue;
            }
            var y = max == min ? Bounds.Height / 2 : 8 + (Bounds.Height - 16) * (max - (double)value) / range;
            var point = new Point(x, y);
            if (previous is { } p) context.DrawLine(pen, p, point);
            context.DrawEllipse(Brushes.DeepSkyBlue, null, point, 3, 3);
            previous = point;
        }
    }
}
