/*
 * Immutable records describing a collection: one definition holds contract fields, time zone,
 * trading-hours flag and members, and a group attaches an id and label to it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TALRIVO.Collector;

public sealed record CollectionDefinition
{
    public string Kind { get; init; } = "";
    public string Symbol { get; init; } = "";
    public string Exchange { get; init; } = "";
    public string Currency { get; init; } = "";
    public string TradingClass { get; init; } = "";
    public string Multiplier { get; init; } = "";
    /// <summary>
    /// Stays at two when an initializer leaves it unset.
    /// </summary>
    public int ContractCount { get; init; } = 2;
    public string TimeZoneId { get; init; } = "UTC";
    public bool UseRegularTradingHours { get; init; }
    public string? MembershipDate { get; init; }
    public CollectionMember[] Members { get; init; } = [];
}

public sealed record CollectionGroup(string Id, string Label, CollectionDefinition Definition);
