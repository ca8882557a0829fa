/*
 * Draws one bar per trading day along a date axis, sized by either the day's net result or its
 * nonnegative percentage, and shows a tooltip for the day nearest the pointer. SetDays swaps the
 * data, clears any tooltip and requests a redraw. Render and OnPointerMoved share X, so hover
 * lookup lines up with the drawn bars. Days with no value show as dashed orange lines.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop.Controls;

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
	/// Maps date linearly between 12-pixel side margins, assuming days sorted by date. Example:
	/// width 224, first day 0, last day 10, day 5 gives 12 + 200*5/10 = 112. Max(1, …) keeps a
	/// single-date span from dividing by zero.
	/// </summary>
	private double X(LegacyTradeDay day) => 12 + (Bounds.Width - 24) * (day.EntryDate.DayNumber - _days[0].EntryDate.DayNumber) / Math.Max(1, _days[^1].EntryDate.DayNumber - _days[0].EntryDate.DayNumber);

	protected override void OnPointerMoved(Avalonia.Input.PointerEventArgs e)
	{
		base.OnPointerMoved(e);
		if (_days.Count == 0 || Bounds.Width <= 24) return;
		double x = e.GetPosition(this).X;
		// Binary search for the first day whose x is not left of the pointer, valid because X
		// rises with list order.
		int low = 0, high = _days.Count - 1;
		while (low < high)
		{
			var mid = (low + high) / 2;
			if (X(_days[mid]) < x) low = mid + 1; else high = mid;
		}
		var index = low;
		// Steps back when the previous day lies closer to the pointer.
		if (index > 0 && Math.Abs(X(_days[index - 1]) - x) < Math.Abs(X(_days[index]) - x)) index--;
		var day = _days[index];
		var t = day.Totals;
		Loc.BindExpression(this, ToolTip.TipProperty, () => Loc.Format("Replay_Entry_date_0_yyyy_MM_dd_Source_net_1_2_3_trad_a04d498", day.EntryDate, t.Net?.ToString("G29", System.Globalization.CultureInfo.InvariantCulture) ?? Loc.Text("Replay_unknown_50d8b4a"), day.Currency ?? Loc.Text("Replay_currency_unknown_3695b7d"), t.Count, t.Positive, t.Flat, t.Negative, t.UnknownNet, t.LegacyNonnegativePercent?.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) ?? Loc.Text("Replay_unknown_50d8b4a")), "Replay_");
	}

	private decimal? Value(LegacyTradeDay day) => ShowNonnegativeRate ? day.Totals.LegacyNonnegativePercent : day.Totals.Net;

	public override void Render(DrawingContext context)
	{
		base.Render(context);
		context.DrawRectangle(Brushes.Transparent, null, new Rect(Bounds.Size));
		if (_days.Count == 0 || Bounds.Width <= 24 || Bounds.Height <= 24) return;
		var resolved = _days.Where(d => Value(d) is not null).ToArray();
		// The value axis always includes zero; rate mode fixes it to 0..100.
		double low = ShowNonnegativeRate || resolved.Length == 0 ? 0 : Math.Min(0, StableNumerics.ToDouble(resolved.Min(d => Value(d)!.Value)));
		double high = ShowNonnegativeRate ? 100 : resolved.Length == 0 ? 0 : Math.Max(0, StableNumerics.ToDouble(resolved.Max(d => Value(d)!.Value)));
		double range = high - low;
		// A zero range, from no values or all zeros, centres everything vertically.
		double Y(double value) => range == 0 ? Bounds.Height / 2 : 8 + (Bounds.Height - 16) * (high - value) / range;
		context.DrawLine(new Pen(Brushes.Gray), new Point(8, Y(0)), new Point(Bounds.Width - 8, Y(0)));
		// Bar width is 70% of one day's slot, clamped to 2..16 pixels.
		double step = Math.Min(16, Math.Max(2, (Bounds.Width - 24) / Math.Max(1, _days[^1].EntryDate.DayNumber - _days[0].EntryDate.DayNumber + 1) * .7));
		foreach (var day in _days)
		{
			var x = X(day);
			if (Value(day) is not { } v) { context.DrawLine(new Pen(Brushes.DarkOrange, 1, DashStyle.Dash), new Point(x, 8), new Point(x, Bounds.Height - 8)); continue; }
			var y = Y(StableNumerics.ToDouble(v));
			// Bars span from the value to the zero line, at least 2 pixels tall.
			context.DrawRectangle(v >= 0 ? Brushes.DeepSkyBlue : Brushes.IndianRed, null, new Rect(x - step / 2, Math.Min(y, Y(0)), step, Math.Max(2, Math.Abs(y - Y(0)))));
		}
	}
}
