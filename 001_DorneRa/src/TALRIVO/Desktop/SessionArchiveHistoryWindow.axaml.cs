/*
 * Browses a session archive through a reader, 50 rows per page, filtering events or executions by
 * text, date range and category or run state. It shows the selected row's JSON indented and
 * exports every match to a local JSON file. Each load and export goes through RunAsync, which
 * allows one operation at a time, links it to the window's lifetime token and refreshes the
 * buttons around it. Closing is deferred: the first close request is cancelled, running work is
 * cancelled and awaited, the reader is disposed, and then the window closes itself. Cancelling the
 * parent token starts the same close sequence.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class SessionArchiveHistoryWindow : Window {
    public sealed record HistoryRow(SessionArchiveHistoryRow Row) {
        /// <summary>
        /// Seven fractional digits show the full tick precision, and the invariant culture keeps
        /// the text independent of the user's locale.
        /// </summary>
        public string Time => Row.TimestampUtc
                                   .ToString("yyyy-MM-dd HH:mm:ss.fffffff 'UTC'",
                                             System.Globalization.CultureInfo.InvariantCulture);
        public string Summary => Row.Summary;
    }

    private readonly SessionArchiveHistoryReader _reader;
    /// <summary>
    /// Unfiltered events query, used by the first load when the window opens.
    /// </summary>
    private SessionArchiveHistoryQuery _query = new(SessionArchiveHistoryKind.Events, "", null, null, null, null);
    private readonly CancellationTokenSource _lifetime = new();
    private SessionArchiveHistoryPage? _page;
    /// <summary>
    /// Non-null exactly while an operation runs, so it serves as the busy flag for RunAsync,
    /// ClearFilters and UpdateButtons.
    /// </summary>
    private CancellationTokenSource? _work;
    private Task? _running;
    /// <summary>
    /// Set after InitializeComponent, so KindChanged ignores selection changes raised while the
    /// markup loads.
    /// </summary>
    private bool _ready;
    private bool _closing;
    /// <summary>
    /// Lets the Close call made at the end of OnClosing go through instead of being cancelled
    /// again.
    /// </summary>
    private bool _allowClose;
    private CancellationTokenRegistration _parentCancellation;

    public SessionArchiveHistoryWindow() {
        InitializeComponent();
        _ready = true;
        SetFilterChoices();
        Closing += OnClosing;
    }

    public SessionArchiveHistoryWindow(SessionArchiveHistoryReader reader,
                                       CancellationToken parentToken = default) : this() {
        _reader = reader;
        SourceLabel.Text = $"{Path.GetFileName(reader.Archive.Path)} · captured {reader.Archive.CapturedUtc:yyyy-MM-dd HH:mm:ss} UTC · {reader.Archive.Events:N0} events · {reader.Archive.Runs:N0} executions\nSHA-256 {reader.Archive.Sha256}";
        Opened += async (_, _) => await RunAsync(token => LoadPageAsync(_query, 0, token));
        // Posted to the UI thread because the token callback may run on another thread; OnClosing
        // disposes this registration.
        _parentCancellation = parentToken.Register(() =>
            Dispatcher.UIThread.Post(Close));
    }

    private void KindChanged(object? sender, SelectionChangedEventArgs e) {
        if (_ready) SetFilterChoices();
    }

    private void SetFilterChoices() {
        // Index 0 means events; the leading "All" parses as neither enum, so Draft turns it into a
        // null filter.
        StateInput.ItemsSource = new[] { "All" }
            .Concat(KindInput.SelectedIndex == 0
                ? Enum.GetNames<DeskEventCategory>()
                : Enum.GetNames<SessionRunState>()).ToArray();
        StateInput.SelectedIndex = 0;
    }

    private SessionArchiveHistoryQuery Draft() {
        var events = KindInput.SelectedIndex == 0;
        var choice = StateInput.SelectedItem as string;
        return new SessionArchiveHistoryQuery(
            events ? SessionArchiveHistoryKind.Events : SessionArchiveHistoryKind.Executions,
            SearchInput.Text ?? "",
            Date(FromInput.SelectedDate),
            Date(UntilInput.SelectedDate),
            events && Enum.TryParse<DeskEventCategory>(choice, out var category) ? category : null,
            !events && Enum.TryParse<SessionRunState>(choice, out var state) ? state : null);
    }

    /// <summary>
    /// Keeps only the calendar date as midnight at offset zero, so a pick at 15:30 +02:00 becomes
    /// that day's 00:00 UTC.
    /// </summary>
    private static DateTimeOffset? Date(DateTimeOffset? value) => value is { } chosen
        ? new DateTimeOffset(chosen.Year, chosen.Month, chosen.Day, 0, 0, 0, TimeSpan.Zero)
        : null;

    /// <summary>
    /// Applied filters start from offset 0; paging keeps using _query, so unapplied edits in the
    /// inputs have no effect until this runs.
    /// </summary>
    private async void ApplyFilters(object? sender, RoutedEventArgs e) =>
        await RunAsync(token => LoadPageAsync(Draft(), 0, token));

    private async void ClearFilters(object? sender, RoutedEventArgs e) {
        // Does nothing while busy, so the inputs are not reset under an in-flight load; the kind
        // selection is kept.
        if (_work is not null) return;
        SearchInput.Text = "";
        FromInput.SelectedDate = UntilInput.SelectedDate = null;
        StateInput.SelectedIndex = 0;
        await RunAsync(token => LoadPageAsync(Draft(), 0, token));
    }

    private async void Previous(object? sender, RoutedEventArgs e) =>
        await RunAsync(token => LoadPageAsync(
            _query, Math.Max(0, (_page?.Offset ?? 0) - 50), token));

    private async void First(object? sender, RoutedEventArgs e) =>
        await RunAsync(token => LoadPageAsync(_query, 0, token));

    /// <summary>
    /// Start of the final page, for example Total 120 gives 119 / 50 * 50 = 100; Total 0 gives -1 /
    /// 50 = 0, and Max keeps it non-negative.
    /// </summary>
    private async void Last(object? sender, RoutedEventArgs e) =>
        await RunAsync(token => LoadPageAsync(_query, Math.Max(
            0, ((_page?.Total ?? 1) - 1) / 50 * 50), token));

    /// <summary>
    /// No upper bound here; UpdateButtons disables Next once the page reaches Total.
    /// </summary>
    private async void Next(object? sender, RoutedEventArgs e) =>
        await RunAsync(token => LoadPageAsync(
            _query, (_page?.Offset ?? 0) + 50, token));

    private async Task LoadPageAsync(SessionArchiveHistoryQuery query, long offset,
                                      CancellationToken token) {
        var loaded = await _reader.ReadPageAsync(query, offset, 50, token);
        // Once closing has begun, the result is dropped without touching controls.
        if (_closing) return;
        // The query and page are committed only after a successful read, so a cancelled or failed
        // load leaves the previous page and query in place.
        _query = query;
        _page = loaded;
        Details.Text = "";
        RowsList.ItemsSource = loaded.Rows.Select(row => new HistoryRow(row)).ToArray();
        RowsList.SelectedIndex = loaded.Rows.Count == 0 ? -1 : 0;
        // For example, offset 50 with 20 rows of 70 shows "51–70 of 70".
        PageLabel.Text = loaded.Total == 0
            ? "No matching rows"
            : $"{offset + 1:N0}–{offset + loaded.Rows.Count:N0} of {loaded.Total:N0}";
        StatusLabel.Text = $"{query.Kind} · sorted by exact UTC time, newest first. Export includes every match ({loaded.Total:N0}).";
    }

    private void RowSelected(object? sender, SelectionChangedEventArgs e) {
        if (RowsList.SelectedItem is not HistoryRow row) {
            Details.Text = "";
            return;
        }

        using var document = JsonDocument.Parse(row.Row.Json);
        // Relaxed escaping leaves non-ASCII and HTML characters readable in the details view.
        Details.Text = JsonSerializer.Serialize(document.RootElement, new JsonSerializerOptions {
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        });
    }

    private async void Export(object? sender, RoutedEventArgs e) =>
        await RunAsync(async token => {
            // Export uses the last loaded query, not any unapplied filter edits.
            var query = _query;
            var chosen = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions {
                Title = "Export all matching archived rows",
                SuggestedFileName = query.Kind == SessionArchiveHistoryKind.Events
                    ? "dornera-archived-events.json"
                    : "dornera-archived-executions.json",
                DefaultExtension = "json"
            });
            // Dismissing the picker ends the operation quietly.
            if (chosen is null) return;
            // Non-local storage items throw, and PerformAsync shows the message in the status
            // label.
            var path = chosen.TryGetLocalPath()
                ?? throw new InvalidOperationException("Choose a local export destination.");
            await ExportQueryAsync(query, path, token);
        });

    private async Task ExportQueryAsync(SessionArchiveHistoryQuery query, string path,
                                         CancellationToken token) {
        var currentWork = _work;
        // Progress reports are posted back to the UI context; a report that arrives after this
        // operation has ended is ignored so it cannot overwrite a later status.
        var progress = new Progress<SessionArchiveExportProgress>(value => {
            if (!_closing && ReferenceEquals(_work, currentWork))
                StatusLabel.Text = $"Preparing {value.Written:N0} of {value.Total:N0} matching rows…";
        });
        var written = await _reader.ExportAsync(query, path, BuildIdentity.Version, true,
                                                progress, token);
        if (!_closing) StatusLabel.Text = $"Published all {written:N0} matching archived rows.";
    }

    private Task RunAsync(Func<CancellationToken, Task> action) {
        // Silently does nothing when busy, closing, or when the window was built without a reader.
        if (_work is not null || _closing || _reader is null) return Task.CompletedTask;
        _running = PerformAsync(action);
        return _running;
    }

    private async Task PerformAsync(Func<CancellationToken, Task> action) {
        // Linked to _lifetime so that closing the window cancels the operation too.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try {
            _work = cancellation;
            UpdateButtons();
            await action(cancellation.Token);
        } catch (OperationCanceledException) {
            if (!_closing) StatusLabel.Text = "Operation cancelled. The last displayed page is unchanged.";
        } catch (Exception exception) {
            if (!_closing) StatusLabel.Text = exception.Message;
        } finally {
            // Cleared before the token source is disposed at the end of the using block.
            _work = null;
            UpdateButtons();
        }
    }

    private void UpdateButtons() {
        var ready = _work is null && !_closing;
        Filters.IsEnabled = ready;
        CancelButton.IsEnabled = !ready && !_closing;
        // First and Previous need a page past the start; Last and Next need rows beyond the
        // current page; Export needs a loaded page.
        FirstButton.IsEnabled = PreviousButton.IsEnabled = ready && _page is { Offset: > 0 };
        LastButton.IsEnabled = NextButton.IsEnabled = ready && _page is { } page &&
                               page.Offset + page.Rows.Count < page.Total;
        ExportButton.IsEnabled = ready && _page is not null;
    }

    /// <summary>
    /// Cancellation surfaces as OperationCanceledException in PerformAsync.
    /// </summary>
    private void CancelWork(object? sender, RoutedEventArgs e) => _work?.Cancel();

    private async void OnClosing(object? sender, WindowClosingEventArgs e) {
        if (_allowClose) return;
        // Set before the first await, while the closing event is still being handled.
        e.Cancel = true;
        // Further close requests during cleanup are just cancelled.
        if (_closing) return;
        _closing = true;
        _lifetime.Cancel();
        _parentCancellation.Dispose();
        UpdateButtons();
        try {
            // PerformAsync catches its own exceptions, so this mainly waits for the cancelled work
            // to finish before the reader is disposed.
            if (_running is not null) await _running;
            if (_reader is not null) await _reader.DisposeAsync();
        } catch (Exception exception) {
            StatusLabel.Text = "History cleanup failed: " + exception.Message;
        } finally {
            _lifetime.Dispose();
            // The finally block closes the window even if cleanup failed; _allowClose makes the
            // re-entered handler return at once.
            _allowClose = true;
            Close();
        }
    }
}
