/*
 * Immutable records that bundle an order's data: a reserved block of order ids, timestamped risk
 * evidence, and a prepared bracket joining a draft, a connection and a reservation.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record OrderIdReservation(string Token, string TransportEpoch, int FirstOrderId, int Count, int ClientId);

public sealed record OrderRiskEvidence(
    OrderRiskReport Report,
    DateTimeOffset EvaluatedAtUtc,
    string PortfolioGeneration,
    string OrderSnapshotGeneration,
    DateTimeOffset? QuoteReceivedAtUtc)
{
    /// <summary>
    /// Omitted from serialized JSON when null, instead of being written as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public QuoteComponentTimestamps? QuoteComponents { get; init; }
}

public sealed record PreparedBracket(
    string Reference,
    BracketDraft Draft,
    BrokerConnectionIdentity Connection,
    OrderIdReservation Reservation);
