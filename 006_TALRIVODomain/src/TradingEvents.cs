/*
 * Defines immutable records for broker fills and commission reports, plus a TradingEvent envelope
 * that carries a Kind and nullable payloads, any of which may be left null.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record BrokerExecution(
    string ExecutionId,
    int OrderId,
    int ClientId,
    long PermanentId,
    string Account,
    ResolvedInstrument Instrument,
    string Side,
    decimal Quantity,
    decimal Price,
    string BrokerTime,
    string Exchange,
    string OrderReference
);

/// <summary>
/// Both Amount and BrokerRealizedPnl are nullable, so a report can carry only its ExecutionId.
/// </summary>
public sealed record BrokerCommission(
    string ExecutionId,
    decimal? Amount,
    string Currency,
    decimal? BrokerRealizedPnl
);

public sealed record TradingEvent
{
    /// <summary>
    /// Each event gets a fresh 32-hex-digit Id (Guid format N), empty text fields and the current
    /// UTC time; object initializers run afterwards and may override them.
    /// </summary>
    public TradingEvent() =>
        (Id, Generation, Connection, Account, ReceivedAtUtc, Message)
        = (Guid.NewGuid().ToString("N"), "", "", "", DateTimeOffset.UtcNow, "");

    /// <summary>
    /// Only this, AmendmentRiskCheck and StrategyPaper are marked to be dropped from JSON when
    /// null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RecordingCaptureEvent? Capture { get; init; }
    public string Id { get; init; }
    public string Generation { get; init; }
    public string Connection { get; init; }
    public string Account { get; init; }
    public DateTimeOffset ReceivedAtUtc { get; init; }
    /// <summary>
    /// The constructor does not set Kind, so it keeps the enum's zero value unless an initializer
    /// assigns it.
    /// </summary>
    public TradingEventKind Kind { get; init; }
    public OrderIntent? Intent { get; init; }
    public OrderCancellationIntent? Cancellation { get; init; }
    public OrderAmendmentIntent? Amendment { get; init; }
    public OrderRiskRejection? RiskRejection { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OrderAmendmentRiskCheck? AmendmentRiskCheck { get; init; }
    public OrderProtectionIntent? Protection { get; init; }
    public OrderLiquidationIntent? Liquidation { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public StrategyPaperProgress? StrategyPaper { get; init; }
    public ScheduledCloseProgress? ScheduledClose { get; init; }
    public BrokerOrder? Order { get; init; }
    public BrokerOrderStatus? OrderStatus { get; init; }
    public BrokerExecution? Execution { get; init; }
    public BrokerCommission? Commission { get; init; }
    public string Message { get; init; }
}
