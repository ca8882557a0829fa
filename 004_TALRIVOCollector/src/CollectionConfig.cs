/*
 * Immutable records describe collection work: a job carries a gateway profile, a plan of contracts
 * and reference contracts, and each contract holds its own time zone and collection windows.
 * Init-only properties that have defaults start as empty strings or arrays, so partly filled
 * records keep non-null values there.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Collector;

public sealed record CollectorWindowStatus(bool Allowed, DateTimeOffset? NextOpenAt, DateTimeOffset? ClosesAt);

public sealed record CollectionWindow(DateTimeOffset Start, DateTimeOffset End);

public sealed record CollectionSchedule(string TimeZoneId, CollectionWindow[] Windows);

public sealed record CollectionContract {
    public string SecurityType { get; init; } = "";
    public int ConId { get; init; }
    public string Symbol { get; init; } = "";
    public string LocalSymbol { get; init; } = "";
    public string Exchange { get; init; } = "";
    public string Currency { get; init; } = "";
    public string PrimaryExchange { get; init; } = "";
    public string TradingClass { get; init; } = "";
    public string Multiplier { get; init; } = "";
    public string Expiry { get; init; } = "";
    public string TimeZoneId { get; init; } = "";
    public CollectionWindow[] Windows { get; init; } = [];
    public string ScheduleSource { get; init; } = "IB_SCHEDULE";

    /// <summary>
    /// When serialized with System.Text.Json, a null SourceJobId is left out of the output instead
    /// of being written as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SourceJobId { get; init; }
}

public sealed record CollectionJob {
    public string Origin { get; init; } = "DAILY";
    public string Id { get; init; } = "";
    public string LeaseId { get; init; } = "";
    public string SessionDate { get; init; } = "";
    public string Label { get; init; } = "";
    public CollectionDefinition Definition { get; init; } = new CollectionDefinition();
    /// <summary>
    /// The default is a GatewayProfile built from empty strings and zeros, so a job created without
    /// a profile still has a non-null one.
    /// </summary>
    public GatewayProfile Profile { get; init; } = new GatewayProfile("", "", "", 0, 0);
    public CollectionContract[] Plan { get; init; }
    public CollectionContract[] References { get; init; } = [];
    public CapabilityReport[] PreviousReports { get; init; } = [];
}
