/*
 * Runs a scheduled close of one bracket position to completion. Each step calls the injected
 * Refresh for the target account, asks OrderCommandService for a review, and then does one of
 * three things: stop, cancel one order, or send one market exit. After a send it waits until the
 * broker reports that exact order terminal, then reconciles it. Every phase is appended to the
 * trading journal as a ScheduledCloseChanged event for the occurrence. On failure the service
 * throws and never resends.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

// The stopping executor for a claimed running occurrence. One bounded loop
// (≤6 steps) refreshes the account and prepares exactly one next action per
// iteration: cancel one remaining owned order, or market-close the freshly
// reconciled exposure, or stop at a fresh flat confirmation.
public sealed class ScheduledCloseService {
    private OrderCommandService Commands;
    private readonly TALRIVO.Application.Abstractions.ITradingStore Journal;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Called with the account and the token, once at the start of each step and once on each wait
    /// attempt, so reviews and ledger lookups always follow a refresh.
    /// </summary>
    private Func<string, CancellationToken, Task> Refresh;

    public ScheduledCloseService(OrderCommandService commands, TALRIVO.Application.Abstractions.ITradingStore journal,
        Func<string, CancellationToken, Task> refresh, TimeProvider? clock = null) {
        Commands = commands; Journal = journal; Refresh = refresh; _clock = clock ?? TimeProvider.System;
    }

    public Task ObserveOccurrenceAsync(SessionTaskDefinition definition, SessionOccurrence occurrence, CancellationToken token = default) {
        // Only close-bracket tasks whose occurrence is not yet completed are journaled, using the
        // occurrence's own message with no command id or evidence; anything else returns an
        // already completed task.
        if (definition.Action != SessionTaskAction.CloseBracket || occurrence.State == SessionRunState.Completed) return Task.CompletedTask;
        return Record(definition, occurrence, ScheduledClosePhase.Occurrence, occurrence.Message, null, null, token);
    }

    public async Task ExecuteAsync(SessionTaskDefinition definition, SessionOccurrence occurrence, CancellationToken token = default) {
        ScheduledCloseContract.ValidateTarget(definition);
        // The occurrence must already be claimed, meaning Running, and must belong to this
        // definition, before any broker command is prepared.
        if (occurrence.State != SessionRunState.Running || occurrence.TaskId != definition.Id)
            throw new InvalidOperationException("A claimed running occurrence is required.");
        var target = definition.CloseTarget!;
        for (var step = 0; step < 6; step++) {
            token.ThrowIfCancellationRequested();
            await Refresh(target.Account, token);
            var review = await Commands.ReviewScheduledCloseAsync(target, token);
            // Flat needs both conditions: zero open quantity and every evidence order terminal. An
            // empty order list counts as all terminal, because All returns true on an empty
            // sequence.
            if (review.Evidence.OpenQuantity == 0 && review.Evidence.Orders.All(OrderLiquidationContract.Terminal)) {
                await Record(definition, occurrence, ScheduledClosePhase.Closed, "All owned orders are terminal and the fresh account position is flat.", null, review.Evidence, token);
                return;
            }
            // Cancellation comes before liquidation. A protection id wins over a leg offset when
            // both are set, and its last flag is true only when the offset equals 1.
            if (review.CancelLegOffset.HasValue || review.CancelProtectionId != null) {
                var cancellation = review.CancelProtectionId != null
                    ? await Commands.PrepareProtectionCancellationAsync(review.CancelProtectionId, acknowledged: true, token, review.CancelLegOffset == 1)
                    : await Commands.PrepareCancellationAsync(target.ParentIntentId, review.CancelLegOffset!.Value, linkedOrderRiskAcknowledged: true, token);
                // The prepared command is journaled before it is sent, so its id is already
                // recorded if the send or the wait throws.
                await Record(definition, occurrence, ScheduledClosePhase.CancellationPrepared, "Prepared exact order cancellation; later steps wait for fresh broker confirmation.", cancellation.Id, review.Evidence, token);
                await Commands.SendScheduledCancellationAsync(cancellation.Id, target, token);
                await WaitForTerminal(target.Account, cancellation.Plan.Target.Order.OrderReference, cancellation.Plan.Target.Order.OrderId, cancellation.Plan.Target.Order.ClientId, token);
                var reconciled = await Commands.ReconcileCancellationAsync(cancellation.Id, token);
                await Record(definition, occurrence, ScheduledClosePhase.CancellationObserved, reconciled.Message, reconciled.Id, null, token);
                // Each cancellation uses up one of the six steps. The next step refreshes and
                // reviews again before it chooses anything.
                continue;
            }
            // The exit quantity is the open quantity taken from this step's fresh review, not a
            // stored value.
            var liquidation = await Commands.PrepareLiquidationAsync(target.ParentIntentId, review.Evidence.OpenQuantity,
                unprotectedRiskAcknowledged: true, token);
            await Record(definition, occurrence, ScheduledClosePhase.LiquidationPrepared, "Prepared one market exit for the freshly reconciled residual quantity.", liquidation.Id, review.Evidence, token);
            await Commands.SendLiquidationAsync(liquidation.Id, token);
            // The liquidation order is matched by using the liquidation command id as its order
            // reference.
            await WaitForTerminal(target.Account, liquidation.Id, liquidation.Plan.Reservation.FirstOrderId, liquidation.Plan.Connection.ClientId, token);
            var result = await Commands.ReconcileLiquidationAsync(liquidation.Id, token);
            await Record(definition, occurrence, ScheduledClosePhase.LiquidationObserved, result.Message, result.Id, null, token);
            // When the remaining exposure is zero the loop runs again, so a fresh review can
            // confirm flat and record Closed.
            if (result.RemainingExposure != 0) throw new InvalidOperationException(
                "Scheduled market exit is terminal with residual exposure. Review it in Order desk; no additional exit was sent.");
        }
        // For example, six steps that each prepare a cancellation without reaching flat end here.
        throw new InvalidOperationException("Scheduled close exceeded its bounded number of steps. Review orders and position.");
    }

    private async Task WaitForTerminal(string account, string reference, int orderId, int clientId, CancellationToken token) {
        // The delay comes before each check, so giving up takes at least 12 × 2 = 24 seconds of
        // the injected clock.
        for (var attempt = 0; attempt < 12; attempt++) {
            await Task.Delay(TimeSpan.FromSeconds(2), _clock, token);
            await Refresh(account, token);
            // Only orders seen in the current snapshot count, matched on account, reference, order
            // id and client id together.
            var currentSnapshot = Commands.GetContext().Ledger.Orders.Where(order => order.ObservedInCurrentSnapshot
                && order.Order.Account == account
                && order.Order.OrderReference == reference
                && order.Order.OrderId == orderId
                && order.Order.ClientId == clientId).ToArray();
            // Exactly one match must exist and be terminal. No match or duplicate matches keep the
            // loop waiting.
            if (currentSnapshot is [{ } observed] && OrderLiquidationContract.Terminal(observed)) return;
        }
        throw new InvalidOperationException("The exact order has no terminal broker confirmation after bounded refresh attempts. Reconcile the pending command in Order desk; it was not resent.");
    }

    private Task Record(SessionTaskDefinition definition, SessionOccurrence occurrence, ScheduledClosePhase phase,
        string message, string? commandId, ScheduledCloseEvidence? evidence, CancellationToken token) {
        var now = _clock.GetUtcNow();
        // Only the Closed phase marks the occurrence Completed, stamped with the same time and
        // message. Other phases carry the occurrence unchanged.
        if (phase == ScheduledClosePhase.Closed) occurrence = occurrence with { State = SessionRunState.Completed, UpdatedUtc = now, Message = message };
        var progress = new ScheduledCloseProgress(definition, occurrence, phase, now, message) { CommandId = commandId, Evidence = evidence };
        // Generation groups every event of one occurrence under "scheduled-close:" plus its id,
        // and the received time equals the progress timestamp.
        var evt = new TradingEvent {
            Kind = TradingEventKind.ScheduledCloseChanged, Account = definition.CloseTarget!.Account, Connection = definition.CloseTarget.Connection,
            Generation = "scheduled-close:" + occurrence.Id, ReceivedAtUtc = progress.UpdatedAtUtc, ScheduledClose = progress, Message = message
        };
        // Validation runs before the append, so an event that fails it throws and nothing is
        // written to the journal.
        ScheduledCloseContract.Validate(evt);
        return Journal.AppendAsync(evt, token);
    }
}
