/*
 * Runs a caller-supplied equity-report loader off the UI thread, shows the result one currency at
 * a time as a chart and text summaries, and exports the whole report as CSV or JSON. A single
 * nullable CancellationTokenSource field acts as the busy flag. Reconstruction, export and opening
 * the performance window each refuse to start while it is set, and the first two clear it in their
 * finally blocks. The report is reset when a reconstruction starts and is assigned only after a
 * load finishes uncancelled, so exports and the performance window see either a complete report or
 * null. Closing the window sets a flag and cancels the running operation, and every later UI
 * update checks that flag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop;

public partial class PortfolioEquityWindow : Window
{
    /// <summary>
    /// Null only when the parameterless constructor is used, in which case Reconstruct returns at
    /// once.
    /// </summary>
    private readonly Func<CancellationToken, Task<PortfolioEquityReport>>? _load;
    private readonly IReadOnlyList<string> _protectedFiles = Array.Empty<string>();
    /// <summary>
    /// Non-null exactly while a reconstruction or export is running.
    /// </summary>
    private CancellationTokenSource? _operation;
    private PortfolioEquityReport? _report;
    private bool _closed;
    private readonly string? _protectedDirectory;

    public PortfolioEquityWindow()
    {
        InitializeComponent();
        // The closed flag stops awaited continuations from writing to controls after the window
        // has gone.
        Closed += (_, _) => { _closed = true; _operation?.Cancel(); };
    }

    public PortfolioEquityWindow(
        string source,
        Func<CancellationToken, Task<PortfolioEquityReport>> load,
        IReadOnlyList<string>? protectedFiles = null,
        string? protectedDirectory = null)
        : this()
    {
        SourceLabel.Text = source;
        _load = load;
        // ToArray takes a snapshot, so later changes to the caller's list do not alter what
        // exports pass on.
        _protectedFiles = protectedFiles?.ToArray() ?? Array.Empty<string>();
        _protectedDirectory = protectedDirectory;
    }

    private async void Reconstruct(object? sender, RoutedEventArgs e)
    {
        if (_operation is not null || _load is null) return;
        // The finally block below clears the field before this source is disposed at method exit,
        // so Cancel reaches only a live source.
        using var operation = new CancellationTokenSource(); _operation = operation; _report = null;
        JsonButton.IsEnabled = CsvButton.IsEnabled = false; CancelButton.IsEnabled = true;
        EquityChart.SetPoints(Array.Empty<PortfolioEquityPoint>());
        SummaryLabel.Text = DailyLabel.Text = GapsLabel.Text = PointsLabel.Text = ChartRange.Text = "";
        StatusLabel.Text = "Reading and validating the full captured prefix…";
        try
        {
            // The token is passed both to Task.Run, so the load never starts if it is already
            // cancelled, and to the loader itself.
            var value = await Task.Run(() => _load(operation.Token), operation.Token);
            // A load that completes after cancellation or close is discarded rather than shown.
            if (_closed || operation.IsCancellationRequested) return;
            _report = value;
            // Ordinal ordering gives a stable list, for example "EUR" before "USD", and the first
            // entry is selected by default.
            CurrencyInput.ItemsSource = value.Points.Select(point => point.Currency).Distinct()
                .Order(StringComparer.Ordinal).ToArray();
            // With no points the index is -1, so RenderCurrency's guard leaves the cleared chart
            // empty.
            CurrencyInput.SelectedIndex = value.Points.Count == 0 ? -1 : 0;
            RenderCurrency();
            // Only the latest 100 gaps are listed, to keep the label bounded.
            GapsLabel.Text = string.Join("\n", value.Gaps.TakeLast(100)
                .Select(gap => $"{gap.AvailableAtUtc:u} · {gap.Reason}"));
            StatusLabel.Text = $"{value.Status}\n{value.Points.Count} observations · {value.Gaps.Count} boundaries · {value.EventsProcessed} source events read · input {value.InputSha256}";
            JsonButton.IsEnabled = CsvButton.IsEnabled = true;
        }
        catch (OperationCanceledException) { if (!_closed) StatusLabel.Text = "Reconstruction cancelled. No partial result can be exported."; }
        catch (Exception exception) { if (!_closed) StatusLabel.Text = exception.Message; }
        finally { _operation = null; if (!_closed) CancelButton.IsEnabled = false; }
    }

    private void Cancel(object? _, RoutedEventArgs e) => _operation?.Cancel();

    private async void OpenPerformance(object? _, RoutedEventArgs e)
    {
        if (_operation is not null) return;
        await new PortfolioPerformanceWindow(_report, _protectedFiles, _protectedDirectory).ShowDialog(this);
    }

    private void CurrencyChanged(object? _, SelectionChangedEventArgs e) => RenderCurrency();

    private void RenderCurrency()
    {
        if (_report is not { } report || CurrencyInput.SelectedItem is not string currency) return;
        // The chart keeps at most the 2000 most recent points of the chosen currency, in report
        // order.
        var points = report.Points.Where(point => point.Currency == currency).TakeLast(2000).ToArray();
        EquityChart.SetPoints(points);
        ChartRange.Text = points.Length == 0
            ? "No usable observations."
            : $"{currency} · {points[0].AvailableAtUtc:u} → {points[^1].AvailableAtUtc:u} · range {F(points.Min(point => point.Value))}–{F(points.Max(point => point.Value))} · {points.Length} most recent points";
        SummaryLabel.Text = string.Join("\n", report.Segments.Where(row => row.Currency == currency).TakeLast(100)
            .Select(row => $"Segment {row.Segment} · {row.Observations} observations · {F(row.First)} → {F(row.Last)} {currency} · change {F(row.Change)} · maximum observed drawdown {F(row.MaximumDrawdown)} ({F(row.MaximumDrawdownPercent)}%)"));
        DailyLabel.Text = string.Join("\n", report.Daily.Where(row => row.Currency == currency).TakeLast(100)
            .Select(row => $"{row.Day:yyyy-MM-dd} · segment {row.Segment} · {F(row.First)} → {F(row.Last)} {currency} · change {F(row.Change)} · drawdown from segment peak {F(row.MaximumDrawdown)}"));
        // Lists the latest 100 of those points, newest first.
        PointsLabel.Text = string.Join("\n", points.TakeLast(100).Reverse().Select(point =>
            $"{point.AvailableAtUtc:u} · {F(point.Value)} {currency} · segment {point.Segment} · drawdown {F(point.Drawdown)} · value received {point.ValueReceivedAtUtc:u}"));
    }

    /// <summary>
    /// Uses invariant culture with up to four decimals and no trailing zeros, so 12.50000 becomes
    /// "12.5"; null becomes "unknown".
    /// </summary>
    private static string F(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "unknown";

    private async void ExportJson(object? _, RoutedEventArgs e) => await Export(csv: false);
    private async void ExportCsv(object? _, RoutedEventArgs e) => await Export(csv: true);

    private async Task Export(bool csv)
    {
        // Export needs a completed report and no other running operation.
        if (_operation is not null || _report is not { } report) return;
        using var operation = new CancellationTokenSource(); _operation = operation; CancelButton.IsEnabled = true;
        try
        {
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export captured account equity",
                SuggestedFileName = csv ? "dornera-account-equity.csv" : "dornera-account-equity.json",
                DefaultExtension = csv ? "csv" : "json"
            });
            // A null file means the picker was dismissed.
            if (file is null || _closed) return;
            // TryGetLocalPath gives null for non-local storage, and the IOException then surfaces
            // as the status message.
            await ExportPathAsync(file.TryGetLocalPath() ?? throw new IOException("Choose a local export destination."), report, csv, operation.Token);
            StatusLabel.Text = "Captured equity history exported in full.";
        }
        catch (OperationCanceledException) { }
        catch (Exception exception) { if (!_closed) StatusLabel.Text = exception.Message; }
        finally { _operation = null; if (!_closed) CancelButton.IsEnabled = false; }
    }

    /// <summary>
    /// Passes the extension, a writer callback, the report's archive source paths plus the
    /// protected files, and the protected directory on to SnapshotFileExport.PublishAsync.
    /// </summary>
    private Task ExportPathAsync(string path, PortfolioEquityReport report, bool csv, CancellationToken token) =>
        SnapshotFileExport.PublishAsync(
            path,
            csv ? ".csv" : ".json",
            async (output, cancellation) =>
            {
                // CSV is built as one string and encoded to UTF-8 in memory, while JSON is
                // serialized straight into the output stream.
                if (csv)
                    await output.WriteAsync(
                        System.Text.Encoding.UTF8.GetBytes(PortfolioEquityExport.PointsCsv(report)),
                        cancellation);
                else
                    await System.Text.Json.JsonSerializer.SerializeAsync(
                        output,
                        report,
                        PortfolioEquityExport.JsonOptions,
                        cancellation);
            },
            SnapshotFileExport.SourcePaths(report.Archive).Concat(_protectedFiles).ToArray(),
            _protectedDirectory,
            token);
}
