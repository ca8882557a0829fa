/*
 * Runs a supplied equity-report loader off the UI thread, shows the result for one currency at a
 * time as a chart and text lists, and exports the whole report as JSON or CSV. Reconstruction and
 * export share the _operation field as a busy flag. Each starts only while it is null, sets it,
 * and clears it in its finally block, and the Cancel button cancels whichever one holds it.
 * Closing the window sets _closed and cancels the running operation, so later results are dropped
 * and labels are left alone.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Domain;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Linq;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// Displays the account equity exactly as reconstructed from the captured
/// journal. Verification outcomes are shown communicatively and never coloured.
/// </summary>
public partial class PortfolioEquityWindow : Window
{
    /// <summary>
    /// Null when the parameterless constructor is used, and then Reconstruct does nothing.
    /// </summary>
    private readonly Func<CancellationToken, Task<PortfolioEquityReport>> _load;
    /// <summary>
    /// Passed to the performance window and added to the paths handed to every export.
    /// </summary>
    private readonly IReadOnlyList<string> _protectedFiles = [];
    /// <summary>
    /// Non-null while a reconstruction or export runs, which blocks starting another.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// Holds the last completed report, and is cleared when a new reconstruction starts so that
    /// rendering and export cannot use stale data.
    /// </summary>
    private PortfolioEquityReport? _report;
    private bool _closed;
    private readonly string? _protectedDirectory;

    public PortfolioEquityWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        // The catch filters in Reconstruct and Export test _closed, so no status text is written
        // once this handler has run.
        Closed += (_, _) =>
        {
            _closed = true;
            _operation?.Cancel();
        };
    }

    public PortfolioEquityWindow(
        string source,
        Func<CancellationToken, Task<PortfolioEquityReport>> load,
        IReadOnlyList<string>? protectedFiles = null,
        string? protectedDirectory = null) : this()
    {
        SourceLabel.Text = source;
        _load = load;
        // ToArray takes a snapshot, so later changes to the caller's list are not seen here.
        _protectedFiles = protectedFiles?.ToArray() ?? [];
        _protectedDirectory = protectedDirectory;
    }

    private async void Reconstruct(object? sender, RoutedEventArgs e)
    {
        if (_operation is not null || _load is null)
        {
            return;
        }

        var operation = new CancellationTokenSource();
        try
        {
            _operation = operation;
            _report = null;
            // Exports stay disabled until a new report has fully loaded.
            JsonButton.IsEnabled = CsvButton.IsEnabled = false;
            CancelButton.IsEnabled = true;
            EquityChart.SetPoints([]);
            SummaryLabel.Text = DailyLabel.Text = GapsLabel.Text = PointsLabel.Text = ChartRange.Text = "";
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Reading_and_validating_the_full_captured_prefi_697004");
            // If the token is cancelled before Task.Run starts the delegate, the awaited task is
            // cancelled and the catch below reports it.
            var report = await Task.Run(() => _load(operation.Token), operation.Token);
            // Cancellation can arrive after the load has already finished, and that result is
            // discarded rather than shown.
            if (_closed || operation.IsCancellationRequested)
            {
                return;
            }

            _report = report;
            // Lists each currency once, sorted ordinally; for example points in USD, EUR, USD give
            // [EUR, USD], and index 0 selects EUR.
            CurrencyInput.ItemsSource = report.Points.Select(static point => point.Currency).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToArray();
            CurrencyInput.SelectedIndex = report.Points.Count > 0 ? 0 : -1;
            RenderCurrency();
            // Only the last 100 gaps are listed.
            GapsLabel.Text = string.Join("\n", report.Gaps.TakeLast(100).Select(gap => Loc.Format("Trade_CS_0_u_1_7db3dc", gap.AvailableAtUtc, TradingLocalization.Display(gap.Reason))));
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_0_1_observations_2_boundaries_3_source_events__fdef81", report.Status, report.Points.Count, report.Gaps.Count, report.EventsProcessed, report.InputSha256);
            JsonButton.IsEnabled = CsvButton.IsEnabled = true;
        }
        catch (OperationCanceledException) when (!_closed)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Reconstruction_cancelled_No_partial_result_can_db2eeb");
        }
        catch (Exception exception) when (!_closed)
        {
            Loc.BindDisplay(StatusLabel, TextBlock.TextProperty, exception.Message);
        }
        finally
        {
            // Frees the busy flag even after an error and only touches controls while the window
            // is open.
            _operation = null;
            if (!_closed) { CancelButton.IsEnabled = false; }
            operation.Dispose();
        }
    }

    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();

    private async void OpenPerformance(object? sender, RoutedEventArgs e)
    {
        // The current report is passed as it stands, and it may be null if no reconstruction has
        // completed.
        if (_operation is not null) { return; }
        await new PortfolioPerformanceWindow(_report, _protectedFiles, _protectedDirectory)
            .ShowDialog(this);
    }

    private void CurrencyChanged(object? sender, SelectionChangedEventArgs e) => RenderCurrency();

    private void RenderCurrency()
    {
        // Returns without changes when there is no report or no selection, so the previous display
        // remains.
        if (_report is null || CurrencyInput.SelectedItem is not string currency)
        {
            return;
        }

        // The chart takes at most the last 2000 points of this currency, in report order.
        var points = _report.Points.Where(point => point.Currency == currency).TakeLast(2000).ToArray();
        EquityChart.SetPoints(points);
        Loc.BindExpression(ChartRange, TextBlock.TextProperty, () => points.Length == 0
            ? Loc.Text("Trade_CS_No_usable_observations_cf1df2")
            : Loc.Format("Trade_CS_0_1_u_2_u_range_3_4_5_most_recent_points_5e33a8",
                currency, points[0].AvailableAtUtc, points[^1].AvailableAtUtc,
                F(points.Min(point => point.Value)), F(points.Max(point => point.Value)), points.Length));

        SummaryLabel.Text = string.Join("\n", _report.Segments.Where(row => row.Currency == currency).TakeLast(100)
            .Select(row => Loc.Format("Trade_CS_Segment_0_1_observations_2_3_4_change_5_maximu_340ce1", row.Segment, row.Observations, F(row.First), F(row.Last), currency, F(row.Change), F(row.MaximumDrawdown), F(row.MaximumDrawdownPercent))));
        DailyLabel.Text = string.Join("\n", _report.Daily.Where(row => row.Currency == currency).TakeLast(100)
            .Select(row => Loc.Format("Trade_CS_0_yyyy_MM_dd_segment_1_2_3_4_change_5_drawdown_99b4c8", row.Day, row.Segment, F(row.First), F(row.Last), currency, F(row.Change), F(row.MaximumDrawdown))));
        // Shows the 100 most recent points, newest first.
        PointsLabel.Text = string.Join("\n", points.TakeLast(100).Reverse()
            .Select(point => Loc.Format("Trade_CS_0_u_1_2_segment_3_drawdown_4_value_received_5__ef55cb", point.AvailableAtUtc, F(point.Value), currency, point.Segment, F(point.Drawdown), point.ValueReceivedAtUtc)));
    }

    /// <summary>
    /// Rounds to at most four decimals without trailing zeros: 1234.50000 becomes "1234.5", 0.00001
    /// becomes "0", and null becomes the localized unknown text.
    /// </summary>
    private static string F(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture)
        ?? Loc.Text("Trade_CS_unknown_50d8b4");

    private async void ExportJson(object? sender, RoutedEventArgs e) => await Export(false);

    private async void ExportCsv(object? sender, RoutedEventArgs e) => await Export(true);

    /// <summary>
    /// Uses the same busy flag as Reconstruct; csv chooses the CSV format, otherwise JSON is
    /// written.
    /// </summary>
    private async Task Export(bool csv)
    {
        if (_operation is not null || _report is null)
        {
            return;
        }

        var operation = new CancellationTokenSource();
        try
        {
            _operation = operation;
            CancelButton.IsEnabled = true;
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_captured_account_equity_8a3181"),
                SuggestedFileName = csv ? "dornera-account-equity.csv" : "dornera-account-equity.json",
                DefaultExtension = csv ? "csv" : "json"
            });
            // A dismissed picker returns here, and the finally block still clears the busy flag.
            if (file is null || _closed) { return; }
            // Storage items without a local path raise an IOException, and its message is shown as
            // the status.
            var path = file.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8"));
            await ExportPathAsync(path, _report, csv, operation.Token);
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Captured_equity_history_exported_in_full_2739f1");
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) when (!_closed) { Loc.BindDisplay(StatusLabel, TextBlock.TextProperty, exception.Message); }
        finally
        {
            _operation = null;
            if (!_closed) { CancelButton.IsEnabled = false; }
            operation.Dispose();
        }
    }

    /// <summary>
    /// The writer callback builds the CSV in memory as UTF-8 bytes, or streams the report as JSON
    /// with the shared options. The report archive's source paths, the protected files and the
    /// protected directory go to PublishAsync alongside it.
    /// </summary>
    private Task ExportPathAsync(string path, PortfolioEquityReport report, bool csv, CancellationToken token)
        => SnapshotFileExport.PublishAsync(path, csv ? ".csv" : ".json", async (output, cancellation) =>
        {
            if (csv) { await output.WriteAsync(Encoding.UTF8.GetBytes(PortfolioEquityExport.PointsCsv(report)), cancellation); }
            else { await JsonSerializer.SerializeAsync(output, report, PortfolioEquityExport.JsonOptions, cancellation); }
        }, [.. SnapshotFileExport.SourcePaths(report.Archive).Concat(_protectedFiles)], _protectedDirectory, token);
}
