/*
 * Shows a month calendar for picking past session dates for one market group and queueing them for
 * archive download. The host feeds it with LoadGroups and Sessions. Month navigation and group
 * changes raise MonthRequested so the host can reload sessions for the From–To range. Day clicks
 * toggle a selection capped at 31 dates, and the request button raises Requested with the group id
 * and the sorted ISO dates. Each state change ends in Refresh, which rebuilds the 42 day buttons
 * and the selection list from the current month, selection, sessions and groups.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using System.Globalization;

namespace TALRIVO.Collector.Desktop;

public sealed class CollectionHistoryView : UserControl
{
    readonly ComboBox _group = new() { MinHeight = 44, HorizontalAlignment = HorizontalAlignment.Stretch };
    readonly TextBlock _month = CollectorStyle.Text("", 20, FontWeight.SemiBold);
    readonly UniformGrid _days = new() { Columns = 7, Rows = 6 };
    readonly StackPanel _selection = new() { Spacing = 9 };
    readonly TextBlock _notice = CollectorStyle.Text("Choose dates to add to the download queue.");
    readonly Button _request = CollectorStyle.Button("Queue selected dates");
    readonly Button _next = CollectorStyle.Button("Next month →", false);
    readonly HashSet<DateTime> _selected = [];
    readonly Dictionary<string, CollectionQueueItem> _sessions = [];
    /// <summary>
    /// Always the first of the shown month; From and To derive from it, so 1 Mar 2024 gives
    /// 2024-03-01 to 2024-03-31.
    /// </summary>
    DateTime _display = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    CollectionGroup[] _groups = [];
    /// <summary>
    /// The pattern rejects index -1 (nothing selected) and any index past the current groups array.
    /// </summary>
    public string? GroupId => _group.SelectedIndex is >= 0 and var i && i < _groups.Length ? _groups[i].Id : null;
    public string From => _display.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    public string To => _display.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    public event Action? MonthRequested;
    public event Action<string, string[]>? Requested;

    public CollectionHistoryView()
    {
        // Applies only to day buttons that are disabled, giving them a transparent background.
        Styles.Add(new Style(x => x.OfType<Button>().Class("calendar-day").Class(":disabled"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
        });
        AutomationProperties.SetName(_group, "Archive market group");
        var previous = CollectorStyle.Button("← Previous month", false);
        // Stops once the shown month is no longer after today minus three years: with today 15 Jun
        // 2024, 1 Jul 2021 can step back to 1 Jun 2021, but no further.
        previous.Click += (_, _) => { if (_display > DateTime.Today.AddYears(-3)) { _display = _display.AddMonths(-1); Refresh(); MonthRequested?.Invoke(); } };
        // No bound check here; Refresh disables this button when the next month would be in the
        // future.
        _next.Click += (_, _) => { _display = _display.AddMonths(1); Refresh(); MonthRequested?.Invoke(); };
        // Selection and cached sessions belong to one group, so both are dropped before the host
        // reloads.
        _group.SelectionChanged += (_, _) => { _selected.Clear(); _sessions.Clear(); Refresh(); MonthRequested?.Invoke(); };
        var weekdays = new UniformGrid { Columns = 7 };
        foreach (var day in new[] { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" }) weekdays.Children.Add(CollectorStyle.Text(day, 12));
        var calendar = new StackPanel { Spacing = 12, Children = { _month,
            new WrapPanel { ItemSpacing = 8, Children = { previous, _next } }, weekdays, _days,
            CollectorStyle.Text("Green: saved · amber: incomplete · blue: queued · grey: no IB session. Unmarked dates have not been checked.", 12) } };
        var clear = CollectorStyle.Button("Clear selection", false);
        clear.Click += (_, _) => { _selected.Clear(); Refresh(); };
        // Nothing is raised without a group and at least one date; dates go out in ascending
        // order.
        _request.Click += (_, _) => { var group = GroupId; if (group is not null && _selected.Count > 0) Requested?.Invoke(group, [.. _selected.Order().Select(g => g.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))]); };
        var detail = new StackPanel { Spacing = 14, Children = { CollectorStyle.Text("Download older sessions", 27, FontWeight.SemiBold),
            CollectorStyle.Text("Pick a market and dates. Daily collection stays first; archives resume from saved pages. All available extended trading hours are included.", 15), _group, _notice, _selection,
            new WrapPanel { ItemSpacing = 8, LineSpacing = 8, Children = { _request, clear } },
            CollectorStyle.Text("IB usually retains native 5-second bars for six months and historical ticks for three years. Availability and your permissions are checked per contract. Older index dates require a matching dated composition.", 12) } };
        var grid = new Grid { ColumnSpacing = 32, RowSpacing = 22, Children = { calendar, detail } };
        // Below 780 px the detail panel stacks under the calendar; calling Layout(0) starts in
        // this narrow form until the first SizeChanged.
        void Layout(double width) { bool wide = width >= 780; grid.ColumnDefinitions = new ColumnDefinitions(wide ? "350,*" : "*"); grid.RowDefinitions = new RowDefinitions(wide ? "Auto" : "Auto,Auto"); Grid.SetColumn(detail, wide ? 1 : 0); Grid.SetRow(detail, wide ? 0 : 1); }
        Layout(0);
        SizeChanged += (_, e) => Layout(e.NewSize.Width);
        Content = grid; Refresh();
    }
    public void LoadGroups(CollectionGroup[] groups)
    {
        var selected = GroupId;
        // Returns early when the ids match in order, so a list with only changed labels is ignored
        // and the selection is kept.
        if (_groups.Select(g => g.Id).SequenceEqual(groups.Select(g => g.Id))) return;
        _groups = groups; _group.ItemsSource = groups.Select(g => g.Label).ToArray();
        // Restores the previous group by id; when it is gone, FindIndex gives -1 and Math.Max
        // falls back to the first group.
        _group.SelectedIndex = Math.Max(0, Array.FindIndex(groups, g => g.Id == selected));
        if (groups.Length == 0) _notice.Text = "Choose your markets in Settings before requesting archives.";
        Refresh();
    }
    public void Sessions(CollectionQueueItem[] items)
    {
        _sessions.Clear();
        // A later item with the same SessionDate overwrites an earlier one.
        foreach (var item in items) _sessions[item.SessionDate] = item;
        Refresh();
    }
    public void Busy(bool busy) { _request.IsEnabled = !busy && GroupId is not null && _selected.Count > 0; _group.IsEnabled = !busy; _days.IsEnabled = !busy; }
    public void Result(string message) => _notice.Text = message;
    void Refresh()
    {
        _month.Text = _display.ToString("MMMM yyyy", CultureInfo.InvariantCulture);
        // The next month is allowed only while it is not after the current calendar month.
        _next.IsEnabled = _display.AddMonths(1) <= new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        _days.Children.Clear();
        // Shifts back to Monday: Sunday (0) maps to 6 days and Monday (1) to 0, so a month
        // starting on Wednesday begins the grid two days earlier. The 42 cells fill six weeks.
        var first = _display.AddDays(-(((int)_display.DayOfWeek + 6) % 7));
        for (var i = 0; i < 42; i++)
        {
            var day = first.AddDays(i);
            var key = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            _sessions.TryGetValue(key, out var item);
            var complete = item?.Status == "COMPLETE";
            var membership = _group.SelectedIndex >= 0 && _group.SelectedIndex < _groups.Length
                ? _groups[_group.SelectedIndex].Definition.MembershipDate : null;
            // Enabled only with a group, within the last three years up to today, and not before
            // the group's membership date; the ordinal compare works because yyyy-MM-dd sorts like
            // the dates. A selected date shows green first, then the colour for its status.
            var button = new Button { Content = day.Day.ToString(CultureInfo.InvariantCulture),
                HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(2), MinHeight = 42, Padding = new Thickness(2), HorizontalContentAlignment = HorizontalAlignment.Center, IsEnabled = GroupId is not null && day <= DateTime.Today && day >= DateTime.Today.AddYears(-3) && (membership is null || string.CompareOrdinal(key, membership) >= 0), Background = _selected.Contains(day) ? CollectorStyle.Green : complete ? CollectorStyle.Brush("#D2E6D9") : item?.Status is "PARTIAL" or "BLOCKED" or "FAILED" ? CollectorStyle.Brush("#F3DEC0") : item?.Status is "QUEUED" or "LEASED" or "PAUSED" ? CollectorStyle.Brush("#DCE8ED") : item?.Status == "SKIPPED" ? CollectorStyle.Line : Brushes.Transparent,
                Foreground = _selected.Contains(day) ? Brushes.White : day.Month == _display.Month ? CollectorStyle.Ink : CollectorStyle.Muted };
            button.Classes.Add("calendar-day");
            var status = item is null ? "Not checked" : CollectionQueueView.Status(item);
            AutomationProperties.SetName(button, $"{key}, {status}");
            ToolTip.SetTip(button, $"{key} · {status}");
            // Clicking a selected day removes it; a 32nd date is refused with a notice and no
            // refresh.
            button.Click += (_, _) => { if (!_selected.Remove(day)) { if (_selected.Count >= 31) { _notice.Text = "Add up to 31 dates per request; you can add more afterwards."; return; } _selected.Add(day); } Refresh(); };
            _days.Children.Add(button);
        }
        _selection.Children.Clear();
        // Dates without a session entry get a prompt to check availability.
        foreach (var day in _selected.Order()) { var key = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); _selection.Children.Add(CollectorStyle.Text($"{day:dd MMM yyyy} · {(_sessions.TryGetValue(key, out var item) ? CollectionQueueView.Status(item) : "Check availability with IB")}", 13)); }
        _request.IsEnabled = GroupId is not null && _selected.Count > 0;
    }
}
