/*
 * Draws a line chart of per-date net values and shows a tooltip for the date nearest the pointer.
 * SetDates swaps in a new series and forces a redraw. Render and OnPointerMoved map day numbers
 * the same way, across the width minus an 8-pixel margin on each side, so the tooltip lines up
 * with the plotted points. Both treat the list as sorted by date: they take its first and last
 * entries as the range and binary search it.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using TALRIVO.Persistence;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

public sealed class LegacyAccountEquityChart : Control
{
    private IReadOnlyList<LegacyAccountDate> _dates = Array.Empty<LegacyAccountDate>();

    public void SetDates(IReadOnlyList<LegacyAccountDate> dates)
    {
        _dates = dates;
        // Clears the tooltip left over from an entry in the old list.
        ToolTip.SetTip(this, null);
        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_dates.Count == 0 || Bounds.Width <= 16) return;
        // Max(1, ...) keeps the divisor nonzero when every entry falls on one day.
        int totalDays = Math.Max(1, _dates[^1].Date.DayNumber - _dates[0].Date.DayNumber);
        // Inverts the render mapping: with width 216, pointer X 108 and 10 days, (100/200)*10
        // gives the first day plus 5.
        double targetDay = _dates[0].Date.DayNumber + ((e.GetPosition(this).X - 8) / (Bounds.Width - 16) * totalDays);
        int low = 0, high = _dates.Count - 1;
        // Finds the first entry whose day is not below targetDay.
        while (low < high)
        {
            int mid = (low + high) / 2;
            if (_dates[mid].Date.DayNumber < targetDay) low = mid + 1; else high = mid;
        }
        int index = low;
        // Steps back when the earlier neighbour is nearer, so the closest date wins.
        if (index > 0 && Math.Abs(_dates[index - 1].Date.DayNumber - targetDay) < Math.Abs(_dates[index].Date.DayNumber - targetDay)) index--;
        var date = _dates[index];
        string value = date.CommonValues.NetValue?.ToString("G29", CultureInfo.InvariantCulture) ?? Loc.Text("Replay_unknown_conflicting_1cbd0c2");
        Loc.BindExpression(this, ToolTip.TipProperty, () => Loc.Format("Replay_0_yyyy_MM_dd_Net_value_1_Currency_unknown_2_s_fbd1273", date.Date, value, date.Observations.Count));
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // A transparent fill makes the whole area hit-testable, so pointer moves register between
        // points.
        context.DrawRectangle(Brushes.Transparent, null, new Rect(Bounds.Size));
        if (_dates.Count == 0 || Bounds.Width < 20 || Bounds.Height < 20) return;
        var values = _dates.Where(d => d.CommonValues.NetValue.HasValue).ToArray();
        if (values.Length == 0) return;
        double min = StableNumerics.ToDouble(values.Min(d => d.CommonValues.NetValue!.Value));
        double max = StableNumerics.ToDouble(values.Max(d => d.CommonValues.NetValue!.Value));
        double span = max > min ? max - min : 1d;
        int minDay = _dates[0].Date.DayNumber;
        int totalDays = Math.Max(1, _dates[^1].Date.DayNumber - minDay);
        var pen = new Pen(Brushes.DeepSkyBlue, 2);
        var gapPen = new Pen(Brushes.DarkOrange, 1, DashStyle.Dash);
        Point? previous = null;
        foreach (var date in _dates)
        {
            double x = 8 + (Bounds.Width - 16) * ((date.Date.DayNumber - minDay) / (double)totalDays);
            if (date.CommonValues.NetValue is not decimal decimalValue)
            {
                context.DrawLine(gapPen, new Point(x, 8), new Point(x, Bounds.Height - 8));
                // Resetting previous stops the line from bridging a missing value.
                previous = null;
                continue;
            }
            // Larger values map nearer the top, so max sits at y=8; a flat series is centred.
            double value = max == min ? Bounds.Height / 2d : 8 + (Bounds.Height - 16) * ((max - StableNumerics.ToDouble(decimalValue)) / span);
            var point = new Point(x, value);
            if (previous is { } p) context.DrawLine(pen, p, point);
            context.DrawEllipse(Brushes.DeepSkyBlue, null, point, 3, 3);
            previous = point;
        }
    }
}
