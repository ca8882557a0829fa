/*
 * Lets the user pick, for each legacy future row, a replacement contract. The choice is either a
 * broker contract found through the injected lookup function or an exact expiry typed in by hand.
 * Choices are keyed by source row number, and callers read them back through a copy in Choices. At
 * most one lookup runs at a time: the _operation source marks the busy state, which disables the
 * buttons and defers closing. Closing cancels the lookup, and Work's finally block then completes
 * the close, together with an owner close if one was waiting. Cancelling the parent token closes
 * the window on the UI thread.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class LegacyFutureContractsWindow : Window
{
    /// <summary>
    /// List item for one request and its summary label; ToString supplies the row text.
    /// </summary>
    private sealed record RowChoice(TALRIVO.Persistence.LegacyFutureContractRequest Request, string ChoiceLabel)
    {
        public override string ToString()
            => Loc.Format("Replay_Row_0_1_2_7b741ad", Request.Source.Row, Request.Source.Stock, ChoiceLabel);
    }

    /// <summary>
    /// List item wrapping one broker instrument returned by the lookup.
    /// </summary>
    private sealed record CandidateChoice(TALRIVO.Domain.ResolvedInstrument Instrument)
    {
        public override string ToString() => Desktop.ViewModels.StrategyContractSelection.Describe(Instrument) + " · " + Instrument.MarketCode;
    }

    private IReadOnlyList<TALRIVO.Persistence.LegacyFutureContractRequest> _requests = Array.Empty<TALRIVO.Persistence.LegacyFutureContractRequest>();
    /// <summary>
    /// At most one choice per source row number; Add in the constructor throws if two requests
    /// share a row that has a choice.
    /// </summary>
    private readonly Dictionary<int, TALRIVO.Persistence.LegacyFutureContractChoice> _choices = new();
    /// <summary>
    /// Defaults to disconnected, so a window built with the parameterless constructor never enables
    /// lookup.
    /// </summary>
    private Func<bool> _connected = static () => false;
    /// <summary>
    /// When null, the lookup button stays disabled and FindFutureContracts reports the lookup as
    /// unavailable.
    /// </summary>
    private Func<TALRIVO.Domain.ResolvedInstrument, CancellationToken, Task<IReadOnlyList<TALRIVO.Domain.ResolvedInstrument>>>? _find;
    private CancellationToken _parentToken;
    private CancellationTokenRegistration _parentCancellation;
    /// <summary>
    /// Non-null only while Work runs; it serves as both the busy flag and the lookup's cancellation
    /// source.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// _closeRequested records a close that was cancelled because a lookup was running; _updating
    /// stops ExchangeChanged from reacting to inputs filled in by code.
    /// </summary>
    private bool _closed, _closeRequested, _updating;
    /// <summary>
    /// Owner whose own closing started the deferred close; Work closes it after this window closes.
    /// </summary>
    private Window? _ownerAwaitingClose;
    /// <summary>
    /// Exchange the current candidate list was found for; the list stays only while the input
    /// matches it.
    /// </summary>
    private string _candidateExchange = "";

    /// <summary>
    /// Returns a fresh dictionary, so callers cannot change the window's choices.
    /// </summary>
    public IReadOnlyDictionary<int, TALRIVO.Persistence.LegacyFutureContractChoice> Choices => new Dictionary<int, TALRIVO.Persistence.LegacyFutureContractChoice>(_choices);
    private TALRIVO.Persistence.LegacyFutureContractRequest? Request => (FutureRowsList.SelectedItem as RowChoice)?.Request;

    public LegacyFutureContractsWindow()
    {
        InitializeComponent();
        FutureRowsList.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        FutureCandidatesList.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        // With no lookup running the close goes ahead; otherwise it is cancelled and the lookup is
        // cancelled, so Work's finally block can close the window once the lookup unwinds.
        Closing += (_, e) =>
        {
            if (_operation is null) return;
            if (e.CloseReason == WindowCloseReason.OwnerWindowClosing)
                _ownerAwaitingClose = Owner as Window;
            e.Cancel = true;
            _closeRequested = true;
            _operation.Cancel();
            Loc.BindExpression(FutureChoiceStatusLabel, TextBlock.TextProperty,
                static () => Loc.Text("Replay_Waiting_for_contract_lookup_cancellation_4164c20"));
        };
        // Disposing the registration stops a later parent cancellation from posting Close to a
        // window that is already closed.
        Closed += (_, _) =>
        {
            _closed = true;
            _parentCancellation.Dispose();
            _operation?.Cancel();
        };
    }

    public LegacyFutureContractsWindow(
        IReadOnlyList<TALRIVO.Persistence.LegacyFutureContractRequest> requests,
        IReadOnlyDictionary<int, TALRIVO.Persistence.LegacyFutureContractChoice> choices,
        Func<TALRIVO.Domain.ResolvedInstrument, CancellationToken, Task<IReadOnlyList<TALRIVO.Domain.ResolvedInstrument>>>? find,
        Func<bool> connected,
        CancellationToken parentToken) : this()
    {
        _requests = requests; _find = find; _connected = connected; _parentToken = parentToken;
        // Copies only the given choices whose row matches a request, and validates each one before
        // keeping it.
        foreach (var request in requests)
            if (choices.GetValueOrDefault(request.Source.Row) is { } choice)
            {
                TALRIVO.Persistence.LegacyFutureContractChoices.Validate(request, choice);
                _choices.Add(request.Source.Row, choice);
            }
        // Selects the first row, or nothing when requests is empty.
        RefreshRows(requests.FirstOrDefault()?.Source.Row);
        // The callback may run off the UI thread, so Close is posted to the dispatcher; _closed
        // stops a second close.
        _parentCancellation = parentToken.Register(() => Dispatcher.UIThread.Post(() => { if (!_closed) Close(); }));
    }

    private void RefreshRows(int? row)
    {
        // Label order: the kept choice's symbol and expiry, else the source expiry if one exists,
        // else a prompt to choose.
        FutureRowsList.ItemsSource = _requests.Select(request => new RowChoice(request,
            _choices.TryGetValue(request.Source.Row, out var choice) ? choice.Instrument.DisplaySymbol + " · " + choice.Instrument.LastTradeDateOrContractMonth :
            request.Seed.LastTradeDateOrContractMonth.Length > 0 ? Loc.Text("Replay_Source_expiry_3d4a760") + request.Seed.LastTradeDateOrContractMonth : Loc.Text("Replay_Expiry_to_choose_9249483"))).ToArray();
        // The rebuilt items are new objects, so the selection is restored by row number; a null
        // row leaves nothing selected.
        FutureRowsList.SelectedItem = FutureRowsList.Items.OfType<RowChoice>().FirstOrDefault(item => item.Request.Source.Row == row);
        UpdateButtons();
    }

    private void FutureRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Selection events can fire before the named controls are assigned; a cleared selection
        // changes nothing.
        if (FutureSourceLabel is null || Request is not { } request) return;
        _updating = true;
        // A kept choice's exchange and expiry take precedence over the source seed.
        FutureExchangeInput.Text = _choices.GetValueOrDefault(request.Source.Row)?.Instrument.Exchange ?? request.Seed.Exchange;
        FutureExactExpiryInput.Text = _choices.GetValueOrDefault(request.Source.Row)?.Instrument.LastTradeDateOrContractMonth ?? request.Seed.LastTradeDateOrContractMonth;
        // Clears candidates from the previous row so they cannot be applied to this one.
        _candidateExchange = "";
        FutureCandidatesList.ItemsSource = Array.Empty<CandidateChoice>();
        _updating = false;
        Loc.BindExpression(FutureSourceLabel, TextBlock.TextProperty,
            () => $"{request.Source.Stock} · {request.Seed.Symbol} · {request.Seed.Currency}"
                + (request.Seed.Multiplier.Length > 0 ? " · × " + request.Seed.Multiplier : Loc.Text("Replay_source_multiplier_unavailable_1b98622")));
        // The lambda reads _choices each time it is evaluated, so the label follows later choices
        // for this row.
        Loc.BindExpression(FutureChosenLabel, TextBlock.TextProperty,
            () => _choices.GetValueOrDefault(request.Source.Row) is { } choice
                ? Loc.Text("Replay_Chosen_c939089") + Describe(choice)
                : Loc.Text("Replay_No_row_choice_yet_the_source_expiry_remains_u_4a061df"));
        UpdateButtons();
    }

    private void ExchangeChanged(object? sender, TextChangedEventArgs e)
    {
        if (FutureCandidatesList is null || _updating) return;
        // Example: candidates found for "CME" survive typing " cme", because the text is trimmed
        // and compared case-insensitively; typing "CBOT" empties the list.
        if (!string.Equals((FutureExchangeInput.Text ?? "").Trim(), _candidateExchange, StringComparison.OrdinalIgnoreCase))
            FutureCandidatesList.ItemsSource = Array.Empty<CandidateChoice>();
        UpdateButtons();
    }

    private void CandidateSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (FutureCandidateDetails is null) return;
        Loc.BindExpression(FutureCandidateDetails, TextBlock.TextProperty,
            () => FutureCandidatesList.SelectedItem is CandidateChoice candidate
            ? Desktop.ViewModels.StrategyContractSelection.Describe(candidate.Instrument) + " · " + candidate.Instrument.MarketCode
            : Loc.Text("Replay_No_broker_contract_selected_a87950f"));
        Loc.BindExpression(FutureCandidateDetails, ToolTip.TipProperty,
            () => FutureCandidatesList.SelectedItem is CandidateChoice candidate
                ? Loc.Text("Replay_IB_contract_30e7d90") + candidate.Instrument.ConId.ToString()
                : null);
        UpdateButtons();
    }

    /// <summary>
    /// Work catches every exception, so failures from this async void handler end up in the status
    /// label rather than escaping.
    /// </summary>
    private async void FindFutureContracts(object? sender, RoutedEventArgs e) => await Work(async token =>
    {
        if (Request is not { } request || _find is null) throw new InvalidOperationException(Loc.Text("Replay_Contract_lookup_is_unavailable_99436a8"));
        if (!_connected()) throw new InvalidOperationException(Loc.Text("Replay_Connect_the_broker_from_the_main_desk_before__0d073f7"));
        var exchange = (FutureExchangeInput.Text ?? "").Trim().ToUpperInvariant();
        // Both an empty exchange and the literal text "NULL" are rejected.
        if (exchange.Length == 0 || exchange == "NULL") throw new ArgumentException(Loc.Text("Replay_Enter_the_contract_exchange_6ef4359"));
        FutureCandidatesList.ItemsSource = Array.Empty<CandidateChoice>();
        // Blanks the identity and expiry fields so the lookup is not narrowed to one specific
        // contract; only the exchange typed by the user is kept.
        var searchSeed = TALRIVO.Persistence.LegacyFutureContractChoices.NormalizeFceLookup(request.Seed) with
        {
            Exchange = exchange,
            ConId = 0,
            LastTradeDateOrContractMonth = "",
            LocalSymbol = "",
            PersistenceKey = ""
        };
        Loc.BindExpression(FutureChoiceStatusLabel, TextBlock.TextProperty,
            static () => Loc.Text("Replay_Finding_future_contracts_current_subscription_a343a35"));
        var candidates = await _find(searchSeed, token);
        // Rechecks cancellation in case the lookup returned without honouring the token.
        token.ThrowIfCancellationRequested();
        // "Today" is taken in the workspace default time zone, not the machine's, before it is
        // passed to the candidate filter.
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(
            DateTimeOffset.UtcNow,
            TALRIVO.Domain.WorkspaceTimeZone.Resolve(TALRIVO.Domain.WorkspaceTimeZone.DefaultId)).DateTime);
        candidates = TALRIVO.Persistence.LegacyFutureContractChoices.Candidates(request, candidates, today);
        // Stored only after a successful lookup, so ExchangeChanged keeps this list until the
        // exchange text changes.
        _candidateExchange = exchange;
        FutureCandidatesList.ItemsSource = candidates.Select(instrument => new CandidateChoice(instrument)).ToArray();
        Loc.BindExpression(FutureChoiceStatusLabel, TextBlock.TextProperty,
            () => Loc.Format("Replay_0_compatible_unexpired_contracts_Select_an_ex_a9246aa", candidates.Count)
                + (candidates.Count == 0 ? Loc.Text("Replay_Review_the_exchange_or_prepare_an_expiry_look_66ee803") : ""));
    });

    private void UseCandidate(object? sender, RoutedEventArgs e) => SelectChoice(request =>
    {
        if (FutureCandidatesList.SelectedItem is not CandidateChoice candidate)
            throw new ArgumentException(Loc.Text("Replay_Select_an_IB_contract_first_f08b587"));
        // The current UTC time is passed along with the selected instrument to build the
        // broker-contract choice.
        return TALRIVO.Persistence.LegacyFutureContractChoices.BrokerContract(request, candidate.Instrument, DateTimeOffset.UtcNow);
    });

    /// <summary>
    /// Builds a choice from the typed expiry and exchange, then rejects it if no expiry date can be
    /// resolved or the date falls before today in the workspace time zone.
    /// </summary>
    private void UseExpiry(object? sender, RoutedEventArgs e) => SelectChoice(request =>
    {
        var choice = TALRIVO.Persistence.LegacyFutureContractChoices.ExactExpiry(
            request,
            FutureExactExpiryInput.Text ?? "",
            FutureExchangeInput.Text ?? "",
            DateTimeOffset.UtcNow);
        // Example: if it is already the 15th in the workspace zone, an expiry resolving to the
        // 14th is rejected and the 15th is accepted.
        var minimumValidDate = TimeZoneInfo.ConvertTime(
            DateTimeOffset.UtcNow,
            TALRIVO.Domain.WorkspaceTimeZone.Resolve(TALRIVO.Domain.WorkspaceTimeZone.DefaultId)).DateTime.Date;
        if (!TALRIVO.Application.Services.FuturesRolloverService.TryResolveFutureExpiryDate(
                choice.Instrument,
                out var expiry)
            || expiry.Date < minimumValidDate)
            throw new ArgumentException(Loc.Text("Replay_Choose_a_current_or_future_contract_month_the_69c9957"));
        return choice;
    });

    private void SelectChoice(Func<TALRIVO.Persistence.LegacyFutureContractRequest, TALRIVO.Persistence.LegacyFutureContractChoice> select)
    {
        // Ignored while a lookup runs, after close, or with no row selected.
        if (_operation is not null || _closed || Request is not { } request) return;
        try
        {
            _parentToken.ThrowIfCancellationRequested();  // match a concurrently closing parent
            var choice = select(request);
            _choices[request.Source.Row] = choice;
            RefreshRows(request.Source.Row);
            Loc.BindExpression(FutureChoiceStatusLabel, TextBlock.TextProperty,
                () => Loc.Text("Replay_Kept_for_review_bf07058") + Describe(choice) + Loc.Text("Replay_No_subscription_was_changed_7860973"));
        }
        catch (Exception error) { ReplayLocalization.BindText(FutureChoiceStatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(error.Message)); }
    }

    /// <summary>
    /// The suffix says whether the choice still needs a broker lookup (exact expiry) or is already
    /// an identified contract.
    /// </summary>
    private static string Describe(TALRIVO.Persistence.LegacyFutureContractChoice choice)
        => Desktop.ViewModels.StrategyContractSelection.Describe(choice.Instrument) + " · " + choice.Instrument.Exchange + (choice.Method == TALRIVO.Persistence.LegacyFutureChoiceMethod.ExactExpiry ? Loc.Text("Replay_lookup_awaiting_IB_identity_18688a9") : Loc.Text("Replay_identified_IB_contract_7cbf301"));

    private void ClearChoice(object? sender, RoutedEventArgs e)
    {
        // Ignored while a lookup runs, so a finished lookup cannot act on a row the user meant to
        // clear.
        if (_operation is not null || Request is not { } request) return;
        _choices.Remove(request.Source.Row);
        RefreshRows(request.Source.Row);
        Loc.BindExpression(FutureChoiceStatusLabel, TextBlock.TextProperty,
            static () => Loc.Text("Replay_Row_choice_cleared_the_original_source_is_kep_c904618"));
    }

    private void CancelLookup(object? sender, RoutedEventArgs e) => _operation?.Cancel();
    private void KeepChoices(object? sender, RoutedEventArgs e)
    {
        // Close(true) returns true as the dialog result; it is refused while busy or once the
        // parent is cancelled.
        if (_operation is null && !_parentToken.IsCancellationRequested) Close(true);
    }
    /// <summary>
    /// Goes through the Closing handler, so the close is deferred while a lookup runs.
    /// </summary>
    private void CloseChoices(object? sender, RoutedEventArgs e) => Close();

    private void UpdateButtons()
    {
        // Null while controls are still being created during InitializeComponent.
        if (FutureConnectionLabel is null) return;
        var idle = !_closed && _operation is null;
        var hasRequest = Request is not null;
        FutureExchangeInput.IsEnabled = FutureExactExpiryInput.IsEnabled = FutureRowsList.IsEnabled = idle;
        FindFutureContractsButton.IsEnabled = idle && hasRequest && _find is not null && _connected();
        UseFutureCandidateButton.IsEnabled = idle && hasRequest && FutureCandidatesList.SelectedItem is CandidateChoice;
        UseFutureExpiryButton.IsEnabled = idle && hasRequest;
        ClearFutureChoiceButton.IsEnabled = idle && Request is { } request && _choices.ContainsKey(request.Source.Row);
        KeepFutureChoicesButton.IsEnabled = idle;
        // Cancel is enabled only while a lookup is running.
        CancelFutureLookupButton.IsEnabled = !idle && !_closed;
        Loc.BindExpression(FutureConnectionLabel, TextBlock.TextProperty,
            () => _connected()
                ? Loc.Text("Replay_Broker_connected_contract_lookup_only_Choose__aa1bf0a")
                : Loc.Text("Replay_Broker_disconnected_prepare_an_expiry_lookup__24750ce"));
    }

    /// <summary>
    /// Runs a single cancellable lookup: its token is linked to the parent token, so a parent
    /// cancellation also ends the lookup.
    /// </summary>
    private async Task Work(Func<CancellationToken, Task> action)
    {
        // A second request while one is running, or after close, is dropped without running.
        if (_operation is not null || _closed) return;
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_parentToken);
        _operation = operation;
        UpdateButtons();
        try { await action(operation.Token); }
        catch (OperationCanceledException) { Loc.BindExpression(FutureChoiceStatusLabel, TextBlock.TextProperty, static () => Loc.Text("Replay_Lookup_cancelled_Previously_kept_row_choices__d252c2f")); }
        catch (Exception error) { ReplayLocalization.BindText(FutureChoiceStatusLabel, TextBlock.TextProperty, ReplayLocalization.Text(error.Message)); }
        finally
        {
            // Cleared before the deferred close below, because the Closing handler would otherwise
            // cancel that close again.
            _operation = null;
            UpdateButtons();
            if (_closeRequested && !_closed)
            {
                // Preserve the deferred-owner close after cancellation without re-entering Avalonia's close operation.
                var owner = _ownerAwaitingClose;
                _ownerAwaitingClose = null;
                Close();
                // Posted so the owner's close runs after this window's close has returned.
                if (owner is not null) Dispatcher.UIThread.Post(owner.Close);
            }
        }
    }
}
