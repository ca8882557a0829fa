/*
 * Turns a recorded strategy observation decision into the display strings of a
 * future-trend-following readout. Project first picks the future-trend member of the decision. It
 * returns null when that member carries no FutureTrend data. Otherwise it builds the status,
 * candidate, bracket proposal, risk and check texts from the member, its draft and its risk
 * assessment. The private helpers do the shared formatting: P formats prices through an optional
 * per-instrument lookup, Number and Stamp use the invariant culture, Name resolves display
 * symbols, and Reason maps each signal reason to a sentence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Every field is already formatted text, so a view can bind to it directly without any further
/// conversion.
/// </summary>
public sealed record FutureTrendDecisionReadout(
    string Status,
    string SignalReason,
    string RecordedAt,
    string Block,
    string Source,
    string Benchmark,
    string Gap,
    string Candidate,
    string Proposal,
    string Risk,
    string Checks)
{
    public static FutureTrendDecisionReadout? Project(
        StrategyObservationDecision? decision,
        StrategyObservationConfiguration? configuration,
        IReadOnlyList<ResolvedInstrument> instruments,
        Func<string, DeskPriceFormat>? priceFormat = null)
    {
        // For a combined decision, only the first dispatch whose strategy is FutureTrendFollowing
        // is used. If there is no such dispatch, member is null and Project returns null. A
        // non-combined decision is used as it is.
        var member = decision?.Combined is { } combined
            ? combined.Dispatches.FirstOrDefault(dispatch =>
                dispatch.Strategy == BacktestStrategy.FutureTrendFollowing)?.Decision
            : decision;
        var future = member?.FutureTrend;
        if (future is null) return null;
        // The null-forgiving operator holds because a non-null FutureTrend implies a non-null
        // member. Any disposition other than the three listed reads as "No entry signal".
        var status = member!.Disposition switch
        {
            StrategyObservationDisposition.Eligible => "Proposal passed recorded checks",
            StrategyObservationDisposition.Rejected => "Proposal rejected",
            StrategyObservationDisposition.Disabled => "New proposals disabled",
            _ => "No entry signal"
        };
        // With no configuration the key is null, and Name returns the fixed fallback label
        // unchanged.
        var sourceName = Name(configuration?.Signals.SourceKey, "FCE / CAC40", instruments, member);
        var benchmarkName = Name(configuration?.Signals.BenchmarkKey, "YM", instruments, member);
        // The sign of Direction picks the verb, for example +1 gives "Buy · <symbol>" and 0 gives
        // "No direction · <symbol>". The candidate key is also passed as the fallback, so a key
        // that cannot be resolved shows as the bare key.
        var candidate = future.CandidateKey is null ? "No candidate" :
            (future.Direction > 0 ? "Buy" : future.Direction < 0 ? "Sell" : "No direction") +
            " · " + Name(future.CandidateKey, future.CandidateKey, instruments, member);
        var draft = member.Draft;
        // The proposal spans several lines. Its prices are formatted with the draft instrument's
        // own key, and the trailing-distance line appears only when TrailingAmount has a value.
        var proposal = draft is null
            ? "No bracket proposal recorded."
            : $"{draft.Direction} {Number(draft.Quantity)} {draft.Instrument.DisplaySymbol} · {draft.Instrument.Currency}\n" +
              $"Entry {P(draft.Instrument.StableKey, draft.EntryLimit, priceFormat)} · Stop {P(draft.Instrument.StableKey, draft.StopPrice, priceFormat)} · Target {P(draft.Instrument.StableKey, draft.TargetPrice, priceFormat)}\n" +
              (draft.TrailingAmount is { } trailing ? $"Trailing distance {P(draft.Instrument.StableKey, trailing, priceFormat)}\n" : "") +
              $"Entry expires {Stamp(draft.GoodTillUtc)}";
        // The gross amount is labelled with the configured risk currency. Without a configuration
        // the label reads "(currency unavailable)".
        var risk = member.Risk is { } assessment
            ? $"Order notional {Number(assessment.OrderNotional)} · Stop risk + fees {Number(assessment.StopRisk)}\n" +
              $"Account gross after {Number(assessment.GrossNotionalAfter)} {configuration?.Risk.Currency ?? "(currency unavailable)"}"
            : "No account risk assessment recorded for this decision.";
        // Recorded reasons become one bullet per line. When there are none, the fallback text
        // depends on whether the disposition was Eligible.
        var checks = member.Reasons.Count > 0
            ? string.Join("\n", member.Reasons.Select(reason => "• " + reason))
            : member.Disposition == StrategyObservationDisposition.Eligible
                ? "The proposal passed its captured checks. Observation alone does not transmit an order."
                : "No additional account check reason was recorded.";
        // The gap format always shows a sign for non-zero values and keeps four decimals, for
        // example 1.5 gives "+1.5000", -0.25 gives "-0.2500" and 0 gives "0.0000". Source and
        // benchmark prices use the configured keys, so without a configuration they fall back to
        // Number.
        return new FutureTrendDecisionReadout(
            status,
            Reason(future.Reason),
            $"Recorded {Stamp(future.AvailableAtUtc)} · event {future.Sequence}",
            "13 positive-volume source bars · " + Stamp(future.BlockStartUtc) + " → " + Stamp(future.BlockEndUtc),
            $"{sourceName} · {P(configuration?.Signals.SourceKey, future.SourceFirst, priceFormat)} → {P(configuration?.Signals.SourceKey, future.SourceLast, priceFormat)}",
            $"{benchmarkName} · {P(configuration?.Signals.BenchmarkKey, future.BenchmarkFirst, priceFormat)} → {P(configuration?.Signals.BenchmarkKey, future.BenchmarkLast, priceFormat)}",
            future.RelativePercent is { } gap
                ? "FCE − YM performance · " + gap.ToString("+0.0000;-0.0000;0.0000", CultureInfo.InvariantCulture) + " pp"
                : "Performance gap unavailable",
            candidate,
            proposal,
            risk,
            checks);
    }

    // Formats through the price-format lookup; a null key or a missing lookup falls back to Number.
    private static string P(string? key, decimal? price, Func<string, DeskPriceFormat>? format)
        => key is null || format is null ? Number(price) : format(key).Format(price, "—");

    /// <summary>
    /// "0.####" keeps at most four decimals and drops trailing zeros, for example 12.50 gives
    /// "12.5". A null value reads "not observed".
    /// </summary>
    private static string Number(decimal? value) =>
        value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "not observed";

    /// <summary>
    /// The value is converted to UTC before formatting, so a timestamp recorded with any offset
    /// shows UTC wall time with milliseconds.
    /// </summary>
    private static string Stamp(DateTimeOffset value) =>
        value.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'", CultureInfo.InvariantCulture);

    /// <summary>
    /// Resolution runs in a fixed order. A null key gives the fallback. Next, a case-insensitive
    /// match on the draft instrument's key gives its symbol. Next, exactly one case-insensitive
    /// match in instruments gives that symbol. Otherwise the result is the fallback alone when the
    /// key equals it exactly, or "fallback · key", for example key "ESZ" with fallback "YM" and
    /// zero or two matches gives "YM · ESZ".
    /// </summary>
    private static string Name(
        string? key,
        string fallback,
        IReadOnlyList<ResolvedInstrument> instruments,
        StrategyObservationDecision? decision)
    {
        if (key is null) return fallback;
        var draft = decision?.Draft?.Instrument;
        if (draft is not null && draft.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase))
            return draft.DisplaySymbol;

        var matches = instruments
            .Where(instrument => instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        return matches.Length == 1 ? matches[0].DisplaySymbol :
            key == fallback ? fallback : $"{fallback} · {key}";
    }

    /// <summary>
    /// Any reason value not listed here falls through to a generic sentence that shows the enum
    /// name.
    /// </summary>
    private static string Reason(FutureTrendDecisionReason reason) => reason switch
    {
        FutureTrendDecisionReason.Ready => "The block produced a market signal.",
        FutureTrendDecisionReason.MissingBenchmarkBar =>
            "A YM price is missing at a block endpoint. This block is consumed; a late price does not retry it.",
        FutureTrendDecisionReason.InvalidBenchmarkPrice => "A block endpoint has a non-positive price.",
        FutureTrendDecisionReason.SignalsDisagree => "FCE and YM moved in opposite directions.",
        FutureTrendDecisionReason.ZeroRelativePerformance => "FCE and YM have equal performance over the block.",
        FutureTrendDecisionReason.NewEntriesDisabled => "New entries were disabled when this block was consumed.",
        FutureTrendDecisionReason.EntriesDisabled => "FTF was disabled when this block was consumed.",
        FutureTrendDecisionReason.DailyLockIgnored => "The recorded loss limit blocked this entry.",
        FutureTrendDecisionReason.OutsideEntryWindow => "The block became available outside the configured entry hours.",
        FutureTrendDecisionReason.PositionOccupied => "A FCE or YM position slot was occupied.",
        FutureTrendDecisionReason.InstrumentUnavailable => "The candidate instrument was unavailable.",
        FutureTrendDecisionReason.UnsupportedCurrency => "The candidate currency is unsupported by this admission path.",
        FutureTrendDecisionReason.ContractDataUnavailable => "Contract price increments or multiplier were unavailable.",
        FutureTrendDecisionReason.QuoteUnavailable => "An executable quote was unavailable.",
        FutureTrendDecisionReason.InvalidStopDistance => "The entry or protection settings could not form a valid bracket.",
        FutureTrendDecisionReason.InsufficientCash => "The recorded capital limit blocked this entry.",
        FutureTrendDecisionReason.SessionClosed => "The configured session was closed.",
        FutureTrendDecisionReason.UnsupportedFxRatio => "A required currency conversion was unavailable.",
        FutureTrendDecisionReason.RiskValuationIncomplete => "Risk valuation was incomplete.",
        FutureTrendDecisionReason.MaximumConcurrentPositions => "The portfolio position limit blocked this entry.",
        FutureTrendDecisionReason.RiskBudget => "The portfolio risk limit blocked this entry.",
        FutureTrendDecisionReason.MaximumGrossExposure => "The portfolio exposure limit blocked this entry.",
        _ => $"Recorded signal reason: {reason}."
    };
}
