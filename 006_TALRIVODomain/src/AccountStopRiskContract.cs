/*
 * Checks recorded account-wide stop-risk evidence by recomputing its arithmetic and rejecting any
 * mismatch with InvalidDataException. Validate totals per-intent component risks into the existing
 * risk and per-proposal reservations into the reserved risk, then requires the stored totals to
 * match. ValidateEmbedded walks a parsed JSON document recursively, runs Validate on every
 * AccountStopRisk it finds, and ties that evidence to the sibling StopRisk and Reasons values and
 * to any enclosing Policy. ValidatePolicyReport requires a policy limit and recorded evidence to
 * be present together and to agree on limit, currency and fee. Nominal is the one risk formula
 * used for both components and reservations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace TALRIVO.Domain;

/// <summary>Persisted account-wide stop-risk duty and exact replay arithmetic shared by recording surfaces.</summary>
public static class AccountStopRiskContract
{
    /// <summary>Recomputes every duty number and rejects inconsistent or non-replayable account-risk evidence.</summary>
    public static void Validate(AccountStopRiskEvidence evidence)
    {
        if (evidence.Components is null || evidence.Reservations is null || evidence.Reasons is null ||
            evidence.Reasons.Any(string.IsNullOrWhiteSpace)) throw new InvalidDataException("Incomplete account stop-risk evidence.");
        // Decimal overflow during summing or multiplying is reported as InvalidDataException, like
        // every other rejection.
        try
        {
            HashSet<string> intentIds = new(StringComparer.Ordinal);
            HashSet<int> conIds = new();
            decimal existing = 0, reserved = 0;
            foreach (AccountStopRiskComponent component in evidence.Components)
            {
                // Each component needs unique intent and contract ids and exactly one positive
                // quantity: both zero or both positive is rejected. Its fee must equal the
                // evidence-wide fee, and its stored Risk must equal Nominal over open plus pending
                // quantity.
                if (component is null || string.IsNullOrWhiteSpace(component.IntentId) || string.IsNullOrWhiteSpace(component.InstrumentKey) ||
                    !intentIds.Add(component.IntentId) || component.ConId <= 0 || !conIds.Add(component.ConId) ||
                    !Enum.IsDefined(component.Direction) || component.OpenQuantity < 0 || component.PendingQuantity < 0 ||
                    component.OpenQuantity > 0 == component.PendingQuantity > 0 || component.EntryPriceBasis <= 0 ||
                    component.StopPrice <= 0 || component.Multiplier <= 0 || component.FeePerUnitPerSide != evidence.FeePerUnitPerSide ||
                    component.Risk != Nominal(component.Direction, component.OpenQuantity + component.PendingQuantity, component.EntryPriceBasis,
                        component.StopPrice, component.Multiplier, component.FeePerUnitPerSide))
                    throw new InvalidDataException("Account stop-risk component sizing, identity or arithmetic differs.");
                existing += component.Risk;
            }
            // Non-empty Reasons mean the risk is unknown, so all three totals must stay null and
            // reservations are not checked. Components are still checked above.
            if (evidence.Reasons.Count > 0)
            {
                if (evidence.ExistingRisk is not null || evidence.ReservedRisk is not null || evidence.TotalRisk is not null)
                    throw new InvalidDataException("Unknown account stop risk cannot carry a known total.");
                return;
            }
            foreach (BracketDraft? reservation in evidence.Reservations)
            {
                if (reservation?.Instrument is null || reservation.Instrument.Currency != evidence.Currency || reservation.Quantity <= 0 ||
                    reservation.EntryLimit <= 0 || reservation.StopPrice <= 0 || !Enum.IsDefined(reservation.Direction))
                    throw new InvalidDataException("Invalid account stop-risk proposal reservation.");
                ResolvedInstrument instrument = reservation.Instrument;
                // A stock with a blank multiplier defaults to 1. Any other multiplier must parse
                // as an invariant-culture number; unparseable text becomes 0 and is rejected
                // below.
                decimal multiplier = instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier) ? 1 :
                    decimal.TryParse(instrument.Multiplier, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal parsed) ? parsed : 0;
                if (multiplier <= 0) throw new InvalidDataException("Missing reservation multiplier.");
                reserved += Nominal(reservation.Direction, reservation.Quantity, reservation.EntryLimit, reservation.StopPrice,
                    multiplier, evidence.FeePerUnitPerSide);
            }
            // With no reasons the evidence must be complete. A null stored total never equals the
            // computed decimal, so it fails here. Example: existing 30, reserved 12 and proposed 8
            // require TotalRisk 50.
            if (!evidence.Complete || evidence.Limit <= 0 || evidence.FeePerUnitPerSide < 0 || evidence.ProposedRisk < 0 ||
                string.IsNullOrWhiteSpace(evidence.Currency) || evidence.ExistingRisk != existing || evidence.ReservedRisk != reserved ||
                evidence.TotalRisk != existing + reserved + evidence.ProposedRisk)
                throw new InvalidDataException("Account stop-risk totals differ from the recorded components and reservations.");
        }
        catch (OverflowException exception) { throw new InvalidDataException("Account stop-risk arithmetic overflows.", exception); }
    }

    /// <summary>Validates duty evidence embedded throughout a parsed strategy document.</summary>
    public static void ValidateEmbedded(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement item in value.EnumerateArray()) ValidateEmbedded(item);
            return;
        }
        // Scalars and nulls carry no evidence, so the walk stops here.
        if (value.ValueKind != JsonValueKind.Object) return;
        if (value.TryGetProperty("AccountStopRisk", out JsonElement riskElement) && riskElement.ValueKind != JsonValueKind.Null)
        {
            AccountStopRiskEvidence risk = riskElement.Deserialize<AccountStopRiskEvidence>() ??
                throw new InvalidDataException("Missing account stop-risk evidence.");
            Validate(risk);
            // A missing StopRisk, or one that differs from ProposedRisk, is rejected.
            if (!value.TryGetProperty("StopRisk", out JsonElement candidate) || candidate.Deserialize<decimal?>() != risk.ProposedRisk)
                throw new InvalidDataException("Proposed stop risk differs from the account budget evidence.");
            // Incomplete evidence, or a total above the limit, is accepted only if the same object
            // has a non-empty Reasons array.
            if ((!risk.Complete || risk.TotalRisk > risk.Limit) && (!value.TryGetProperty("Reasons", out JsonElement reasons) ||
                reasons.ValueKind != JsonValueKind.Array || reasons.GetArrayLength() == 0))
                throw new InvalidDataException("Unknown or excessive account stop risk cannot be recorded as an allowed decision.");
        }
        if (value.TryGetProperty("Policy", out JsonElement policy) && policy.ValueKind == JsonValueKind.Object)
        {
            if (value.TryGetProperty("Report", out JsonElement report) && report.ValueKind == JsonValueKind.Object)
                ValidatePolicyReport(policy, report);
            // The preparation and submission phase reports are checked against the same sibling
            // policy as the top-level report.
            foreach (string phase in new[] { "PreparationRisk", "SubmissionRisk" })
                if (value.TryGetProperty(phase, out JsonElement details) && details.ValueKind == JsonValueKind.Object &&
                    details.TryGetProperty("Report", out report)) ValidatePolicyReport(policy, report);
        }
        // Recursion continues into every property, including the ones already checked above, so
        // nested evidence at any depth is also validated.
        foreach (JsonProperty property in value.EnumerateObject()) ValidateEmbedded(property.Value);
    }

    private static void ValidatePolicyReport(JsonElement policy, JsonElement report)
    {
        decimal? limit = policy.TryGetProperty("MaxAccountStopRisk", out JsonElement limitElement) ? limitElement.Deserialize<decimal?>() : null;
        bool present = report.TryGetProperty("AccountStopRisk", out JsonElement riskElement) && riskElement.ValueKind != JsonValueKind.Null;
        // A policy limit requires recorded evidence, and evidence requires a limit. A JSON null
        // limit counts as no limit.
        if (limit.HasValue != present) throw new InvalidDataException("Account stop-risk policy and recorded evidence differ.");
        if (!present) return;
        AccountStopRiskEvidence risk = riskElement.Deserialize<AccountStopRiskEvidence>()!;
        // A policy without Currency or EstimatedFeePerUnitPerSide is rejected whenever evidence is
        // present.
        if (risk.Limit != limit || !policy.TryGetProperty("Currency", out JsonElement currency) || risk.Currency != currency.GetString() ||
            !policy.TryGetProperty("EstimatedFeePerUnitPerSide", out JsonElement fee) || risk.FeePerUnitPerSide != fee.GetDecimal())
            throw new InvalidDataException("Account stop-risk evidence differs from its policy limit, currency or fees.");
    }

    /// <summary>
    /// The loss per unit is the distance from entry to stop in the adverse direction, floored at
    /// zero, times the multiplier, plus a fee on both sides. Example: a Buy of 10 at entry 100,
    /// stop 98, multiplier 1 and fee 0.5 gives 10 × (2 × 1 + 1) = 30. A Sell with its stop below
    /// entry counts only the fees.
    /// </summary>
    private static decimal Nominal(OrderDirection side, decimal quantity, decimal entry, decimal stop, decimal multiplier, decimal fee) =>
        quantity * (Math.Max(0, side == OrderDirection.Buy ? entry - stop : stop - entry) * multiplier + 2 * fee);
}
