/*
 * Checks that a saved backtest run is internally consistent, reduces it to a summary, and compares
 * two summaries while recording why they may not be comparable. Summarize rejects runs whose
 * schema, strategy, admission evidence, capture evidence or session plan disagree. It then hashes
 * the recorded inputs into InputIdentity, and hashes the signal and execution outputs into
 * evidence digests. Compare first applies ResolveHistoricalLiquidity to both summaries. It then
 * collects non-comparability reasons and reports metric deltas only when there are none. Both the
 * hashes and the flattened parameter keys depend on JsonOptions, so changing those options or any
 * serialized property name changes every identity and digest.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Establishes comparability before computing any metric delta.
/// Configuration persistence does not prove that the underlying recording,
/// warmup prefix, account currency or valuation inputs were identical.
/// </summary>
public static class BacktestRunComparison
{
    /// <summary>
    /// Shared by input identity, evidence hashing and Parameters. Enums serialize by name, so
    /// renaming an enum member changes every hash and parameter value that contains it. Indentation
    /// is part of the hashed bytes as well.
    /// </summary>
    public static JsonSerializerOptions JsonOptions { get; } = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    /// <summary>
    /// Admission mode takes precedence over strategy. SequentialRiskGate gives 10 even for
    /// Combined, Combined without it gives 9, and everything else gives 8. Summarize requires the
    /// stored SchemaVersion to equal this value.
    /// </summary>
    public static int ResultSchema(BacktestConfiguration c) =>
        c.AutoTradeAdmission == AutoTradeAdmissionMode.SequentialRiskGate ? 10 :
        c.Strategy == BacktestStrategy.Combined ? 9 : 8;

    /// <summary>
    /// Mirrors ResultSchema step for step (3, 2, 1), so each result schema maps to one summary
    /// schema.
    /// </summary>
    public static int SummarySchema(BacktestConfiguration c) =>
        c.AutoTradeAdmission == AutoTradeAdmissionMode.SequentialRiskGate ? 3 :
        c.Strategy == BacktestStrategy.Combined ? 2 : 1;

    /// <summary>
    /// The caller supplies resultSha256, which is copied into the summary without being checked
    /// here. Any inconsistency is thrown as InvalidDataException before the summary is built.
    /// </summary>
    public static BacktestRunSummary Summarize(BacktestRunDocument run, string resultSha256)
    {
        // Accepts only schemas 8 to 10, a non-empty run id and a study in the Completed phase.
        if (run.SchemaVersion is not (8 or 9 or 10) ||
            run.RunId == Guid.Empty || run.Result.Study.Phase != BacktestStudyPhase.Completed)
            throw new InvalidDataException("Only completed, supported backtest runs can be indexed.");
        var capture = run.CaptureSummary;
        if (capture != null)
        {
            BacktestCaptureQuality.Validate(capture);
            // The saved capture evidence must equal the evidence recomputed from the frozen
            // recording. A run without capture evidence skips both this check and the validation
            // above.
            if (capture != BacktestCaptureQuality.FromRecording(run.Recording))
                throw new InvalidDataException("Saved run capture evidence differs from its frozen recording.");
        }
        if (run.SessionPlan != null)
        {
            // Only InvalidOperationException is converted, so callers see one exception type for a
            // bad plan. Other exception types pass through unchanged.
            try { ReplayRecoverySessionPlanResolver.Validate(run.SessionPlan); }
            catch (InvalidOperationException ex) { throw new InvalidDataException("Saved run session plan is invalid.", ex); }
        }
        BacktestResult result = run.Result;
        // These flags read the raw stored configuration. A missing AutoTradeAdmission therefore
        // counts as non-admission here, even though HistoricalLiquidity later fills it in.
        bool combined = result.Configuration.Strategy == BacktestStrategy.Combined;
        bool admission = result.Configuration.AutoTradeAdmission == AutoTradeAdmissionMode.SequentialRiskGate;
        // Because && binds tighter than ||, the first clause fails only when an admission mode is
        // set and is either undefined or paired with FutureTrend. Combined runs also need dispatch
        // records, the shared-account rule version matching the admission flag, and a defined
        // StrategyPriority. Non-combined admission runs need the simulated-selection rule version.
        if (result.Configuration.AutoTradeAdmission is { } admissionMode &&
                (!Enum.IsDefined(admissionMode) || result.Configuration.Strategy == BacktestStrategy.FutureTrend) ||
            run.SchemaVersion != ResultSchema(result.Configuration) ||
            (combined && (result.StrategyDispatches == null ||
                result.SignalRuleVersion != (admission ? "ftf-autotrade-shared-account-v2" : "ftf-autotrade-shared-account-v1") ||
                result.Configuration.StrategyPriority is not { } priority || !Enum.IsDefined(priority))) ||
            (admission && !combined && result.SignalRuleVersion != "autotrade-simulated-account-selection-v2"))
            throw new InvalidDataException("Result schema, strategy method and configuration disagree.");

        // Under admission, each decision's selection is validated against the brackets. Without
        // admission, any selection evidence is rejected.
        foreach (AutoTradeDecision decision in result.AutoTradeDecisions)
        {
            if (admission) AutoTradeSimulatedRiskSelection.Validate(decision, result.Brackets);
            else if (decision.ExecutionSelection != null)
                throw new InvalidDataException("Historical selection cannot carry v2 admission evidence.");
        }
        if (admission)
        {
            // Both sides are sorted and compared as sequences, so duplicates count. For example,
            // accepted plan ids A,B against "Auto Trade" bracket ids A,B,B fails. This line
            // dereferences ExecutionSelection for every decision.
            if (!result.AutoTradeDecisions.SelectMany(d => d.ExecutionSelection!.EvaluatedCandidates)
                    .Where(c => c.Admission.Accepted).Select(c => c.Admission.Plan.Id).Order()
                    .SequenceEqual(result.Brackets.Where(p => p.Strategy == "Auto Trade").Select(p => p.Id).Order()))
                throw new InvalidDataException("AutoTrade accepted brackets and admission decisions differ.");
            if (combined)
                foreach (var dispatch in result.StrategyDispatches!.Where(d => d.Strategy == BacktestStrategy.AutoTrade))
                {
                    // If two decisions share a Sequence, SingleOrDefault throws
                    // InvalidOperationException rather than InvalidDataException.
                    var decision = result.AutoTradeDecisions.SingleOrDefault(d => d.Sequence == dispatch.Sequence);
                    // The dispatch must name the selected key and the same execution reason. Its
                    // AcceptedBracketId must equal the plan id of the last accepted candidate, or
                    // be null when no candidate was accepted.
                    if (decision == null || dispatch.CandidateKey != decision.ExecutionSelection!.SelectedKey ||
                        dispatch.ExecutionReason != decision.ExecutionReason ||
                        dispatch.AcceptedBracketId != decision.ExecutionSelection!.EvaluatedCandidates.LastOrDefault(c => c.Admission.Accepted)?.Admission.Plan?.Id)
                        throw new InvalidDataException("Combined dispatch does not match AutoTrade admission evidence.");
                }
        }
        // The normalized configuration is what the summary stores. It also drives the liquidity
        // warning, the study bounds and the return calculation.
        var effectiveConfig = HistoricalLiquidity(result.Configuration);
        // A recording without parts is its own single leaf. Otherwise the part tree is flattened
        // depth-first.
        var leaves = Leaves(run.Recording).ToArray();
        // Times are hashed as UTC ticks so that offset representation cannot change the identity.
        // The SessionPlan property is added only when a plan exists, so plan-less runs keep the
        // same JSON shape.
        object identitySource = run.SessionPlan is null
            ? new { promotions = leaves.Select(p => new { p.Kind, StartUtcTicks = p.StartUtc.UtcTicks, EndUtcTicks = p.EndUtc.UtcTicks, p.EventCount, p.LastSequence, p.SourceFingerprint, p.SourceRecordingId, p.HasReceptionOrder }), run.InitialDefinitions }
            : new { promotions = leaves.Select(p => new { p.Kind, StartUtcTicks = p.StartUtc.UtcTicks, EndUtcTicks = p.EndUtc.UtcTicks, p.EventCount, p.LastSequence, p.SourceFingerprint, p.SourceRecordingId, p.HasReceptionOrder }), run.InitialDefinitions, run.SessionPlan };
        // When merge ordering applies, leaves are reordered and the identity gains the policy name
        // and per-leaf identities. Leaf order is part of the serialized array, so a different
        // merge order yields a different hash.
        if (run.Recording.MergeOrderPolicy != null || leaves.Any(p => p.MergeIdentity != null))
        {
            ReplayArchiveOrdering.Prepare(run.Recording);
            leaves = ReplayArchiveOrdering.Order(leaves);
            identitySource = run.SessionPlan is null
                ? new { policy = run.Recording.MergeOrderPolicy ?? "receipt-time-recording-identity-v1", promotions = leaves.Select(p => new { p.Kind, StartUtcTicks = p.StartUtc.UtcTicks, EndUtcTicks = p.EndUtc.UtcTicks, p.EventCount, p.LastSequence, p.SourceFingerprint, p.SourceRecordingId, p.HasReceptionOrder, Identity = ReplayArchiveOrdering.Identity(p) }), run.InitialDefinitions }
                : new { policy = run.Recording.MergeOrderPolicy ?? "receipt-time-recording-identity-v1", promotions = leaves.Select(p => new { p.Kind, StartUtcTicks = p.StartUtc.UtcTicks, EndUtcTicks = p.EndUtc.UtcTicks, p.EventCount, p.LastSequence, p.SourceFingerprint, p.SourceRecordingId, p.HasReceptionOrder, Identity = ReplayArchiveOrdering.Identity(p) }), run.InitialDefinitions, run.SessionPlan };
        }
        // Warnings are appended in a fixed order. The final Distinct keeps the first occurrence of
        // each message.
        var warnings = run.StudyCoverageWarnings.ToList();
        if (run.Recording.MergeOrderPolicy != null)
        {
            warnings.Add("Independent journals merge by availability time, then journal start and persistent identity, preserving each journal's sequence. Equal-time cross-journal order is deterministic, not proof of original global callback order.");
            if (leaves.Any(p => ReplayArchiveOrdering.Identity(p) == null))
                warnings.Add("Some recordings have no persistent identity. Their equal-time ties retain selection order; keep that selection order when copying or repeating this study.");
        }
        if (!run.Recording.HasReceptionOrder)
            warnings.Add("Event availability was estimated; original reception order is not proven.");
        if (result.Study.StudyEvents == 0)
            warnings.Add("No study observations: capital is not a performance sample.");
        if (result.Equity == null || result.MaximumDrawdown == null)
            warnings.Add("Valuation gaps: missing totals are not zero and observed drawdown may understate risk.");
        // Counts listed positions when there are any. Otherwise a non-zero OpenQuantity counts as
        // one position; for example, no positions with OpenQuantity -3 gives 1.
        int open = result.Positions.Count > 0 ? result.Positions.Count : result.OpenQuantity is { } openQuantity && openQuantity != 0 ? 1 : 0;
        if (open > 0)
            warnings.Add("Positions remain open at the final observed event; no final liquidation was fabricated.");
        if (result.WorkingOrders.Count > 0) warnings.Add("Orders remain working at the end of the study.");
        if (effectiveConfig.LiquidityPolicy == BacktestLiquidityPolicy.DisplayedSizeReplenishesPerSnapshot)
            warnings.Add(PerSnapshotWarning);
        // Added even when CaptureSummary is null; that null is passed straight to Message.
        warnings.Add(BacktestCaptureQuality.Message(run.CaptureSummary));
        // Currency grouping ignores case, and blank currencies fall under "Unknown". For example,
        // fees 1.5 "usd" and 2 "USD" become one entry of 3.5, keyed by the first casing seen. The
        // resulting dictionary also looks up keys case-insensitively.
        var fees = result.Fills.GroupBy(fill => string.IsNullOrWhiteSpace(fill.Currency) ? "Unknown" : fill.Currency, StringComparer.OrdinalIgnoreCase)
            .OrderBy(group => group.Key, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.Sum(fill => fill.Fee), StringComparer.OrdinalIgnoreCase);
        // Besides the copied metrics, the summary carries derived identity, verification flags,
        // study bounds and evidence hashes that Compare relies on.
        return new BacktestRunSummary
        {
            SchemaVersion = SummarySchema(result.Configuration),
            RunId = run.RunId, Label = run.Label, CreatedAtUtc = run.CreatedAtUtc,
            ProductVersion = run.ProductVersion, ResultSha256 = resultSha256,
            Configuration = effectiveConfig, Study = result.Study, CaptureSummary = run.CaptureSummary,
            SessionPlanId = run.SessionPlan?.PlanId,
            InputIdentity = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                JsonSerializer.SerializeToUtf8Bytes(identitySource, JsonOptions))),
            HasVerifiedInputIdentity = run.Recording.HasReceptionOrder &&
                leaves.All(p => p.HasReceptionOrder && !string.IsNullOrWhiteSpace(p.SourceFingerprint)),
            StudyStartUtc = effectiveConfig.StudyStartUtc is { } configuredStart && configuredStart > run.Recording.StartUtc
                ? configuredStart : run.Recording.StartUtc,
            StudyEndUtc = effectiveConfig.StudyEndUtc is { } configuredEnd && configuredEnd < run.Recording.EndUtc
                ? configuredEnd : run.Recording.EndUtc,
            SignalRuleVersion = result.SignalRuleVersion,
            ExecutionModelVersion = result.ExecutionModelVersion,
            Equity = result.Equity,
            RealizedNet = result.RealizedNet,
            Unrealized = result.Unrealized,
            MaximumDrawdown = result.MaximumDrawdown,
            ReturnPercent = result.Study.StudyEvents > 0 && effectiveConfig.InitialCash > 0 && result.Equity is { } equity
                ? (equity - effectiveConfig.InitialCash) / effectiveConfig.InitialCash * 100m : null,
            Fills = result.Fills.Count,
            ClosedTrades = result.ClosedTrades.Count,
            OpenPositions = open,
            WorkingOrders = result.WorkingOrders.Count,
            FutureTrendDecisions = result.Decisions.Count,
            AutoTradeDecisions = result.AutoTradeDecisions.Count,
            Brackets = result.Brackets.Count,
            OrderEvents = result.OrderEvents.Count,
            FeesByCurrency = fees,
            SignalEvidenceSha256 = EvidenceHash(new { signalVersion = result.SignalRuleVersion, ftf = result.Decisions, autotrade = result.AutoTradeDecisions, dispatches = result.StrategyDispatches }),
            ExecutionEvidenceSha256 = EvidenceHash(new { executionVersion = result.ExecutionModelVersion, result.Fills, result.ClosedTrades, result.Brackets, result.OrderEvents, result.WorkingOrders, result.Positions, result.Account }),
            Warnings = warnings.Distinct(StringComparer.Ordinal).ToArray()
        };
    }

    /// <summary>
    /// Reasons only block the metric deltas. Parameter differences, raw values and evidence hashes
    /// are reported either way.
    /// </summary>
    public static BacktestComparison Compare(BacktestRunSummary left, BacktestRunSummary right)
    {
        // Normalizes older rows the same way Summarize does. InputIdentity and the hashes are left
        // untouched.
        left = ResolveHistoricalLiquidity(left);
        right = ResolveHistoricalLiquidity(right);
        var reasons = new List<string>();
        // Input identity counts as verified only when the recording and every leaf have reception
        // order and each leaf has a fingerprint.
        if (!left.HasVerifiedInputIdentity || !right.HasVerifiedInputIdentity)
            reasons.Add("Input identity or original event order is not fully proven.");
        var leftCapture = left.CaptureSummary;
        var rightCapture = right.CaptureSummary;
        // A missing capture summary on either side is not a reason. Only two present summaries
        // that differ are.
        if (leftCapture != null && rightCapture != null && leftCapture != rightCapture)
            reasons.Add("Frozen recording capture evidence differs.");
        // Two runs without a session plan compare as equal here.
        if (!string.Equals(left.SessionPlanId, right.SessionPlanId, StringComparison.Ordinal))
            reasons.Add("Session plans differ.");
        if (left.InputIdentity != right.InputIdentity)
            reasons.Add("Recorded prefixes, their merge order or initial instrument definitions differ.");
        if (left.StudyStartUtc != right.StudyStartUtc || left.StudyEndUtc != right.StudyEndUtc)
            reasons.Add("Effective study periods differ.");
        if (left.Study.FirstStudyEventUtc != right.Study.FirstStudyEventUtc ||
            left.Study.LastStudyEventUtc != right.Study.LastStudyEventUtc ||
            left.Study.StudyEvents != right.Study.StudyEvents ||
            left.Study.WarmupEvents != right.Study.WarmupEvents)
            reasons.Add("Observed study events or warmup prefixes differ.");
        if (left.Configuration.AccountCurrency != right.Configuration.AccountCurrency)
            reasons.Add("Account currencies differ; no conversion is inferred.");
        if (left.Configuration.InitialCash != right.Configuration.InitialCash)
            reasons.Add("Initial capital differs.");
        if (left.ProductVersion != right.ProductVersion)
            reasons.Add("Product versions differ; calculation changes may affect results.");
        if (left.Study.StudyEvents == 0 || right.Study.StudyEvents == 0)
            reasons.Add("At least one run has no study observations.");
        // Comparable only when no reason at all was recorded, including a product version
        // mismatch.
        bool comparable = reasons.Count == 0;
        // The delta is right minus left. For example, left equity 10000 and right 10250 give 250.
        // When the runs are not comparable, or either value is null, the delta is null but both
        // values are kept.
        BacktestComparisonMetric Metric(string name, decimal? x, decimal? y, string unit) =>
            new(name, x, y, comparable && x is not null && y is not null ? y - x : null, unit);
        var leftParameters = Parameters(left.Configuration);
        var rightParameters = Parameters(right.Configuration);
        // Keys come from both flattened configurations in ordinal order. A key present on only one
        // side shows "missing" on the other, and values are compared as raw JSON text.
        var differences = leftParameters.Keys.Union(rightParameters.Keys).Order(StringComparer.Ordinal)
            .Where(key => leftParameters.GetValueOrDefault(key) != rightParameters.GetValueOrDefault(key))
            .Select(key => new BacktestParameterDifference(key, leftParameters.GetValueOrDefault(key, "missing"), rightParameters.GetValueOrDefault(key, "missing"))
            { Category = ParameterCategory(key) }).ToList();
        // Rule and model versions live on the summary rather than the configuration, so they are
        // added separately under fixed categories.
        if (left.SignalRuleVersion != right.SignalRuleVersion)
            differences.Add(new("SignalRuleVersion", left.SignalRuleVersion, right.SignalRuleVersion) { Category = "Signal" });
        if (left.ExecutionModelVersion != right.ExecutionModelVersion)
            differences.Add(new("ExecutionModelVersion", left.ExecutionModelVersion, right.ExecutionModelVersion) { Category = "Execution" });
        // Differing currencies give a combined label such as left "EUR" and right "USD" becoming
        // "EUR / USD". That case has already made the runs non-comparable.
        var currency = left.Configuration.AccountCurrency == right.Configuration.AccountCurrency
            ? left.Configuration.AccountCurrency : left.Configuration.AccountCurrency + " / " + right.Configuration.AccountCurrency;
        var metrics = new List<BacktestComparisonMetric>
        {
            Metric("Final equity", left.Equity, right.Equity, currency),
            Metric("Return on initial capital", left.ReturnPercent, right.ReturnPercent, "% / percentage points"),
            Metric("Translated realized net", left.RealizedNet, right.RealizedNet, currency),
            Metric("Unrealized", left.Unrealized, right.Unrealized, currency),
            Metric("Maximum drawdown", left.MaximumDrawdown, right.MaximumDrawdown, currency),
            Metric("Fills", left.Fills, right.Fills, "count"),
            Metric("Closed trade records", left.ClosedTrades, right.ClosedTrades, "count"),
            Metric("Open positions", left.OpenPositions, right.OpenPositions, "count"),
            Metric("Working orders", left.WorkingOrders, right.WorkingOrders, "count"),
        };
        var strategyMetrics = new List<BacktestComparisonMetric>();
        // A strategy count row is added only when at least one summary carries that count.
        if (left.FutureTrendDecisions is not null || right.FutureTrendDecisions is not null)
            strategyMetrics.Add(Metric("FTF decisions", left.FutureTrendDecisions, right.FutureTrendDecisions, "count"));
        if (left.AutoTradeDecisions is not null || right.AutoTradeDecisions is not null)
            strategyMetrics.Add(Metric("AutoTrade decisions", left.AutoTradeDecisions, right.AutoTradeDecisions, "count"));
        var executionMetrics = new List<BacktestComparisonMetric>
        {
            Metric("Fills", left.Fills, right.Fills, "count"),
            Metric("Closed trade records", left.ClosedTrades, right.ClosedTrades, "count"),
            Metric("Open positions", left.OpenPositions, right.OpenPositions, "count"),
            Metric("Working orders", left.WorkingOrders, right.WorkingOrders, "count")
        };
        if (left.Brackets is not null || right.Brackets is not null)
            executionMetrics.Add(Metric("Brackets", left.Brackets, right.Brackets, "count"));
        if (left.OrderEvents is not null || right.OrderEvents is not null)
            executionMetrics.Add(Metric("Order events", left.OrderEvents, right.OrderEvents, "count"));
        var feeMetrics = new List<BacktestComparisonMetric>();
        // Fee currencies from both sides are listed case-insensitively. A currency missing on one
        // side gets a null value and therefore a null delta.
        if (left.FeesByCurrency != null || right.FeesByCurrency != null)
            foreach (var ccy in (left.FeesByCurrency?.Keys ?? Array.Empty<string>()).Union(right.FeesByCurrency?.Keys ?? Array.Empty<string>())
                         .Order(StringComparer.OrdinalIgnoreCase))
                feeMetrics.Add(Metric("Fees " + ccy, left.FeesByCurrency?.GetValueOrDefault(ccy), right.FeesByCurrency?.GetValueOrDefault(ccy), ccy));
        // Each evidence match flag is null when either hash is missing, and otherwise tells
        // whether the two hashes are equal.
        var comparison = new BacktestComparison(left, right, comparable, reasons, differences, metrics)
        {
            Evidence = new BacktestEvidenceComparison(left.SignalEvidenceSha256, right.SignalEvidenceSha256,
                left.SignalEvidenceSha256 is null || right.SignalEvidenceSha256 is null ? null : left.SignalEvidenceSha256 == right.SignalEvidenceSha256,
                left.ExecutionEvidenceSha256, right.ExecutionEvidenceSha256,
                left.ExecutionEvidenceSha256 is null || right.ExecutionEvidenceSha256 is null ? null : left.ExecutionEvidenceSha256 == right.ExecutionEvidenceSha256),
            SignalMetrics = strategyMetrics, ExecutionMetrics = executionMetrics, FeeMetrics = feeMetrics
        };
        return comparison;
    }

    /// <summary>
    /// Adds settlement narrative for already-persisted historical/index rows.
    /// It never rewrites stored JSON, schemas or comparison identity.
    /// </summary>
    public static BacktestRunSummary ResolveHistoricalLiquidity(BacktestRunSummary summary)
    {
        // Adding warnings again is harmless, because Distinct removes repeats. Applying this twice
        // therefore gives the same warning list.
        var configuration = HistoricalLiquidity(summary.Configuration);
        var warnings = configuration.LiquidityPolicy == BacktestLiquidityPolicy.DisplayedSizeReplenishesPerSnapshot
            ? summary.Warnings.Append(PerSnapshotWarning) : summary.Warnings;
        return summary with { Configuration = configuration, Warnings = warnings.Append(
            BacktestCaptureQuality.Message(summary.CaptureSummary)).Distinct(StringComparer.Ordinal).ToArray() };
    }

    private const string PerSnapshotWarning =
        "Per-snapshot liquidity assumes displayed size replenishes on each quote; identical snapshots can fund repeated fills.";

    /// <summary>Treats a missing liquidity policy as the historical default; corrupt values still fail validation.</summary>
    private static BacktestConfiguration HistoricalLiquidity(BacktestConfiguration configuration)
    {
        // A missing policy becomes the enum's default value. A stored value outside the enum is
        // rejected.
        var liquidity = configuration.LiquidityPolicy.GetValueOrDefault();
        if (!Enum.IsDefined(liquidity))
            throw new InvalidDataException("Unknown recorded liquidity policy.");
        var admission = configuration.AutoTradeAdmission;
        // AutoTrade and Combined runs without a recorded admission mode are treated as
        // RawPersonalities. FutureTrend keeps null.
        if (configuration.Strategy is BacktestStrategy.AutoTrade or BacktestStrategy.Combined)
            admission ??= AutoTradeAdmissionMode.RawPersonalities;
        // Rejects undefined admission values and any admission mode on a FutureTrend run. This
        // matches the admission check in Summarize.
        if (admission is not null && (!Enum.IsDefined(admission.Value) || configuration.Strategy == BacktestStrategy.FutureTrend))
            throw new InvalidDataException("Unknown or inapplicable recorded AutoTrade admission policy.");
        return configuration with { LiquidityPolicy = liquidity, AutoTradeAdmission = admission };
    }
    private static IEnumerable<ReplayArchiveDescriptor> Leaves(ReplayArchiveDescriptor recording) =>
        recording.Parts.Count == 0 ? [recording] : recording.Parts.SelectMany(Leaves);

    /// <summary>
    /// Nested objects become dotted keys, while scalars and arrays keep their raw JSON text. For
    /// example, AutoTrade.MinimumEntryInterval maps to its quoted JSON string. A null nested object
    /// is stored as "null" under its own key.
    /// </summary>
    private static Dictionary<string, string> Parameters(BacktestConfiguration configuration)
    {
        var result = new Dictionary<string, string>();
        void Visit(JsonElement value, string path)
        {
            if (value.ValueKind == JsonValueKind.Object)
                foreach (var property in value.EnumerateObject())
                    Visit(property.Value, path.Length == 0 ? property.Name : path + "." + property.Name);
            else result[path] = value.GetRawText();
        }
        Visit(JsonSerializer.SerializeToElement(configuration, JsonOptions), "");
        return result;
    }

    /// <summary>
    /// Anonymous property names are part of the hashed JSON, so renaming one changes the digest
    /// even when the data does not change.
    /// </summary>
    private static string EvidenceHash(object value) =>
        Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions)));

    /// <summary>
    /// Rules are tried in order: Signal, then Execution, then Input, with everything else falling
    /// under Configuration. For example, a key ending in "EntryStart" is Signal, "FeePerUnit.X" is
    /// Execution, "Quantity" is Input, and an unlisted key is Configuration. Prefix rules match
    /// only from the start of the dotted key.
    /// </summary>
    private static string ParameterCategory(string parameter) =>
        parameter is "Strategy" or "StrategyPriority" or "AutoTradeAdmission" or "RuleSet" or "WindowBars" or "SignalRuleVersion"
            || parameter.StartsWith("AutoTrade.EnabledInstrumentKeys", StringComparison.Ordinal) || parameter.StartsWith("AutoTrade.MinimumEntryInterval", StringComparison.Ordinal)
            || parameter.StartsWith("AutoTrade.ExtremeLifetime", StringComparison.Ordinal) || parameter.StartsWith("AutoTrade.MaximumTrendAge", StringComparison.Ordinal)
            || parameter.EndsWith("EntryStart", StringComparison.Ordinal) || parameter.EndsWith("EntryEnd", StringComparison.Ordinal)
            ? "Signal" : parameter is "ExecutionModel" or "ProtectionUnit" or "ExecutionModelVersion" or "LiquidateAtSessionEnd"
                or "FxPolicy" or "LiquidityPolicy" or "LiquidationTime" or "MaxFxQuoteAge" or "StopAmount"
                or "StopPoints" or "TargetAmount" or "TargetPoints" or "TrailingStop"
                || parameter.StartsWith("FeePerUnit", StringComparison.Ordinal)
                || parameter.StartsWith("SlippageTicks", StringComparison.Ordinal) || parameter.StartsWith("ExecutionLatency", StringComparison.Ordinal) || parameter.StartsWith("MaxQuoteAge", StringComparison.Ordinal)
                || parameter.StartsWith("EntryTimeout", StringComparison.Ordinal) || parameter.StartsWith("MaximumPortfolioStopRisk", StringComparison.Ordinal) || parameter.StartsWith("MaximumGrossExposure", StringComparison.Ordinal)
                || parameter.StartsWith("AutoTrade.NativePositionNotional", StringComparison.Ordinal)
                || parameter.EndsWith("Liquidation", StringComparison.Ordinal) ? "Execution"
            : parameter is "SourceKey" or "BenchmarkKey" or "AccountCurrency" or "StudyStartUtc" or "StudyEndUtc" or "InitialCash" or "Quantity"
                || parameter.StartsWith("TradingTimeZoneId", StringComparison.Ordinal) || parameter.StartsWith("TradingStart", StringComparison.Ordinal) || parameter.StartsWith("TradingEnd", StringComparison.Ordinal)
                ? "Input" : "Configuration";
}
