/*
 * Records an order that a risk check rejected, together with the draft, policy, report and context
 * behind it, and checks any trading event that carries one. Validate throws InvalidDataException
 * when the payload is incomplete, or when the event's id, account, connection, generation or
 * receive time differ from the values derived from the payload.
 */
namespace TALRIVO.Domain;

public sealed record OrderRiskRejection
{
    public int SchemaVersion { get; init; } = 1;
    public string Id { get; init; } = "";
    public string ProductVersion { get; init; } = "";
    public OrderRiskCheckStage Stage { get; init; }
    public string? IntentId { get; init; }
    public BracketDraft? Draft { get; init; }
    public TradingRiskPolicy? Policy { get; init; }
    public OrderRiskReport? Report { get; init; }
    public OrderRiskContext? Context { get; init; }
    /// <summary>
    /// A missing or blank draft account yields the placeholder text, and Validate requires the
    /// event's Account to equal it.
    /// </summary>
    public string LedgerAccount
        => !string.IsNullOrWhiteSpace(Draft?.Account) ? Draft.Account : "(no account selected)";
    /// <summary>
    /// With no context, each null part interpolates as empty, giving ":/client:".
    /// </summary>
    public string Connection => $"{Context?.Session.Host}:{Context?.Session.Port}/client:{Context?.Session.ClientId}";
}

public static class OrderRiskRejectionContract
{
    public static void Validate(TradingEvent item)
    {
        var value = item.RiskRejection;
        if (item.Kind != TradingEventKind.OrderRiskRejected || value is null ||
            value.SchemaVersion != 1 || !Enum.IsDefined(value.Stage) || string.IsNullOrWhiteSpace(value.Id) ||
            string.IsNullOrWhiteSpace(value.ProductVersion) || value.Draft?.Instrument is null || value.Policy is null ||
            value.Report?.Reasons is not { Count: > 0 } || value.Report.Reasons.Any(string.IsNullOrWhiteSpace) ||
            value.Context?.Session is null || value.Context.Portfolio is null || value.Context.Market is null ||
	            value.Context.Ledger is null || value.Context.Ledger.Journal is not { Count: 0 } ||
	            value.Context.Ledger.RiskRejections is not { Count: 0 } ||
	            value.Context.Ledger.AmendmentRiskChecks is not null)
            throw new InvalidDataException("Invalid risk rejection or recursive decision history.");
        // A Preparation stage must carry no intent id; every other stage must carry one.
        if ((value.Stage == OrderRiskCheckStage.Preparation ? value.IntentId is not null : string.IsNullOrWhiteSpace(value.IntentId)) ||
	                item.Id != value.Id || item.Account != value.LedgerAccount ||
	                item.Connection != value.Connection || item.Generation != $"risk:{value.Id}" ||
	                item.ReceivedAtUtc == DateTimeOffset.MinValue || item.ReceivedAtUtc != value.Context.NowUtc)
            throw new InvalidDataException("Risk rejection and event identities, stage or decision times differ.");
    }
}
