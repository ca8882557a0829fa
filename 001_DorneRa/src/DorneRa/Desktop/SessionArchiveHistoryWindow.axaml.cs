/*
 * Pages through archived session history, either events or executions, 50 rows at a time, shows
 * the selected row's JSON indented, and exports every row matching the current query to a local
 * JSON file. Button handlers, the first load and export all go through RunAsync, which runs one
 * operation at a time on a token linked to the window lifetime and refreshes button states around
 * it. The applied query and page are stored only after a read succeeds, so paging reuses the last
 * applied filters, not unapplied edits. Closing is deferred until running work is cancelled and
 * awaited and the reader is disposed.
 */
using Avalonia;
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class SessionArchiveHistoryWindow : Window
{
    /// <summary>
    /// Stays null when the parameterless constructor is used; RunAsync and OnClosing check for
    /// that.
    /// </summary>
    private readonly SessionArchiveHistoryReader _reader;
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Last query whose page loaded; paging and export use this, not the current filter inputs.
    /// </summary>
    private SessionArchiveHistoryQuery _query = new(
        SessionArchiveHistoryKind.Events, string.Empty, null, null, null, null);
    private SessionArchiveHistoryPage? _page;
    /// <summary>
    /// Non-null while an operation runs; serves as the busy flag and lets CancelWork reach its
    /// source.
    /// </summary>
    private CancellationTokenSource? _work;
    /// <summary>
    /// Kept so OnClosing can await the running operation before disposing the reader.
    /// </summary>
    private Task? _running;
    /// <summary>
    /// KindChanged ignores selection events raised before construction finishes; the constructor
    /// fills the choices itself afterwards.
    /// </summary>
    private bool _ready;
    private bool _closing;
    /// <summary>
    /// Set after cleanup so the final Close call passes through OnClosing.
    /// </summary>
    private bool _allowClose;
    private CancellationTokenRegistration _parentCancellation;

    public SessionArchiveHistoryWindow()
    {
        InitializeComponent();
        StateInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        _ready = true;
        SetFilterChoices();
        Closing += OnClosing;
    }

    public SessionArchiveHistoryWindow(
        SessionArchiveHistoryReader reader,
        CancellationToken parentToken = default)
        : this()
    {
        _reader = reader;
        Loc.BindExpression(SourceLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_0_captured_1_yyyy_MM_dd_HH_mm_ss_UTC_2_N0_eve_5579605",
                Path.GetFileName(reader.Archive.Path),
                reader.Archive.CapturedUtc,
                reader.Archive.Events,
                reader.Archive.Runs,
                reader.Archive.Sha256), prefix: "Replay_");
        // The first page uses the default query: events, no search, no dates, no category.
        Opened += async (_, _) => await RunAsync(token => LoadPageAsync(_query, 0, token));
        // The parent token may fire on any thread, so Close is posted to the UI thread, where it
        // enters the deferred close path.
        _parentCancellation = parentToken.Register(
            () => Dispatcher.UIThread.Post(Close));
    }

    private void KindChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_ready) SetFilterChoices();
    }

    private void SetFilterChoices()
    {
        // The leading "All" entry does not parse as an enum name, so Draft turns it into a null
        // filter; KindInput index 0 means events.
        StateInput.ItemsSource = new[] { Loc.Text("Replay_All_6a72085") }
            .Concat(KindInput.SelectedIndex == 0
                ? Enum.GetNames<DeskEventCategory>()
                : Enum.GetNames<SessionRunState>())
            .ToArray();
        StateInput.SelectedIndex = 0;
    }

    /// <summary>
    /// The category filter is set only for events and the state filter only for executions; an
    /// unparseable selection gives null.
    /// </summary>
    private SessionArchiveHistoryQuery Draft()
    {
        bool events = KindInput.SelectedIndex == 0;
        string? selection = StateInput.SelectedItem as string;
        return new SessionArchiveHistoryQuery(
            events ? SessionArchiveHistoryKind.Events : SessionArchiveHistoryKind.Executions,
            SearchInput.Text ?? string.Empty,
            Date(FromInput.SelectedDate),
            Date(UntilInput.SelectedDate),
            events && Enum.TryParse(selection, out DeskEventCategory category)
                ? category
                : null,
            !events && Enum.TryParse(selection, out SessionRunState state)
                ? state
                : null);
    }

    /// <summary>
    /// Keeps only the picked calendar date, at midnight with a zero offset, dropping its time and
    /// original offset.
    /// </summary>
    private static DateTimeOffset? Date(DateTimeOffset? value)
        => value is { } date
            ? new DateTimeOffset(date.Year, date.Month, date.Day, 0, 0, 0, TimeSpan.Zero)
            : null;

    private async void ApplyFilters(object? sender, RoutedEventArgs e)
        => await RunAsync(token => LoadPageAsync(Draft(), 0, token));

    private async void ClearFilters(object? sender, RoutedEventArgs e)
    {
        // Returns while busy, so inputs are not reset for a reload that RunAsync would refuse.
        if (_work is not null) return;
        SearchInput.Text = string.Empty;
        FromInput.SelectedDate = UntilInput.SelectedDate = null;
        StateInput.SelectedIndex = 0;
        await RunAsync(token => LoadPageAsync(Draft(), 0, token));
    }

    /// <summary>
    /// Steps back one page, clamped at zero: offset 30 gives 0.
    /// </summary>
    private async void Previous(object? sender, RoutedEventArgs e)
        => await RunAsync(token => LoadPageAsync(
            _query, Math.Max(0, (_page?.Offset ?? 0) - 50), token));

    private async void First(object? sender, RoutedEventArgs e)
        => await RunAsync(token => LoadPageAsync(_query, 0, token));

    /// <summary>
    /// Start of the last page: total 120 gives 119 / 50 * 50 = 100, rows 101–120; total 100 gives
    /// 50; total 0 gives 0.
    /// </summary>
    private async void Last(object? sender, RoutedEventArgs e)
        => await RunAsync(token => LoadPageAsync(
            _query, Math.Max(0, ((_page?.Total ?? 1) - 1) / 50 * 50), token));

    /// <summary>
    /// No upper bound here; UpdateButtons disables Next on the last page.
    /// </summary>
    private async void Next(object? sender, RoutedEventArgs e)
        => await RunAsync(token => LoadPageAsync(
            _query, (_page?.Offset ?? 0) + 50, token));

    private async Task LoadPageAsync(
        SessionArchiveHistoryQuery query, long offset, CancellationToken token)
    {
        // Page size 50 matches the paging arithmetic in the handlers above.
        var result = await _reader.ReadPageAsync(query, offset, 50, token);
        // A result that arrives during close is dropped without touching state or controls.
        if (_closing) return;
        _query = query;
        _page = result;
        Details.Text = string.Empty;
        RowsList.ItemsSource = result.Rows.Select(row => new HistoryRow(row)).ToArray();
        // Selecting the first row makes RowSelected show its details at once.
        RowsList.SelectedIndex = result.Rows.Count > 0 ? 0 : -1;
        // Labels are bound as expressions so they re-render when the language changes; offset 50
        // with 20 rows of 70 shows 51–70 of 70.
        Loc.BindExpression(PageLabel, TextBlock.TextProperty, () => result.Total == 0
            ? Loc.Text("Replay_No_matching_rows_0641b03")
            : Loc.Format(
                "Replay_0_N0_1_N0_of_2_N0_3f29e2c",
                offset + 1, offset + result.Rows.Count, result.Total),
            prefix: "Replay_");
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Format(
            "Replay_0_sorted_by_exact_UTC_time_newest_first_Expor_543e760",
            query.Kind, result.Total), prefix: "Replay_");
    }

    private void RowSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Clears details when the selection goes away, for example on an empty page.
        if (RowsList.SelectedItem is not HistoryRow selected)
        {
            Details.Text = string.Empty;
            return;
        }
        // Reparses the stored JSON and writes it indented; relaxed escaping keeps non-ASCII text
        // readable.
        using var document = JsonDocument.Parse(selected.Row.Json);
        Details.Text = JsonSerializer.Serialize(
            document.RootElement,
            new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            });
    }

    private async void Export(object? sender, RoutedEventArgs e)
        => await RunAsync(async token =>
        {
            // Snapshot taken so the export matches the query of the displayed page.
            var query = _query;
            var file = await StorageProvider.SaveFilePickerAsync(new()
            {
                Title = Loc.Text("Replay_Export_all_matching_archived_rows_2a1eb6e"),
                SuggestedFileName = query.Kind == SessionArchiveHistoryKind.Events
                    ? "dornera-archived-events.json"
                    : "dornera-archived-executions.json",
                DefaultExtension = "json",
            });
            // Dismissing the picker ends the operation quietly.
            if (file is null) return;
            // A destination without a local path throws; PerformAsync shows the message in the
            // status label.
            string path = file.TryGetLocalPath()
                ?? throw new InvalidOperationException(
                    Loc.Text("Replay_Choose_a_local_export_destination_9377b81"));
            await ExportQueryAsync(query, path, token);
        });

    private async Task ExportQueryAsync(
        SessionArchiveHistoryQuery query, string path, CancellationToken token)
    {
        // Progress reports arrive later on the UI thread; comparing with this capture stops late
        // reports from overwriting the final status once the export has finished.
        var currentWork = _work;
        var progress = new Progress<SessionArchiveExportProgress>(value =>
        {
            if (!_closing && ReferenceEquals(_work, currentWork))
                Loc.BindExpression(
                    StatusLabel, TextBlock.TextProperty,
                    () => Loc.Format(
                        "Replay_Preparing_0_N0_of_1_N0_matching_rows_42fc3c0",
                        value.Written, value.Total),
                    prefix: "Replay_");
        });
        // Returns the number of rows written, shown in the final status.
        long count = await _reader.ExportAsync(
            query, path, BuildIdentity.Version, true, progress, token);
        if (!_closing) Loc.BindExpression(
            StatusLabel, TextBlock.TextProperty,
            () => Loc.Format(
                "Replay_Published_all_0_N0_matching_archived_rows_405e8f4",
                count), prefix: "Replay_");
    }

    private Task RunAsync(Func<CancellationToken, Task> action)
    {
        // A request made while busy, closing or without a reader is dropped, not queued.
        if (_work is not null || _closing || _reader is null) return Task.CompletedTask;
        _running = PerformAsync(action);
        return _running;
    }

    private async Task PerformAsync(Func<CancellationToken, Task> action)
    {
        // Linking lets both the Cancel button and window close cancel the operation.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try
        {
            _work = cancellation;
            UpdateButtons();
            await action(cancellation.Token);
        }
        catch (OperationCanceledException)
        {
            // After cancellation the last loaded page stays on screen.
            if (!_closing) Loc.BindExpression(
                StatusLabel, TextBlock.TextProperty,
                () => Loc.Text("Replay_Operation_cancelled_The_last_displayed_page_i_a38543b"),
                prefix: "Replay_");
        }
        catch (Exception exception)
        {
            if (!_closing) ReplayLocalization.BindText(
                StatusLabel, TextBlock.TextProperty,
                ReplayLocalization.Text(exception.Message));
        }
        finally
        {
            // Runs even on failure, so the window always returns to idle and buttons are
            // re-enabled.
            _work = null;
            UpdateButtons();
        }
    }

    private void UpdateButtons()
    {
        bool idle = _work is null && !_closing;
        Filters.IsEnabled = idle;
        CancelButton.IsEnabled = !idle && !_closing;
        // A null page compares as false, so First and Previous stay disabled before any load.
        FirstButton.IsEnabled = PreviousButton.IsEnabled = idle && _page?.Offset > 0;
        // Enabled only when rows lie past this page: offset 50 with 20 of 70 rows disables them.
        NextButton.IsEnabled = LastButton.IsEnabled = idle && _page is { } page
            && page.Offset + page.Rows.Count < page.Total;
        ExportButton.IsEnabled = idle && _page is not null;
    }

    private void CancelWork(object? sender, RoutedEventArgs e) => _work?.Cancel();

    private async void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        if (_allowClose) return;
        // The first close is refused; cleanup continues asynchronously and closes the window at
        // the end.
        e.Cancel = true;
        // Further close requests during cleanup are ignored.
        if (_closing) return;
        _closing = true;
        _lifetime.Cancel();
        _parentCancellation.Dispose();
        UpdateButtons();
        try
        {
            // Awaiting the operation first keeps the reader from being disposed mid-read.
            if (_running is not null) await _running;
            if (_reader is not null) await _reader.DisposeAsync();
        }
        catch (Exception exception)
        {
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                () => Loc.Text("Replay_History_cleanup_failed_9fb87c1")
                    + ReplayLocalization.Text(exception.Message),
                prefix: "Replay_");
        }
        finally
        {
            // Closes even when cleanup failed; the failure text is set just before the window
            // goes.
            _lifetime.Dispose();
            _allowClose = true;
            Close();
        }
    }

    /// <summary>
    /// List item for a row; Time formats with a localized pattern under the invariant culture.
    /// </summary>
    public sealed record HistoryRow(SessionArchiveHistoryRow Row)
    {
        public string Time => Row.TimestampUtc.ToString(
            Loc.Text("Replay_yyyy_MM_dd_HH_mm_ss_fffffff_UTC_5b5b7cf"),
            System.Globalization.CultureInfo.InvariantCulture);

        public string Summary => Row.Summary;
    }
}
