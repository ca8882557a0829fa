/*
 * Avalonia control that shows the progress of one collection session: a headline percentage and
 * bar, summary and timing metrics, a clock and per-stream legend for one contract, and an
 * expandable list of every contract. The constructor builds the whole visual tree once and keeps
 * references to the text blocks it will rewrite. Update copies a CollectionProgress snapshot into
 * those controls and keeps it in _value. Between updates, a one-second timer calls RefreshTime,
 * and it runs only while the control is attached to the visual tree. Pause folds the running time
 * into the stored snapshot and sends it back through Update.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TALRIVO.Collector.Desktop;

public sealed partial class CollectionProgressView : UserControl
{
    private readonly TextBlock _group, _stage, _percentage, _summary, _eta, _elapsed, _rows, _pages, _current, _range, _wait, _hours;
    private readonly ProgressBar _overall;
    /// <summary>
    /// One status text per name in SessionClock.Streams, keyed by stream name so Update can match
    /// each contract's streams to their legend row.
    /// </summary>
    private readonly Dictionary<string, TextBlock> _streamStatuses = new();
    private readonly StackPanel _streams = new() { Spacing = 10 };
    private readonly SessionClock _clock = new();
    private readonly Grid _contractBody = new() { ColumnSpacing = 24, RowSpacing = 14 };
    private readonly ListBox _contracts = new() { MaxHeight = 220, MinHeight = 60 };
    private readonly Expander _details;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private CollectionProgress _value = new();
    /// <summary>
    /// When set, Update shows this contract instead of the snapshot's ConId and labels it as saved
    /// coverage; it takes effect only on the next Update.
    /// </summary>
    private int? _selectedContract;
    /// <summary>
    /// Labels last pushed to the contract list, so an unchanged list is not rebuilt on every
    /// update.
    /// </summary>
    private string[] _contractLabels = Array.Empty<string>();
    /// <summary>
    /// When true, Update hides the contract details expander.
    /// </summary>
    public bool QueueContext { get; set; }
    public void SelectContract(int? conId) { _selectedContract = conId; }

    public CollectionProgressView()
    {
        _group = Text("Session progress", 22, FontWeight.SemiBold);
        _stage = Text("", 15);
        _percentage = Text("—", 32, FontWeight.Bold);
        _overall = new ProgressBar { Minimum = 0, Maximum = 100, Height = 8, IsIndeterminate = false };
        _summary = Text("", 13);
        _eta = Text("", 14, FontWeight.SemiBold);
        _elapsed = Text("Elapsed · —", 13);
        _rows = Text("Rows uploaded · 0", 13);
        _pages = Text("Pages processed · 0", 13);
        _current = Text("Current contract · —", 17, FontWeight.SemiBold);
        _range = Text("Session coverage will appear here.", 13);
        _wait = Text("", 13);
        _hours = Text("", 14, FontWeight.SemiBold);
        // Builds one legend row per stream: a coloured dot and the stream name on the left, and
        // its status text in the Auto column on the right.
        foreach (var stream in SessionClock.Streams)
        {
            var status = Text("Pending", 13);
            _streamStatuses.Add(stream, status);
            Grid.SetColumn(status, 1);
            _streams.Children.Add(new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 10, Children =
            {
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { new Border { Width = 7, Height = 7, CornerRadius = new CornerRadius(4), Background = SessionClock.StreamColor(stream), VerticalAlignment = VerticalAlignment.Center }, Text(StreamLabel(stream), 14, FontWeight.SemiBold) } },
                status
            } });
        }
        var legend = new StackPanel { Spacing = 14, Children = { _hours, _streams, Text("Ring order: bid/ask · trades · 5-second bars.\nPale: trading hours. Colour: saved data.", 12) } };
        _contractBody.Children.Add(_clock);
        _contractBody.Children.Add(legend);
        // At 480 pixels or wider, the clock takes a fixed 220 column with the legend beside it;
        // narrower, the legend moves into a second row below the clock.
        void Layout(double width)
        {
            var wide = width >= 480;
            _contractBody.ColumnDefinitions = new ColumnDefinitions(wide ? "220,*" : "*");
            _contractBody.RowDefinitions = new RowDefinitions(wide ? "Auto" : "Auto,Auto");
            Grid.SetColumn(legend, wide ? 1 : 0); Grid.SetRow(legend, wide ? 0 : 1);
        }
        // Layout(0) starts in the narrow arrangement until the first SizeChanged reports a real
        // width.
        Layout(0); SizeChanged += (_, e) => Layout(e.NewSize.Width);
        ScrollViewer.SetHorizontalScrollBarVisibility(_contracts, ScrollBarVisibility.Disabled);
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 14, Children = { _group } };
        Grid.SetColumn(_percentage, 1); header.Children.Add(_percentage);
        var overview = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, Children = { CollectorStyle.Text("SESSION COVERAGE", 12, FontWeight.SemiBold) } };
        var metrics = new WrapPanel { ItemSpacing = 16, LineSpacing = 8 };
        foreach (var text in new[] { _eta, _elapsed, _rows, _pages }) metrics.Children.Add(text);
        _details = new Expander { Header = "Contract details", HorizontalAlignment = HorizontalAlignment.Stretch, Content = new StackPanel { Spacing = 12, Children = { _range, _contracts } } };
        var card = new Border
        {
            Padding = new Thickness(4, 8), CornerRadius = new CornerRadius(0), Background = CollectorStyle.Paper,
            Child = new StackPanel { Spacing = 10, Children =
            {
                overview, header, _overall, _stage, _summary,
                metrics,
                new Border { Height = 1, Background = new SolidColorBrush(Color.Parse("#D7DED5")) },
                _current,
                _contractBody,
                _wait,
                _details
            } }
        };
        Content = card;
        _timer.Tick += (_, _) => RefreshTime();
        // The timer runs only while the control is on screen, so a detached view stops ticking.
        AttachedToVisualTree += (_, _) => _timer.Start();
        DetachedFromVisualTree += (_, _) => _timer.Stop();
    }

    public void Update(CollectionProgress value)
    {
        _value = value;
        _group.Text = string.IsNullOrEmpty(value.Group) ? "Session progress" : $"{value.Group} · {value.SessionDate}";
        _stage.Text = value.Message; _stage.IsVisible = false;
        // The bar animates without a value only while collection is active and the plan is not yet
        // known.
        _overall.IsIndeterminate = !value.PlanKnown && value.Active;
        _overall.IsVisible = value.Active || value.PlanKnown;
        _eta.IsVisible = value.Active || value.Stage == CollectionStage.Finished;
        _overall.Transitions = CollectorMotion.Reduced ? null : new Transitions { new DoubleTransition { Property = RangeBase.ValueProperty, Duration = TimeSpan.FromMilliseconds(240), Easing = new Avalonia.Animation.Easings.CubicEaseOut() } };
        // Fraction is a 0–1 share scaled to the bar's 0–100 range and clamped, so 1.2 shows as
        // 100.
        _overall.Value = Math.Clamp(value.Fraction * 100, 0, 100);
        // Floor keeps a fraction of 0.999 at 99% rather than rounding it up to 100%.
        _percentage.Text = value.PlanKnown && value.Contracts.Length > 0 ? $"{Math.Floor(value.Fraction * 100):0}%" : "—";
        var complete = value.Contracts.Count(c => c.Complete);
        var incomplete = value.Contracts.Count(c => c.Incomplete);
        // Processed means every stream reached a fraction of 1, which is counted apart from the
        // Complete and Incomplete flags; a contract with no streams counts as processed.
        var processed = value.Contracts.Count(c => c.Streams.All(s => s.Fraction >= 1));
        _summary.Text = value.PlanKnown ? $"{processed:N0} / {value.Contracts.Length:N0} contracts processed · {complete:N0} complete · {incomplete:N0} incomplete" : value.Stage == CollectionStage.Waiting ? "Waiting · no new IB requests are running." : "Resolving contracts and checking actual IB session hours…";
        // Any incomplete contract turns the bar orange; otherwise it stays green.
        _overall.Foreground = incomplete > 0 ? Brushes.DarkOrange : new SolidColorBrush(Color.Parse("#245C49"));
        _rows.Text = $"Uploaded · {value.UploadedRows.ToString("N0", CultureInfo.InvariantCulture)}{(value.RowsPerSecond is { } rate ? $" · ~{rate.ToString("N0", CultureInfo.InvariantCulture)}/s" : "")}";
        _pages.Text = $"{value.Pages:N0} pages";
        // Uses the selected id, falling back to the snapshot's ConId. If no contract matches, the
        // first contract is used, and the result is null only when there are no contracts.
        var current = value.Contracts.FirstOrDefault(c => c.ConId == (_selectedContract ?? value.ConId)) ?? value.Contracts.FirstOrDefault();
        _current.Text = current is null ? "Current contract · —" : $"{current.Symbol} · {(_selectedContract is not null ? "Saved coverage" : value.Stage == CollectionStage.Finished ? "Session processed" : StreamLabel(value.Stream))}";
        _clock.Update(current);
        _hours.Text = current is null ? "" : SessionClockProjection.Hours(current);
        // Streams absent from the current contract show Pending; a fraction of 0.456 with status
        // ACTIVE reads "46% · In progress".
        foreach (var (name, text) in _streamStatuses) { var stream = current?.Streams.FirstOrDefault(s => s.Name == name); text.Text = stream is null ? "Pending" : $"{stream.Fraction * 100:0}% · {StatusLabel(stream.Status)}"; }
        // The coverage boundary is shown as moving forward for the BARS stream and backward for
        // every other stream.
        _range.Text = value.Window is null ? "" : $"IB session window · {value.Window.Start:HH:mm:ss}–{value.Window.End:HH:mm:ss} UTC\n{(value.Cursor is { } cursor ? $"Coverage boundary · {cursor:yyyy-MM-dd HH:mm:ss} UTC · {(value.Stream == "BARS" ? "moving forward" : "moving backward")}" : "Starting the next session window…")}";
        var labels = value.Contracts.Select(c => $"{c.Symbol} · {string.Join(" / ", c.Streams.Select(s => $"{StreamLabel(s.Name)}: {StatusLabel(s.Status)}"))}{(string.IsNullOrEmpty(c.Reason) ? "" : $"\n{c.Reason}")}").ToArray();
        // Comparing the labels in order means the list's TextBlocks are recreated only when some
        // contract's text actually changed.
        if (!labels.SequenceEqual(_contractLabels)) { _contractLabels = labels; _contracts.ItemsSource = labels.Select(label => Text(label, 13)).ToArray(); }
        _details.IsVisible = !QueueContext && value.Contracts.Length > 0;
        _elapsed.IsVisible = value.StartedAt is not null || value.Elapsed > TimeSpan.Zero;
        RefreshTime();
    }

    public void Pause()
    {
        // ElapsedNow runs while building the new record, so it still reads the old, possibly
        // active snapshot and adds the time since its last update before the stage becomes Paused.
        Update(_value with { Stage = CollectionStage.Paused, Message = "Paused · progress is saved for resuming.", Remaining = null, WaitUntil = null, Elapsed = ElapsedNow(), UpdatedAt = DateTimeOffset.UtcNow });
    }

    private TimeSpan ElapsedNow()
    {
        var baseline = _value.Elapsed;
        var active = _value.Active || _value.Stage is CollectionStage.Finished;
        // Adds the time since UpdatedAt only while the run is active or finished and a timestamp
        // exists; stored Elapsed of 90s with UpdatedAt 30s ago gives 120s.
        return baseline + (active && _value.UpdatedAt != default ? DateTimeOffset.UtcNow - _value.UpdatedAt : TimeSpan.Zero);
    }

    /// <summary>
    /// Negative spans clamp to zero. For example, 45 gives "45s", 125 gives "2m 05s" and 3725 gives
    /// "1h 02m", where seconds are dropped once an hour is reached.
    /// </summary>
    private static string Duration(TimeSpan time) { var seconds = Math.Max(0, (long)time.TotalSeconds); return seconds < 3600 ? seconds < 60 ? $"{seconds}s" : $"{seconds / 60}m {seconds % 60:00}s" : $"{seconds / 3600}h {seconds % 3600 / 60:00}m"; }
    /// <summary>
    /// Any stream name outside the three known ones, including an empty one, is shown as Preparing.
    /// </summary>
    private static string StreamLabel(string value) => value switch { "BID_ASK" => "Bid/ask", "TRADES" => "Trades", "BARS" => "5-second bars", _ => "Preparing" };
    /// <summary>
    /// Unrecognised status codes fall back to Pending, the same text used for streams with no
    /// entry.
    /// </summary>
    private static string StatusLabel(string value) => value switch { "AVAILABLE" => "Saved", "DENIED" => "No IB permission", "EMPTY" => "No data", "ERROR" => "Unavailable", "SKIPPED" => "Skipped", "ACTIVE" => "In progress", _ => "Pending" };
    /// <summary>
    /// Every text block in this view wraps and uses the collector's ink colour, defaulting to
    /// normal weight.
    /// </summary>
    private static TextBlock Text(string value, double size = 13, FontWeight? weight = null) => new() { Text = value, FontSize = size, Foreground = CollectorStyle.Ink, FontWeight = weight ?? FontWeight.Normal, TextWrapping = TextWrapping.Wrap };
}
