/*
 * Shows the session queue as a list of expandable job rows beside a detail pane that hosts a
 * shared CollectionProgressView. Update reconciles the rows by job id against a fetched list.
 * Detail selects one job and pushes its progress into the pane. Live applies streamed progress to
 * rows already shown and to the selected job. The view loads nothing itself: refresh, selection
 * and job actions leave as events for the host. Arrange switches between two columns and a single
 * pane depending on width and selection.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using System.Linq;

namespace TALRIVO.Collector.Desktop;

public sealed class CollectionQueueView : UserControl
{
    private readonly StackPanel _rows = new() { Spacing = 8 };
    /// <summary>
    /// Job id to row; each Row's Root is also a child of _rows, and Update adds to or removes from
    /// both together.
    /// </summary>
    private readonly Dictionary<string, Row> _entries = new();
    private readonly TextBlock _summary = CollectorStyle.Text("Loading your session queue…");
    private readonly TextBlock _notice = CollectorStyle.Text("");
    private readonly Button _more = CollectorStyle.Button("Load more");
    private readonly CheckBox _completed = new() { Content = "Show saved & cancelled", MinHeight = 44 };
    private readonly Grid _body = new() { ColumnSpacing = 24, RowSpacing = 18 };
    private readonly Border _detail;
    private readonly Button _back = CollectorStyle.Button("← Session queue");
    private readonly CollectionProgressView _progress;
    private readonly StackPanel _empty = new()
    {
        Spacing = 12,
        Children =
        {
            CollectorStyle.Text("Your session queue", 26, Avalonia.Media.FontWeight.SemiBold),
            CollectorStyle.Text("Choose a session to inspect its contracts and saved coverage. New daily sessions are queued automatically after they close. Add older dates from History.", 15)
        }
    };
    /// <summary>
    /// Set from SizeChanged; in narrow mode only the list or the detail pane is visible at a time.
    /// </summary>
    private bool _narrow;
    /// <summary>
    /// Set by the back button and cleared by Detail; while set in narrow mode, Live does not
    /// auto-select a job and so does not pull the user back into the detail pane.
    /// </summary>
    private bool _dismissed;

    public string? SelectedJobId { get; private set; }
    public int? SelectedContractId { get; private set; }
    public bool IncludeCompleted => _completed.IsChecked == true;
    /// <summary>
    /// Carries the job id and a contract ConId; the contract is null when a row header is clicked
    /// or expanded.
    /// </summary>
    public event Action<string, int?>? Selected;
    public event Action<string, string>? ActionRequested;
    /// <summary>
    /// True only from the Load more button; Refresh queue and toggling the completed checkbox raise
    /// false.
    /// </summary>
    public event Action<bool>? ReloadRequested;

    public CollectionQueueView(CollectionProgressView progress)
    {
        _progress = progress;
        progress.QueueContext = true;
        var refresh = CollectorStyle.Button("Refresh queue");
        refresh.Click += (_, _) => ReloadRequested?.Invoke(false);
        _completed.IsCheckedChanged += (_, _) => ReloadRequested?.Invoke(false);
        _more.Click += (_, _) => ReloadRequested?.Invoke(true);
        _more.IsVisible = false;

        // Clears only the job selection; SelectedContractId keeps its value until the next Detail.
        _back.Click += (_, _) => { SelectedJobId = null; _dismissed = true; Arrange(); };
        var toolbar = new WrapPanel { ItemSpacing = 10, LineSpacing = 6, Children = { refresh, _completed } };
        var list = new Grid { RowDefinitions = new("Auto,Auto,*"), RowSpacing = 12 };
        list.Children.Add(new StackPanel
        {
            Spacing = 6,
            Children =
            {
                CollectorStyle.Text("Sessions", 23, Avalonia.Media.FontWeight.SemiBold),
                _summary
            }
        });
        Grid.SetRow(toolbar, 1); list.Children.Add(toolbar);
        var rowsScroll = new ScrollViewer { HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled, Content = new StackPanel { Spacing = 12, Children = { _rows, _more } } };
        Grid.SetRow(rowsScroll, 2);
        list.Children.Add(rowsScroll);
        var detailScroll = new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            Content = new StackPanel { Spacing = 12, Children = { _notice, _empty, progress } }
        };
        Grid.SetRow(detailScroll, 1);
        _detail = new Border
        {
            BorderBrush = CollectorStyle.Line,
            BorderThickness = new Thickness(1, 0, 0, 0),
            Padding = new Thickness(24, 0, 0, 0),
            Child = new Grid
            {
                RowDefinitions = new("Auto,*"),
                RowSpacing = 8,
                Children =
                {
                    _back,
                    detailScroll
                }
            }
        };
        _body.Children.Add(list);
        _body.Children.Add(_detail);
        Content = _body;
        // For example, a width of 700 gives the single-pane layout and 800 the two-column one.
        SizeChanged += (_, e) => { _narrow = e.NewSize.Width < 780; Arrange(); };
        Arrange();
    }

    /// <summary>
    /// Must run after any change to _narrow or SelectedJobId. Wide: a fixed 330-wide list column
    /// plus detail, both visible. Narrow: detail moves to column 0 and the list shows only with no
    /// selection, the detail only with one.
    /// </summary>
    private void Arrange()
    {
        _body.ColumnDefinitions = new(_narrow ? "*" : "330,*");
        Grid.SetColumn(_detail, _narrow ? 0 : 1);
        // Children[0] is the list grid, because the constructor adds it before _detail.
        _body.Children[0].IsVisible = !_narrow || SelectedJobId is null;
        _detail.IsVisible = !_narrow || SelectedJobId is not null;
        _back.IsVisible = _narrow && SelectedJobId is not null;
        _detail.BorderThickness = _narrow ? new Thickness(0) : new Thickness(1, 0, 0, 0);
        _detail.Padding = _narrow ? new Thickness(0) : new Thickness(24, 0, 0, 0);
    }

    /// <summary>
    /// The message stays until the next Update rewrites the summary line.
    /// </summary>
    public void ShowError(string message) => _summary.Text = message;

    /// <summary>
    /// Rows missing from items are dropped first, then new rows are appended in sort order. Rows
    /// that already exist keep their place in _rows, so the ordering only decides where new rows
    /// land.
    /// </summary>
    public void Update(CollectionQueueItem[] items, bool hasMore, CollectorQueue? counts)
    {
        _summary.Text = counts is null
            ? $"{items.Length} sessions shown"
            : $"{counts.Waiting} waiting · {counts.Collecting} active · {counts.Saved} saved";
        _more.IsVisible = hasMore;
        foreach (var id in _entries.Keys.Except(items.Select(i => i.Id)).ToArray())
        { _rows.Children.Remove(_entries[id].Root); _entries.Remove(id); }
        // Sort key: LEASED first (0), then DAILY origin (1), then the rest (2); within each group
        // the latest SessionDate comes first.
        foreach (var item in items.OrderBy(i => i.Status == "LEASED" ? 0 : i.Origin == "DAILY" ? 1 : 2).ThenByDescending(i => i.SessionDate))
        {
            if (!_entries.TryGetValue(item.Id, out var row))
            {
                row = new Row(this, item);
                _entries.Add(item.Id, row);
                _rows.Children.Add(row.Root);
            }
            row.Update(item);
        }
    }

    public void Detail(CollectionQueueItem item, int? conId = null)
    {
        SelectedJobId = item.Id;
        _dismissed = false;
        SelectedContractId = conId;
        _notice.Text = item.Status == "SKIPPED"
            ? "IB confirmed no trading session for this date."
            : item.Error ?? "";
        _notice.IsVisible = !string.IsNullOrEmpty(_notice.Text);
        // "is not > 0" is also true when Progress is null, so the placeholder shows for both null
        // and empty contract lists.
        _empty.IsVisible = item.Progress?.Contracts.Length is not > 0;
        _progress.IsVisible = item.Progress?.Contracts.Length > 0;
        var progress = item.Progress;
        if (progress is not null)
        {
            // For a LEASED job, the row's live progress wins when its UpdatedAt is newer, so an
            // older fetched snapshot does not replace what Live already showed.
            if (item.Status == "LEASED" && _entries.TryGetValue(item.Id, out var row)
                && row.Item.Progress is { } live && live.UpdatedAt > progress.UpdatedAt)
                progress = live;
            _progress.SelectContract(conId);
            _progress.Update(progress);
        }
        // Row.Update keeps the row's earlier Progress and Members if this item has no Progress.
        if (_entries.TryGetValue(item.Id, out var entry)) entry.Update(item);
        Arrange();
        CollectorMotion.Reveal(_detail);
    }

    public void Live(CollectionProgress progress)
    {
        // Live progress reaches only rows already in the list. The status is derived from the
        // stage: Finished with no contracts is SKIPPED, Finished with every contract complete is
        // COMPLETE, and any other Finished is PARTIAL. Paused keeps the row's current status, Waiting maps to
        // QUEUED, and every other stage counts as LEASED.
        if (_entries.TryGetValue(progress.JobId, out var row))
            row.Update(row.Item with
            {
                Progress = progress,
                Status = progress.Stage == CollectionStage.Finished
                    ? progress.Contracts.Length == 0 ? "SKIPPED"
                    : progress.Contracts.All(c => c.Complete) ? "COMPLETE" : "PARTIAL"
                    : progress.Stage == CollectionStage.Paused ? row.Item.Status
                    : progress.Stage == CollectionStage.Waiting ? "QUEUED" : "LEASED",
                Fraction = progress.Fraction,
                Records = progress.UploadedRows,
                ContractCount = progress.Contracts.Length,
                Processed = progress.Contracts.Count(c => c.Streams.All(s => s.Fraction >= 1)),
                Complete = progress.Contracts.Count(c => c.Complete),
                PlanKnown = progress.PlanKnown
            });
        // When nothing is selected and the user has not gone back to the list on a narrow window,
        // the first live job with an id becomes the selection, so its progress fills the detail pane.
        if (SelectedJobId is null && (!_narrow || !_dismissed) && !string.IsNullOrEmpty(progress.JobId)) SelectedJobId = progress.JobId;
        // The pane is only touched for the selected job once it has at least one contract; Arrange
        // runs because SelectedJobId may have just been set above. The row's Processed count
        // covers contracts whose every stream is at fraction 1 or more.
        if (SelectedJobId == progress.JobId && progress.Contracts.Length > 0)
        {
            _empty.IsVisible = false;
            _progress.IsVisible = true;
            _progress.Update(progress);
            Arrange();
        }
    }

    /// <summary>
    /// QUEUED and any status not listed reach the default arm, which reads "Waiting for session /
    /// request window" while NextAttemptAt is in the future. A LEASED job whose stage is Paused
    /// reads "Paused on device", apart from the PAUSED status.
    /// </summary>
    public static string Status(CollectionQueueItem item) => item.Status switch
    {
        "LEASED" => item.Progress?.Stage == CollectionStage.Paused ? "Paused on device" : "Collecting",
        "COMPLETE" => "Saved",
        "SKIPPED" => "No session",
        "PAUSED" => "Paused",
        "CANCELLED" => "Cancelled",
        "PARTIAL" or "BLOCKED" => "Incomplete",
        "FAILED" => "Needs attention",
        _ => item.NextAttemptAt > DateTimeOffset.UtcNow ? "Waiting for session / request window" : "Queued"
    };

    /// <summary>
    /// One job in the list: an Expander whose header button shows title, status, bar and counts,
    /// and whose content holds action buttons and per-contract buttons.
    /// </summary>
    private sealed class Row
    {
        private readonly CollectionQueueView _owner;
        public CollectionQueueItem Item { get; private set; }
        public Expander Root { get; }
        private readonly TextBlock _title = CollectorStyle.Text("", 15, Avalonia.Media.FontWeight.SemiBold);
        private readonly TextBlock _state = CollectorStyle.Text("", 12);
        private readonly TextBlock _count = CollectorStyle.Text("", 12);
        private readonly ProgressBar _bar = new() { Height = 4, Minimum = 0, Maximum = 100 };
        private readonly StackPanel _contracts = new() { Spacing = 8 };
        private readonly WrapPanel _actions = new() { ItemSpacing = 8, LineSpacing = 8 };
        /// <summary>
        /// ConId to contract button; a button is created once and only its Content is rebuilt on
        /// later updates.
        /// </summary>
        private readonly Dictionary<int, Button> _contractRows = new();
        /// <summary>
        /// Member list last drawn as placeholders, compared by sequence so unchanged lists are not
        /// redrawn.
        /// </summary>
        private string[] _members = [];
        public Row(CollectionQueueView owner, CollectionQueueItem item)
        {
            _owner = owner; Item = item;
            var parent = new Button
            {
                Padding = new(4), Background = Avalonia.Media.Brushes.Transparent,
                BorderThickness = new(0), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Content = new StackPanel { Spacing = 5, Children = { _title, _state, _bar, _count } }
            };
            // The handler reads Item when clicked, so it always reports the latest id after
            // Update.
            parent.Click += (_, _) => _owner.Selected?.Invoke(Item.Id, null);
            Root = new Expander
            {
                Header = parent,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Content = new StackPanel { Spacing = 12, Children = { _actions, _contracts } }
            };
            // Expanding a row also selects its job, like clicking the header.
            Root.PropertyChanged += (_, e) =>
            { if (e.Property == Expander.IsExpandedProperty && Root.IsExpanded) _owner.Selected?.Invoke(Item.Id, null); };
            string[] actions = ["pause", "resume", "retry", "cancel"];
            foreach (var action in actions)
            {
                // For example "pause" becomes "Pause", while "retry" gets the fixed label "Retry
                // missing".
                var b = CollectorStyle.Button(action == "retry" ? "Retry missing" : System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(action));
                b.Click += (_, _) => _owner.ActionRequested?.Invoke(Item.Id, action);
                // Update reads the Tag to decide each button's visibility.
                b.Tag = action;
                _actions.Children.Add(b);
            }
        }
        public void Update(CollectionQueueItem item)
        {
            // An item without Progress inherits the row's earlier Progress and Members, so a list
            // refresh does not erase live data; every other field takes the new value.
            Item = item.Progress is null && Item.Progress is not null
                ? item with { Progress = Item.Progress, Members = Item.Members } : item;
            _title.Text = $"{Item.Label}\n{Item.SessionDate}";
            _state.Text = $"{Status(Item)} · {(Item.Origin == "ARCHIVE" ? "Calendar" : "Automatic")}";
            _bar.Value = Item.Fraction * 100;
            // For example Complete 3, ContractCount 5, Processed 4 and Fraction 0.8 give "3/5
            // complete · 4 processed · 80%".
            _count.Text = Item.PlanKnown
                ? $"{Item.Complete}/{Item.ContractCount} complete · {Item.Processed} processed · {Item.Fraction * 100:0}%"
                : $"{Item.ContractCount} expected · IB schedule pending";
            // The default arm is the cancel button. COMPLETE and SKIPPED show no buttons, and
            // CANCELLED shows only Resume.
            foreach (var b in _actions.Children.OfType<Button>())
                b.IsVisible = (string?)b.Tag switch
                {
                    "pause" => Item.Status is "QUEUED" or "LEASED",
                    "resume" => Item.Status is "PAUSED" or "CANCELLED",
                    "retry" => Item.Status is "PARTIAL" or "BLOCKED" or "FAILED",
                    _ => Item.Status is "QUEUED" or "LEASED" or "PAUSED" or "PARTIAL" or "BLOCKED" or "FAILED"
                };
            if (Item.Progress?.Contracts is { Length: > 0 } contracts)
            {
                foreach (var c in contracts)
                {
                    if (!_contractRows.TryGetValue(c.ConId, out var row))
                    {
                        // The first real contract clears the member placeholder texts drawn
                        // earlier.
                        if (_contractRows.Count == 0) _contracts.Children.Clear();
                        var id = c.ConId;
                        row = new Button
                        {
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                            Padding = new(10), Background = Avalonia.Media.Brushes.Transparent,
                            BorderThickness = new(0)
                        };
                        row.Click += (_, _) => _owner.Selected?.Invoke(Item.Id, id);
                        // Contract buttons are added here but never removed, so they stay for the
                        // row's lifetime.
                        _contractRows.Add(c.ConId, row); _contracts.Children.Add(row);
                    }
                    // Stream names map BARS to Bars, TRADES to Trades and any other name to
                    // Bid/ask; a trailing "!" marks DENIED, ERROR, EMPTY or SKIPPED. The bar shows
                    // the mean stream fraction, e.g. 1, 0.5 and 0 give 50, and turns dark orange
                    // when the contract is Incomplete.
                    row.Content = new StackPanel { Spacing = 5, Children = {
                        CollectorStyle.Text(c.Symbol, 14, Avalonia.Media.FontWeight.SemiBold),
                        CollectorStyle.Text(string.Join(" · ", c.Streams.Select(s =>
                            $"{(s.Name=="BARS"?"Bars":s.Name=="TRADES"?"Trades":"Bid/ask")} {s.Fraction*100:0}% {(s.Status is "DENIED" or "ERROR" or "EMPTY" or "SKIPPED" ? "!" : "")}")), 11),
                        new ProgressBar { Minimum = 0, Maximum = 100, Value = c.Streams.Average(s => s.Fraction) * 100,
                            Height = 3, Foreground = c.Incomplete ? Avalonia.Media.Brushes.DarkOrange : CollectorStyle.Green } } };
                    // Screen readers get symbol, date and one of saved, incomplete or pending,
                    // with saved taking precedence.
                    AutomationProperties.SetName(row, $"{c.Symbol}, {Item.SessionDate}, {(c.Complete ? "saved" : c.Incomplete ? "incomplete" : "pending")}");
                }
            }
            else if (_contractRows.Count == 0 && !Item.Members.SequenceEqual(_members))
            {
                // Placeholders are drawn only while no contract button exists, one line per member
                // name.
                _members = Item.Members; _contracts.Children.Clear();
                foreach (var s in _members) _contracts.Children.Add(CollectorStyle.Text($"{s} · awaiting IB contract and session", 12));
            }
        }
    }
}
