/*
 * Lets the user pick, for each legacy future request row, either a broker contract found through
 * the supplied lookup delegate or an exact-expiry lookup, and keeps the picks in a dictionary
 * keyed by source row. The constructor validates and loads earlier choices, then RefreshRows
 * builds the row list. Selecting a row fills the inputs. Find runs through Work, whose linked
 * cancellation source in _operation acts as the busy flag that UpdateButtons, SelectChoice,
 * ClearChoice and KeepChoices check. A close requested mid-lookup is cancelled, the lookup is
 * cancelled, and Work's finally block completes the close. Parent-token cancellation also closes
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

/// <summary>Choose exact legacy futures without connecting or mutating anything until review is kept.</summary>
public partial class LegacyFutureContractsWindow : Window
{
    /// <summary>
    /// Rows shown in the list, one RowChoice per request; empty for the design-time constructor.
    /// </summary>
    private IReadOnlyList<LegacyFutureContractRequest> _requests = Array.Empty<LegacyFutureContractRequest>();
    /// <summary>
    /// At most one choice per source row: SelectChoice overwrites it and ClearChoice removes it.
    /// </summary>
    private readonly Dictionary<int, LegacyFutureContractChoice> _choices = new();
    /// <summary>
    /// Null in the design-time constructor, which keeps the Find button disabled.
    /// </summary>
    private Func<ResolvedInstrument, CancellationToken, Task<IReadOnlyList<ResolvedInstrument>>>? _find;
    /// <summary>
    /// Polled on every UpdateButtons and before each lookup; false until the real constructor
    /// replaces it.
    /// </summary>
    private Func<bool> _connected = () => false;
    private CancellationToken _parentToken;
    private CancellationTokenRegistration _parentCancellation;
    /// <summary>
    /// Non-null exactly while a lookup runs; every guard that blocks edits or closing during a
    /// lookup tests this field.
    /// </summary>
    private CancellationTokenSource? _operation;
    private bool _closed;
    /// <summary>
    /// Set when a close was cancelled during a lookup, so Work's finally block knows to close
    /// afterwards.
    /// </summary>
    private bool _closeRequested;
    /// <summary>
    /// True while FutureRowSelected writes the inputs, so ExchangeChanged ignores those
    /// programmatic edits.
    /// </summary>
    private bool _updating;
    /// <summary>
    /// Exchange the shown candidates were found on; if the input stops matching it, the candidates
    /// are cleared so none from another exchange can be used.
    /// </summary>
    private string _candidateExchange = "";
    /// <summary>
    /// Owner whose close reached this window mid-lookup; it is closed again once the deferred close
    /// completes.
    /// </summary>
    private Window? _ownerAwaitingClose;

    /// <summary>Immutable selected exact identities, keyed by visible Grid Control row.</summary>
    public IReadOnlyDictionary<int, LegacyFutureContractChoice> Choices => new Dictionary<int, LegacyFutureContractChoice>(_choices);
    /// <summary>
    /// Null when no row is selected, which disables every row-specific button.
    /// </summary>
    private LegacyFutureContractRequest? Request =>
        ((FutureRowsList.SelectedItem as RowChoice)?.Request);

    /// <summary>Creates an empty choice window for design-time loading.</summary>
    public LegacyFutureContractsWindow()
    {
        InitializeComponent();
        Closing += (_, e) =>
        {
            // With no lookup running, the close proceeds normally.
            if (_operation is null) return;
            if (e.CloseReason == WindowCloseReason.OwnerWindowClosing)
                _ownerAwaitingClose = Owner as Window;
            // The close is cancelled so the awaited lookup can unwind first; Work's finally block
            // performs the close.
            e.Cancel = true;
            _closeRequested = true;
            _operation.Cancel();
            FutureChoiceStatusLabel.Text = "Waiting for contract lookup cancellation…";
        };
        Closed += (_, _) =>
        {
            // Disposing the registration stops parent cancellation from posting another Close, and
            // _closed makes Work and SelectChoice refuse further actions.
            _closed = true;
            _parentCancellation.Dispose();
            _operation?.Cancel();
        };
    }

    /// <summary>Shows pending legacy future requests and optional previously kept choices.</summary>
    public LegacyFutureContractsWindow(
        IReadOnlyList<LegacyFutureContractRequest> requests,
        IReadOnlyDictionary<int, LegacyFutureContractChoice> choices,
        Func<ResolvedInstrument, CancellationToken, Task<IReadOnlyList<ResolvedInstrument>>> find,
        Func<bool> connected,
        CancellationToken parentToken) : this()
    {
        _requests = requests;
        _find = find;
        _connected = connected;
        _parentToken = parentToken;
        foreach (var request in requests)
        {
            // Prior choices for rows absent from requests are simply ignored.
            var choice = choices.GetValueOrDefault(request.Source.Row);
            if (choice is null) continue;
            LegacyFutureContractChoices.Validate(request, choice);
            _choices.Add(request.Source.Row, choice);
        }
        // Selects the first row, or nothing when there are no requests.
        RefreshRows(requests.FirstOrDefault()?.Source.Row);
        // The callback may run off the UI thread, or at once if the token is already cancelled, so
        // Close is posted to the UI thread and skipped if the window already closed.
        _parentCancellation = parentToken.Register(() =>
            Avalonia.Threading.Dispatcher.UIThread.Post(() => { if (!_closed) Close(); }));
    }

    private void RefreshRows(int? row)
    {
        // New RowChoice objects are built each time so the labels reflect _choices. The label
        // prefers the kept choice, then the source expiry, then "Expiry to choose" when the seed
        // expiry is empty.
        FutureRowsList.ItemsSource = _requests.Select(request =>
        {
            var selected = _choices.TryGetValue(request.Source.Row, out var choice)
                ? choice.Instrument.DisplaySymbol + " · " + choice.Instrument.LastTradeDateOrContractMonth
                : request.Seed.LastTradeDateOrContractMonth.Length > 0
                    ? "Source expiry " + request.Seed.LastTradeDateOrContractMonth
                    : "Expiry to choose";
            return new RowChoice(request, selected);
        }).ToArray();
        // Reselects by row number because the items are new instances; an unknown or null row
        // leaves nothing selected.
        FutureRowsList.SelectedItem = FutureRowsList.Items.OfType<RowChoice>()
            .FirstOrDefault(item => item.Request.Source.Row == row);
        UpdateButtons();
    }

    private void FutureRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Returns while named controls are still null during initialisation, or when the selection
        // is empty.
        if (FutureSourceLabel is null || Request is not { } request) return;
        _updating = true;
        // A kept choice's exchange and expiry take precedence over the request seed.
        FutureExchangeInput.Text = _choices.GetValueOrDefault(request.Source.Row)?.Instrument.Exchange ?? request.Seed.Exchange;
        FutureExactExpiryInput.Text =
            _choices.GetValueOrDefault(request.Source.Row)?.Instrument.LastTradeDateOrContractMonth ?? request.Seed.LastTradeDateOrContractMonth;
        // Candidates belong to the previously selected row, so they are discarded.
        _candidateExchange = "";
        FutureCandidatesList.ItemsSource = Array.Empty<CandidateChoice>();
        _updating = false;
        FutureSourceLabel.Text = $"{request.Source.Stock} · {request.Seed.Symbol} · {request.Seed.Currency}" +
            (request.Seed.Multiplier.Length > 0 ? " · × " + request.Seed.Multiplier : " · source multiplier unavailable");
        FutureChosenLabel.Text = _choices.GetValueOrDefault(request.Source.Row) is { } choice
            ? "Chosen: " + Describe(choice)
            : "No row choice yet; the source expiry remains unchanged.";
        UpdateButtons();
    }

    private void ExchangeChanged(object? sender, TextChangedEventArgs e)
    {
        if (FutureCandidatesList is null || _updating) return;
        // Comparison is trimmed and case-insensitive: candidates found on "CME" survive " cme",
        // but "NYMEX" clears them.
        if (!string.Equals((FutureExchangeInput.Text ?? "").Trim(), _candidateExchange, StringComparison.OrdinalIgnoreCase))
            FutureCandidatesList.ItemsSource = Array.Empty<CandidateChoice>();
        UpdateButtons();
    }

    private void CandidateSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (FutureCandidateDetails is null) return;
        FutureCandidateDetails.Text = (FutureCandidatesList.SelectedItem as CandidateChoice)?.Instrument is { } instrument
            ? ViewModels.StrategyContractSelection.Describe(instrument) + " · " + instrument.MarketCode
            : "No broker contract selected.";
        // A null tip removes the tooltip when no candidate is selected.
        ToolTip.SetTip(FutureCandidateDetails, (FutureCandidatesList.SelectedItem as CandidateChoice)?.Instrument is { } identity
            ? "IB contract " + identity.ConId
            : null);
        UpdateButtons();
    }

    private async void FindFutureContracts(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Work catches every exception, so nothing escapes this async void handler; thrown
        // messages become the status text.
        await Work(async token =>
        {
            if (Request is not { } request || _find is null) throw new InvalidOperationException("Contract lookup is unavailable.");
            if (!_connected())
                throw new InvalidOperationException("Connect the broker from the main desk before finding contracts, or prepare an exact expiry lookup here.");
            var exchange = (FutureExchangeInput.Text ?? "").Trim().ToUpperInvariant();
            // The literal text "NULL" is rejected like an empty exchange.
            if (exchange.Length == 0 || exchange == "NULL")
                throw new ArgumentException("Enter the contract exchange.");
            FutureCandidatesList.ItemsSource = Array.Empty<CandidateChoice>();
            // The contract id, expiry, local symbol and persistence key are blanked so the lookup
            // is not pinned to the source contract.
            var seed = LegacyFutureContractChoices.NormalizeFceLookup(request.Seed) with
            {
                Exchange = exchange,
                ConId = 0,
                LastTradeDateOrContractMonth = "",
                LocalSymbol = "",
                PersistenceKey = ""
            };
            FutureChoiceStatusLabel.Text = "Finding future contracts; current subscriptions are kept…";
            var found = await _find(seed, token);
            // Stops here if cancellation arrived while the lookup was finishing, before any
            // candidates are shown.
            token.ThrowIfCancellationRequested();
            // "Today" is taken in the workspace default time zone, not UTC, when filtering out
            // expired contracts.
            var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(
                DateTimeOffset.UtcNow, WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId)).DateTime);
            var rows = LegacyFutureContractChoices.Candidates(request, found, today);
            // Recorded only after a successful lookup, so ExchangeChanged compares against the
            // exchange these rows came from.
            _candidateExchange = exchange;
            FutureCandidatesList.ItemsSource = rows.Select(instrument => new CandidateChoice(instrument)).ToArray();
            FutureChoiceStatusLabel.Text = rows.Count + " compatible unexpired contracts. Select an exact expiry." +
                (rows.Count == 0 ? " Review the exchange or prepare an expiry lookup." : "");
        });
    }

    private void UseCandidate(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The throw expression is caught by SelectChoice and shown as status text.
        SelectChoice(request => (FutureCandidatesList.SelectedItem as CandidateChoice)?.Instrument is { } instrument
            ? LegacyFutureContractChoices.BrokerContract(request, instrument, DateTimeOffset.UtcNow)
            : throw new ArgumentException("Select an IB contract first."));
    }

    private void UseExpiry(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        SelectChoice(request =>
        {
            var choice = LegacyFutureContractChoices.ExactExpiry(
                request, FutureExactExpiryInput.Text ?? "", FutureExchangeInput.Text ?? "", DateTimeOffset.UtcNow);
            var today = TimeZoneInfo.ConvertTime(
                DateTimeOffset.UtcNow, WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId)).DateTime.Date;
            // Rejects an expiry that cannot be resolved or that is earlier than today in the
            // workspace zone; an expiry equal to today passes.
            if (!FuturesRolloverService.TryResolveFutureExpiryDate(choice.Instrument, out var expiry) || expiry.Date < today)
                throw new ArgumentException("Choose a current or future contract month; the original historical source is kept.");
            return choice;
        });
    }

    private void SelectChoice(Func<LegacyFutureContractRequest, LegacyFutureContractChoice> select)
    {
        // Ignored during a lookup, after closing, or with no row selected.
        if (_operation is not null || _closed || Request is not { } request) return;
        try
        {
            // Parent cancellation surfaces as an exception whose message becomes the status text.
            _parentToken.ThrowIfCancellationRequested();
            var choice = select(request);
            // Stored only after select returns, so a failing selection leaves the existing choice
            // untouched.
            _choices[request.Source.Row] = choice;
            RefreshRows(request.Source.Row);
            FutureChoiceStatusLabel.Text = "Kept for review: " + Describe(choice) + ". No subscription was changed.";
        }
        catch (Exception error) { FutureChoiceStatusLabel.Text = error.Message; }
    }

    private static string Describe(LegacyFutureContractChoice choice) =>
        ViewModels.StrategyContractSelection.Describe(choice.Instrument) + " · " + choice.Instrument.Exchange +
        (choice.Method == LegacyFutureChoiceMethod.ExactExpiryLookup
            ? " · lookup awaiting IB identity" : " · identified IB contract");

    private void ClearChoice(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_operation is not null || Request is not { } request) return;
        _choices.Remove(request.Source.Row);
        RefreshRows(request.Source.Row);
        FutureChoiceStatusLabel.Text = "Row choice cleared; the original source is kept.";
    }

    private void CancelLookup(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => _operation?.Cancel();
    private void KeepChoices(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Close(true) only when idle and the parent is not cancelled; otherwise the click does
        // nothing.
        if (_operation is null && !_parentToken.IsCancellationRequested) Close(true);
    }
    private void CloseChoices(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();

    private void UpdateButtons()
    {
        // Also reached during initialisation, before named controls exist.
        if (FutureConnectionLabel is null) return;
        var idle = !_closed && _operation is null;
        var hasRow = Request is not null;
        FutureExchangeInput.IsEnabled = FutureExactExpiryInput.IsEnabled = FutureRowsList.IsEnabled = idle;
        FindFutureContractsButton.IsEnabled = idle && hasRow && _find is not null && _connected();
        UseFutureCandidateButton.IsEnabled = idle && hasRow && FutureCandidatesList.SelectedItem is CandidateChoice;
        UseFutureExpiryButton.IsEnabled = idle && hasRow;
        ClearFutureChoiceButton.IsEnabled = idle && Request is { } request && _choices.ContainsKey(request.Source.Row);
        KeepFutureChoicesButton.IsEnabled = idle;
        // Cancel is enabled only while a lookup runs and the window is open.
        CancelFutureLookupButton.IsEnabled = !idle && !_closed;
        FutureConnectionLabel.Text = _connected()
            ? "Broker connected · contract lookup only. Choose an expiry; none is selected automatically."
            : "Broker disconnected · prepare an expiry lookup here, or connect from the main desk to list IB contracts.";
    }

    private async Task Work(Func<CancellationToken, Task> action)
    {
        // Only one operation at a time; further calls while busy or closed return immediately.
        if (_operation is not null || _closed) return;
        // Linked to the parent token, so parent cancellation also cancels the lookup. The source
        // is disposed when the method exits, after the finally block clears _operation.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_parentToken);
        _operation = operation;
        UpdateButtons();
        try { await action(operation.Token); }
        catch (OperationCanceledException) { FutureChoiceStatusLabel.Text = "Lookup cancelled. Previously kept row choices are retained."; }
        catch (Exception error) { FutureChoiceStatusLabel.Text = error.Message; }
        finally
        {
            _operation = null;
            UpdateButtons();
            // Completes a close deferred by the Closing handler; it now proceeds because
            // _operation is null.
            if (_closeRequested && !_closed)
            {
                var owner = _ownerAwaitingClose;
                _ownerAwaitingClose = null;
                Close();
                if (owner is not null)
                    Avalonia.Threading.Dispatcher.UIThread.Post(owner.Close);
            }
        }
    }

    private sealed record RowChoice(LegacyFutureContractRequest Request, string ChoiceLabel)
    {
        /// <summary>
        /// Serves as the list's display text: row and stock on the first line, choice label on the
        /// second.
        /// </summary>
        public override string ToString() => $"Row {Request.Source.Row} · {Request.Source.Stock}\n{ChoiceLabel}";
    }

    private sealed record CandidateChoice(ResolvedInstrument Instrument)
    {
        public override string ToString() =>
            ViewModels.StrategyContractSelection.Describe(Instrument) + " · " + Instrument.MarketCode;
    }
}
