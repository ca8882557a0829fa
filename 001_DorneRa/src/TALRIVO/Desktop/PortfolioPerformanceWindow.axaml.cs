/*
 * Lets a user choose a currency segment from a recorded equity report, declare the external cash
 * flows inside it, and then calculate, reopen or export a Modified Dietz performance study.
 * Building the window with an equity report fills the period list. Any change to the period, the
 * flows or the text inputs unticks the completeness box and calls Invalidate, which drops the
 * current study and keeps export disabled until Calculate runs again. Calculate, Open and Export
 * all go through Work, which runs one operation at a time under a cancellation source that closing
 * the window cancels.
 */
using System.Diagnostics.CodeAnalysis;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Application.Services;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop;
public partial class PortfolioPerformanceWindow : Window {
    /// <summary>
    /// One selectable currency and segment pair, spanning the receipt times of its first and last
    /// points.
    /// </summary>
    private sealed record Period(string Currency, int Segment, DateTimeOffset Start, DateTimeOffset End) { public override string ToString() => $"{Currency} · segment {Segment} · {Start:u} → {End:u}"; }
    /// <summary>
    /// The amount is formatted with up to 28 invariant decimals so that the list shows the full
    /// declared value.
    /// </summary>
    private sealed record FlowRow(PortfolioExternalFlow Flow) { public override string ToString() => $"{Flow.EffectiveAtUtc:u} · {Flow.Amount.ToString("0.############################", CultureInfo.InvariantCulture)} · {Flow.Reference}"; }
    /// <summary>
    /// _study holds the result currently shown; null means there is no valid estimate, and export
    /// stays disabled.
    /// </summary>
    private PortfolioEquityReport? _equity; private PortfolioPerformanceReport? _study;
    private readonly string? _protectedDirectory;
    /// <summary>
    /// _openedPaths starts with the protected files passed in, gains each study file opened, and is
    /// handed to the exporter.
    /// </summary>
    private readonly List<PortfolioExternalFlow> _flows = new(); private readonly List<string> _openedPaths = new();
    /// <summary>
    /// _operation is non-null only while Work runs. _closed stops UI writes after the window
    /// closes. _rendering mutes the change handlers while OpenPathAsync fills the controls.
    /// </summary>
    private CancellationTokenSource? _operation; private bool _closed, _rendering;
    public PortfolioPerformanceWindow() { InitializeComponent(); Closed += (_, _) => { _closed = true; _operation?.Cancel(); };
        // Every text edit in these four inputs goes through EditChanged, so any change voids an
        // earlier completeness tick.
        foreach (var edit in new[] { EvidenceInput, TimeInput, AmountInput, ReferenceInput }) edit.PropertyChanged += (_, args) => { if (args.Property == TextBox.TextProperty) EditChanged(); }; SetBusy(false); }
    public PortfolioPerformanceWindow(PortfolioEquityReport? equity, IReadOnlyList<string>? protectedFiles = null, string? protectedDirectory = null): this() { _openedPaths.AddRange(protectedFiles ?? []); _protectedDirectory = protectedDirectory; if (equity is not null) SetEquity(equity); }
    private void SetEquity(PortfolioEquityReport equity) {
        _equity = equity;
        SourceLabel.Text = $"{equity.Account} · {equity.Connection} · {equity.SourceRecordingId} · {equity.Points.Count:N0} observations retained";
        // Points with currency BASE are skipped. A group is kept only if it has at least two
        // points and its first point, in list order, was received before its last. Two points both
        // received at 10:00Z are dropped.
        var periods = equity.Points.Where(point => point.Currency != "BASE").GroupBy(point => (point.Currency, point.Segment)).Where(group => group.Count() >= 2 && group.First().ValueReceivedAtUtc < group.Last().ValueReceivedAtUtc)
            .Select(group => new Period(group.Key.Currency, group.Key.Segment, group.First().ValueReceivedAtUtc, group.Last().ValueReceivedAtUtc)).ToArray();
        // Selecting the last period raises PeriodChanged unless _rendering is set. With no periods
        // the index is -1 and nothing is selected.
        PeriodInput.ItemsSource = periods; PeriodInput.SelectedIndex = periods.Length - 1; SetBusy(_operation is not null);
        if (periods.Length == 0) StatusLabel.Text = "No eligible segment. Two distinct receipt times and an explicit recorded currency are required; BASE is ambiguous.";
    }
    /// <summary>
    /// A new period resets the declaration: flows and evidence are cleared and the time input
    /// defaults to the period end in round-trip format.
    /// </summary>
    private void PeriodChanged(object? sender, SelectionChangedEventArgs e) { if (_rendering) return; _flows.Clear(); RefreshFlows(); CompleteInput.IsChecked = false; EvidenceInput.Text = ""; TimeInput.Text = (PeriodInput.SelectedItem as Period)?.End.UtcDateTime.ToString("O", CultureInfo.InvariantCulture) ?? "";
        AmountInput.Text = ReferenceInput.Text = ""; PeriodLabel.Text = (PeriodInput.SelectedItem as Period) is { } p ? $"Flows: strictly after {p.Start:O}, up to and including {p.End:O}. Changing period clears the declaration." : "No eligible period."; Invalidate(); }
    private void EditChanged() { if (_rendering) return; CompleteInput.IsChecked = false; Invalidate(); }
    private void CompletenessChanged(object? sender, RoutedEventArgs e) { if (!_rendering) Invalidate(); }
    /// <summary>
    /// Rounds to at most 8 decimals, so 1.234567891 shows as 1.23456789; null shows as
    /// "unavailable".
    /// </summary>
    internal static string F(decimal? value) => value?.ToString("0.########", CultureInfo.InvariantCulture) ?? "unavailable";
    /// <summary>
    /// Returns early if the controls are not assigned yet, after clearing the study either way.
    /// </summary>
    private void Invalidate() { _study = null; if (ExportButton is null || ResultLabel is null || WeightsLabel is null) return; ExportButton.IsEnabled = false; ResultLabel.Text = "No current estimate. Calculate after completing the declaration."; WeightsLabel.Text = ""; }
    private void RefreshFlows() => FlowsList.ItemsSource = _flows.Select(flow => new FlowRow(flow)).ToArray();
    /// <summary>
    /// The time must end in Z and lie in the half-open interval (Start, End]. With a period from
    /// 10:00Z to 11:00Z, 10:00Z is rejected and 11:00Z is accepted.
    /// </summary>
    private void AddFlow(object? sender, RoutedEventArgs e) { if (PeriodInput.SelectedItem is not Period period) return; var raw = TimeInput.Text?.Trim() ?? ""; if (!raw.EndsWith('Z') || !DateTimeOffset.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time) || time <= period.Start || time > period.End) { StatusLabel.Text = "Enter a UTC timestamp ending in Z, strictly after the start and at or before the end."; return; }
        // Only a sign and a decimal point are allowed, so "1,000" and "1e3" are rejected, and so
        // is zero.
        if (!decimal.TryParse(AmountInput.Text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var amount) || amount == 0 || string.IsNullOrWhiteSpace(ReferenceInput.Text)) { StatusLabel.Text = "Enter a nonzero signed amount (decimal point) and an evidence reference."; return; }
        // Each flow gets a fresh random id. The time input is kept, so several flows can share one
        // timestamp.
        _flows.Add(new(Guid.NewGuid().ToString("N"), time, amount, ReferenceInput.Text.Trim())); RefreshFlows(); AmountInput.Text = ReferenceInput.Text = ""; CompleteInput.IsChecked = false; Invalidate(); StatusLabel.Text = $"{_flows.Count:N0} declared flows."; }
    private void RemoveFlow(object? sender, RoutedEventArgs e) { if (FlowsList.SelectedItem is not FlowRow row) return; _flows.Remove(row.Flow); RefreshFlows(); CompleteInput.IsChecked = false; Invalidate(); }
    /// <summary>
    /// Invalidate runs first, so a failed calculation leaves no earlier estimate on screen.
    /// </summary>
    private async void Calculate(object? sender, RoutedEventArgs e) => await Work(async token => { Invalidate();
        if (_equity is not { } equity || PeriodInput.SelectedItem is not Period period) throw new InvalidOperationException("Select an eligible period first.");
        // A typed but unadded flow blocks calculation, so it cannot be left out by mistake.
        if (!string.IsNullOrWhiteSpace(AmountInput.Text) || !string.IsNullOrWhiteSpace(ReferenceInput.Text)) throw new InvalidOperationException("Add the pending flow or clear its amount and reference before calculating.");
        // The service supplies the base declaration; evidence, the completeness flag and a copy of
        // the flow list replace its fields.
        var declaration = TALRIVO.Application.Services.PortfolioPerformance.CreateDeclaration(equity, period.Currency, period.Segment) with { EvidenceReference = EvidenceInput.Text?.Trim() ?? "", CompleteExternalFlowsDeclared = CompleteInput.IsChecked == true, Flows = _flows.ToArray() };
        // Build runs on the thread pool. Its result is shown only if the token was not cancelled
        // and the window is still open.
        var study = await Task.Run(() => TALRIVO.Application.Services.PortfolioPerformance.Build(equity, declaration, token), token); token.ThrowIfCancellationRequested(); if (!_closed) ShowResult(study); });
    /// <summary>
    /// The percent sign appears only when an estimate exists, so a missing return reads just
    /// "unavailable".
    /// </summary>
    private void ShowResult(PortfolioPerformanceReport study) { _study = study; ResultLabel.Text = $"Estimated Modified Dietz return: {F(study.EstimatedReturnPercent)}{(study.EstimatedReturnPercent.HasValue ? "%" : "")}\n{F(study.BeginningValue)} → {F(study.EndingValue)} {study.Declaration.Currency} · external flows {F(study.NetExternalFlows)}\nChange excluding declared flows: {F(study.ChangeExcludingDeclaredFlows)} {study.Declaration.Currency}\nWeighted capital: {F(study.WeightedCapital)}\n{study.Status}";
        // At most 100 weighted rows are listed, while the status line gives the full count and the
        // input hash.
        WeightsLabel.Text = string.Join('\n', study.WeightedFlows.Take(100).Select(row => $"{row.Flow.EffectiveAtUtc:u} · {F(row.Flow.Amount)} × {F(row.Weight)} = {F(row.WeightedAmount)} · {row.Flow.Reference}")); StatusLabel.Text = $"{study.WeightedFlows.Count:N0} flows retained (first 100 weights shown) · input {study.InputSha256}"; }
    /// <summary>
    /// A picked file with no local path raises an IOException, which Work shows as the status text.
    /// </summary>
    private async void OpenStudy(object? sender, RoutedEventArgs e) => await Work(async token => { var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { Title = "Open complete account performance study", AllowMultiple = false }); if (files.Count == 0 || _closed) return; var path = files[0].TryGetLocalPath() ?? throw new IOException("Select a local study file."); await OpenPathAsync(path, token); });
    /// <summary>
    /// The study is read and verified on the thread pool, and the stream is disposed before the
    /// result returns.
    /// </summary>
    private async Task OpenPathAsync(string path, CancellationToken token) { var study = await Task.Run(async () => { await using var stream = File.OpenRead(path); return await TALRIVO.Application.Services.PortfolioPerformance.ReadVerifiedAsync(stream, token); }, token); token.ThrowIfCancellationRequested(); if (_closed) return;
        // Single throws if the study's currency and segment match no eligible period, and Work
        // reports the error. _rendering keeps the selection change from clearing the flows.
        _rendering = true; try { SetEquity(study.Equity); PeriodInput.SelectedItem = PeriodInput.ItemsSource!.Cast<Period>().Single(p => p.Currency == study.Declaration.Currency && p.Segment == study.Declaration.Segment);
            // The loaded study becomes current through ShowResult, so it can be exported again
            // without recalculating.
            PeriodLabel.Text = $"Declared receipt interval: {study.Declaration.StartUtc:O} → {study.Declaration.EndUtc:O}"; _flows.Clear(); _flows.AddRange(study.Declaration.Flows); RefreshFlows(); EvidenceInput.Text = study.Declaration.EvidenceReference; CompleteInput.IsChecked = study.Declaration.CompleteExternalFlowsDeclared; TimeInput.Text = study.Declaration.EndUtc.UtcDateTime.ToString("O", CultureInfo.InvariantCulture); AmountInput.Text = ReferenceInput.Text = ""; _openedPaths.Add(path); ShowResult(study); }
        finally { _rendering = false; } }
    /// <summary>
    /// Does nothing when there is no current study.
    /// </summary>
    private async void ExportStudy(object? sender, RoutedEventArgs e) => await Work(async token => { if (_study is null) return; var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions { Title = "Export complete account performance study", SuggestedFileName = "dornera-account-performance.json", DefaultExtension = "json" }); if (file is null || _closed) return;
        var path = file.TryGetLocalPath() ?? throw new IOException("Select a local destination."); await ExportPathAsync(path, token); });
    /// <summary>
    /// The exporter receives every opened path and the protected directory along with the study.
    /// </summary>
    private async Task ExportPathAsync(string path, CancellationToken token) { if (_study is null) throw new InvalidOperationException("Calculate or open a verified study first."); await PortfolioPerformanceFile.ExportAsync(path, _study, _openedPaths, true, token, _protectedDirectory); if (!_closed) StatusLabel.Text = "Complete study published and verified. All observations and flows are included."; }
    /// <summary>
    /// Only requests cancellation; Work's handlers report the outcome.
    /// </summary>
    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();
    /// <summary>
    /// A second request while one is running returns silently instead of queueing.
    /// </summary>
    private async Task Work(Func<CancellationToken, Task> action) { if (_operation is not null) return; using var operation = new CancellationTokenSource(); _operation = operation; SetBusy(true);
        // Cancellation and other errors both end up in the status label, and the finally block
        // always clears _operation so the next request can run.
        try { await action(operation.Token); } catch (OperationCanceledException) { if (!_closed) StatusLabel.Text = "Operation cancelled; no partial result published."; } catch (Exception ex) { if (!_closed) StatusLabel.Text = ex.Message; } finally { _operation = null; if (!_closed) SetBusy(false); } }
    /// <summary>
    /// The editor needs equity, Calculate needs a selected period, and Export needs a current
    /// study, in each case only when nothing is running.
    /// </summary>
    private void SetBusy(bool busy) { OpenButton.IsEnabled = !busy; EditorPanel.IsEnabled = !busy && _equity is not null; CalculateButton.IsEnabled = !busy && PeriodInput.SelectedItem is Period; ExportButton.IsEnabled = !busy && _study is not null; CancelButton.IsEnabled = busy; }
}
