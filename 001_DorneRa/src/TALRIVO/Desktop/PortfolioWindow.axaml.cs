/*
 * Code-behind for a window that shows a broker portfolio. A one-second dispatcher timer and tab
 * switches drive RenderAsync, which refreshes the account list, connection label, journal and
 * details view from the portfolio service. Button handlers go through PerformAsync, which runs one
 * action at a time, shows failures in the status label and re-renders afterwards. The _ready flag
 * is set on Opened and cleared on Closed, and the shared _lifetime token cancels pending service
 * and store calls once the window closes. With the parameterless constructor the services stay
 * null, so rendering and actions either do nothing or report an error.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Text.Json;

namespace TALRIVO.Desktop;

public partial class PortfolioWindow : Window
{
    private readonly PortfolioService? _service;
    private readonly IQuoteWorkspaceService? _workspace;
    private readonly CancellationTokenSource _lifetime = new();
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// Guards PerformAsync so a second click while an action is still awaiting is ignored rather
    /// than queued.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Prevents overlapping renders, since the timer can tick again while a journal read is still
    /// awaited.
    /// </summary>
    private bool _refreshing;
    private bool _ready;
    /// <summary>
    /// Last account list bound to the combo box, kept so ItemsSource is replaced only when the list
    /// really changes.
    /// </summary>
    private string[] _accounts = [];

    public PortfolioWindow()
    {
        InitializeComponent();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += async (_, _) => await RenderAsync();
        Opened += async (_, _) =>
        {
            _ready = true;
            _timer.Start();
            await RenderAsync();
        };
        // Renders as soon as the user returns to the broker tab instead of waiting up to a second
        // for the next tick.
        SourceTabs.SelectionChanged += async (_, _) =>
        {
            if (ReferenceEquals(SourceTabs.SelectedItem, BrokerPortfolioTab))
                await RenderAsync();
        };
        // _ready is cleared first, so a render that resumes after its awaited journal read skips
        // updating the closed window.
        Closed += (_, _) =>
        {
            _ready = false;
            LegacyHistory.Stop();
            _timer.Stop();
            _lifetime.Cancel();
        };
    }

    public void ConfigureLegacyAccountHistory(string root)
    {
        LegacyHistory.Configure(root);
        // Refreshes the legacy history whenever the window is opened.
        async void refresh(object? _, EventArgs __) =>
            await LegacyHistory.RefreshAsync();
        Opened += refresh;
    }

    public async Task ShowLegacyAccountHistoryAsync(Guid copyId)
    {
        // Leaving the broker tab also makes RenderAsync return early, so the broker view stops
        // refreshing while legacy history is shown.
        SourceTabs.SelectedItem = LegacyAccountsTab;
        await LegacyHistory.RefreshAsync(copyId);
    }

    public PortfolioWindow(
        PortfolioService service,
        IQuoteWorkspaceService workspace)
        : this()
    {
        _service = service;
        _workspace = workspace;
        // The equity history request is wired only here, because it needs the service.
        Details.EquityHistoryRequested += OpenEquityHistory;
    }

    private async void OpenEquityHistory(
        object? sender,
        EventArgs e) =>
        await PerformAsync(async () =>
        {
            // Equity history needs a store that can capture and read the full archive.
            if (_service?.Store is not IPortfolioArchiveSource source)
                throw new InvalidOperationException(
                    "Full portfolio archive reading is unavailable.");
            var snapshot = _service.Snapshot;
            // Rechecks the same conditions that enable the button in RenderAsync, because the
            // snapshot may have changed since the last render.
            if (snapshot.Account.Length == 0 ||
                snapshot.State == PortfolioState.Empty)
            {
                throw new InvalidOperationException(
                    "Select a valid recorded account first.");
            }
            // The account and connection come from the snapshot taken before this await, so the
            // title and build use one consistent selection.
            ReplayArchiveDescriptor archive = await source
                .CaptureArchiveAsync(_lifetime.Token);
            string sourceId = archive.SourceRecordingId ??
                throw new InvalidDataException(
                    "Portfolio recording identity is missing.");
            // The build is passed as a delegate taking a cancellation token, so the new window
            // decides when to run it and can cancel it.
            new PortfolioEquityWindow(
                $"{snapshot.Account} · {snapshot.Connection} · captured through {archive.EndUtc:u}",
                cancellation => PortfolioEquityHistory.BuildAsync(
                    source.ArchiveReader,
                    archive,
                    archive.EventCount,
                    sourceId,
                    snapshot.Account,
                    snapshot.Connection,
                    new PortfolioEquityConfiguration(),
                    BuildIdentity.Version,
                    cancellation)).Show(this);
        });

    private async void LoadAccount(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await PerformAsync(async () =>
        {
            // A null or missing selection, for example after the account list dropped the chosen
            // account, is reported instead of sent to the service.
            if (_service is null || AccountInput.SelectedItem is not string account)
                throw new InvalidOperationException("Choose an available account.");

            await _service.SelectAsync(account, _lifetime.Token);
        });

    private async void Reconcile(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await PerformAsync(async () =>
        {
            if (_service is not null)
                await _service.RefreshAsync(_lifetime.Token);
        });

    private async Task RenderAsync()
    {
        if (!_ready || _refreshing || _service is null ||
            !ReferenceEquals(SourceTabs.SelectedItem, BrokerPortfolioTab))
        {
            return;
        }

        _refreshing = true;
        try
        {
            // Example: with [A, B] bound and B selected, a new list [B] keeps B, [C] auto-selects
            // C as the only entry, and [C, D] clears the selection.
            string[] accounts = _service.Accounts.ToArray();
            if (!_accounts.SequenceEqual(accounts))
            {
                string? selection = AccountInput.SelectedItem as string;
                _accounts = accounts;
                AccountInput.ItemsSource = accounts;
                AccountInput.SelectedItem = accounts.Contains(selection)
                    ? selection
                    : accounts.Length == 1 ? accounts[0] : null;
            }

            PortfolioSnapshot snapshot = _service.Snapshot;
            ConnectionLabel.Text = snapshot.Connection + " · environment: " + snapshot.Environment;
            // Reads at most 500 journal entries for the current account.
            IReadOnlyList<PortfolioJournalEntry> journal = await _service.Store
                .ReadJournalAsync(snapshot.Account, 500, _lifetime.Token);
            // The window may have closed during the read; rendering into it then is skipped.
            if (!_ready)
            {
                return;
            }
            Details.Render(
                snapshot,
                _workspace?.GetRuntimeSnapshot() ?? Array.Empty<InstrumentRuntimeState>(),
                DateTimeOffset.UtcNow,
                journal);
            // Enabled only under the same conditions OpenEquityHistory checks before it runs.
            Details.EnableEquityHistory(_service.Store is
                    IPortfolioArchiveSource &&
                snapshot.Account.Length > 0 &&
                snapshot.State != PortfolioState.Empty);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Timer-driven failures appear in the status label instead of escaping the async void
            // tick handler.
            StatusLabel.Text = exception.Message;
        }
        finally
        {
            _refreshing = false;
        }
    }

    private async void ExportSnapshot(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        await PerformAsync(async () =>
        {
            if (_service is null)
                return;
            // Take one immutable portfolio/runtime projection before the file
            // dialog.  Awaiting a picker can outlive a brokerage transaction;
            // marking or serializing afterwards would mix instants.
            byte[] snapshotJson = CaptureSnapshot();
            var file = await StorageProvider.SaveFilePickerAsync(new()
            {
                Title = "Export portfolio snapshot",
                SuggestedFileName = "dornera-portfolio.json",
                DefaultExtension = "json"
            });
            if (file is null)
                return;
            // Non-local storage items have no local path and are rejected with a message.
            await PublishSnapshotAsync(
                file.TryGetLocalPath() ?? throw new IOException(
                    "Choose a local export destination."),
                snapshotJson,
                _lifetime.Token);
            StatusLabel.Text = "Portfolio snapshot exported with its state, currencies and source timestamps.";
        });

    private byte[] CaptureSnapshot()
    {
        PortfolioSnapshot snapshot = _service?.Snapshot
            ?? throw new InvalidOperationException("Portfolio service is unavailable.");
        // One timestamp is used for capture, market reference and estimates, so every time field
        // in the export agrees.
        DateTimeOffset markedAt = DateTimeOffset.UtcNow;
        // Live market data is used for estimates only while connected; otherwise every position is
        // estimated with an empty market list.
        IReadOnlyList<InstrumentRuntimeState> market = snapshot.State == PortfolioState.Connected
            ? _workspace?.GetRuntimeSnapshot()
                ?? Array.Empty<InstrumentRuntimeState>()
            : Array.Empty<InstrumentRuntimeState>();
        PositionEstimate[] estimates = snapshot.Positions.Select(position =>
                PortfolioProjection.Estimate(
                    position,
                    market,
                    markedAt))
            .ToArray();
        // Serialized as an anonymous object, so property names in the JSON follow these member
        // names exactly.
        return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(new
        {
            schemaVersion = 2,
            capturedAt = markedAt,
            snapshot,
            marketReferenceAt = markedAt,
            positionEstimates = estimates,
            estimatedAt = markedAt,
            brokerAccountPnlStatus = PortfolioProjection.BrokerPnlStatus(
                snapshot,
                snapshot.AccountPnl,
                markedAt),
            positionValuationSources = snapshot.Positions.Select(position => new
            {
                position.Instrument.ConId,
                marketValueSource = PortfolioProjection.BrokerPnlStatus(
                    snapshot,
                    snapshot.PositionPnls.FirstOrDefault(pnl => pnl.ConId == position.Instrument.ConId),
                    markedAt)
            }).ToArray(),
            missingExecutedCurrencyReason =
                "Currency and valuation/reset timestamps are not supplied by the IB pnl/pnlSingle callbacks."
        }, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// When the store is the SQLite store, its database file path is passed along as an extra path;
    /// other stores pass an empty list.
    /// </summary>
    private Task PublishSnapshotAsync(
        string path,
        byte[] json,
        CancellationToken cancellationToken) =>
        SnapshotFileExport.PublishAsync(
            path,
            ".json",
            (output, cancellation) =>
                output.WriteAsync(json, cancellation).AsTask(),
            _service?.Store is SqlitePortfolioStore diagnostics
                ? [diagnostics.FilePath]
                : [],
            cancellationToken: cancellationToken);

    private async Task PerformAsync(Func<Task> action)
    {
        // Re-entry is dropped silently, not reported, so repeated clicks cause no status message.
        if (_busy)
            return;

        _busy = true;
        try
        {
            await action();
            // Re-renders after success so the view reflects the action, though the render is
            // skipped if a timer render is already in progress.
            await RenderAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Action failures, including validation exceptions thrown by the handlers, surface
            // here as the status text; cancellation stays silent.
            StatusLabel.Text = exception.Message;
        }
        finally
        {
            _busy = false;
        }
    }
}
