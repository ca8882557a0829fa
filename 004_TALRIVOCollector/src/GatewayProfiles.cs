/*
 * Declares immutable records for a gateway connection endpoint and for a collection member, which
 * defaults to the SMART exchange and may carry optional ConId and ISIN identifiers.
 */
namespace TALRIVO.Collector;

public sealed record GatewayProfile(string Id, string Label, string Host, int Port, int ClientId);

public sealed record CollectionMember
{
    public string Symbol { get; init; } = "";
    public string Exchange { get; init; } = "SMART";
    public string PrimaryExchange { get; init; } = "";
    public string Currency { get; init; } = "";
    public int? ConId { get; init; }
    public string? Isin { get; init; }
}
