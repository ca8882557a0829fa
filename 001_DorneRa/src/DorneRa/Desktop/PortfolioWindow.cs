/*
 * Shows the broker portfolio for one account and keeps it current. A one-second timer, the Opened
 * event and switching to the broker tab all call RenderAsync, which syncs the account list, the
 * connection label and the details pane from the service snapshot and up to 500 journal entries.
 * Button handlers run through PerformAsync, which drops re-entrant clicks, shows any error in the
 * status label and re-renders after success. Closing the window stops the timer and the legacy
 * history control and cancels the shared lifetime token, so pending service and store calls end
 * quietly.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.Styling;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.IO;
using System.Text.Json;

namespace DorneRa.Desktop;
public partial class PortfolioWindow : Window
{
    /// <summary>
    /// Null when the parameterless constructor is used alone; RenderAsync then does nothing and the
    /// action handlers return early or throw a message into the status label.
    /// </summary>
    private readonly PortfolioService? _service;
    private readonly IQuoteWorkspaceService? _workspace;
    /// <summary>
    /// Cancelled on Closed; its token goes to every service and store call, and the
    /// OperationCanceledException this raises is swallowed in RenderAsync and PerformAsync.
    /// </summary>
    private readonly CancellationTokenSource _lifetime=new();
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// The account list last pushed to the combo box, compared by sequence so ItemsSource is only
    /// replaced when the list really changes and the user's choice survives the timer ticks.
    /// </summary>
    private string[] _accounts=Array.Empty<string>();
    /// <summary>
    /// _busy blocks overlapping actions, _refreshing blocks overlapping renders while one awaits
    /// the journal, and _ready is true only between Opened and Closed.
    /// </summary>
    private bool _busy,_refreshing,_ready;
    public PortfolioWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        _timer=new(){Interval=TimeSpan.FromSeconds(1)};
        // If a render is still awaiting the store when the next tick fires, that tick returns at
        // once through the _refreshing guard.
        _timer.Tick+=async(_,_)=>await RenderAsync();
        Opened+=async(_,_)=>
        {
            _ready=true;
            _timer.Start();
            await RenderAsync();
        };
        SourceTabs.SelectionChanged+=async(_,_)=>
        {
            if(SourceTabs.SelectedItem==BrokerPortfolioTab)
                await RenderAsync();
        };
        Closed+=(_,_)=>
        {
            // Cleared first so a render that resumes after its journal await draws nothing into
            // the closed window.
            _ready=false;
            LegacyHistory.Stop();
            _timer.Stop();
            _lifetime.Cancel();
        };
    }
    public void ConfigureLegacyAccountHistory(string root)
    {
        LegacyHistory.Configure(root);
        // The refresh is hooked to Opened, so it only runs if this is called before the window
        // opens.
        Opened+=async(_,_)=>await LegacyHistory.RefreshAsync();
    }
    public async Task ShowLegacyAccountHistoryAsync(Guid copyId)
    {
        // The SelectionChanged handler's render does nothing here because the selected tab is not
        // the broker tab.
        SourceTabs.SelectedItem=LegacyAccountsTab;
        await LegacyHistory.RefreshAsync(copyId);
    }
    public PortfolioWindow(PortfolioService service,IQuoteWorkspaceService? workspace):this()
    {
        _service=service;
        _workspace=workspace;
        Details.EquityHistoryRequested+=OpenEquityHistory;
    }
    private async void OpenEquityHistory(object? sender,EventArgs e)=>await PerformAsync(async()=>
    {
        // Archive reading needs a store that implements IPortfolioArchiveSource, the same
        // condition RenderAsync uses to enable the equity history button.
        if(_service?.Store is not IPortfolioArchiveSource source)throw new InvalidOperationException(Loc.Text("Trade_CS_Full_portfolio_archive_reading_is_unavailable_d45987"));
        PortfolioSnapshot snapshot=_service.Snapshot;
        if(snapshot.Account.Length==0||snapshot.State==PortfolioState.Empty)throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_valid_recorded_account_first_bbcad6"));
        ReplayArchiveDescriptor archive=await source.CaptureArchiveAsync(_lifetime.Token);
        string sourceId=archive.SourceRecordingId??throw new InvalidDataException(Loc.Text("Trade_CS_Portfolio_recording_identity_is_missing_c2d184"));
        // The equity window gets a delegate rather than a result, so the history is built inside
        // that window with the token it supplies.
        new PortfolioEquityWindow(Loc.Format("Trade_Readout_0_1_captured_through_2_u_8d0f94f3",snapshot.Account,snapshot.Connection,archive.EndUtc),
            token=>PortfolioEquityHistory.BuildAsync(source.ArchiveReader,archive,archive.EventCount,sourceId,
                snapshot.Account,snapshot.Connection,new(),BuildIdentity.Version,token))
            .Show(this);
    });
    private async void LoadAccount(object? sender,Avalonia.Interactivity.RoutedEventArgs e)=>await PerformAsync(async()=>
    {if(_service is null||AccountInput.SelectedItem is not string account)throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_an_available_account_6a6b39"));await _service.SelectAsync(account,_lifetime.Token);});
    private async void Reconcile(object? sender,Avalonia.Interactivity.RoutedEventArgs e)=>await PerformAsync(async()=>
    {if(_service is not null)await _service.RefreshAsync(_lifetime.Token);});
    private async Task RenderAsync()
    {
        if(!_ready||_refreshing||_service is null||SourceTabs.SelectedItem!=BrokerPortfolioTab)return;
        _refreshing=true;
        try
        {
            string[] accounts=_service.Accounts.ToArray();
            if(!_accounts.SequenceEqual(accounts))
            {
                string? current=AccountInput.SelectedItem as string;
                _accounts=accounts;
                AccountInput.ItemsSource=accounts;
                // Example: with "A" selected, a new list ["A","B"] keeps "A"; if the selection is
                // gone, ["B"] selects "B", while ["B","C"] leaves nothing selected.
                AccountInput.SelectedItem=accounts.Contains(current)?current:accounts.Length==1?accounts[0]:null;
            }
            PortfolioSnapshot snapshot=_service.Snapshot;
            Loc.Bind(ConnectionLabel,TextBlock.TextProperty,"Trade_CS_0_environment_1_ff4c88",snapshot.Connection,snapshot.Environment);
            // The window may have closed during the await, so the _ready check stops it from
            // rendering into a dead window.
            IReadOnlyList<PortfolioJournalEntry>journal=await _service.Store.ReadJournalAsync(snapshot.Account,500,_lifetime.Token);if(!_ready)return;Details.Render(snapshot,_workspace?.GetRuntimeSnapshot()??Array.Empty<InstrumentRuntimeState>(),DateTimeOffset.UtcNow,journal);
            Details.EnableEquityHistory(_service.Store is IPortfolioArchiveSource&&snapshot.Account.Length>0&&snapshot.State!=PortfolioState.Empty);
        }
        catch(OperationCanceledException){}
        catch(Exception exception){StatusLabel.Text=exception.Message;}
        finally{_refreshing=false;}
    }
    private async void ExportSnapshot(object? sender,Avalonia.Interactivity.RoutedEventArgs e)=>
        await PerformAsync(async()=>
        {
            // The JSON is built before the picker opens, so it reflects the moment of the click,
            // not the moment a file is chosen.
            if(_service is null)return;byte[]json=CaptureSnapshot();
            IStorageFile?file=await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions{Title=Loc.Text("Trade_CS_Export_portfolio_snapshot_b59a2a"),SuggestedFileName="dornera-portfolio.json",DefaultExtension="json"});
            if(file is null)return;
            // A picked file with no local path raises an IOException, and PerformAsync shows its
            // message.
            await PublishSnapshotAsync(file.TryGetLocalPath()??throw new IOException(Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8")),json,_lifetime.Token);
            Loc.Bind(StatusLabel,TextBlock.TextProperty,"Trade_CS_Portfolio_snapshot_exported_with_its_state_cur_f2a144");
        });
    private byte[] CaptureSnapshot()
    {
        PortfolioSnapshot snapshot=_service?.Snapshot??throw new InvalidOperationException(Loc.Text("Trade_CS_Portfolio_service_is_unavailable_e89eff"));
        DateTimeOffset markedAt=DateTimeOffset.UtcNow;
        // Market prices are only used while the snapshot is Ready; in any other state the
        // estimates are computed against an empty market.
        IReadOnlyList<InstrumentRuntimeState>market=snapshot.State==PortfolioState.Ready?_workspace?.GetRuntimeSnapshot()??Array.Empty<InstrumentRuntimeState>():Array.Empty<InstrumentRuntimeState>();
        // Every timestamp in the document uses the same markedAt, so estimates and P&L statuses
        // share one valuation moment.
        PositionEstimate[]estimates=snapshot.Positions.Select(position=>PortfolioProjection.Estimate(position,market,markedAt)).ToArray();
        return JsonSerializer.SerializeToUtf8Bytes(new
        {
            schemaVersion=2,
            captured=markedAt,
            portfolio=snapshot,
            projectionMarkedAt=markedAt,
            positions=estimates,
            valuationUpdated=markedAt,
            brokerPnlStatus=PortfolioProjection.BrokerPnlStatus(snapshot,snapshot.AccountPnl,markedAt),
            positionPnlStatus=snapshot.Positions.Select(position=>new
            {
                conId=position.Instrument.ConId,
                status=PortfolioProjection.BrokerPnlStatus(snapshot,snapshot.PositionPnls.FirstOrDefault(pnl=>pnl.ConId==position.Instrument.ConId),markedAt)
            }).ToArray(),
            recordNotice=Loc.Text("Trade_Readout_Currency_and_valuation_reset_timestamps_are_n_6d11c893")
        },new JsonSerializerOptions{WriteIndented=true});
    }
    private Task PublishSnapshotAsync(string path,byte[]json,CancellationToken token)
        =>SnapshotFileExport.PublishAsync(path,".json",
            async(output,cancellation)=>await output.WriteAsync(json,cancellation).AsTask(),
            _service?.Store is SqlitePortfolioStore store?[store.FilePath]:Array.Empty<string>(),
            token:token);
    /// <summary>
    /// A second click while an action runs is dropped silently; after success the view re-renders
    /// at once, unless a timer render is already in progress.
    /// </summary>
    private async Task PerformAsync(Func<Task>action)
    { if(_busy)return;_busy=true;try{await action();await RenderAsync();}catch(OperationCanceledException){}catch(Exception exception){StatusLabel.Text=exception.Message;}finally{_busy=false;} }
}
