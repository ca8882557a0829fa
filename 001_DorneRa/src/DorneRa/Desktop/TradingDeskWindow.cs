/*
 * Shows a trading desk window that lists market scan opportunities and, on two of its tabs,
 * account positions, orders and ledger results. When the window opens, its saved presentation is
 * loaded, the scan is reconfigured if its settings differ, and the filters, size and tab are
 * restored before a 500 ms timer starts. Each timer tick calls Refresh, which renders the current
 * scan snapshot and, only while the positions or strategies tab is selected, the account data.
 * Closing is held back until the presentation has been saved. Rendering changes the bound row
 * collection in place rather than replacing it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorneRa.Desktop;

public partial class TradingDeskWindow : Window
{
    private readonly MarketOpportunityService? _scan;
    private readonly ITradingDeskStore? _store;
    private readonly Func<BrokerSessionSnapshot?> _session;
    private readonly Func<OrderRiskContext?>? _account;
    private readonly Action<string>? _openInstrument;
    private readonly Func<string, OrderDirection, bool>? _fillTicket;
    private readonly Action? _management;
    private readonly DispatcherTimer _timer;
    private TradingDeskPresentation _presentation = new();
    private MarketOpportunitySnapshot _snapshot = MarketOpportunitySnapshot.Empty;
    /// <summary>
    /// _canSave turns false when loading fails, so closing will not write the default presentation
    /// over stored settings. _rendering is raised while controls are set from code.
    /// </summary>
    private bool _rendering, _ready, _closing, _closeReady, _canSave = true;
    /// <summary>
    /// Instrument key of the selected row, used to restore the selection after each render. A null
    /// or missing key selects nothing.
    /// </summary>
    private string? _selectedKey;
    private string _choices = "";
    /// <summary>
    /// Bound to OpportunityList once and updated in place by RenderSnapshot.
    /// </summary>
    private readonly ObservableCollection<Row> _rows = [];

    public TradingDeskWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        MarketFilter.ItemsSource = new[] { "Active market", "All markets", "EUR", "USD" };
        MarketFilter.SelectedIndex = 0;
        StateFilter.ItemsSource = new[] { "All stocks", "Preselected", "Awaiting setup", "Signals", "Excluded" };
        StateFilter.SelectedIndex = 0;
        OpportunityList.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<Row>((row, _) => row is null ? null : BuildRow(row));
        OpportunityList.ItemsSource = _rows;
        // Created here but only started at the end of the Opened handler, and stopped when the
        // window closes.
        _timer = new(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, (_, _) => Refresh());
        Opened += async (_, _) =>
        {
            if (_store is not null)
            {
                try
                {
                    _presentation = await _store.LoadAsync();
                    // Pushes the stored scan settings to the service only when they differ from
                    // the settings it is already using.
                    if (_scan is not null && _scan.Snapshot.Settings != _presentation.Scan) await _scan.ConfigureAsync(_presentation.Scan);
                }
                catch (Exception error)
                {
                    // After a failed load, _presentation keeps its defaults, and the disabled
                    // saving keeps those defaults from being stored on close.
                    _canSave = false;
                    Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => global::DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Saved_desk_settings_could_not_be_loaded_d4c973") + error.Message);
                }
            }
            _rendering = true;
            // Maps the stored names "Waiting" and "Setups (no trigger)" to "Awaiting setup",
            // "Ready" to "Signals" and "Blocked" to "Excluded". Any other value is passed through
            // unchanged.
            StateFilter.SelectedItem = _presentation.Filter switch
            {
                "Waiting" or "Setups (no trigger)" => "Awaiting setup",
                "Ready" => "Signals",
                "Blocked" => "Excluded",
                _ => _presentation.Filter
            };
            MarketFilter.SelectedItem = _presentation.MarketFilter;
            Width = _presentation.WindowWidth; Height = _presentation.WindowHeight;
            // Any view name other than the three listed selects the first tab.
            DeskTabs.SelectedIndex = _presentation.SelectedView switch { "FCE / YM" => 1, "Positions & orders" => 2, "Strategies & results" => 3, _ => 0 };
            // _ready is set only now, so timer ticks or Refresh calls made before the saved state
            // is applied return without doing anything.
            _rendering = false; _ready = true; BuildHeader(); Refresh(); _timer.Start();
        };
        Closing += async (_, args) =>
        {
            // A second Close() after a successful save gets through here because _closeReady is
            // set. Without a store, or with saving disabled, the window closes straight away.
            if (_closeReady || _store is null || !_canSave) return;
            // _closing stops a second close request from starting a parallel save while the first
            // is still awaited.
            args.Cancel = true; if (_closing) return; _closing = true;
            try { await _store.SaveAsync(CapturePresentation()); _closeReady = true; Close(); }
            catch (Exception error) { _closing = false; Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => global::DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Could_not_save_desk_settings_ca9a9f") + error.Message); }
        };
        Closed += (_, _) => _timer.Stop();
    }

    public TradingDeskWindow(MarketOpportunityService scan, ITradingDeskStore store, Func<BrokerSessionSnapshot?> session, Func<OrderRiskContext?>? account = null, Action<string>? openInstrument = null, Func<string, OrderDirection, bool>? fillTicket = null, Action? management = null) : this()
    { _scan = scan; _store = store; _session = session; _account = account; _openInstrument = openInstrument; _fillTicket = fillTicket; _management = management; }

    public void RenderSnapshot(MarketOpportunitySnapshot snapshot)
    {
        _snapshot = snapshot;
        _rendering = true;
        try
        {
            if (TableHeader.Children.Count == 0) BuildHeader();
            BindChoices(snapshot);
            // Each opportunity needs an instrument state with the same stable key, because First
            // finds no default. Rows are then kept if they pass the market filter, a
            // case-insensitive symbol substring match on the search text, and the state filter.
            var rows = snapshot.Opportunities.Select(opportunity => new Row(opportunity, snapshot.Instruments.First(state => state.Instrument.StableKey == opportunity.InstrumentKey)))
                .Where(row => MatchesMarket(row, snapshot) && (SearchInput.Text is not { Length: > 0 } text || row.Opportunity.Symbol.Contains(text, StringComparison.OrdinalIgnoreCase)) && StateFilter.SelectedItem as string is var state && (state switch
                {
                    "Preselected" => row.Opportunity.Preselected,
                    "Awaiting setup" => row.Opportunity.State == MarketOpportunityState.Blocked,
                    "Signals" => row.Opportunity.State == MarketOpportunityState.Ready,
                    "Excluded" => row.Opportunity.State == MarketOpportunityState.Missing || row.Opportunity.State == MarketOpportunityState.RequiresRepair,
                    _ => true
                })).ToArray();
            var ordered = Sort(rows).ToArray();
            // Brings _rows into the sorted order without clearing it. For example, with [A,B,C]
            // and ordered [B,A], B is found at position 1 and moved to 0, giving [B,A,C]. A then
            // matches and is replaced, and the loop below trims C.
            for (var index = 0; index < ordered.Length; index++)
            {
                var next = ordered[index];
                if (index >= _rows.Count) _rows.Add(next);
                else if (_rows[index].Opportunity.InstrumentKey == next.Opportunity.InstrumentKey) _rows[index] = next;
                else if (_rows.Select((row, position) => (row, position)).FirstOrDefault(pair => pair.position > index && pair.row.Opportunity.InstrumentKey == next.Opportunity.InstrumentKey) is var existing && existing.row is not null) { _rows.Move(existing.position, index); _rows[index] = next; }
                else _rows.Insert(index, next);
            }
            while (_rows.Count > ordered.Length) _rows.RemoveAt(_rows.Count - 1);
            // Comes out null when the previously selected instrument was filtered out.
            OpportunityList.SelectedItem = ordered.FirstOrDefault(row => row.Opportunity.InstrumentKey == _selectedKey);
            // Arguments in order: shown count, total opportunities, closed sessions, unknown
            // sessions, then Ready and Blocked counts among the shown rows only.
            Loc.Bind(CountLabel, TextBlock.TextProperty, "Trade_CS_0_1_stocks_2_closed_3_calendars_unavailable_4__ea4828", ordered.Length, snapshot.Opportunities.Count, snapshot.Opportunities.Count(r => r.SessionState == MarketSessionState.Closed), snapshot.Opportunities.Count(r => r.SessionState == MarketSessionState.Unknown), ordered.Count(r => r.Opportunity.State == MarketOpportunityState.Ready), ordered.Count(r => r.Opportunity.State == MarketOpportunityState.Blocked));
            EmptyLabel.IsVisible = ordered.Length == 0;
            Loc.BindExpression(MarketLabel, TextBlock.TextProperty, () => Loc.Text("Trade_CS_Regime_859297") + snapshot.Market);
            Loc.BindExpression(TrendLabel, TextBlock.TextProperty, () => Loc.Text("Trade_CS_Trend_672fab") + TradingLocalization.Display(snapshot.Trend));
            Loc.BindExpression(NotificationLabel, TextBlock.TextProperty, () => snapshot.LastNotification.Length <= 0 ? "" : Loc.Text("Trade_CS_Last_signal_938486") + TradingLocalization.Display(snapshot.LastNotification) + Loc.Format("Trade_CS_0_transitions_10cb9e", snapshot.ReadyTransitions));
            NotificationLabel.Foreground = Quiet;
            // Skipped when saving is disabled, so the load or save error message stays visible
            // instead of being overwritten every tick.
            if (_canSave) Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => (snapshot.Connected ? Loc.Text("Trade_CS_Live_df2299") : Loc.Text("Trade_CS_Disconnected_49aa6c")) + (snapshot.Blockers.Count > 0 ? string.Join(" · ", snapshot.Blockers.Select(b => TradingLocalization.Display(b.Message))) : TradingLocalization.Display(snapshot.Message)));
            var session = _session?.Invoke();
            Loc.BindExpression(AccountLabel, TextBlock.TextProperty, () => session is null ? Loc.Text("Trade_CS_Market_observation_bd9dad") : BrokerAccountAccess.Label(session.AccountKind));
            // Paper accounts get one badge colour. Live accounts and a missing session get the
            // other.
            AccountBadge.Background = Brush.Parse(session?.AccountKind == BrokerAccountKind.Paper ? "#48351D" : "#1B3445");
            Loc.BindExpression(AuthorityLabel, TextBlock.TextProperty, () => Loc.Text("Trade_CS_Automatic_entries_off_market_scan_63717a"));
            RenderFutures(snapshot); RenderSelected();
        }
        finally { _rendering = false; }
    }

    private void Refresh()
    {
        // Does nothing until Opened has finished restoring state, or while the window is hidden.
        if (!_ready || !IsVisible) return;
        if (_scan is not null) RenderSnapshot(_scan.Snapshot);
        // Account data is queried only for the positions and strategies tabs, so other tabs add no
        // broker reads per tick.
        if (_account is not null && DeskTabs.SelectedItem is TabItem tab && (ReferenceEquals(tab, PositionsTab) || ReferenceEquals(tab, StrategiesTab)))
        {
            var risk = _account();
            // With no risk context, the position and order lists keep their last contents.
            if (risk is null) return;
            if (ReferenceEquals(tab, StrategiesTab)) Results.SetLedger(risk.Ledger);
            Loc.Bind(AccountObservationLabel, TextBlock.TextProperty, "Trade_CS_Account_observation_0_orders_1_Missing_or_stal_864184", risk.Portfolio.State, risk.Ledger.State);
            // Positions with zero quantity are left out. Each line is built through a delegate
            // rather than a fixed string.
            PositionList.ItemsSource = risk.Portfolio.Positions.Where(p => p.Quantity != 0).Select(p => new TradingDisplayText(() => Loc.Format("Trade_List_0_1_2_average_3_d1ebadf0", p.Instrument.DisplaySymbol, Number(p.Quantity), p.Instrument.Currency, Number(p.AverageCost)))).ToArray();
            OrderList.ItemsSource = risk.Ledger.Orders.Select(o => new TradingDisplayText(() => Loc.Format("Trade_List_0_1_2_quantity_3_fills_4_5_6d608f96", o.Order.Instrument.DisplaySymbol, o.Order.Side, o.Order.OrderType, Number(o.Order.Quantity), Number(o.ExecutionQuantity), o.LastStatus?.Status ?? Loc.Text("Trade_List_unverified_73eceb1a")))).ToArray();
        }
    }
}
