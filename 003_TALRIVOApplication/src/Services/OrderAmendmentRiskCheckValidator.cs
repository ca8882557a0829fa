/*
 * Walks a JSON tree recursively and validates every AmendmentRiskCheck object and each element of
 * an AmendmentRiskChecks array it meets, throwing InvalidDataException on any failure. A check
 * must first pass structural and stage rules. Then OrderCommandService.EvaluateAmendmentRiskCheck
 * is rerun on the check's captured inputs, and its report is compared with the recorded one. The
 * TradingEvent overload also ties the event's identity and time to its embedded check.
 */
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Fail-closed replay of evidence embedded in an ordinary journal entry.</summary>
public static class OrderAmendmentRiskCheckValidator
{
    public static void ValidateEmbedded(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in value.EnumerateArray())
            {
                ValidateEmbedded(item);
            }
            return;
        }
        // Strings, numbers, booleans and nulls carry no evidence and are ignored.
        if (value.ValueKind != JsonValueKind.Object)
        {
            return;
        }
        foreach (var property in value.EnumerateObject())
        {
            // Names must match exactly, with case. A null value is tolerated, but any other value
            // must deserialize to a non-null check.
            if (property.NameEquals("AmendmentRiskCheck"))
            {
                if (property.Value.ValueKind != JsonValueKind.Null)
                {
                    Validate(JsonSerializer.Deserialize<OrderAmendmentRiskCheck>(property.Value)
                                  ?? throw new InvalidDataException("Missing amendment risk check."));
                }
            }
            else if (property.NameEquals("AmendmentRiskChecks"))
            {
                if (property.Value.ValueKind != JsonValueKind.Null)
                {
                    if (property.Value.ValueKind != JsonValueKind.Array)
                    {
                        throw new InvalidDataException("Invalid amendment risk history.");
                    }
                    foreach (var item in property.Value.EnumerateArray())
                    {
                        Validate(JsonSerializer.Deserialize<OrderAmendmentRiskCheck>(item)
                                      ?? throw new InvalidDataException("Missing amendment risk check."));
                    }
                }
            }
            // Recursion also descends into matched values, so checks nested inside a check's own
            // JSON are validated as well.
            ValidateEmbedded(property.Value);
        }
    }

    public static void Validate(TradingEvent item)
    {
        var check = item.AmendmentRiskCheck;
        if (item.Kind != TradingEventKind.OrderAmendmentRiskChecked || check is null)
        {
            throw new InvalidDataException("Missing amendment risk check.");
        }
        Validate(check);
        // The event must mirror the check: for a check id "abc", Generation must be
        // "amend-risk:abc". ReceivedAtUtc must equal the check's NowUtc and must not be MinValue.
        if (item.Id != check.Id || item.Account != check.Parent.Plan.Draft.Account
            || item.Connection != BrokerConnectionIdentity.From(check.Context.Session).Key
            || item.Generation != "amend-risk:" + check.Id || item.ReceivedAtUtc != check.Context.NowUtc
            || item.ReceivedAtUtc == DateTimeOffset.MinValue)
        {
            throw new InvalidDataException("Amendment risk event and check identities or times differ.");
        }
    }

    public static void Validate(OrderAmendmentRiskCheck check)
    {
        // The captured ledger must carry no recursive history. AmendmentRiskChecks must be null,
        // and Journal and RiskRejections must be non-null and empty. ExpectedReview is present
        // exactly when the stage is not Preparation, and then must match the parent id and the
        // change.
        if (check.SchemaVersion != 1 || !Enum.IsDefined(check.Stage) || string.IsNullOrWhiteSpace(check.Id)
            || string.IsNullOrWhiteSpace(check.ProductVersion)
            || string.IsNullOrWhiteSpace(check.AmendmentId) || check.Parent?.Plan?.Draft?.Instrument is null
            || check.Parent.Policy?.MaxAccountStopRisk is null || check.Change is null
            || check.Report?.Reasons is null || check.Report.Reasons.Any(string.IsNullOrWhiteSpace)
            || check.Context?.Session is null || check.Context.Portfolio is null || check.Context.Market is null
            || check.Context.Ledger is null || check.Context.Ledger.AmendmentRiskChecks is not null
            || check.Context.Ledger.Journal is not []
            || check.Context.Ledger.RiskRejections is not []
            || (check.Stage == OrderAmendmentRiskStage.Preparation
                ? check.ExpectedReview is not null : check.ExpectedReview is null)
            || check.ExpectedReview is not null
                && (check.ExpectedReview.ParentIntentId != check.Parent.Id
                    || check.ExpectedReview.Change != check.Change))
        {
            throw new InvalidDataException("Invalid amendment risk check identity, stage, inputs or recursive history.");
        }
        var replay = OrderCommandService.EvaluateAmendmentRiskCheck(check).Report;
        // Comparing serialized JSON means any difference, including the order of reasons, rejects
        // the record.
        if (JsonSerializer.Serialize(replay) != JsonSerializer.Serialize(check.Report))
        {
            throw new InvalidDataException("Recorded amendment risk result differs from its captured inputs.");
        }
    }
}
