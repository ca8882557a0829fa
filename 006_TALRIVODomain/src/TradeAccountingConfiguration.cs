/*
 * Immutable trade accounting settings; unset properties default to false, a null broker zone, UTC
 * reporting and an empty opening-lot list.
 */
namespace TALRIVO.Domain;

public sealed record TradeAccountingConfiguration
{
    public bool AssumeFlatBeforeFirstExecution { get; init; }
    public string? UnzonedBrokerTimeZoneId { get; init; }
    public string ReportingTimeZoneId { get; init; } = TimeZoneInfo.Utc.Id;
    public IReadOnlyList<TradeOpeningLot> OpeningLots { get; init; } = [];
}
