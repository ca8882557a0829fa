/*
 * Drives a paper order ticket. A one-second timer calls Refresh, which reads the service context,
 * rebuilds the account and instrument lists only when their JSON snapshot changes, and restores
 * earlier selections by key. Refresh also keeps held intent choices current and renders review and
 * protection text. SelectInstrument, SeedManualQuote, UseMarketPrice and the observed-order copy
 * routines fill the draft, and Draft and Policy later read those inputs back. _ready,
 * _draftInstrumentKey, _choices and _observedChoices carry state between the timer, the selection
 * handlers and these entry points.
 */
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class OrderDeskWindow
{
    /// <summary>
    /// Refreshes first so that a newly resolved instrument is present among the combo items.
    /// Returns false when there is no service or the key is not among those items. Otherwise it
    /// selects the instrument, shows the first tab and activates the window.
    /// </summary>
    public bool SelectInstrument(string stableKey)
    {
        if (_service is null)
        {
            return false;
        }
        Refresh();
        var instrument = InstrumentInput.Items.OfType<ResolvedInstrument>().FirstOrDefault(item => item.StableKey == stableKey);
        if (instrument is null)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_This_instrument_is_no_longer_resolved_in_the_p_4610eb", []);
            return false;
        }
        InstrumentInput.SelectedItem = instrument;
        OrderTabs.SelectedIndex = 0;
        Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Review_0_before_preparing_a_paper_order_b5fd69", instrument.DisplaySymbol);
        Activate();
        return true;
    }

    /// <summary>
    /// Seeds a one-unit draft priced from the live quote: a buy takes the ask and a sell takes the
    /// bid. It requires a connected session. Returns false without touching the ticket fields when
    /// that side of the quote is missing or the instrument cannot be selected.
    /// </summary>
    public bool SeedManualQuote(string stableKey, OrderDirection direction)
    {
        const int requestedQuantity = 1;
        if (_service is null)
        {
            return false;
        }
        var context = _service.GetContext();
        if (context.Session.State != BrokerConnectionState.Connected)
        {
            return false;
        }
        // System instruments are excluded, and state is null when the key is unknown; the null is
        // still passed to Build.
        var state = context.Market.FirstOrDefault(item => !item.IsSystemInstrument && item.Instrument.StableKey == stableKey);
        var quote = ManualTradeQuoteProjection.Build(state, DateTimeOffset.UtcNow);
        // For example, a Buy with ask 101.5 and bid 101.4 gives a limit of 101.5.
        decimal? limit = direction == OrderDirection.Buy ? quote.BuyAtAsk : quote.SellAtBid;
        if (limit is null)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Current_live_bid_ask_is_unavailable_no_paper_t_df6639", []);
            return false;
        }
        // The price is checked before selecting, so a missing quote leaves the current selection
        // unchanged.
        if (!SelectInstrument(stableKey))
        {
            return false;
        }
        // The draft fields are assigned after SelectInstrument, so they are the final values
        // shown. Disarming and clearing the typed account and confirmation keep an earlier arming
        // from carrying over, and stop, target and trailing are zeroed so they must be entered.
        _service.Disarm();
        TypedAccountInput.Text = "";
        PaperConfirmation.IsChecked = false;
        // Index 0 is buy and 1 is sell, the same mapping Draft and UseMarketPrice read back.
        SideInput.SelectedIndex = direction == OrderDirection.Buy ? 0 : 1;
        QuantityInput.Value = requestedQuantity;
        EntryInput.Value = limit.Value;
        StopInput.Value = 0;
        TargetInput.Value = 0;
        TrailingInput.Value = 0;
        TradingLocalization.SetText(RiskLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_Quote_copied_to_a_paper_draft_Enter_stop_and_t_80213d"));
        Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_0_1_draft_at_2_3_review_all_values_before_prep_1eb587", quote.Symbol, direction, F(limit), quote.Currency);
        return true;
    }

    public OrderDeskWindow(OrderCommandService service, IManualOrderAmountsStore? manualOrderAmounts = null) : this()
    {
        _service = service;
        _manualOrderAmounts = manualOrderAmounts;
        // Instruments are displayed through DescribeTicketInstrument, and a null item renders as
        // an empty string.
        InstrumentInput.DisplayMemberBinding = new Avalonia.Data.Binding
        {
            Converter = new Avalonia.Data.Converters.FuncValueConverter<ResolvedInstrument?, string>(instrument =>
                instrument is null ? "" : DescribeTicketInstrument(instrument))
        };
        ObservedOrderInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        IntentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        ManageParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        CancellationInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        AmendParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        LiquidationParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        ProtectionParentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        ProtectionInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        LiquidationInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        AmendmentInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        // InstrumentChanged ignores selections until this flag is set. Setting it before the first
        // Refresh means the initial instrument selection made there resets the draft and copies
        // its currency.
        _ready = true;
        Refresh();
        // Polls once per second at background priority, and the timer is stopped when the window
        // closes.
        var timer = new Avalonia.Threading.DispatcherTimer(TimeSpan.FromSeconds(1), Avalonia.Threading.DispatcherPriority.Background, (_, _) => Refresh());
        timer.Start();
        // The language handler is added on Opened and removed on Closed, so each subscription is
        // paired with its removal.
        Opened += (_, _) => LocalizationService.Current.LanguageChanged += OnLanguageChanged;
        Closed += (_, _) =>
        {
            timer.Stop();
            LocalizationService.Current.LanguageChanged -= OnLanguageChanged;
        };
    }

    private void Refresh()
    {
        if (_service is null)
        {
            return;
        }
        var context = _service.GetContext();
        // Accounts are listed only while connected. The comma list is split and trimmed, so "A,
        // B," yields ["A","B"].
        var accounts = context.Session.State == BrokerConnectionState.Connected
            ? context.Session.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : [];
        var instruments = context.Market.Where(item => !item.IsSystemInstrument).Select(item => item.Instrument).ToArray();
        // Comparing serialized snapshots avoids replacing ItemsSource on every poll, which would
        // disturb the user's selection when nothing changed.
        var choices = JsonSerializer.Serialize(new { accounts, instruments });
        if (choices != _choices)
        {
            _choices = choices;
            var account = AccountInput.SelectedItem as string;
            var instrument = (InstrumentInput.SelectedItem as ResolvedInstrument)?.StableKey;
            AccountInput.ItemsSource = accounts;
            // Keeps the previous account if it is still listed, otherwise takes the first one; an
            // empty list leaves no selection.
            AccountInput.SelectedItem = accounts.FirstOrDefault(item => item == account) ?? accounts.FirstOrDefault();
            InstrumentInput.ItemsSource = instruments;
            InstrumentInput.SelectedItem = instruments.FirstOrDefault(item => item.StableKey == instrument) ?? instruments.FirstOrDefault();
        }
        var observedOrders = context.Ledger.Orders.OrderBy(item => item.Order.Instrument.DisplaySymbol, StringComparer.Ordinal)
            .ThenBy(item => item.Order.OrderId).Select(item => new ObservedOrderChoice(item)).ToArray();
        // Updated on every poll; CopyObservedOrder passes this value as the order's connection.
        _observedConnection = context.Ledger.Connection;
        var observedChoices = JsonSerializer.Serialize(new { context.Ledger.Account, context.Ledger.Connection, orders = observedOrders.Select(item => item.Item) });
        if (observedChoices != _observedChoices)
        {
            var selected = (ObservedOrderInput.SelectedItem as ObservedOrderChoice)?.Key;
            _observedChoices = observedChoices;
            ObservedOrderInput.ItemsSource = observedOrders;
            // Restored by key with no fallback, so the selection becomes null if that order is
            // gone.
            ObservedOrderInput.SelectedItem = observedOrders.FirstOrDefault(item => item.Key == selected);
        }
        Loc.BindExpression(InstrumentSummaryLabel, TextBlock.TextProperty, () => (InstrumentInput.SelectedItem as ResolvedInstrument) is { } selected
            ? DescribeTicketInstrument(selected) : Loc.Text("Trade_CS_Choose_a_resolved_instrument_bb06c1"));
        foreach (var candidate in IntentInput.Items.OfType<IntentChoice>())
        {
            // Only a ledger entry with the same id and an equal or later UpdatedAtUtc counts. The
            // held choice is updated in place only when its state or timestamp actually differs.
            var latestIntent = context.Ledger.Intents.FirstOrDefault(i => i.Id == candidate.Intent.Id && i.UpdatedAtUtc >= candidate.Intent.UpdatedAtUtc);
            if (latestIntent is { } && (latestIntent.State != candidate.Intent.State || latestIntent.UpdatedAtUtc != candidate.Intent.UpdatedAtUtc))
            {
                candidate.Update(latestIntent);
            }
        }
        if (IntentInput.SelectedItem is IntentChoice choice)
        {
            var latest = context.Ledger.Intents.FirstOrDefault(item => item.Id == choice.Intent.Id && item.UpdatedAtUtc >= choice.Intent.UpdatedAtUtc);
            // Renders the newest ledger copy of the selected intent, or falls back to the held
            // copy when the ledger has no newer one.
            RenderReview(latest ?? choice.Intent);
            var protection = BracketProtectionEvaluator.EvaluateLive(latest ?? choice.Intent, context);
            Loc.Bind(ProtectionStateLabel, TextBlock.TextProperty, "Trade_CS_Observed_protection_0_open_1_b992fe", protection.State, F(protection.OpenQuantity));
            Loc.BindExpression(ProtectionLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_Protection_observation_0_open_1_stop_remaining_b51355", protection.State, F(protection.OpenQuantity), F(protection.StopRemaining), F(protection.TargetRemaining), TradingLocalization.Reasons(protection.Reasons, " ")));
        }
        else
        {
            _reviewIntent = null;
            ProtectionStateLabel.Text = "";
            Loc.Bind(ProtectionLabel, TextBlock.TextProperty, "Trade_CS_Select_an_intention_to_inspect_its_observed_pr_172fdb", []);
        }
        RefreshCancellation();
        RefreshAmendment();
        RefreshQuantityRepair();
        RefreshLiquidation();
        RefreshProtection();
        // Consent is read once per poll into a local, so the bound expression formats the value
        // captured here.
        var consent = _service.Consent;
        Loc.BindExpression(ConsentLabel, TextBlock.TextProperty, () => consent is null ? Loc.Text("Trade_CS_Submissions_disabled_f13271") : Loc.Format("Trade_CS_Operator_confirmed_PAPER_account_0_1_enabled_u_064fb1", consent.Account, consent.Connection.Key, consent.ExpiresAtUtc));
        // The other consent labels copy the text just produced, so they are snapshots refreshed on
        // each poll rather than bindings.
        LiquidationConsentLabel.Text = ConsentLabel.Text;
        ProtectionConsentLabel.Text = ConsentLabel.Text;
        CancellationConsentLabel.Text = ConsentLabel.Text;
        AmendmentConsentLabel.Text = ConsentLabel.Text;
        UpdateTicketActions();
    }

    /// <summary>
    /// Throws InvalidOperationException with a localized message when the account or instrument is
    /// missing. The instrument is re-read from the current market rather than taken from the combo
    /// item, and the call fails if it has left the workspace.
    /// </summary>
    private BracketDraft Draft()
    {
        if (AccountInput.SelectedItem is not string account || InstrumentInput.SelectedItem is not ResolvedInstrument selected)
        {
            throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_connected_account_and_resolved_instru_042e18"));
        }
        var instrument = _service.GetContext().Market.FirstOrDefault(item => item.Instrument.StableKey == selected.StableKey)?.Instrument
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Instrument_is_no_longer_in_the_current_workspa_ada0d7"));
        return new BracketDraft
        {
            Account = account,
            Instrument = instrument,
            Direction = SideInput.SelectedIndex == 0 ? OrderDirection.Buy : OrderDirection.Sell,
            Quantity = QuantityInput.Value ?? 0,
            EntryLimit = EntryInput.Value ?? 0,
            StopPrice = StopInput.Value ?? 0,
            TargetPrice = TargetInput.Value ?? 0,
            TrailingAmount = TrailingInput.Value is > 0 ? TrailingInput.Value : null,
            GoodTillUtc = DateTimeOffset.UtcNow.AddMinutes(StableNumerics.ToDouble(ExpiryInput.Value ?? 2))
        };
    }

    /// <summary>
    /// A blank currency becomes "", and the account stop budget is null unless its checkbox is
    /// checked. An empty slot count defaults to 1, and the int cast drops any fraction, so 2.7
    /// becomes 2.
    /// </summary>
    private TradingRiskPolicy Policy() => new()
    {
        Currency = CurrencyInput.Text?.Trim().ToUpperInvariant() ?? "",
        MaxOrderNotional = OrderNotionalInput.Value ?? 0,
        MaxAccountGrossNotional = GrossInput.Value ?? 0,
        MaxStopRisk = RiskInput.Value ?? 0,
        MaxAccountStopRisk = AccountStopBudgetEnabledInput.IsChecked == true ? (AccountStopBudgetInput.Value ?? 0) : null,
        MaxDailyLoss = LossInput.Value ?? 0,
        MinimumAvailableFunds = FundsInput.Value ?? 0,
        MaxPositionSlots = (int)(SlotsInput.Value ?? 1),
        EstimatedFeePerUnitPerSide = FeeInput.Value ?? 0
    };

    /// <summary>
    /// Every account selection change calls Arm.
    /// </summary>
    private void AccountChanged(object? sender, SelectionChangedEventArgs e) => Arm();

    private void InstrumentChanged(object? sender, SelectionChangedEventArgs e)
    {
        const int selectedInstrumentQuantity = 1;
        // Reselecting the same key, as Refresh does when it restores a selection, is ignored, so
        // the draft resets only for a genuinely different instrument.
        if (!_ready || InstrumentInput.SelectedItem is not ResolvedInstrument selected || _draftInstrumentKey == selected.StableKey)
        {
            return;
        }
        _draftInstrumentKey = selected.StableKey;
        ClearLegacySuggestion();
        _service?.Disarm();
        TypedAccountInput.Text = "";
        PaperConfirmation.IsChecked = false;
        SideInput.SelectedIndex = 0;
        QuantityInput.Value = selectedInstrumentQuantity;
        EntryInput.Value = 0;
        StopInput.Value = 0;
        TargetInput.Value = 0;
        TrailingInput.Value = 0;
        // The risk currency follows the chosen instrument's currency.
        CurrencyInput.Text = selected.Currency;
        TradingLocalization.SetText(RiskLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_Review_the_selected_instrument_order_values_an_86c023"));
    }

    /// <summary>
    /// Copies only the live quote price into the entry field and leaves the other fields as they
    /// are. Failures are raised as exceptions inside the Perform callback.
    /// </summary>
    private async void UseMarketPrice(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(() =>
        {
            if (InstrumentInput.SelectedItem is not ResolvedInstrument selected)
            {
                throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_resolved_instrument_before_copying_it_6d3f24"));
            }
            var context = _service.GetContext();
            if (context.Session.State != BrokerConnectionState.Connected)
            {
                throw new InvalidOperationException(Loc.Text("Trade_CS_The_broker_session_is_disconnected_no_quote_wa_77d41d"));
            }
            var state = context.Market.FirstOrDefault(item => !item.IsSystemInstrument && item.Instrument.StableKey == selected.StableKey);
            // The quote is timed with the context's NowUtc, whereas SeedManualQuote uses the wall
            // clock.
            var quote = ManualTradeQuoteProjection.Build(state, context.NowUtc);
            // Side index 0 means buy, which takes the ask; any other index takes the bid.
            decimal? limit = SideInput.SelectedIndex == 0 ? quote.BuyAtAsk : quote.SellAtBid;
            if (limit is null)
            {
                throw new InvalidOperationException(Loc.Text("Trade_CS_Current_live_bid_ask_is_unavailable_the_entry__486514"));
            }
            EntryInput.Value = limit.Value;
            TradingLocalization.SetText(RiskLabel, TextBlock.TextProperty, () => Loc.Format("Trade_CS_Entry_copied_from_the_current_live_quote_Revie_323917"));
            return Task.CompletedTask;
        });

    private async void CopyObservedOrder(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(() =>
    {
        // The copy uses the connection recorded at the last Refresh, not one read fresh here.
        var selected = ObservedOrderInput.SelectedItem as ObservedOrderChoice ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_an_observed_root_order_first_bb5737"));
        AdoptObservedEntry(selected.Item, _observedConnection);
        return Task.CompletedTask;
    });

    /// <summary>
    /// Polls every 25 ms while another action is busy, and the wait is cancelled through
    /// _lifetime's token. Once the copy finishes it shows the ticket tab, scrolls it to the top and
    /// activates the window.
    /// </summary>
    public async Task CopyObservedEntryAsync(ObservedOrder selected, string connection)
    {
        while (_busy)
        {
            await Task.Delay(25, _lifetime.Token);
        }
        await Perform(() =>
        {
            AdoptObservedEntry(selected, connection);
            return Task.CompletedTask;
        });
        OrderTabs.SelectedItem = TicketTab;
        TicketScroll.Offset = default;
        Activate();
    }
}
