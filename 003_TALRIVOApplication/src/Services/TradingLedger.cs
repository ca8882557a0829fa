/*
 * Keeps an in-memory trading ledger for one account and connection. Events are fed one at a time
 * to Apply, and Snapshot reads the ledger back. Recorded decisions are validated and stored by ID
 * whatever the current generation. These are intents, cancellations, amendments, protections,
 * liquidations, risk results, scheduled closes and strategy paper runs. Broker events are orders,
 * statuses, executions, commissions, completion markers and errors, and they count only within the
 * generation opened by the latest SnapshotStarted. Every accepted event gets a sequence number and
 * joins a journal of the 500 most recent. Snapshot joins each order to its status and its
 * non-superseded executions, and takes executed quantity and average price from executions rather
 * than from status.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Folds bounded order/execution events into an immutable view. IB receipt is not presented as proof of fill.
/// </summary>
public sealed class TradingLedger
{
    /// <summary>
    /// Latest progress per mandate ID; a new entry for a known mandate is checked against the
    /// stored one before it replaces it.
    /// </summary>
    private readonly Dictionary<string, StrategyPaperProgress> _paperRuns = [];
    /// <summary>
    /// Apply hands every event to this journal first, before any validation, so it also sees events
    /// that Apply later rejects or drops.
    /// </summary>
    private readonly CombinedPaperJournal _combinedPaper = new();
    /// <summary>
    /// Recorded decisions keyed by the ID inside their payload; a later event with the same ID
    /// replaces the earlier version.
    /// </summary>
    private readonly Dictionary<string, OrderIntent> _intents = [];
    private readonly Dictionary<string, OrderCancellationIntent> _cancellations = [];
    private readonly Dictionary<string, OrderAmendmentIntent> _amendments = [];
    private readonly Dictionary<string, ScheduledCloseProgress> _scheduledCloses = [];
    private readonly Dictionary<string, OrderProtectionIntent> _protections = [];
    private readonly Dictionary<string, OrderLiquidationIntent> _liquidations = [];
    /// <summary>
    /// Risk refusals and amendment risk checks are keyed by the event ID rather than by an ID
    /// inside the payload.
    /// </summary>
    private readonly Dictionary<string, OrderRiskRejection> _riskRejections = [];
    private readonly Dictionary<string, OrderAmendmentRiskCheck> _amendmentChecks = [];
    /// <summary>
    /// Account, connection, generation, state, message and completion flags; Snapshot copies it and
    /// fills in the collections.
    /// </summary>
    private TradingLedgerSnapshot _header = new();
    /// <summary>
    /// Broker orders keyed by Key, each with the generation in which it was last reported, so
    /// Snapshot can tell current orders from historical ones.
    /// </summary>
    private readonly Dictionary<string, (BrokerOrder Order, string Generation)> _orders = [];
    /// <summary>
    /// Shares keys with _orders; entries are written only through MergeStatus.
    /// </summary>
    private readonly Dictionary<string, BrokerOrderStatus> _statuses = [];
    /// <summary>
    /// These three maps share the execution ID as key and are filled together, keeping only the
    /// first observation of each ID.
    /// </summary>
    private readonly Dictionary<string, BrokerExecution> _executions = [];
    private readonly Dictionary<string, string> _executionGenerations = [];
    /// <summary>
    /// Time of first receipt and the 1-based arrival ordinal among distinct execution IDs.
    /// </summary>
    private readonly Dictionary<string, (DateTimeOffset Received, long Ordinal)> _executionReceipts = [];
    /// <summary>
    /// Keyed by execution ID; a later commission for the same execution replaces the earlier one.
    /// </summary>
    private readonly Dictionary<string, BrokerCommission> _commissions = [];
    /// <summary>
    /// Accepted events paired with their sequence; the oldest are dropped once more than 500 are
    /// held.
    /// </summary>
    private readonly Queue<TradingJournalEntry> _journal = new();
    /// <summary>
    /// Last sequence assigned. A caller-supplied positive sequence overrides it; otherwise it
    /// counts on by one.
    /// </summary>
    private long _sequence;
    /// <summary>Applies the next ordered trading event.</summary>
    public void Apply(TradingEvent item, long sequence = 0)
    {
        _combinedPaper.Apply(item);
        if (item.Kind == TradingEventKind.StrategyPaperChanged)
        {
            // Strategy paper branch: the event and the refresh settings are validated before the
            // ledger identity is touched.
            StrategyPaperContract.Validate(item);
            var progress = item.StrategyPaper!;
            StrategyPaperRefresh.Validate(progress);
            // The first recorded event on an empty ledger fixes account and connection and marks
            // the ledger Historical. Every later event must carry the same pair, or Apply throws
            // before storing anything.
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Strategy paper ledger identity changed.");
            // A mandate seen for the first time with a refresh mode must arrive as Activated; one
            // without a refresh mode is accepted in any outcome.
            if (_paperRuns.TryGetValue(progress.Mandate.Id, out var previous))
                StrategyPaperContract.ValidateProgress(previous, progress);
            else if (progress.Mandate.RefreshMode is not null && progress.Outcome != StrategyPaperOutcome.Activated)
                throw new InvalidDataException("The owned paper mandate has no recorded activation.");
            _paperRuns[progress.Mandate.Id] = progress;
            // Example: with no sequence passed and _sequence at 7, the event is journalled as 8;
            // passing 42 takes 42 as given.
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            // Enqueue then trim, so the journal holds at most 500 entries when Apply returns.
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.ScheduledCloseChanged)
        {
            // Scheduled closes are keyed by occurrence ID and replaced without comparing against
            // earlier progress.
            ScheduledCloseContract.Validate(item);
            var progress = item.ScheduledClose!;
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Scheduled close ledger identity changed.");
            _scheduledCloses[progress.Occurrence.Id] = progress;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.OrderProtectionChanged)
        {
            // The connection and account reached through the protection's plan must match the
            // event envelope before the ledger identity is checked.
            var recovered = item.Protection ?? throw new InvalidDataException("Missing protection.");
            OrderProtectionContract.Validate(recovered);
            if (recovered.Plan.Exposure.Connection.Key != item.Connection ||
                recovered.Plan.Exposure.Parent.Plan.Draft.Account != item.Account)
                throw new InvalidDataException("Protection event identity mismatch.");
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Protection ledger identity changed.");
            // The progress check receives the stored version, or the type's default when this
            // protection ID is new, and may throw before the replacement.
            OrderProtectionProgress.Validate(_protections.GetValueOrDefault(recovered.Id), recovered);
            _protections[recovered.Id] = recovered;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.OrderLiquidationChanged)
        {
            var recovered = item.Liquidation ?? throw new InvalidDataException("Missing liquidation.");
            OrderLiquidationContract.Validate(recovered);
            // Liquidations take the same plan-versus-envelope identity check as protections, then
            // replace any earlier entry with the same ID.
            if (recovered.Plan.Connection.Key != item.Connection ||
                recovered.Plan.Parent.Plan.Draft.Account != item.Account)
                throw new InvalidDataException("Liquidation event identity mismatch.");
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Liquidation ledger identity changed.");
            _liquidations[recovered.Id] = recovered;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.OrderAmendmentRiskChecked)
        {
            // The validator reads the event as a whole; the check stored below is taken from the
            // event once validation has passed.
            OrderAmendmentRiskCheckValidator.Validate(item);
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Amendment risk ledger identity changed.");
            _amendmentChecks[item.Id] = item.AmendmentRiskCheck!;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.OrderRiskRejected)
        {
            OrderRiskRejectionContract.Validate(item);
            // An empty ledger first touched by a risk refusal gets a message stating that no
            // broker snapshot exists at this position.
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical,
                    Message = "Recorded entry risk refusals; no broker snapshot is available at this position."
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Risk rejection ledger identity changed.");
            _riskRejections[item.Id] = item.RiskRejection!;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.OrderCancellationChanged)
        {
            var recovered = item.Cancellation ?? throw new InvalidDataException("Missing recorded cancellation.");
            // Cancellations and amendments are matched through the target order's account and the
            // plan's connection key.
            if (recovered.Plan.Connection.Key != item.Connection ||
                recovered.Plan.Target.Order.Account != item.Account)
                throw new InvalidDataException("Cancellation identity mismatch.");
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Cancellation ledger identity changed.");
            _cancellations[recovered.Id] = recovered;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.OrderAmendmentChanged)
        {
            var recovered = item.Amendment ?? throw new InvalidDataException("Missing recorded amendment.");
            if (recovered.Plan.Connection.Key != item.Connection ||
                recovered.Plan.Target.Order.Account != item.Account)
                throw new InvalidDataException("Amendment identity mismatch.");
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Amendment ledger identity changed.");
            _amendments[recovered.Id] = recovered;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence, item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        if (item.Kind == TradingEventKind.OrderIntentChanged)
        {
            var recovered = item.Intent ?? throw new InvalidDataException("Missing recorded order intent.");
            // Intents are validated as an event and then against any stored version of the same
            // ID, so a bad transition throws before anything is replaced.
            OrderReconciliation.ValidateEvent(item);
            if (_intents.TryGetValue(recovered.Id, out var previous))
                OrderReconciliation.ValidatePrevious(previous, recovered);
            if (recovered.Plan.Connection.Key != item.Connection ||
                recovered.Plan.Draft.Account != item.Account)
                throw new InvalidDataException("Intent identity mismatch.");
            if (_header.State == TradingLedgerState.Empty)
                _header = new TradingLedgerSnapshot
                {
                    Account = item.Account,
                    Connection = item.Connection,
                    State = TradingLedgerState.Historical,
                    Message = "Recorded intentions; no broker snapshot is available at this position."
                };
            if (_header.Account != item.Account || _header.Connection != item.Connection)
                throw new InvalidDataException("Intent ledger identity changed.");
            _intents[recovered.Id] = recovered;
            _sequence = sequence > 0 ? sequence : _sequence + 1;
            _journal.Enqueue(new(_sequence,item));
            while (_journal.Count > 500) _journal.Dequeue();
            return;
        }
        // Starts a new generation. The header is rebuilt as Loading, so completion flags from the
        // previous generation are not carried over, while stored orders, statuses and executions
        // remain.
        if (item.Kind == TradingEventKind.SnapshotStarted)
        {
            // The identity is compared only once the header holds a non-empty connection key.
            if (_header.Connection.Length > 0 && (_header.Connection != item.Connection || _header.Account != item.Account))
                throw new InvalidDataException("Trading ledger identity changed.");
            _header = new()
            {
                Account = item.Account,
                Connection = item.Connection,
                Generation = item.Generation,
                State = TradingLedgerState.Loading,
                StartedAtUtc = item.ReceivedAtUtc,
                LastReceivedAtUtc = item.ReceivedAtUtc,
                Message = "Receiving open orders, completed orders and the executions available from IB."
            };
        }
        else if (_header.State == TradingLedgerState.Empty)
        {
            // A broker event reaching an empty ledger before any start marks it Unavailable, but
            // the event is still journalled and processed below.
            _header = new()
            {
                Account = item.Account,
                Connection = item.Connection,
                Generation = item.Generation,
                State = TradingLedgerState.Unavailable,
                Message = "No start of snapshot was recorded for this ledger."
            };
        }
        else if (item.Generation != _header.Generation || item.Connection != _header.Connection || item.Account != _header.Account)
        {
            // Events from another generation, connection or account are dropped silently, with no
            // sequence and no journal entry.
            return;
        }
        // Reached for SnapshotStarted, for the first event on an empty ledger, or for events of
        // the current generation.
        _sequence = sequence > 0 ? sequence : _sequence + 1;
        _journal.Enqueue(new(_sequence, item));
        while (_journal.Count > 500) _journal.Dequeue();
        _header = _header with { LastReceivedAtUtc = item.ReceivedAtUtc };
        switch (item.Kind)
        {
            case TradingEventKind.OpenOrder:
                var recovered = item.Order ?? throw new InvalidDataException("Missing order.");
                if (recovered.Account != _header.Account) throw new InvalidDataException("Order account mismatch.");
                // Example: PermanentId 9001 gives perm:9001; PermanentId 0 with ClientId 3 and
                // OrderId 17 in generation g gives session:g:3:17.
                var key = Key(recovered.PermanentId, recovered.ClientId, recovered.OrderId, item.Generation);
                var legacy = Key(0, recovered.ClientId, recovered.OrderId, item.Generation);
                // Once a permanent ID is known, the session-keyed entry for the same client and
                // order is removed and its status is merged into the permanent key, so the order
                // is not listed twice.
                if (recovered.PermanentId > 0 && key != legacy)
                {
                    _orders.Remove(legacy);
                    if (_statuses.Remove(legacy, out var oldStatus)) MergeStatus(key, oldStatus);
                }
                // A completed order stays completed: a later open-order report cannot revive it,
                // and the prior status text is kept.
                if (_orders.TryGetValue(key, out var prior) && prior.Order.Completed && !recovered.Completed)
                    recovered = recovered with { Completed = true, Status = prior.Order.Status };
                _orders[key] = (recovered, item.Generation);
                break;
            case TradingEventKind.OrderStatus:
                var status = item.OrderStatus ?? throw new InvalidDataException("Missing order status.");
                var statusKey = Key(status.PermanentId, status.ClientId, status.OrderId, item.Generation);
                // Without a permanent ID, the status attaches to an order of this generation with
                // the same client and order IDs, which may sit under a permanent key. When none
                // matches, the default pair has a null Key and the session key is used.
                if (status.PermanentId <= 0)
                {
                    var matched = _orders.FirstOrDefault(pair =>
                        pair.Value.Generation == item.Generation &&
                        pair.Value.Order.ClientId == status.ClientId &&
                        pair.Value.Order.OrderId == status.OrderId);
                    statusKey = matched.Key ?? statusKey;
                }
                MergeStatus(statusKey, status);
                break;
            case TradingEventKind.Execution:
                var execution = item.Execution ?? throw new InvalidDataException("Missing execution.");
                // Executions must belong to the header account and have positive quantity and
                // price and a non-blank ID.
                if (execution.Account != _header.Account ||
                    execution.Quantity <= 0 || execution.Price <= 0 || string.IsNullOrWhiteSpace(execution.ExecutionId))
                    throw new InvalidDataException("Invalid execution.");
                // Re-sending an execution ID is accepted only with the same account, contract,
                // side, quantity and price; the first copy is kept either way.
                if (_executions.TryGetValue(execution.ExecutionId, out var seen) &&
                    (seen.Account != execution.Account || seen.Instrument.ConId != execution.Instrument.ConId ||
                     seen.Side != execution.Side || seen.Quantity != execution.Quantity || seen.Price != execution.Price))
                    throw new InvalidDataException("Conflicting execution payload for the same execution ID. A correction requires a distinct ID.");
                _executions.TryAdd(execution.ExecutionId, execution);
                _executionGenerations.TryAdd(execution.ExecutionId, item.Generation);
                // The ordinal is the count after insertion, so the third distinct execution gets
                // 3. For a repeated ID this TryAdd does nothing, and the first receipt stands.
                _executionReceipts.TryAdd(execution.ExecutionId, (item.ReceivedAtUtc, _executions.Count));
                break;
            case TradingEventKind.Commission:
                var commission = item.Commission ?? throw new InvalidDataException("Missing commission.");
                _commissions[commission.ExecutionId] = commission;
                break;
            case TradingEventKind.OpenOrdersComplete:
                // Completion markers count only while Loading or Ready, so they are ignored on
                // Historical, Unavailable or Faulted headers.
                if (_header.State is TradingLedgerState.Loading or TradingLedgerState.Ready)
                    _header = _header with { OpenOrdersComplete = true };
                break;
            case TradingEventKind.CompletedOrdersComplete:
                if (_header.State is TradingLedgerState.Loading or TradingLedgerState.Ready)
                    _header = _header with { CompletedOrdersComplete = true };
                break;
            case TradingEventKind.ExecutionsComplete:
                if (_header.State is TradingLedgerState.Loading or TradingLedgerState.Ready)
                    _header = _header with { ExecutionsComplete = true };
                break;
            case TradingEventKind.Error:
                // Error and Invalidated keep the completion flags. Because the state is no longer
                // Loading, the Ready promotion below cannot happen until a new SnapshotStarted.
                _header = _header with { State = TradingLedgerState.Faulted, Message = item.Message };
                break;
            case TradingEventKind.Invalidated:
                _header = _header with { State = TradingLedgerState.Unavailable, Message = item.Message };
                break;
        }
        // Ready needs all three completion markers within one Loading generation, in any order of
        // arrival.
        if (_header.State == TradingLedgerState.Loading && _header.OpenOrdersComplete &&
            _header.CompletedOrdersComplete && _header.ExecutionsComplete)
            _header = _header with
            {
                State = TradingLedgerState.Ready,
                Message = "IB snapshot received. Execution history is limited to what IB returned; absent orders are not inferred cancelled. Refresh to discover other clients' orders."
            };
    }
    /// <summary>
    /// A terminal status is never replaced by a non-terminal one, and filled quantity never goes
    /// down. Example: with Filled 50 stored and Filled 30 arriving, the new status keeps its own
    /// text but takes Filled, Remaining and AverageFillPrice from the stored one.
    /// </summary>
    private void MergeStatus(string key, BrokerOrderStatus status)
    {
        if (_statuses.TryGetValue(key, out var previous))
        {
            if (Terminal(previous.Status) && !Terminal(status.Status)) status = previous;
            else if (previous.Filled > status.Filled)
                status = status with { Filled = previous.Filled, Remaining = previous.Remaining, AverageFillPrice = previous.AverageFillPrice };
        }
        _statuses[key] = status;
    }
    /// <summary>Creates an immutable snapshot with execution supersession made explicit.</summary>
    public TradingLedgerSnapshot Snapshot()
    {
        // Groups executions into correction families and keeps, per family, the ID with the
        // highest numeric suffix. Example: IDs a.1 and a.2 share family a, and a.1 becomes
        // superseded.
        var latest = _executions.Values
            .GroupBy(item => CorrectionFamily(item.ExecutionId).Family)
            .ToDictionary(group => group.Key,
                group => group.MaxBy(item => CorrectionFamily(item.ExecutionId).Suffix)!.ExecutionId);
        // The third argument is true when the execution is not its family's latest; a missing
        // commission is passed as the default value.
        var executions = _executions.Values.Select(item => new ObservedExecution(
            item,
            _commissions.GetValueOrDefault(item.ExecutionId),
            latest[CorrectionFamily(item.ExecutionId).Family] != item.ExecutionId)
        {
            FirstReceivedAtUtc = _executionReceipts[item.ExecutionId].Received,
            FirstObservationOrdinal = _executionReceipts[item.ExecutionId].Ordinal,
            Generation = _executionGenerations[item.ExecutionId]
        }).ToArray();
        // Each order is paired with its status by key, and the result is sorted by client ID, then
        // order ID.
        var orders = _orders.Select(pair =>
        {
            var order = pair.Value.Order;
            var status = _statuses.GetValueOrDefault(pair.Key);
            // Only non-superseded executions count. An order with a permanent ID matches on it;
            // without one, the execution must also lack a permanent ID and share generation,
            // client ID and order ID.
            var related = executions.Where(item => !item.Superseded &&
                item.Execution.Account == order.Account &&
                (order.PermanentId > 0
                    ? item.Execution.PermanentId == order.PermanentId
                    : item.Execution.PermanentId == 0 &&
                      _executionGenerations[item.Execution.ExecutionId] == pair.Value.Generation &&
                      item.Execution.ClientId == order.ClientId &&
                      item.Execution.OrderId == order.OrderId)).ToArray();
            // Example: 100 at 10 and 50 at 13 give an executed quantity of 150 and an average
            // price of 1650 / 150 = 11. With no executions the average is null.
            var executed = related.Sum(item => item.Execution.Quantity);
            var sameGeneration = pair.Value.Generation == _header.Generation;
            // The note compares status Filled with executed quantity only for orders of the
            // current generation; older orders are labelled historical.
            var note = sameGeneration
                ? status?.Filled is decimal statusQuantity && statusQuantity != executed
                    ? "Status quantity differs from received executions; history/reconciliation is incomplete."
                    : "Execution quantity is derived from execution IDs, not order status."
                : "Historical order; not observed in this snapshot.";
            return new ObservedOrder(order, status, sameGeneration, executed,
                executed == 0 ? null : related.Sum(item => item.Execution.Quantity * item.Execution.Price) / executed,
                note);
        }).OrderBy(item => item.Order.ClientId).ThenBy(item => item.Order.OrderId).ToArray();
        // AmendmentRiskChecks and StrategyPaperRuns become null when empty, while the other
        // collections become empty arrays; the journal is copied in queue order.
        return _header with
        {
            AmendmentRiskChecks = _amendmentChecks.Count == 0 ? null : _amendmentChecks.Values.ToArray(),
            StrategyPaperRuns = _paperRuns.Count == 0 ? null : _paperRuns.Values.ToArray(),
            ScheduledCloses = _scheduledCloses.Values.ToArray(),
            Protections = _protections.Values.ToArray(),
            Liquidations = _liquidations.Values.ToArray(),
            RiskRejections = _riskRejections.Values.ToArray(),
            Intents = _intents.Values.ToArray(),
            Cancellations = _cancellations.Values.ToArray(),
            Amendments = _amendments.Values.ToArray(),
            Orders = orders,
            Executions = executions,
            Journal = [.. _journal]
        };
    }
    /// <summary>Identifies a terminal broker status.</summary>
    public static bool Terminal(string status) => status is "Filled" or "Cancelled" or "ApiCancelled" or "Inactive";
    /// <summary>
    /// Permanent keys ignore generation, so an order keeps one entry across snapshots; session keys
    /// differ per generation.
    /// </summary>
    private static string Key(long permanentId, int clientId, int orderId, string generation) =>
        permanentId > 0 ? $"perm:{permanentId}" : $"session:{generation}:{clientId}:{orderId}";
    /// <summary>
    /// Splits at the last dot when the text after it is plain digits, with no sign, spaces or
    /// separators, and fits a long. Otherwise the whole ID is the family with suffix 0, and a dot
    /// at index 0 never splits. Example: x.y.12 gives (x.y, 12), and x.y.z gives (x.y.z, 0).
    /// </summary>
    internal static (string Family, long Suffix) CorrectionFamily(string id)
    {
        var separator = id.LastIndexOf('.');
        return separator > 0 && long.TryParse(id.AsSpan(separator + 1), NumberStyles.None,
            CultureInfo.InvariantCulture, out var suffix) ? (id[..separator], suffix) : (id, 0);
    }
}
