/*
 * Settles which local session date and hours schedule a replayed instrument uses. With no session
 * plan, the request date is paired with the instrument's schedule as it stands. With a plan, the
 * plan's structure is checked first. Then the one entry whose key matches the instrument is found
 * and its identity fields are compared with the instrument. Any hours overrides are applied to a
 * copy of the instrument. Validate runs the same plan-level checks on a plan alone, before any
 * instrument is resolved. Every rejected input throws instead of returning a partial selection.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class ReplayRecoverySessionPlanResolver
{
    /// <summary>
    /// Wraps the plan in a request that sets only SessionPlan, so the shared plan checks can run
    /// without an instrument definition.
    /// </summary>
    public static void Validate(ReplaySessionPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ValidatePlan(new ReplayRecoveryRequest { SessionPlan = plan }, plan);
    }

    public static ReplayRecoverySessionSelection Resolve(
        ReplayRecoveryRequest request,
        ReplayInstrument definition)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(definition);

        if (request.SessionPlan is null)
        {
            // Without a plan the date can only come from the request; the definition is returned
            // unchanged, labelled with the broker source.
            if (request.SessionDate == default)
            {
                throw new ArgumentException("A replay session date is required when no session plan is supplied.", nameof(request));
            }

            return new ReplayRecoverySessionSelection(
                definition,
                request.SessionDate,
                "broker-contract-details",
                "common request date");
        }

        var plan = request.SessionPlan;
        ValidatePlan(request, plan);

        // Keys are matched case-insensitively against the stable key, so "es" in the plan finds an
        // instrument keyed "ES"; no match means the plan does not cover this instrument.
        var entries = plan.Instruments
            .Where(item => item is not null && item.InstrumentKey.Equals(definition.Instrument.StableKey, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        if (entries.Length == 0)
        {
            throw new InvalidOperationException(
                $"The session plan '{plan.PlanId}' has no entry for {definition.Instrument.DisplaySymbol} ({definition.Instrument.StableKey}).");
        }

        if (entries.Length > 1)
        {
            throw new InvalidOperationException(
                $"The session plan '{plan.PlanId}' has duplicate entries for {definition.Instrument.StableKey}.");
        }

        var entry = entries[0];
        ValidateIdentity(definition.Instrument, entry);
        if (entry.SessionDate == default)
        {
            throw new InvalidOperationException(
                $"The session plan entry for {definition.Instrument.DisplaySymbol} has no local session date.");
        }

        // A blank source is inferred from the entry. With a TradingHoursOverride and no source, it
        // becomes "operator-reviewed-override". With no overrides, it becomes
        // "broker-contract-details". A given source is only trimmed.
        var source = string.IsNullOrWhiteSpace(entry.ScheduleSource)
            ? (HasScheduleOverride(entry) ? "operator-reviewed-override" : "broker-contract-details")
            : entry.ScheduleSource.Trim();
        // The comparison is case-sensitive after trimming, so " broker-contract-details " passes
        // but "Broker-Contract-Details" is rejected.
        if (source != "broker-contract-details" && source != "operator-reviewed-override")
        {
            throw new InvalidOperationException(
                $"The session plan entry for {definition.Instrument.DisplaySymbol} has an unknown schedule source '{source}'.");
        }

        // Overrides require the reviewed label. An entry that explicitly says
        // "broker-contract-details" while carrying an override fails here.
        if (HasScheduleOverride(entry) && source != "operator-reviewed-override")
        {
            throw new InvalidOperationException(
                $"The session plan entry for {definition.Instrument.DisplaySymbol} contains a schedule override but is not marked operator-reviewed.");
        }

        // Under regular trading hours, overriding only TradingHours would pair new trading hours
        // with the definition's unchanged LiquidHours, so both must be given.
        if (request.UseRegularTradingHours
            && !string.IsNullOrWhiteSpace(entry.TradingHoursOverride)
            && string.IsNullOrWhiteSpace(entry.LiquidHoursOverride))
        {
            throw new InvalidOperationException(
                $"The session plan entry for {definition.Instrument.DisplaySymbol} must provide LiquidHoursOverride when regular trading hours are requested.");
        }

        // The record copy keeps each definition value whose override is blank; only non-blank
        // overrides replace the schedule strings.
        var resolved = definition.Instrument with
        {
            TradingHours = string.IsNullOrWhiteSpace(entry.TradingHoursOverride)
                ? definition.Instrument.TradingHours
                : entry.TradingHoursOverride,
            LiquidHours = string.IsNullOrWhiteSpace(entry.LiquidHoursOverride)
                ? definition.Instrument.LiquidHours
                : entry.LiquidHoursOverride,
            SessionScheduleSource = source,
            SessionScheduleEvidence = string.IsNullOrWhiteSpace(entry.ScheduleEvidence)
                ? null
                : entry.ScheduleEvidence.Trim()
        };

        // The selection carries empty evidence where the resolved instrument carries null.
        var evidence = string.IsNullOrWhiteSpace(entry.ScheduleEvidence)
            ? string.Empty
            : entry.ScheduleEvidence.Trim();

        return new ReplayRecoverySessionSelection(
            definition with { Instrument = resolved },
            entry.SessionDate,
            source,
            evidence);
    }

    private static void ValidatePlan(ReplayRecoveryRequest request, ReplaySessionPlan plan)
    {
        // Only schema version 1 is accepted; any other value, including 0, is rejected.
        if (plan.SchemaVersion != 1)
        {
            throw new InvalidOperationException(
                $"Unsupported replay session plan schema {plan.SchemaVersion}; expected {1}.");
        }

        if (string.IsNullOrWhiteSpace(plan.PlanId))
        {
            throw new InvalidOperationException("A replay session plan must have a PlanId.");
        }

        if (plan.AnchorDate == default)
        {
            throw new InvalidOperationException($"The replay session plan '{plan.PlanId}' has no anchor date.");
        }

        // The request date is compared with the anchor only when it is set, so a request without a
        // date accepts any anchor.
        if (request.SessionDate != default && request.SessionDate != plan.AnchorDate)
        {
            throw new InvalidOperationException(
                $"The recovery request date {request.SessionDate:yyyy-MM-dd} does not match plan '{plan.PlanId}' anchor date {plan.AnchorDate:yyyy-MM-dd}.");
        }

        if (plan.Instruments is null || plan.Instruments.Count == 0)
        {
            throw new InvalidOperationException($"The replay session plan '{plan.PlanId}' has no instrument entries.");
        }

        // This check must come before the grouping below, which reads InstrumentKey from every
        // entry.
        if (plan.Instruments.Any(item => item is null || string.IsNullOrWhiteSpace(item.InstrumentKey)))
        {
            throw new InvalidOperationException($"The replay session plan '{plan.PlanId}' contains an entry without an InstrumentKey.");
        }

        // Duplicates are found ignoring case, matching the lookup in Resolve, so "ES" and "es"
        // count as the same key.
        if (plan.Instruments.GroupBy(
                    item => item.InstrumentKey,
                    StringComparer.OrdinalIgnoreCase)
                .Any(group => group.Count() > 1))
        {
            throw new InvalidOperationException($"The replay session plan '{plan.PlanId}' contains duplicate InstrumentKey entries.");
        }
    }

    private static void ValidateIdentity(
        ResolvedInstrument instrument,
        ReplaySessionPlanEntry entry)
    {
        // A ConId of zero or less on either side counts as unknown, so the IDs are compared only
        // when both are positive.
        if (entry.ConId > 0 && instrument.ConId > 0 && entry.ConId != instrument.ConId)
        {
            throw new InvalidOperationException(
                $"The session plan conId {entry.ConId} does not match {instrument.DisplaySymbol} conId {instrument.ConId}.");
        }

        ValidateText("LocalSymbol", entry.LocalSymbol, instrument.LocalSymbol, instrument.DisplaySymbol);
        ValidateText("TradingClass", entry.TradingClass, instrument.TradingClass, instrument.DisplaySymbol);
        ValidateText("Exchange", entry.Exchange, instrument.Exchange, instrument.DisplaySymbol);
        ValidateText("TimeZoneId", entry.TimeZoneId, instrument.TimeZoneId, instrument.DisplaySymbol);
    }

    private static void ValidateText(
        string field,
        string expected,
        string actual,
        string displaySymbol)
    {
        // A blank value on either side skips the check, and the comparison ignores case. For
        // example, "ESZ4" against "esz4" passes, while "ESZ4" against "ESH5" throws.
        if (!string.IsNullOrWhiteSpace(expected)
            && !string.IsNullOrWhiteSpace(actual)
            && !expected.Equals(actual, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                $"The session plan {field} '{expected}' does not match {displaySymbol} value '{actual}'.");
        }
    }

    /// <summary>
    /// Whitespace-only override strings count as absent, here and when the overrides are applied.
    /// </summary>
    private static bool HasScheduleOverride(ReplaySessionPlanEntry entry)
        => !string.IsNullOrWhiteSpace(entry.TradingHoursOverride)
            || !string.IsNullOrWhiteSpace(entry.LiquidHoursOverride);

}

/// <summary>
/// The instrument as the replay uses it, with its local session date and where its schedule came
/// from.
/// </summary>
public sealed record ReplayRecoverySessionSelection(
    ReplayInstrument Definition,
    DateOnly SessionDate,
    string ScheduleSource,
    string ScheduleEvidence);
