/*
 * Code-behind for a window that shows the trading journal observed for a chosen account. A
 * one-second timer drives Refresh. Refresh rebuilds the account picker only when the account list
 * changes, and it renders the ledger snapshot only while the broker journal tab is selected.
 * Observe and Export both run through Perform, which lets one action run at a time and reports the
 * outcome in the status label. Every file written here goes through PublishTradingFileAsync.
 * Closing is held back until any open strategy observation window has been stopped.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Text.Json;

namespace DorneRa.Desktop;

public partial class TradingWindow : Window
{
    /// <summary>
    /// Cancelled when the window closes; its token is passed to ObserveAsync and to exports, so
    /// work still running is told to stop.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private readonly TradingObservationService? _service;
    private readonly Func<OrderRiskContext?>? _captureAccount;
    private readonly IReadOnlyList<string> _relatedSources = [];
    /// <summary>
    /// The account names joined with '|', e.g. ["A","B"] gives "A|B". It starts empty, so an empty
    /// account list never triggers a rebuild.
    /// </summary>
    private string _accountsSignature = "";
    /// <summary>
    /// Set only while Perform runs an action; it disables the operation controls and makes further
    /// Perform calls return at once.
    /// </summary>
    private bool _busy;
    private Func<StrategyObservationWindow>? _createObservation;
    private Func<Task>? _openOrderDesk;
    private Func<ObservedOrder, string, Task>? _openObservedEntry;
    private StrategyObservationWindow? _observation;
    /// <summary>
    /// _closeStarted stops a second cleanup from starting while the first is still running;
    /// _closeReady lets the final Close through without being cancelled.
    /// </summary>
    private bool _closeReady;
    private bool _closeStarted;
    public AutoTradeLegacySignalProjection.DashboardObservation? DashboardObservation => _observation?.DashboardObservation;
    public AutoTradeLegacySignalProjection.DashboardCapacity? DashboardCapacity => _observation?.DashboardCapacity;

    public TradingWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        Closed += (_, _) => LegacyHistory.Stop();
        SourceTabs.SelectionChanged += (_, e) =>
        {
            // Selections in the lists inside the tabs bubble up here too; only the tabs' own count.
            if (e.Source == SourceTabs && SourceTabs.SelectedItem == BrokerJournalTab) Refresh();
        };
    }

    public void ConfigureLegacyTradeHistory(string? root)
    {
        LegacyHistory.Configure(root);
        // Refreshes the history each time the window opens, so the configured root is loaded once
        // the window is shown.
        Opened += async (_, _) => await LegacyHistory.RefreshAsync();
    }

    public async Task ShowLegacyTradeHistoryAsync(Guid copyId)
    {
        // Switches to the legacy trades tab first, so the refreshed history for this copy is the
        // one the user sees.
        SourceTabs.SelectedItem = LegacyTradesTab;
        await LegacyHistory.RefreshAsync(copyId);
    }

    /// <summary>
    /// Chains to the parameterless constructor, so components and localization are set up before
    /// any control is touched.
    /// </summary>
    public TradingWindow(
        TradingObservationService service,
        Func<StrategyObservationWindow>? observation = null,
        Func<OrderRiskContext?>? captureAccount = null,
        IReadOnlyList<string>? relatedSources = null,
        Func<Task>? openOrderDesk = null,
        Func<ObservedOrder, string, Task>? openObservedEntry = null,
        Func<string, DorneRa.Desktop.ViewModels.DeskPriceFormat>? priceFormat = null) : this()
    {
        Details.PriceFormat = priceFormat;
        _openOrderDesk = openOrderDesk;
        _openObservedEntry = openObservedEntry;
        OrderTicketButton.IsEnabled = openOrderDesk is not null;
        // The task can be discarded because OpenObservedEntryAsync catches every exception and
        // shows it in the status label.
        Details.SetEntryTicketOpener(openObservedEntry is null ? null : (order, connection) => _ = OpenObservedEntryAsync(order, connection));
        _service = service;
        _captureAccount = captureAccount;
        // Copies the caller's list, so later changes to it do not alter the export sources.
        _relatedSources = [.. relatedSources ?? []];
        Details.AccountingExportPublisher = PublishTradingFileAsync;
        _createObservation = observation;
        ObservationButton.IsEnabled = observation is not null;
        var timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_, _) => Refresh());
        timer.Start();
        Closed += (_, _) =>
        {
            timer.Stop();
            _lifetime.Cancel();
        };
        Closing += async (_, e) =>
        {
            // A user's Close is cancelled synchronously, before the first await; setting e.Cancel
            // after an await would come too late to stop the window closing.
            if (_closeReady || _observation is null) return;
            e.Cancel = true;
            if (_closeStarted) return;
            _closeStarted = true;
            try
            {
                await StopObservationAsync();
                _closeReady = true;
                // Closes again once the observation window is stopped; _closeReady now lets this
                // Close pass the check above.
                Close();
            }
            catch (Exception exception)
            {
                // Clears the flag after a failed stop, so the window stays open and a later close
                // attempt can retry the cleanup.
                _closeStarted = false;
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Trade_CS_Observation_cleanup_6a6778") + exception.Message, "Trade_");
            }
        };
        Refresh();
    }

    public TradeAccountingReport? CaptureAccountingReport(TradingLedgerSnapshot? snapshot = null) =>
        _service is null ? null : Details.CaptureAccountingReport(snapshot ?? _service.Snapshot);

    /// <summary>
    /// An async void handler has no caller to receive an exception, so failures are caught here and
    /// shown in the status label.
    /// </summary>
    private async void OpenOrderTicket(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (_openOrderDesk is not null)
                await _openOrderDesk();
        }
        catch (Exception exception)
        {
            StatusLabel.Text = exception.Message;
        }
    }

    private async Task OpenObservedEntryAsync(ObservedOrder order, string connection)
    {
        try
        {
            if (_openObservedEntry is not null)
                await _openObservedEntry(order, connection);
        }
        catch (Exception exception)
        {
            StatusLabel.Text = exception.Message;
        }
    }
    /// <summary>
    /// Returns a completed task when no observation window is open, so callers can always await it.
    /// </summary>
    public Task StopObservationAsync() =>
        _observation?.StopAndCloseAsync() ?? Task.CompletedTask;

    private void OpenObservation(object? sender, RoutedEventArgs e)
    {
        if (_createObservation is null) return;
        // Only one observation window exists at a time; asking again brings the existing one to
        // the front.
        if (_observation is not null)
        {
            _observation.Activate();
            return;
        }
        _observation = _createObservation();
        // Clears the field when the window closes, so the next request creates a new window and
        // closing this window no longer waits for it.
        _observation.Closed += (_, _) => _observation = null;
        _observation.Show(this);
    }

    public void ShowObservationWindow() => OpenObservation(this, new RoutedEventArgs());

    private void Refresh()
    {
        if (_service is null)
        {
            UpdateOperationControls();
            return;
        }
        var accounts = _service.Accounts;
        var accountsSignature = string.Join('|', accounts);
        if (accountsSignature != _accountsSignature)
        {
            var selected = AccountInput.SelectedItem as string;
            _accountsSignature = accountsSignature;
            AccountInput.ItemsSource = accounts;
            // Keeps the previous selection if that account is still listed, falls back to the
            // first account, and leaves the selection null when the list is empty.
            AccountInput.SelectedItem = accounts.FirstOrDefault(item => item == selected) ?? accounts.FirstOrDefault();
        }
        UpdateOperationControls();
        // Skips rendering while another tab is shown; switching back to the journal tab triggers
        // an immediate Refresh from the constructor's handler.
        if (!ReferenceEquals(SourceTabs.SelectedItem, BrokerJournalTab))
            return;

        var snapshot = _service.Snapshot;
        ConnectionLabel.Text = snapshot.Connection;
        Details.Render(snapshot);
        // Without a captured account context, the dashboard uses the service snapshot as its
        // ledger and gets no portfolio journals.
        var account = _captureAccount?.Invoke();
        Details.UpdateAccountDashboard(
            AccountDashboardSource.LiveObservation,
            account?.NowUtc ?? DateTimeOffset.UtcNow,
            "Live trading journal",
            account?.Ledger ?? snapshot,
            account is null ? [] : [new RecordedPortfolioSnapshot("Live portfolio journal", account.Portfolio)],
            account?.Session,
            _observation?.DashboardObservation);
        Loc.BindExpression(ReconciliationLabel, TextBlock.TextProperty, () => _service.AutomaticReconciliationEnabled ? Loc.Text("Trade_CS_Automatic_matching_is_enabled_for_sent_intenti_b8d44d") : Loc.Text("Trade_CS_Automatic_intention_matching_is_not_configured_8b7933"), "Trade_");
        if (_service.LastError is { } failure) StatusLabel.Text = failure.Message;
    }

    private void UpdateOperationControls()
    {
        AccountInput.IsEnabled = !_busy;
        // Observing needs a selected account, so the button stays disabled until a string item is
        // selected.
        RefreshButton.IsEnabled = !_busy && _service is not null && AccountInput.SelectedItem is string;
        ExportLedgerButton.IsEnabled = !_busy && _service is not null;
    }

    private async void Observe(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        if (_service is null || AccountInput.SelectedItem is not string account)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_connected_account_first_a39677"));

        await _service.ObserveAsync(account, _lifetime.Token);
    });

    private async void Export(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        if (_service is null) return;
        var snapshot = _service.Snapshot;
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Loc.Text("Trade_CS_Export_observed_trading_ledger_bc10fa"),
            SuggestedFileName = "dornera-trading-ledger.json",
            DefaultExtension = "json"
        });
        if (file is null) return;
        // Exports need a real local path; a storage item without one is rejected.
        var destination = file.TryGetLocalPath()
                          ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8"));
        if (!Path.GetExtension(destination).Equals(".json", StringComparison.OrdinalIgnoreCase))
            throw new IOException(Loc.Text("Trade_CS_Choose_a_json_destination_3d2cc8"));
        // Writes the snapshot taken before the picker opened, wrapped with a schema number and the
        // app version.
        await PublishTradingFileAsync(destination, async (stream, cancellation) => await JsonSerializer.SerializeAsync(stream, new
        {
            schema = 1,
            appVersion = BuildIdentity.Version,
            ledger = snapshot
        }, new JsonSerializerOptions { WriteIndented = true }, cancellation), _lifetime.Token);
    });

    private Task PublishTradingFileAsync(string path, Func<Stream, CancellationToken, Task> write, CancellationToken token)
    {
        // A SQLite-backed store adds its database file ahead of the related sources passed to
        // AtomicFileExport.
        var sources = _service?.Store is SqliteTradingStore store
            ? (string[])[store.FilePath, .. _relatedSources]
            : [.. _relatedSources];
        // Runs the export off the UI thread. The write callback fills a temporary file, which
        // AtomicFileExport then publishes to the path.
        return Task.Run(() => AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
        {
            await using var output = File.Create(temporary);
            await write(output, cancellation);
        }, sources, true, token), token);
    }

    private async Task Perform(Func<Task> action)
    {
        // A second action started while one runs is dropped, not queued.
        if (_busy)
            return;

        _busy = true;
        UpdateOperationControls();
        try
        {
            await action();
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Ready_20c7c5");
        }
        catch (OperationCanceledException)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Operation_cancelled_05f945");
        }
        catch (Exception exception)
        {
            StatusLabel.Text = exception.Message;
        }
        finally
        {
            _busy = false;
            // Always refreshes, so the controls disabled above are re-enabled even after a failure
            // or a cancellation.
            Refresh();
        }
    }
}
