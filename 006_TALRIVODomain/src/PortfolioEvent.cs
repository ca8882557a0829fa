/*
 * Serializable portfolio event envelope pairing a Kind with optional value, position or P&L
 * payloads and account, generation and connection strings.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record PortfolioEvent
{
    /// <summary>
    /// A null Capture is left out of written JSON entirely.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RecordingCaptureEvent? Capture { get; init; }

    /// <summary>
    /// Unless initialized, each event gets a fresh 32-digit hex GUID without hyphens.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    public string Generation { get; init; } = "";

    public string Account { get; init; } = "";

    public PortfolioEventKind Kind { get; init; }

    /// <summary>
    /// Defaults to the UTC construction time.
    /// </summary>
    public DateTimeOffset ReceivedAtUtc { get; init; } = DateTimeOffset.UtcNow;

    public AccountValue? Value { get; init; }

    public AccountPosition? Position { get; init; }

    public BrokerPnl? Pnl { get; init; }

    public string Message { get; init; } = "";

    public string Connection { get; init; } = "";
}
