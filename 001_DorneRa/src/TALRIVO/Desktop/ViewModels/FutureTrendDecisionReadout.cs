/*
 * Turns a recorded strategy observation decision into display strings for the Future Trend
 * strategy. Project takes the Future Trend member, either from a combined decision's dispatches or
 * from the decision itself. It returns null when that member has no Future Trend payload, and
 * otherwise builds each readout field from the member, the configuration and the instrument list.
 * Symbol resolves instrument keys to display symbols, while Number, Stamp and Reason format
 * decimals, UTC times and reason codes using the invariant culture.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Presents a typed Future Trend observation decision without assigning any
/// current quote, order, exposure, or market-condition meaning.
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
    /// <summary>
    /// Returns null when no Future Trend payload is found. The instruments list is only read by
    /// Symbol, when a key is present and does not match the draft's instrument.
    /// </summary>
    public static FutureTrendDecisionReadout? Project(
        StrategyObservationDecision? decision,
        StrategyObservationConfiguration? configuration,
        IReadOnlyList<ResolvedInstrument> instruments)
    {
        // For a combined decision, only the first dispatch whose strategy is FutureTrend is used;
        // if there is none, member is null and Project returns null.
        var member = decision?.Combined is { } combined
            ? combined.Dispatches.FirstOrDefault(dispatch => dispatch.Strategy == BacktestStrategy.FutureTrend)?.Decision
            : decision;
        var future = member?.FutureTrend;
        // Because future is read from member, passing this check also guarantees member is
        // non-null below.
        if (future is null)
        {
            return null;
        }

        // Looks the key up case-insensitively, first against the drafted instrument and then
        // against the instrument list.
        string Symbol(string? key, string fallback)
        {
            if (key is null)
            {
                return fallback;
            }

            var drafted = member.Draft?.Instrument;
            if (drafted is not null && drafted.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase))
            {
                return drafted.DisplaySymbol;
            }

            // Only a single match is accepted, so a key with zero or duplicate matches falls
            // through to the fallback text.
            var matches = instruments.Where(instrument => instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (matches.Length == 1)
            {
                return matches[0].DisplaySymbol;
            }

            // For example, key "abc" with fallback "YM" gives "YM · abc". The candidate passes its
            // own key as the fallback, so an unresolved candidate shows just the key.
            return key == fallback ? fallback : fallback + " · " + key;
        }

        // Any disposition not listed here, whatever its value, reads as no entry signal.
        var status = member.Disposition switch
        {
            StrategyObservationDisposition.EntryExecuted => "Proposal passed recorded checks",
            StrategyObservationDisposition.EntryRejected => "Proposal rejected",
            StrategyObservationDisposition.Disabled => "New proposals disabled",
            _ => "No entry signal"
        };
        // A null configuration passes a null key, so only the fallback label is shown.
        var source = Symbol(configuration?.Signals.SourceKey, "FCE / CAC40");
        var benchmark = Symbol(configuration?.Signals.BenchmarkKey, "YM");
        // Only the sign of Direction matters: positive is Buy, negative is Sell and zero is "No
        // direction".
        var candidate = future.CandidateKey is null
            ? "No candidate"
            : (future.Direction > 0 ? "Buy" : future.Direction < 0 ? "Sell" : "No direction") + " · " + Symbol(future.CandidateKey, future.CandidateKey);
        var draft = member.Draft;
        // Builds up to four newline-separated lines; the trailing-distance line is left out when
        // TrailingAmount is null.
        var proposal = draft is null
            ? "No bracket proposal recorded."
            : $"{draft.Direction} {Number(draft.Quantity)} {draft.Instrument.DisplaySymbol} · {draft.Instrument.Currency}\n"
                + $"Entry {Number(draft.EntryLimit)} · Stop {Number(draft.StopPrice)} · Target {Number(draft.TargetPrice)}\n"
                + (draft.TrailingAmount is null ? "" : "Trailing distance " + Number(draft.TrailingAmount) + "\n")
                + "Entry expires " + Stamp(draft.GoodTillUtc);
        // The currency shown comes from the configuration, not from the risk record, and a
        // placeholder is used when the configuration is null.
        var risk = member.Risk is null
            ? "No account risk assessment recorded for this decision."
            : $"Order notional {Number(member.Risk.OrderNotional)} · Stop risk + fees {Number(member.Risk.StopRisk)}\n"
                + $"Account gross after {Number(member.Risk.GrossNotionalAfter)} {configuration?.Risk.Currency ?? "(currency unavailable)"}";
        // Recorded reasons take precedence over the disposition text, each on its own bullet line.
        var checks = member.Reasons.Count > 0
            ? string.Join("\n", member.Reasons.Select(reason => "• " + reason))
            : member.Disposition == StrategyObservationDisposition.EntryExecuted
                ? "The proposal passed its captured checks. Observation alone does not transmit an order."
                : "No additional account check reason was recorded.";
        // The gap is formatted with an explicit sign and four decimals, so 0.5 becomes "+0.5000
        // pp" and -0.25 becomes "-0.2500 pp".
        return new FutureTrendDecisionReadout(
            status,
            Reason(future.Reason),
            $"Recorded {Stamp(future.AvailableAtUtc)} · event {future.Sequence}",
            "13 positive-volume source bars · " + Stamp(future.BlockStartUtc) + " → " + Stamp(future.BlockEndUtc),
            $"{source} · {Number(future.SourceFirst)} → {Number(future.SourceLast)}",
            $"{benchmark} · {Number(future.BenchmarkFirst)} → {Number(future.BenchmarkLast)}",
            future.RelativePercent is null ? "Performance gap unavailable" : "FCE − YM performance · " + future.RelativePercent.Value.ToString("+0.0000;-0.0000;0.0000", CultureInfo.InvariantCulture) + " pp",
            candidate,
            proposal,
            risk,
            checks);
    }

    /// <summary>
    /// Keeps at most four decimals and drops trailing zeros, so 12.50 gives "12.5" and 3 gives "3";
    /// null gives "not observed".
    /// </summary>
    private static string Number(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "not observed";

    /// <summary>
    /// Converts to UTC before formatting, so values carrying different offsets that mark the same
    /// instant produce the same text, with milliseconds kept.
    /// </summary>
    private static string Stamp(DateTimeOffset value) =>
        value.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'", CultureInfo.InvariantCulture);

    /// <summary>
    /// Enum values not listed fall back to showing the raw enum name.
    /// </summary>
    private static string Reason(FutureTrendDecisionReason reason) => reason switch
    {
        FutureTrendDecisionReason.Signal => "The block produced a market signal.",
        FutureTrendDecisionReason.MissingPrice => "A YM price is missing at a block endpoint. This block is consumed; a late price does not retry it.",
        FutureTrendDecisionReason.NonpositivePrice => "A block endpoint has a non-positive price.",
        FutureTrendDecisionReason.OppositeMovements => "FCE and YM moved in opposite directions.",
        FutureTrendDecisionReason.EqualPerformance => "FCE and YM have equal performance over the block.",
        FutureTrendDecisionReason.EntryDisabled => "New entries were disabled when this block was consumed.",
        FutureTrendDecisionReason.StrategyDisabled => "FTF was disabled when this block was consumed.",
        FutureTrendDecisionReason.LossLimit => "The recorded loss limit blocked this entry.",
        FutureTrendDecisionReason.OutsideWindow => "The block became available outside the configured entry hours.",
        FutureTrendDecisionReason.PositionSlot => "A FCE or YM position slot was occupied.",
        FutureTrendDecisionReason.MissingCandidate => "The candidate instrument was unavailable.",
        FutureTrendDecisionReason.UnsupportedCurrency => "The candidate currency is unsupported by this admission path.",
        FutureTrendDecisionReason.MissingSpecification => "Contract price increments or multiplier were unavailable.",
        FutureTrendDecisionReason.MissingQuote => "An executable quote was unavailable.",
        FutureTrendDecisionReason.InvalidBracket => "The entry or protection settings could not form a valid bracket.",
        FutureTrendDecisionReason.CapitalLimit => "The recorded capital limit blocked this entry.",
        FutureTrendDecisionReason.MarketClosed => "The configured session was closed.",
        FutureTrendDecisionReason.MissingConversion => "A required currency conversion was unavailable.",
        FutureTrendDecisionReason.IncompleteValuation => "Risk valuation was incomplete.",
        FutureTrendDecisionReason.PositionLimit => "The portfolio position limit blocked this entry.",
        FutureTrendDecisionReason.RiskLimit => "The portfolio risk limit blocked this entry.",
        FutureTrendDecisionReason.ExposureLimit => "The portfolio exposure limit blocked this entry.",
        _ => $"Recorded signal reason: {reason}."
    };
}

/// <summary>A future operator-native account variable with no execution effect.</summary>
public sealed record OperatorVariable(string Name, string Value);
