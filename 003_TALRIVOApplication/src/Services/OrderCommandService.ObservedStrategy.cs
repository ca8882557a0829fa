/*
 * Turns a recorded strategy observation into an order intent, but only after re-checking the
 * recorded decision against its captured inputs. PrepareObservedCoreAsync copies and validates the
 * header and frame. For combined sessions it swaps in one member dispatch. It then rebuilds the
 * bracket and the risk report, compares them with the recorded ones by their JSON form, and passes
 * a StrategyOrderSource to PrepareCoreAsync. ValidateStrategySource re-checks that source against
 * the live broker session, the clock and the ledger's transmission claims.
 */
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed partial class OrderCommandService
{
    /// <summary>
    /// A null memberIndex means a standalone proposal. Otherwise it is a 1-based position in the
    /// combined decision's Dispatches and needs a paper mandate id.
    /// </summary>
    private Task<OrderIntent> PrepareObservedCoreAsync(
        StrategyObservationHeader header,
        StrategyObservationFrame frame,
        string observationPath,
        CancellationToken token,
        string? paperMandateId = null,
        int? memberIndex = null)
    {
        // The observed value is copied before validation so a caller cannot
        // alter the decision between the proof checks and the one captured
        // pre-trade risk context.
        header = Json(header);
        frame = Json(frame);
        // Validation runs on the copies, so the checks and every later read see the same values.
        StrategyObservationHistoryContract.ValidateHeader(header);
        StrategyObservationHistoryContract.ValidateFrame(header, frame);
        // The session's methodology is the observed unit. Each member of a
        // combined batch is replayed through the same immutable observation;
        // selecting the method here is deliberately side-effect free.
        var observedConfiguration = header.Configuration;
        // For a member, preparingConfiguration is replaced below, but observedConfiguration is
        // still the one hashed into the source.
        var preparingConfiguration = observedConfiguration;
        if (preparingConfiguration.Signals.Strategy == BacktestStrategy.Combined && memberIndex == null)
            throw new InvalidOperationException("Combined observations require a coordinated dispatch; a member cannot be prepared as a standalone proposal.");
        var evaluator = new StrategyObservationEngine(observedConfiguration, header.Method);
        IReadOnlyList<BracketDraft> reservations = [];
        var decision = frame.Decision;
        if (memberIndex != null)
        {
            if (observedConfiguration.Signals.Strategy != BacktestStrategy.Combined || string.IsNullOrWhiteSpace(paperMandateId))
                throw new InvalidOperationException("Choose a member of the bound combined paper batch.");
            var combined = frame.Decision?.Combined;
            // memberIndex is 1-based, so with 3 dispatches the value 3 selects Dispatches[2], and
            // 0 or 4 is rejected.
            if (combined == null || memberIndex is < 1 || memberIndex > combined.Dispatches.Count)
                throw new InvalidOperationException("Choose a member of the bound combined paper batch.");
            var dispatch = combined.Dispatches[(int)memberIndex - 1];
            reservations = dispatch.ReservationsBefore;
            decision = dispatch.Decision;
            // Each dispatch is one of the strategy's ordinary units. Reuse the
            // ordinary observed-bracket, risk and AutoTrade-account contracts
            // with the committed member strategy and account reservations.
            preparingConfiguration = observedConfiguration with
            {
                StrategyLabel = dispatch.StrategyLabel,
                CombinedLabels = null,
                Signals = observedConfiguration.Signals with { Strategy = dispatch.Strategy, StrategyPriority = null }
            };
        }
        // The frame must come after warm-up: with History.EventCount 50, index 50 fails and 51
        // passes, and a null History allows any positive index. The pattern also binds draft and
        // capturedContext for the rest of the method, and the captured clock must not precede the
        // event's availability.
        if (string.IsNullOrWhiteSpace(header.SessionId) ||
            header.SessionId.Length > 128 ||
            string.IsNullOrWhiteSpace(observationPath) ||
            string.IsNullOrWhiteSpace(frame.RecordingPath) ||
            frame.Index <= (header.History?.EventCount ?? 0) ||
            frame.MarketEvent.Sequence <= 0 ||
            frame.MarketEvent.IsContext || !frame.ProposalsEnabled ||
            decision is not { Disposition: StrategyObservationDisposition.Eligible, Draft: { } draft, Risk.Allowed: true } ||
            decision.Reasons.Count != 0 || frame.Context is not { } capturedContext ||
            !capturedContext.Session.ConnectedAtUtc.HasValue ||
            BrokerConnectionIdentity.From(capturedContext.Session) != preparingConfiguration.Connection ||
            capturedContext.NowUtc < frame.MarketEvent.AvailableAtUtc)
            throw new InvalidOperationException("Choose an eligible, enabled, committed decision after warm-up in the bound observation session.");
        // For a member this compares against the dispatch's own strategy label, not the combined
        // session's label.
        if (draft.Account != preparingConfiguration.Account || draft.Strategy != preparingConfiguration.StrategyLabel)
            throw new InvalidOperationException("The observed bracket does not match its account and strategy.");
        BracketDraft rebuilt;
        if (preparingConfiguration.Signals.Strategy == BacktestStrategy.AutoTrade)
        {
            // Since && binds tighter than ||, the account-selection method is required only for
            // standalone proposals; members skip that part but still need an entry-reason
            // AutoTrade signal and no FutureTrend.
            if (!memberIndex.HasValue && !StrategyObservationMethods.SelectsUsingAccount(header.Method) ||
                decision.AutoTrade is not { Reason: AutoTradeDecisionReason.Entry } ||
                decision.FutureTrend != null)
                throw new InvalidOperationException("AutoTrade preparation requires the account-selection observation method.");
            var signal = decision.AutoTrade;
            if (signal.Sequence != frame.Index ||
                signal.AvailableAtUtc != frame.MarketEvent.AvailableAtUtc)
                throw new InvalidOperationException("AutoTrade signal does not belong to this recorded event.");
            // The selection is re-run with the member's prior reservations (empty when
            // standalone), and any field difference from the recorded selection rejects the
            // proposal.
            var selection = AutoTradeAccountRiskSelection.Evaluate(
                signal, preparingConfiguration, capturedContext, [], reservations);
            if (JsonSerializer.Serialize(selection) != JsonSerializer.Serialize(decision.AccountSelection))
                throw new InvalidOperationException("The recorded account selection differs from its inputs.");
            // Single throws unless exactly one evaluated candidate carries the selected key.
            rebuilt = selection.EvaluatedCandidates.Single(
                c => c.InstrumentKey == selection.SelectedCandidateKey).Draft;
        }
        else
        {
            var ftf = decision.FutureTrend;
            if (ftf is not { Reason: FutureTrendDecisionReason.Entry } || decision.AutoTrade != null)
                throw new InvalidOperationException("The FTF decision does not contain an entry signal.");
            if (ftf.Sequence != frame.Index ||
                ftf.AvailableAtUtc != frame.MarketEvent.AvailableAtUtc)
                throw new InvalidOperationException("FTF signal does not belong to this recorded event.");
            // This rebuild deliberately uses no reservations: it proves the FTF
            // template alone.
            rebuilt = ObservedBracketBuilder.Build(
                preparingConfiguration,
                capturedContext.Market.FirstOrDefault(s => s.Instrument.StableKey == ftf.CandidateKey),
                ftf.Direction, preparingConfiguration.Signals.Quantity, frame.MarketEvent.AvailableAtUtc);
        }
        // The risk report is recomputed on the recorded draft with the same reservations, so both
        // the bracket and its risk verdict must reproduce exactly.
        if (JsonSerializer.Serialize(rebuilt) != JsonSerializer.Serialize(decision.Draft) ||
            JsonSerializer.Serialize(OrderRiskValidator.EvaluateReserved(
                draft, preparingConfiguration.Risk, capturedContext, reservations)) !=
            JsonSerializer.Serialize(decision.Risk))
            throw new InvalidOperationException("The observed bracket or risk report differs from its recorded inputs.");
        var observedFor = draft.GoodTillUtc;
        // Standalone keys hash the session id and frame index; member keys also take the member
        // index from CombinedPaperContract.
        var memberKey = memberIndex == null
            ? Hash(new { header.SessionId, frame.Index })
            : CombinedPaperContract.MemberKey(header.SessionId, frame.Index, (int)memberIndex);
        // A zero interval for non-AutoTrade strategies turns off the pacing check in
        // ValidateStrategySource.
        var source = new StrategyOrderSource(
            memberKey,
            header.SessionId, frame.Index, observationPath, frame.RecordingPath,
            frame.MarketEvent.Sequence, frame.MarketEvent.AvailableAtUtc, capturedContext.NowUtc, observedFor,
            preparingConfiguration.Signals.Strategy == BacktestStrategy.AutoTrade
                ? preparingConfiguration.Signals.AutoTrade.MinimumEntryInterval : TimeSpan.Zero,
            header.Method,
            Hash(observedConfiguration), Hash(frame))
        { PaperMandateId = paperMandateId };
        // Members also record the batch key, their position and their own strategy, so each intent
        // can be tied back to its combined decision.
        if (memberIndex != null)
            source = source with { CombinedMember = new CombinedPaperMemberSource(
                CombinedPaperContract.BatchKey(header.SessionId, frame.Index),
                (int)memberIndex, preparingConfiguration.Signals.Strategy,
                preparingConfiguration.StrategyLabel) };
        return PrepareCoreAsync(draft, preparingConfiguration.Risk, source, preparingConfiguration.Connection, token);
    }

    /// <summary>
    /// Throws unless the source still belongs to the bound connection, falls within its time
    /// window, and respects AutoTrade pacing against claims already in the ledger.
    /// </summary>
    private void ValidateStrategySource(
        StrategyOrderSource source,
        BrokerConnectionIdentity bound,
        BracketDraft draft,
        OrderRiskContext current)
    {
        var observedNowUtc = _time.GetUtcNow();
        // The later of the service clock and the context time is used, so a lagging context clock
        // cannot make an expired signal look current.
        var nowUtc = observedNowUtc > current.NowUtc ? observedNowUtc : current.NowUtc;
        var session = broker.Snapshot;
        // Both the captured context session and the broker's current snapshot must be connected
        // and match the bound identity; a reconnect in between fails the check.
        if (current.Session.State != BrokerConnectionState.Connected ||
            !current.Session.ConnectedAtUtc.HasValue ||
            BrokerConnectionIdentity.From(current.Session) != bound ||
            session.State != BrokerConnectionState.Connected ||
            !session.ConnectedAtUtc.HasValue ||
            BrokerConnectionIdentity.From(session) != bound)
            throw new InvalidOperationException("The observed signal belongs to another broker connection epoch.");
        // The window is half-open: with ObservedAtUtc 10:00:00 and ValidUntilUtc 10:00:30,
        // 10:00:29 passes and 10:00:30 fails.
        if (nowUtc < source.ObservedAtUtc || nowUtc < source.AvailableAtUtc ||
            nowUtc >= source.ValidUntilUtc)
            throw new InvalidOperationException("The observed signal is expired or future-dated. Wait for a new decision.");
        // With a 5-minute interval and a claim at 10:00 on the same connection, account and
        // strategy, 10:03 is rejected and 10:05 passes; a claim stamped after now also blocks.
        if (source.MinimumEntryInterval > TimeSpan.Zero && current.Ledger.Intents.Any(i =>
            i.Plan.Connection == bound &&
            i.Plan.Draft.Account == draft.Account &&
            i.Plan.Draft.Strategy == draft.Strategy &&
            i.TransmissionClaimedAtUtc is { } claimed &&
            (claimed > nowUtc || nowUtc - claimed < source.MinimumEntryInterval)))
            throw new InvalidOperationException("AutoTrade is paced by an actual recorded transmission claim; wait for a new decision.");
    }

    /// <summary>
    /// Produces a 64-character uppercase hex SHA-256 of the value's UTF-8 JSON, so the hash depends
    /// on how the type serializes.
    /// </summary>
    private static string Hash<T>(T value) =>
        Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(value)));

    /// <summary>
    /// The JSON round trip makes a copy that keeps only what serializes. The null-forgiving
    /// operator assumes the round trip never yields null.
    /// </summary>
    internal static T Json<T>(T value) => JsonSerializer.Deserialize<T>(
        JsonSerializer.Serialize(value))!;
}
