/*
 * Builds the saved document for a finished backtest run from its result, the replay recording and
 * the instruments defined at its start. Create rejects runs whose playback or study has not
 * completed. It orders the recording before deriving a capture-quality summary from it, then
 * assembles the assumption text and coverage warnings stored with the run.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class BacktestRunCapture
{
    /// <summary>
    /// Disclosure text stored with each saved run. Create appends further sentences depending on
    /// the admission mode and strategy, so editing this text changes only what runs saved
    /// afterwards record.
    /// </summary>
    public const string Assumptions =
        "Inclusive study boundaries use receipt/availability UTC time. Full " +
        "earlier prefix warms indicators without orders; FTF block cadence " +
        "continues through warmup and AutoTrade extrema are primed without arming " +
        "entries. No later event is " +
        "used. Results/marks stop at the last included event, with no fabricated " +
        "final fill. Coverage counts records and receipt gaps, not proven " +
        "exchange-session completeness. Versioned signal and execution models. " +
        "Limit-bracket mode fixes entry/stop/target at submission, uses configured " +
        "latency/GTD, protects filled quantities, keeps target limits and triggered " +
        "market exits, and optionally liquidates at the configured session deadline " +
        "on subsequent quotes. Market-study mode retains next-quote entries and " +
        "price-point protections without session liquidation. Quote prices and sizes " +
        "use individual recorded component times when supplied; a recent last-price " +
        "or generic callback cannot refresh the book. Aggregate-only older quotes " +
        "retain their prior timestamp assumption and cannot prove component " +
        "freshness. Fill and FX evidence retain component times when " +
        "present. Liquidity policy is explicit in Configuration: " +
        "ObservedCapacityV1 retains consumed capacity per contract/side/price, grants " +
        "initial displayed size and later observed increases, reduces remaining " +
        "capacity on displayed decreases, and never replenishes it from identical " +
        "snapshots or a price revisit. PerSnapshotV1 retains the older assumption of " +
        "fresh size on every quote. Both can differ from actual replenishment and " +
        "counterfactual market impact. Adverse slippage and per-unit fees are " +
        "assumptions; no exchange queue reconstruction or margin model. " +
        "Recorded-FX mode values native cash and positions from known CASH contract " +
        "quotes (direct/inverse bid/ask), without executing an FX exchange. Money " +
        "budgets are in account currency; fees are in contract currency. " +
        "Missing/stale FX or position marks produce nullable totals and valuation " +
        "gaps; historical fill/trade conversions are never rewritten. Same-currency " +
        "mode has no FX conversion. No fabricated final fill. Block rules use a " +
        "latched daily realized-net loss limit reset at local midnight; rolling rules " +
        "have no daily-loss/hours entry gate. No claim of complete broker execution parity.";

    /// <summary>
    /// Throws InvalidOperationException for an unfinished run. Otherwise it returns a new document
    /// whose SchemaVersion is derived from the configuration and whose CreatedAtUtc is now
    /// converted to UTC.
    /// </summary>
    public static BacktestRunDocument Create(BacktestResult result,
        ReplaySnapshot snapshot, ReplayArchiveDescriptor recording,
        IReadOnlyList<ReplayInstrument> initialDefinitions, string productVersion,
        string? label, DateTimeOffset now, ReplaySessionPlan? sessionPlan = null)
    {
        // Both the replay playback and the study phase must be Completed; a run with either still
        // in progress throws before anything is built.
        if (snapshot.State != ReplayPlaybackState.Completed ||
            result.Study.Phase != BacktestStudyPhase.Completed)
            throw new InvalidOperationException("Complete the backtest before saving a run.");
        // A session plan is optional. When one is given it is validated before saving, and a null
        // plan is stored as null.
        if (sessionPlan is not null) { ReplayRecoverySessionPlanResolver.Validate(sessionPlan); }
        // The prepared recording replaces the argument, so the capture summary, the coverage
        // warnings and the stored Recording all come from the same ordered archive.
        recording = ReplayArchiveOrdering.Prepare(recording);
        RecordingCaptureSummary capture = BacktestCaptureQuality.FromRecording(recording);
        // RunId is new on every call, so saving the same result twice gives two documents with
        // different ids. A blank label becomes the strategy name followed by now formatted to the
        // second; any other label is trimmed. InitialDefinitions is copied into an array at save
        // time. The extra assumption sentences are added only for sequential AutoTrade admission
        // and for the combined strategy. Coverage warnings are the study-period warnings plus the
        // capture-quality message, with exact duplicates removed by ordinal comparison.
        return new BacktestRunDocument
        {
            SchemaVersion = BacktestRunComparison.ResultSchema(result.Configuration),
            RunId = Guid.NewGuid(),
            Label = string.IsNullOrWhiteSpace(label)
                ? $"{result.Configuration.Strategy} · {now:yyyy-MM-dd HH:mm:ss} UTC"
                : label.Trim(),
            CreatedAtUtc = now.ToUniversalTime(),
            ProductVersion = productVersion,
            Recording = recording,
            CaptureSummary = capture,
            InitialDefinitions = initialDefinitions.ToArray(),
            SessionPlan = sessionPlan,
            Result = result,
            Assumptions = Assumptions +
                (result.Configuration.AutoTradeAdmission == AutoTradeAdmissionMode.Sequential
                    ? " AutoTrade tries market-eligible candidates in numeric rank against the same simulated account until the first admission; refused candidates reserve nothing. All evaluations are retained. This is simulated admission, not broker account validation."
                    : "") +
                (result.Configuration.Strategy == BacktestStrategy.Both
                    ? " Combined FTF/AutoTrade uses one cash, risk and liquidity ledger. Each journal retains its recorded sequence; the recording merge policy resolves cross-journal ties. Explicit strategy priority applies only within each event. Accepted pending entries reserve shared slots and risk immediately. No separate initial capital per strategy."
                    : ""),
            StudyCoverageWarnings = BacktestStudyPeriod.CoverageWarnings(recording,
                result.Configuration.StudyStartUtc, result.Configuration.StudyEndUtc)
                .Append(BacktestCaptureQuality.Message(capture))
                .Distinct(StringComparer.Ordinal).ToArray()
        };
    }
}
