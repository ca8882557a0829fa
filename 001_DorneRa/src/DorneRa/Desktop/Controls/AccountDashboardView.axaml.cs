/*
 * Shows a computed account dashboard for the latest ledger and portfolio observation, and
 * recalculates it off the UI thread when the input or the applied limits change. SetObservation
 * keeps only portfolio snapshots that match the ledger's account and connection and lets the user
 * pick one when several match. AdoptInput then turns that choice into an AccountDashboardInput.
 * Each change to the input or settings, and each detach, increments _revision and clears the shown
 * report; Schedule then starts CalculateLatestAsync, which discards stale builds and hands the
 * finished report to Render. Edited limits set _dirty and hold off recalculation until Apply
 * accepts them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data.Converters;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

public partial class AccountDashboardView : UserControl
{
    AccountDashboardInput? _input;
    /// <summary>
    /// Default limits, in the order Apply builds them: currency, maximum slots, stop-risk budget,
    /// fee, and maximum age in seconds.
    /// </summary>
    AccountDashboardConfiguration _configuration = new("USD", 5, 500m, 1m, 300);
    AccountDashboardSource _source; TradingLedgerSnapshot _ledger = new(); string _ledgerSource = "";
    BrokerSessionSnapshot? _session = null;
    AutoTradeLegacySignalProjection.DashboardObservation? _signal = null;
    DateTimeOffset _now;
    IReadOnlyList<PortfolioChoice> _choices = [];
    /// <summary>
    /// _updatingChoices suppresses selection events while the choices are replaced; _dirty means
    /// edited limits are not yet applied; _calculating means a build loop is running; _attached
    /// mirrors visual-tree membership.
    /// </summary>
    string _choicesSignature = ""; bool _updatingChoices, _dirty, _calculating, _attached;
    /// <summary>
    /// Incremented by every change that makes a running build obsolete; CalculateLatestAsync
    /// compares it with the value it captured before building.
    /// </summary>
    long _revision;

    public AccountDashboardExport? Report { get; private set; }
    IReadOnlyList<AccountStrategyCard> _strategyCards = [];
    const int StrategyCardPageSize = 6;
    int _strategyPage;
    internal Func<string,DeskPriceFormat>? PriceFormat {get;set;}
    /// <summary>
    /// Only the position and component rows show prices, so only those two lists are refreshed, and
    /// only while a report is shown.
    /// </summary>
    internal void RefreshPriceDisplay()
    {
        if(Report is null)return;
        PositionsRows.Refresh();
        ComponentsRows.Refresh();
    }
    /// <summary>
    /// Without a PriceFormat the default format is used, and a null price shows as "—".
    /// </summary>
    string Price(string key,decimal?value)=>(PriceFormat?.Invoke(key)??default(DeskPriceFormat)).Format(value,"—");
    public Func<string,Func<System.IO.Stream,CancellationToken,Task>,CancellationToken,Task>? ExportPublisher{get;set;}

    public AccountDashboardView()
    {
        // The view is built in code; the name lookup then fills the named fields from its scope.
        BuildLayout(); InitializeComponent(loadXaml: false); TradingLocalization.Attach(this);
        // The combo box shows each choice's Label text, not its key.
        PortfolioInput.DisplayMemberBinding=new Avalonia.Data.Binding(nameof(PortfolioChoice.Label));
        // Selection changes made by SetObservation itself are ignored, because it calls AdoptInput
        // once after finishing.
        PortfolioInput.SelectionChanged+=(_,_)=>{if(!_updatingChoices)AdoptInput();};
        CurrencyInput.PropertyChanged+=(_,e)=>{if(e.Property==TextBox.TextProperty)SettingsChanged();};
        // Any edit to the slot, budget, fee or age field marks the limits dirty without
        // recalculating.
        foreach(var input in new[]{SlotsInput,BudgetInput,FeeInput,AgeInput})
            input.PropertyChanged+=(_,e)=>{if(e.Property==NumericUpDown.ValueProperty)SettingsChanged();};
        AttachedToVisualTree+=(_,_)=>{_attached=true;Schedule();};
        DetachedFromVisualTree+=(_,_)=>
        {
            _attached=false;
            // The increment makes a build still in flight count as stale, so its result is dropped
            // when it finishes.
            _revision++;
            ClearReport(true);
        };
    }

    public void SetObservation(AccountDashboardSource source,DateTimeOffset now,string ledgerSource,TradingLedgerSnapshot ledger,IReadOnlyList<RecordedPortfolioSnapshot> portfolios,BrokerSessionSnapshot? session=null,
        AutoTradeLegacySignalProjection.DashboardObservation? signal=null)
    {
        var signalChanged=_signal!=signal;
        _source=source; _now=now; _ledgerSource=ledgerSource; _ledger=ledger; _session=session;_signal=signal;
        // Keys take the form "recording|account|connection" and are sorted ordinally, so an
        // unchanged set of snapshots always gives the same signature.
        _choices=[.. portfolios
            .Where(p=>p.Portfolio.Account==ledger.Account&&p.Portfolio.Connection==ledger.Connection)
            .Select(p=>new PortfolioChoice(p.SourceRecordingId+"|"+p.Portfolio.Account+"|"+p.Portfolio.Connection,$"{p.Portfolio.Account} · {p.Portfolio.Connection} · source {p.SourceRecordingId}",p))
            .OrderBy(p=>p.Key,StringComparer.Ordinal)];
        // Do not rebuild ComboBox.ItemsSource on every observation. A stable signature keeps the
        // existing items and the current selection.
        var signature=string.Join('\n',_choices.Select(p=>p.Key));
        // The picker appears only when there is a real choice; with a single match that match is
        // selected automatically.
        PortfolioInput.IsVisible=_choices.Count>1;
        if(signature!=_choicesSignature)
        {
            _updatingChoices=true;var selected=(PortfolioInput.SelectedItem as PortfolioChoice)?.Key;
            _choicesSignature=signature;PortfolioInput.ItemsSource=_choices;
            // Restores the earlier selection by key. If that key is gone, it picks the only choice
            // when exactly one exists, otherwise it leaves nothing selected.
            PortfolioInput.SelectedItem=_choices.FirstOrDefault(p=>p.Key==selected)??(_choices.Count==1?_choices[0]:null);_updatingChoices=false;
        }
        AdoptInput();
        // A changed signal only re-renders the summary of the current report.
        if(signalChanged && Report is {} latest)RenderSummary(latest);
    }

    void AdoptInput()
    {
        // With no selection, item is null and the input carries an empty source id and an empty
        // PortfolioSnapshot.
        var selected=(PortfolioInput.SelectedItem as PortfolioChoice)?.Key;
        var item=_choices.SingleOrDefault(p=>p.Key==selected)?.Item;
        SourceLabel.IsVisible=item is null;
        // No matching snapshot shows one message, and several matches with none chosen show
        // another; once a portfolio is selected the label is hidden.
        Loc.BindExpression(SourceLabel,TextBlock.TextProperty,
            ()=>_choices.Count==0
            ? Loc.Text("Trade_CS_No_matching_portfolio_snapshot_is_available_Re_0e4c54")
            : item is null ? Loc.Text("Trade_CS_Several_portfolio_sources_match_choose_one_exp_fa8aa6") : "");
        var input=new AccountDashboardInput(_source,_now,_ledgerSource,item?.SourceRecordingId??"",_ledger,item?.Portfolio??new PortfolioSnapshot(),_session);
        // An input equal to the current one causes no recalculation, so repeated identical
        // observations leave the report alone.
        if(input==_input)return;
        // Same account means the same sources, account and connection; in that case the previous
        // scalar labels and rows stay visible while the new build runs.
        var sameAccount=_input is not null&&_input.Source==input.Source&&_input.LedgerSource==input.LedgerSource&&_input.PortfolioSource==input.PortfolioSource&&
            _input.Ledger.Account==input.Ledger.Account&&_input.Ledger.Connection==input.Ledger.Connection;
        _input=input;_revision++;ClearReport(!sameAccount);Schedule();
    }

    void SettingsChanged()
    {
        // No Schedule here: recalculation waits until Apply accepts the edited limits.
        _dirty=true;_revision++;ClearReport();
        Loc.Bind(StatusLabel,TextBlock.TextProperty,"Trade_CS_Analysis_limits_changed_Apply_to_recalculate_o_9493c4");
    }

    void Apply(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try
        {
            // NumericUpDown holds decimals, so a slot or age value such as 5.5 is rejected before
            // the cast to int could truncate it.
            if(SlotsInput.Value is not {} slots||slots!=decimal.Truncate(slots)||AgeInput.Value is not {} age||age!=decimal.Truncate(age))
                throw new ArgumentException(Loc.Text("Trade_CS_Slots_and_maximum_age_must_be_whole_numbers_6e3c35"));
            // The currency is trimmed and upper-cased, so " usd " becomes "USD"; an empty fee
            // field becomes -1.
            var config=new AccountDashboardConfiguration((CurrencyInput.Text?.Trim().ToUpperInvariant())??"",(int)(SlotsInput.Value??0),
                BudgetInput.Value??0m,FeeInput.Value??-1m,(int)(AgeInput.Value??0m));
            // If Validate throws, the catch shows its message, _configuration keeps its old value,
            // and _dirty stays set.
            config.Validate();_configuration=config;_dirty=false;_revision++;ClearReport();Schedule();
        }
        catch(Exception ex){StatusLabel.Text=ex.Message;}
    }

    void Schedule()
    {
        if(_calculating||_dirty||!_attached||_input is null)return;
        // Started without awaiting; errors are handled inside the loop.
        _ = CalculateLatestAsync();
    }

    async Task CalculateLatestAsync()
    {
        _calculating=true; // One CPU task at most; it reads the last settings, never overlaps, and
                           // discards overwritten work under a revision counter.
        try
        {
            // The input is read again on each pass, so a rebuild after a stale result uses the
            // newest input.
            while(_attached&&!_dirty&&_input is {} input)
            {
                // Example: revision 4 is captured and the user then picks another portfolio,
                // making it 5; the finished build fails the check and the loop rebuilds with the
                // new input.
                var revision=_revision;var config=_configuration;
                try
                {
                    var built=await Task.Run(()=>AccountDashboard.Build(input,config,BuildIdentity.Version));
                    if(revision!=_revision)continue;
                    // Report must be set before Render, because RenderMoney reads the value rows
                    // from Report.
                    Report=built;Render(built);
                    return;
                }
                catch(Exception ex){if(revision==_revision){StatusLabel.Text=ex.Message;return;}}
            }
        }
        finally{_calculating=false;}
    }

    void ClearReport(bool clearRows=true)
    {
        Report=null;ExportButton.IsEnabled=false;
        SummaryTabs.ItemsSource=null;SummaryTabs.IsVisible=false;
        ClearStrategyOverview(clearRows);
        // Retain the prior complete scalar summary when a new observation of the same account starts.
        Loc.BindExpression(StatusLabel,TextBlock.TextProperty,
            ()=>_dirty?Loc.Text("Trade_CS_Apply_the_edited_analysis_limits_to_recalculat_37fce7"):Loc.Text("Trade_CS_Recalculating_at_the_latest_observation_4f70ee"));
        if(!clearRows)return;
        // Clears the money tooltips too, so no tooltip describes a value that is no longer shown.
        SlotsLabel.Text=RiskLabel.Text="";NetValueLabel.Text=AvailableFundsLabel.Text=UnrealizedLabel.Text=RealizedLabel.Text=Loc.Text("Trade_CS_unknown_50d8b4");foreach(var c in new Control[]{NetValueLabel,AvailableFundsLabel,UnrealizedLabel,RealizedLabel})ToolTip.SetTip(c,null);
        EvidenceLabel.Text="";PositionsStatusLabel.Text=OrdersStatusLabel.Text="";
        foreach(var rows in new[]{PositionsRows,OrdersRows,ValuesRows,StrategiesRows,ComponentsRows,BracketsRows,IssuesRows})rows.SetRows(0,_=>"",false);
    }

    void Render(AccountDashboardExport report)
    {
        var result=report.Result;var config=report.Configuration;
        RenderStrategyOverview(report);
        // Export becomes available only when the report names an account.
        ExportButton.IsEnabled=!string.IsNullOrWhiteSpace(result.Account);
        Loc.BindExpression(StatusLabel,TextBlock.TextProperty,
            ()=>result.Reasons.Count==0?Loc.Text("Trade_CS_Validated_account_dashboard_for_the_latest_snapsh_d643a0"):
            TradingLocalization.Reasons(result.Reasons,"; "));
        Loc.Bind(EvidenceLabel,TextBlock.TextProperty,"Trade_CS_Orders_0_Portfolio_1_Connection_2_Input_3_102fc5",report.Input.LedgerSource,report.Input.PortfolioSource,result.Connection,report.InputSha256);
        RenderMoney(NetValueLabel,"NetLiquidation");RenderMoney(AvailableFundsLabel,"AvailableFunds");
        RenderMoney(UnrealizedLabel,"UnrealizedPnL");RenderMoney(RealizedLabel,"RealizedPnL");
        RenderSummary(report);
        Loc.BindExpression(SlotsLabel,TextBlock.TextProperty,
            ()=>$"{result.OccupiedSlots?.ToString()??Loc.Text("Trade_CS_unknown_50d8b4")} / {config.MaximumSlots}"+(result.AvailableSlots is {} n?Loc.Format("Trade_CS_up_to_New_analysis_strategies_f47579",n):""));
        TradingLocalization.SetText(RiskLabel,TextBlock.TextProperty,
            ()=>BudgetCode(result.StopRisk.TotalRisk)+(result.StopRisk.TotalRisk>config.StopRiskBudget is true?$" · "+Loc.Text("Trade_CS_above_analysis_budget_484482"):""));
        // The configured age in seconds, e.g. 300, becomes a five-minute freshness window for both
        // projections.
        var maximumAge=TimeSpan.FromSeconds(config.MaximumAgeSeconds);
        var positions=AccountDashboard.ProjectPositions(report.Input.Portfolio??new PortfolioSnapshot(),result.PositionUtc,maximumAge);
        var orders=AccountDashboard.ProjectOrders(report.Input.Ledger??new TradingLedgerSnapshot(),result.PositionUtc,maximumAge);
        Loc.BindExpression(PositionsStatusLabel,TextBlock.TextProperty,
            ()=>(positions.Count==0?Loc.Text("Trade_CS_No_fresh_tradable_broker_position_shown_from__96ca73"):Loc.Format("Trade_CS_Bounded_broker_position_view_0_rows_a7e43b",positions.Count)));
        Loc.BindExpression(OrdersStatusLabel,TextBlock.TextProperty,
            ()=>orders.Count==0?Loc.Text("Trade_CS_No_ledgered_order_currently_occupies_this_book_8d5c3d"):Loc.Format("Trade_CS_Bounded_ledgered_order_projection_0_resting_ord_a27188",orders.Count));
        // Each row's text is built by a function that takes the row index.
        PositionsRows.SetRows(positions.Count,
            i=>{var p=positions[i];return $"{p.Instrument} · {p.SecurityType} · {p.Currency} · quantity {F(p.Quantity)} · IB average cost {Price(p.InstrumentKey,p.AverageCost)}\nContract {p.InstrumentKey} · received {T(p.ReceivedAtUtc)}\n{p.Status}";},true);
        OrdersRows.SetRows(orders.Count,
            i=>{var o=orders[i];return $"{o.Instrument} · {o.Role} · {o.Side} {F(o.RequestedQuantity)} · {o.Type} · status {o.Status}\nOrder {o.OrderId} / permanent {o.PermanentId} / parent {o.ParentId} · executed {F(o.ExecutedQuantity)} · remaining {F(o.RemainingQuantity)} · snapshot {T(o.SnapshotReceivedAtUtc)}\n{o.Observation}\n{o.Reconciliation}";},true);
        ValuesRows.SetRows(result.Values.Count,
            i=>{var v=result.Values[i];return $"{v.Key} · {F(v.Amount)} {config.Currency}\nReceived {T(v.ReceivedAtUtc)} · {v.Status}";},true);
        StrategiesRows.SetRows(result.Strategies.Count,
            i=>{var s=result.Strategies[i];return $"{s.Strategy} · nominal stop risk {F(s.NominalStopRisk)} {config.Currency}\nPrepared {s.Prepared} · open {s.Open} · awaiting entry {s.AwaitingEntry} · closed {s.Closed} · unverified {s.Unverified}\n{s.IntentIds.Count} recorded intentions; inspect Bracket evidence for their identities.";},true);
        ComponentsRows.SetRows(result.StopRisk.Components.Count,
            i=>{var c=result.StopRisk.Components[i];return $"{c.IntentId} · {c.InstrumentKey} · {c.Direction} · nominal risk {F(c.Risk)} {config.Currency}\nOpen {F(c.OpenQuantity)} / pending {F(c.PendingQuantity)} · entry basis {Price(c.InstrumentKey,c.EntryPriceBasis)} → stop {Price(c.InstrumentKey,c.StopPrice)} · multiplier {F(c.Multiplier)} · fee/unit/side {F(c.FeePerUnitPerSide)}";},true);
        BracketsRows.SetRows(result.Brackets.Count,
            i=>{var b=result.Brackets[i];return $"{b.IntentId} · {b.State} · observed open {F(b.OpenQuantity)}\n{TradingLocalization.Reasons(b.Reasons," ")}";},true);
        IssuesRows.SetRows(result.Reasons.Count,
            i=>TradingLocalization.Display(result.Reasons[i]),true);
    }

    /// <summary>
    /// Null gives the "unavailable" text; otherwise the value uses the current culture's N2 format
    /// with a "$" prefix.
    /// </summary>
    string BudgetCode(decimal? value)=>value is {} amount?"$"+amount.ToString("N2"):Loc.Text("Trade_Unavailable_cc5aa0");

    void RenderMoney(TextBlock target,string key)
    {
        // The first value row with the key is used; the orders source is added to the tooltip only
        // when the ledger source is not blank.
        var row=Report?.Result.Values.FirstOrDefault(v=>v.Key==key);var source=string.IsNullOrWhiteSpace(_input?.LedgerSource)?"":"; "+Loc.Text("Trade_CS_Orders_dbf5cc")+" "+_input!.LedgerSource;
        var currency=Report?.Configuration.Currency;
        Loc.BindExpression(target,TextBlock.TextProperty,
            ()=>row?.Amount is null?Loc.Text("Trade_CS_unknown_50d8b4"):row.Amount.Value.ToString("N2",CultureInfo.InvariantCulture)+" "+currency);
        ToolTip.SetTip(target,row?.Amount is null?null:row.Status+source+"; "+T(row.ReceivedAtUtc));
    }

}
