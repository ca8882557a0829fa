/*
 * A desktop window for observing a broker trading journal. A one-second timer polls the
 * observation service, and the journal is redrawn only while its tab is selected. The window also
 * owns at most one strategy observation window, and that window must be stopped and closed before
 * this one may close. Ledger exports and accounting exports both go through an atomic file publish
 * that also receives the store's source files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.Controls;
using Avalonia.Platform.Storage;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Text.Json;

namespace TALRIVO.Desktop;

public partial class TradingWindow : Window
{
    /// <summary>
    /// Null when the parameterless constructor is used alone; Refresh then only updates the control
    /// states.
    /// </summary>
    private readonly TradingObservationService? _service;
    private readonly Func<StrategyObservationWindow>? _createObservation;
    private readonly Func<OrderRiskContext>? _captureAccount;
    private StrategyObservationWindow? _observation;
    /// <summary>
    /// Starts as an empty array so that PublishTradingFileAsync can combine it with the store path
    /// without a null check.
    /// </summary>
    private readonly IReadOnlyList<string> _relatedSources = Array.Empty<string>();
    private readonly Func<Task>? _openOrderDesk;
    private readonly Func<ObservedOrder, string, Task>? _openObservedEntry;
    /// <summary>
    /// Cancelled when the window closes, which stops any observe call or export that was given this
    /// token.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// _busy keeps Perform to one operation at a time; _closeReady and _closeStarted drive the
    /// deferred close in the Closing handler.
    /// </summary>
    private bool _busy, _closeReady, _closeStarted;
    /// <summary>
    /// Holds the last account list joined by '|', for example "A|B", so the combo box is reset only
    /// when the list changes and not on every timer tick.
    /// </summary>
    private string _accountsSignature = "";
    public TALRIVO.Application.Services.AutoTradeLegacySignalProjection.DashboardObservation? DashboardObservation =>
        _observation?.DashboardObservation;
    public TALRIVO.Application.Services.AutoTradeLegacySignalProjection.DashboardCapacity? DashboardCapacity =>
        _observation?.DashboardCapacity;
    public TradingWindow()
    {
        InitializeComponent();
        // Registered in the shared constructor, so the legacy history stops for both construction
        // paths.
        Closed += (_,_) => LegacyHistory.Stop();
        // Refreshes as soon as the journal tab is selected, instead of waiting up to a second for
        // the timer.
        SourceTabs.SelectionChanged += (_, _) =>
            { if (SourceTabs.SelectedItem == BrokerJournalTab) Refresh(); };
    }
    public void ConfigureLegacyTradeHistory(string root)
    {
        LegacyHistory.Configure(root);
        Opened += async (_, _) => await LegacyHistory.RefreshAsync();
    }
    public async Task ShowLegacyTradeHistoryAsync(Guid copyId)
    {
        // Switches to the legacy trades tab first, then loads the history for the given copy id.
        SourceTabs.SelectedItem = LegacyTradesTab;
        await LegacyHistory.RefreshAsync(copyId);
    }

    public TradingWindow(TradingObservationService service,
        Func<StrategyObservationWindow>? observation = null,
        Func<OrderRiskContext>? captureAccount = null,
        IReadOnlyList<string>? relatedSources = null,
        Func<Task>? openOrderDesk = null,
        Func<ObservedOrder, string, Task>? openObservedEntry = null) : this()
    {
        _openOrderDesk = openOrderDesk;
        _openObservedEntry = openObservedEntry;
        OrderTicketButton.IsEnabled = openOrderDesk is not null;
        // Passes a fire-and-forget wrapper, or null when no opener exists; failures reach
        // StatusLabel through OpenObservedEntryAsync.
        Details.SetEntryTicketOpener(
            openObservedEntry is null ? null
                : (order, connection) => { _ = OpenObservedEntryAsync(order, connection); });
        _captureAccount = captureAccount;
        // ToArray copies the caller's list, so later changes to that list do not alter the export
        // sources.
        _relatedSources = relatedSources?.ToArray() ?? Array.Empty<string>();
        _service = service;
        Details.AccountingExportPublisher = PublishTradingFileAsync;
        _createObservation = observation;
        ObservationButton.IsEnabled = observation is not null;
        // Background priority lets the polling wait behind input and rendering work.
        var timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background,
            (_,_) => Refresh());
        timer.Start();
        Closed += (_,_) => { timer.Stop(); _lifetime.Cancel(); };
        // While an observation window is open, the first close is cancelled and the observation is
        // stopped; Close is then called again with _closeReady set, so the second pass goes
        // through. _closeStarted ignores repeat close requests during cleanup, and it is reset on
        // failure so the user can try again.
        Closing += async (_, e) =>
        {
            if (_closeReady || _observation is null) return;
            e.Cancel = true;
            if (_closeStarted) return;
            _closeStarted = true;
            try { await StopObservationAsync(); _closeReady = true; Close(); }
            catch (Exception ex) { _closeStarted = false; StatusLabel.Text = "Observation cleanup: " + ex.Message; }
        };
        Refresh();
    }
    /// <summary>
    /// Without a service there is nothing to report, so the result is null; when no snapshot is
    /// given, the service's current one is used.
    /// </summary>
    public TradeAccountingReport? CaptureAccountingReport(TradingLedgerSnapshot? snapshot = null)
        => _service is null ? null : Details.CaptureAccountingReport(snapshot ?? _service.Snapshot);

    private async void OpenOrderTicket(object? sender, RoutedEventArgs e)
    {
        try { if (_openOrderDesk is not null) await _openOrderDesk(); }
        catch (Exception ex) { StatusLabel.Text = ex.Message; }
    }

    private async Task OpenObservedEntryAsync(ObservedOrder order, string connection)
    {
        try { if (_openObservedEntry is not null) await _openObservedEntry(order, connection); }
        catch (Exception ex) { StatusLabel.Text = ex.Message; }
    }

    /// <summary>
    /// Returns a completed task when no observation window is open.
    /// </summary>
    public Task StopObservationAsync() => _observation?.StopAndCloseAsync() ?? Task.CompletedTask;
    private void OpenObservation(object? sender, RoutedEventArgs e)
    {
        if (_createObservation is null) return;
        // Keeps a single observation window: a second request brings the existing one to the
        // front.
        if (_observation is not null) { _observation.Activate(); return; }
        _observation = _createObservation();
        // Clearing the field lets a later request create a new window and lets Closing skip
        // cleanup.
        _observation.Closed += (_,_) => _observation = null;
        _observation.Show(this);
    }

    public void ShowObservationWindow() => OpenObservation(this, new RoutedEventArgs());

    private void Refresh()
    {
        if (_service is null) { UpdateOperationControls(); return; }
        var accounts = _service.Accounts;
        var signature = string.Join('|', accounts);
        if (signature != _accountsSignature)
        {
            var selected = AccountInput.SelectedItem as string;
            _accountsSignature = signature;
            AccountInput.ItemsSource = accounts;
            // Keeps the earlier selection if it is still in the list, else picks the first
            // account; the selection is null when the list is empty.
            AccountInput.SelectedItem = accounts.FirstOrDefault(item => item == selected) ?? accounts.FirstOrDefault();
        }
        UpdateOperationControls();
        // Everything below runs only while the broker journal tab is visible, which saves work on
        // each tick otherwise.
        if (SourceTabs.SelectedItem != BrokerJournalTab) return;
        var snapshot = _service.Snapshot;
        ConnectionLabel.Text = snapshot.Connection;
        Details.Render(snapshot);
        var account = _captureAccount?.Invoke();
        // Uses the captured account's time and ledger when available, and falls back to the
        // current UTC time and the service snapshot.
        Details.UpdateAccountDashboard(
            AccountDashboardSource.Live,
            account?.NowUtc ?? DateTimeOffset.UtcNow,
            "Live trading journal",
            account?.Ledger ?? snapshot,
            account is null ? [] : [new RecordedPortfolioSnapshot("Live portfolio journal", account.Portfolio)],
            account?.Session,
            _observation?.DashboardObservation);
        ReconciliationLabel.Text = _service.AutomaticReconciliationEnabled
            ? "Automatic matching is enabled for sent intentions after a complete refreshed IB snapshot. Missing, changed or uncertain orders require review; nothing is resent."
            : "Automatic intention matching is not configured.";
        // Overwrites the status only when an error is reported; any other status text stays.
        if (_service.LastError is { } error) StatusLabel.Text = error.Message;
    }

    private void UpdateOperationControls()
    {
        AccountInput.IsEnabled = !_busy;
        // A refresh needs a service and a selected account string, in addition to not being busy.
        RefreshButton.IsEnabled = !_busy && _service is not null && AccountInput.SelectedItem is string;
        ExportLedgerButton.IsEnabled = !_busy && _service is not null;
    }
    private async void Observe(object? sender, RoutedEventArgs e) =>
        await Perform(async () =>
        {
            // The account is null when there is no service, so the exception below also covers
            // that case, and _service is non-null after it.
            var account = _service is null ? null : AccountInput.SelectedItem as string;
            if (account is null) throw new InvalidOperationException("Select a connected account first.");
            await _service!.ObserveAsync(account, _lifetime.Token);
        });

    private async void Export(object? sender, RoutedEventArgs e) =>
        await Perform(async () =>
        {
            if (_service is null) return;
            var snapshot = _service.Snapshot;
            var provider = StorageProvider;
            var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export observed trading ledger",
                SuggestedFileName = "dornera-trading-ledger.json",
                DefaultExtension = "json"
            });
            if (file is null) return;
            // Only local file system destinations can be used for export.
            var path = file.TryGetLocalPath() ?? throw new IOException("Choose a local export destination.");
            if (!Path.GetExtension(path).Equals(".json", StringComparison.OrdinalIgnoreCase))
                throw new IOException("Choose a .json destination.");
            // The snapshot was taken before the save dialog opened, so the export shows the state
            // at the moment of the click.
            await PublishTradingFileAsync(path, (output, token) =>
                JsonSerializer.SerializeAsync(output,
                    new { ExportVersion = 1, ApplicationVersion = BuildIdentity.Version, Ledger = snapshot },
                    new JsonSerializerOptions { WriteIndented = true }, token),
                _lifetime.Token);
        });

    private Task PublishTradingFileAsync(string path,
        Func<Stream, CancellationToken, Task> write,
        CancellationToken token)
    {
        // When the store is SQLite-backed, its database file goes first, followed by the related
        // sources; the combined list is passed to the atomic publish.
        var sources = _service?.Store is SqliteTradingStore store
            ? new[] { store.FilePath }.Concat(_relatedSources).ToArray()
            : _relatedSources.ToArray();
        // Task.Run keeps the file work off the UI thread. The writer gets the temporary path from
        // PublishAsync, and the stream is disposed before PublishAsync continues.
        return Task.Run(() => AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
        {
            await using var output = File.Create(temporary);
            await write(output, cancellation);
        }, sources, overwrite: true, token), token);
    }

    /// <summary>
    /// A call made while another operation runs is dropped. Each outcome sets the status text, and
    /// the final Refresh re-enables the controls after _busy is cleared.
    /// </summary>
    private async Task Perform(Func<Task> action)
    {
        if (_busy) return;
        _busy = true; UpdateOperationControls();
        try { await action(); StatusLabel.Text = "Ready"; }
        catch (OperationCanceledException) { StatusLabel.Text = "Operation cancelled."; }
        catch (Exception ex) { StatusLabel.Text = ex.Message; }
        finally { _busy = false; Refresh(); }
    }
}
