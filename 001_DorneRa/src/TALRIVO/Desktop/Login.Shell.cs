/*
 * Keeps the order desk's account, instrument, observed-order and intention choices in step with
 * the service's ledger, and turns the ticket inputs into bracket drafts and risk policies. Refresh
 * takes one context snapshot, compares serialized fingerprints to decide whether any choice list
 * must be rebuilt, and otherwise only updates labels and intention entries in place. Account,
 * instrument and intention changes, and copying an observed order into the ticket, disarm the
 * service and clear the typed account and paper confirmation, so a submission must be confirmed
 * again. Button handlers run their work through Perform, and CopyObservedEntryAsync waits for
 * _busy to clear before doing the same.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Timer = System.Threading.Timer;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using Velopack;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace TALRIVO.Desktop;

public partial class OrderDeskWindow : Window
{
    private void Refresh()
    {
        // Returns without touching any control until a service is attached.
        if (_service is null) return;
        OrderRiskContext context = _service.GetContext();
        // Accounts are offered only while connected; for example "A, B," splits to ["A","B"]
        // because empty entries are dropped and spaces trimmed.
        string[] accounts = context.Session.State==BrokerConnectionState.Connected ? context.Session.ManagedAccounts.Split(',',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries) : [];
        ResolvedInstrument[] instruments=context.Market.Where(item=>!item.IsSystemInstrument).Select(item=>item.Instrument).ToArray();
        // The JSON of both lists is the change test: while it matches the previous poll, the
        // ItemsSource is left alone, so an open dropdown or its selection is not disturbed.
        string fingerprint=JsonSerializer.Serialize(new{accounts,instruments});
        if(fingerprint!=_choices)
        {
            _choices=fingerprint;
            // Current selections are read before the ItemsSource is replaced, then restored by
            // value or by StableKey, because the new instrument objects are different instances.
            string? account=AccountInput.SelectedItem as string;
            string? instrument=(InstrumentInput.SelectedItem as ResolvedInstrument)?.StableKey;
            // If the previous account is gone, the first account is chosen; an empty list leaves
            // the selection null.
            AccountInput.ItemsSource=accounts;AccountInput.SelectedItem=accounts.FirstOrDefault(item=>item==account)??accounts.FirstOrDefault();
            InstrumentInput.ItemsSource=instruments;InstrumentInput.SelectedItem=instruments.FirstOrDefault(item=>item.StableKey==instrument)??instruments.FirstOrDefault();
        }
        // Sorting by symbol with ordinal comparison and then by order id keeps the ledger
        // fingerprint stable between polls that carry the same orders.
        ObservedOrderChoice[]activeCopyableOrders=context.Ledger.Orders.OrderBy(item=>item.Order.Instrument.DisplaySymbol,StringComparer.Ordinal).ThenBy(item=>item.Order.OrderId).Select(item=>new ObservedOrderChoice(item)).ToArray();
        // Stored for CopyObservedOrder, which adopts the selected order under this connection.
        _observedConnection=context.Ledger.Connection;
        string ledgerFingerprint=JsonSerializer.Serialize(new{account=context.Ledger.Account,connection=context.Ledger.Connection,active=activeCopyableOrders.Select(item=>item.Item)});
        if(ledgerFingerprint!=_observedChoices)
        {
            string? selected=(ObservedOrderInput.SelectedItem as ObservedOrderChoice)?.Key;
            _observedChoices=ledgerFingerprint;
            ObservedOrderInput.ItemsSource=activeCopyableOrders;
            // Unlike accounts and instruments, there is no fallback to the first entry: if the
            // selected key disappears, the selection becomes empty.
            ObservedOrderInput.SelectedItem=activeCopyableOrders.FirstOrDefault(item=>item.Key==selected);
        }
        InstrumentSummaryLabel.Text=InstrumentInput.SelectedItem is ResolvedInstrument selectedInstrument ? DescribeTicketInstrument(selectedInstrument) : "Choose a resolved instrument.";
        // Do not remove and replace live choice controls every second. Some
        // platforms implement menu dismissal and focus during a low-level click;
        // replacing the control while that interaction is still completing can
        // become an access violation inside Avalonia.Native. Poll the ledger and
        // update only the selected choices, independent of support snapshots.
        foreach(IntentChoice candidate in ((IEnumerable)IntentInput.Items).OfType<IntentChoice>())
        {
            // Only a ledger entry at least as new as the displayed one is taken, so an older
            // timestamp never rolls the shown intention back.
            OrderIntent? currentLedgerIntent=context.Ledger.Intents.FirstOrDefault(i=>i.Id==candidate.Intent.Id && i.UpdatedAtUtc>=candidate.Intent.UpdatedAtUtc);
            // OrderIntent has no value equality, so identity alone would redraw
            // the same unchanged entry every poll and reset scroll/focus.
            if(currentLedgerIntent is not null && (currentLedgerIntent.State!=candidate.Intent.State || currentLedgerIntent.UpdatedAtUtc!=candidate.Intent.UpdatedAtUtc))
                candidate.Update(currentLedgerIntent);
        }
        if(IntentInput.SelectedItem is IntentChoice choice)
        {
            // Uses the same not-older rule as above and falls back to the held intention when the
            // ledger has no newer copy.
            OrderIntent? currentIntent=context.Ledger.Intents.FirstOrDefault(item=>item.Id==choice.Intent.Id && item.UpdatedAtUtc>=choice.Intent.UpdatedAtUtc);
            RenderReview(currentIntent ?? choice.Intent);
            var observedProtection=BracketProtectionEvaluator.EvaluateLive(currentIntent ?? choice.Intent, context);
            ProtectionStateLabel.Text=$"Observed protection: {observedProtection.State} · open {F(observedProtection.OpenQuantity)}";
            ProtectionLabel.Text=$"Protection observation: {observedProtection.State} · open {F(observedProtection.OpenQuantity)} · stop remaining {F(observedProtection.StopRemaining)} · target remaining {F(observedProtection.TargetRemaining)}\n{string.Join(" ",observedProtection.Reasons)}";
        }
        else
        {
            // Clearing the reviewed intention here keeps a stale review from carrying over once
            // nothing is selected.
            _reviewIntent=null;
            ProtectionStateLabel.Text="";
            ProtectionLabel.Text="Select an intention to inspect its observed protection.";
        }
        RefreshCancellation();
        RefreshAmendment();
        RefreshQuantityRepair();
        RefreshLiquidation();
        RefreshProtection();
        PaperSessionConsent? consent=_service.Consent;
        // One consent text is computed and copied to each tab's consent label, so all tabs show
        // the same expiry.
        ConsentLabel.Text=consent is null ? "Submissions disabled." : $"Operator-confirmed PAPER account {consent.Account} · {consent.Connection.Key} · enabled until {consent.ExpiresAtUtc:HH:mm:ss} UTC.";
        LiquidationConsentLabel.Text=ConsentLabel.Text;
        ProtectionConsentLabel.Text=ConsentLabel.Text;
        CancellationConsentLabel.Text=ConsentLabel.Text;
        AmendmentConsentLabel.Text=ConsentLabel.Text;
        UpdateTicketActions();
    }
    /// <summary>
    /// Throws when no account or instrument is selected, and re-resolves the instrument from the
    /// current market by StableKey so the draft uses the workspace's current instance. Empty
    /// numeric inputs become 0, trailing is set only when above 0, and expiry counts from now: an
    /// ExpiryInput of 5 gives UtcNow plus 5 minutes, empty gives 2.
    /// </summary>
    private BracketDraft Draft()
    {
        if(AccountInput.SelectedItem is not string account || InstrumentInput.SelectedItem is not ResolvedInstrument selected) throw new InvalidOperationException("Choose a connected account and resolved instrument.");
        return new(){
        Account=account,
        Instrument=_service.GetContext().Market.FirstOrDefault(item=>item.Instrument.StableKey==selected.StableKey)?.Instrument??throw new InvalidOperationException("Instrument is no longer in the current workspace."),
        Direction=SideInput.SelectedIndex==0?OrderDirection.Buy:OrderDirection.Sell,Quantity=QuantityInput.Value??0,EntryLimit=EntryInput.Value??0,StopPrice=StopInput.Value??0,TargetPrice=TargetInput.Value??0,
        TrailingAmount=TrailingInput.Value is>0 ? TrailingInput.Value : null,GoodTillUtc=DateTimeOffset.UtcNow.AddMinutes((double)(ExpiryInput.Value??2))};
    }
    /// <summary>
    /// Currency is trimmed and upper-cased, so " usd " becomes "USD". The account stop budget is
    /// null unless its checkbox is ticked, and slots default to 1, with any fraction truncated by
    /// the int cast.
    /// </summary>
    private TradingRiskPolicy Policy()=>new(){Currency=CurrencyInput.Text?.Trim().ToUpperInvariant()??"",MaxOrderNotional=OrderNotionalInput.Value??0,MaxAccountGrossNotional=GrossInput.Value??0,
        MaxStopRisk=RiskInput.Value??0,MaxAccountStopRisk=AccountStopBudgetEnabledInput.IsChecked==true ? AccountStopBudgetInput.Value??0 : null,MaxDailyLoss=LossInput.Value??0,MinimumAvailableFunds=FundsInput.Value??0,MaxPositionSlots=(int)(SlotsInput.Value??1),EstimatedFeePerUnitPerSide=FeeInput.Value??0};
    private async void AccountChanged(object? sender,SelectionChangedEventArgs e)
    {
        // Selection events are ignored until _ready is set.
        if(!_ready) return;
        // The legacy suggestion is not account- or instrument-safe, so selection changes
        // clear the assist and fail closed until the selected context passes its
        // own gates.
        ClearLegacySuggestion();_service?.Disarm();
        TypedAccountInput.Text="";PaperConfirmation.IsChecked=false;
        await LoadLegacyAmountsForAccountAsync();
    }
    private void InstrumentChanged(object? sender,SelectionChangedEventArgs e)
    {
        // A reselection of the same StableKey, such as Refresh restoring the instrument after
        // rebuilding its list, returns here and keeps the draft.
        if(!_ready || InstrumentInput.SelectedItem is not ResolvedInstrument instrument || _draftInstrumentKey == instrument.StableKey) return;
        _draftInstrumentKey = instrument.StableKey;
        ClearLegacySuggestion();_service?.Disarm();TypedAccountInput.Text="";
        PaperConfirmation.IsChecked=false;
        // A new instrument resets side and every price field, so values meant for another contract
        // are never reused.
        SideInput.SelectedIndex=0;QuantityInput.Value=1;EntryInput.Value=0;StopInput.Value=0;TargetInput.Value=0;TrailingInput.Value=0;
        // The policy is shared ledger context, not an instrument draft. Keep the
        // operator's account-wide budget unless it is explicitly changed.
        CurrencyInput.Text=instrument.Currency;
        // The risk limits are left as they are; only the currency follows the instrument.
        RiskLabel.Text="Review the selected instrument, order values and risk limits before preparing.";
    }
    private async void UseMarketPrice(object? sender,RoutedEventArgs e)=>await Perform(()=>
    {
        ResolvedInstrument selected=InstrumentInput.SelectedItem as ResolvedInstrument ?? throw new InvalidOperationException("Select a resolved instrument before copying its quote.");
        OrderRiskContext context=_service.GetContext();
        // Refuses while disconnected, so no quote from a stale snapshot is copied.
        if(context.Session.State is not BrokerConnectionState.Connected)
            throw new InvalidOperationException("The broker session is disconnected; no quote was copied.");
        InstrumentRuntimeState? state=context.Market.FirstOrDefault(item=>!item.IsSystemInstrument && item.Instrument.StableKey==selected.StableKey);
        var quote=ManualTradeQuoteProjection.Build(state,context.NowUtc);
        // A buy copies the ask and a sell copies the bid; when that side has no price, the entry
        // limit stays unchanged.
        decimal? marketSide=SideInput.SelectedIndex is 0?quote.BuyAtAsk:quote.SellAtBid;
        if(marketSide is null) throw new InvalidOperationException("Current live bid/ask is unavailable; the entry limit was not changed.");
        EntryInput.Value=marketSide.Value;
        RiskLabel.Text="Entry copied from the current live quote. Review quantity, stop and target, then check risk again before preparing.";
        return Task.CompletedTask;
    });
    private async void CopyObservedOrder(object? sender,RoutedEventArgs e)=>await Perform(()=>{
        if(ObservedOrderInput.SelectedItem is not ObservedOrderChoice choice) throw new InvalidOperationException("Select an observed root order first.");
        // Uses the connection recorded by the last Refresh, not one read now.
        AdoptObservedEntry(choice.Item,_observedConnection);
        return Task.CompletedTask;
    });
    public async Task CopyObservedEntryAsync(ObservedOrder selected,string connection){
        while(_busy) await Task.Delay(25,_lifetime.Token);
        await Perform(()=>{AdoptObservedEntry(selected,connection);return Task.CompletedTask;});
        // After copying, the ticket tab is shown scrolled to the top and the window is brought
        // forward.
        OrderTabs.SelectedItem=TicketTab;TicketScroll.Offset=new Vector();Activate();
    }
    private void AdoptObservedEntry(ObservedOrder selected,string connection){
        ObservedOrderTicketSeed seed=ObservedOrderTicketProjection.FromCurrentRootLimit(selected,connection,_service.GetContext());
        // The range check runs before any field is written, so an order that is too large leaves
        // the ticket untouched.
        if(seed.Quantity>(decimal)QuantityInput.Maximum || seed.EntryLimit>(decimal)EntryInput.Maximum) throw new InvalidOperationException("The observed entry exceeds this ticket's quantity or price range. No fields were copied.");
        // The adapter commits live root state on its worker thread. Rebuild the
        // account/instrument choices before resolving the observed
        // contract.
        Refresh();
        // Single throws if the observed contract is missing from the rebuilt list or matches more
        // than once, before account or instrument are changed.
        ResolvedInstrument instrument=InstrumentInput.Items.OfType<ResolvedInstrument>().Single(item=>item.ConId==seed.Instrument.ConId && item.StableKey==seed.Instrument.StableKey);
        AccountInput.SelectedItem=seed.Account;
        // Quantity and prices are set after the instrument because InstrumentChanged resets them
        // when the instrument changes.
        InstrumentInput.SelectedItem=instrument;SideInput.SelectedIndex=seed.Direction==OrderDirection.Buy?0:1;
        QuantityInput.Value=seed.Quantity;EntryInput.Value=seed.EntryLimit;StopInput.Value=0;TargetInput.Value=0;TrailingInput.Value=0;
        _service.Disarm();TypedAccountInput.Text="";PaperConfirmation.IsChecked=false;
        TicketSourceLabel.Text=seed.SourceDescription+"\nEnter a new stop and target, then run Check risk. No order was prepared or transmitted.";
        TicketSourceLabel.IsVisible=true;
    }
    /// <summary>
    /// Only previews the draft against the policy; nothing is prepared or sent.
    /// </summary>
    private async void CheckRisk(object? sender,RoutedEventArgs e)=>await Perform(()=>{ShowRisk(_service.Preview(Draft(),Policy()));return Task.CompletedTask;});
    private void ShowRisk(OrderRiskReport report)
    {
        RiskSummaryLabel.Text=(report.Allowed ? "Checks passed for this snapshot · nominal stop risk + fees "+F(report.StopRisk)+". Checks run again before sending." : "Entry refused:\n"+string.Join("\n",report.Reasons));
        RiskLabel.Text=$"Order notional {F(report.OrderNotional)} · nominal stop risk + fees {F(report.StopRisk)} · account gross after {F(report.GrossNotionalAfter)}\n"+(report.Allowed ? "Checks passed for this snapshot. They will run again before sending." : string.Join("\n",report.Reasons))+AccountStopRiskDisplay.Describe(report.AccountStopRisk);
    }
    private async void Prepare(object? sender,RoutedEventArgs e)=>await Perform(async()=>{
        // Draft and policy are built once and previewed first, so a refusal is shown using the
        // same values that PrepareAsync then receives.
        BracketDraft draft=Draft();TradingRiskPolicy policy=Policy();ShowRisk(_service.Preview(draft,policy));
        // The list is reloaded with the new intention's id, which is then shown under review.
        OrderIntent intent=await _service.PrepareAsync(draft,policy,_lifetime.Token);await ReloadAsync(intent.Id);
        OrderTabs.SelectedItem=TicketTab;ReviewScroll.Offset=new Vector();
    });
    /// <summary>
    /// Throws when no intention row is selected, so callers never act on a null intention.
    /// </summary>
    private OrderIntent Selected()=>(IntentInput.SelectedItem as IntentChoice)?.Intent ?? throw new InvalidOperationException("Select a prepared or recorded intention.");
    private void IntentChanged(object? sender,SelectionChangedEventArgs e)
    {
        // Do not resolve a selected adapter order id and ambiguously match it
        // against all prepared entries. During reconciliation two deliberately
        // separate inert entries may briefly expose the same broker id. Cancel
        // now renders exactly its clicked row; the truly submitted parent is
        // reviewed by its own stable TALRIVO intention id.
        if(!_ready) return;
        // Any intention change disarms and clears the confirmations before the new entry is shown.
        _service?.Disarm();TypedAccountInput.Text="";PaperConfirmation.IsChecked=false;
        if(IntentInput.SelectedItem is not IntentChoice choice){_reviewIntent=null;ReviewStateLabel.Text="No prepared entry selected.";ReviewSummaryLabel.Text="Prepare an entry or select an existing intention.";ReviewLabel.Text="No intention selected.";return;}
        RenderReview(choice.Intent);
    }
}
