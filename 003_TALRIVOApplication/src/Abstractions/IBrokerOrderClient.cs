/*
 * Declares how the application reserves broker order ids, checks that a reservation still holds
 * for a prepared plan, releases it, and sends orders. Only bracket orders must be implemented.
 * Protection, liquidation, amendment review, amendment and cancellation have default bodies that
 * throw NotSupportedException, and their reservation checks return false, so a transport supports
 * them only by overriding them. The record at the end carries the two fingerprints that a complete
 * amendment review returns.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IBrokerOrderClient
{
    BrokerSessionSnapshot Snapshot { get; }
    Task<OrderIdReservation> ReserveBracketIdsAsync(
        CancellationToken cancellationToken = default);
    bool IsReservationCurrent(PreparedBracket plan);
    void ReleaseReservation(OrderIdReservation reservation);
    Task SendBracketAsync(PreparedBracket plan, CancellationToken cancellationToken = default);
    /// <summary>
    /// The default throws here, so a transport without protection support fails when the id is
    /// reserved, before any plan is built around it.
    /// </summary>
    Task<OrderIdReservation> ReserveProtectionIdAsync(
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Protection reservation is not supported.");
    /// <summary>
    /// False by default, so a protection plan is never treated as current unless the transport
    /// overrides this.
    /// </summary>
    bool IsProtectionReservationCurrent(OrderProtectionPlan plan) => false;
    Task SendProtectionAsync(
        OrderProtectionPlan plan, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Protection is not supported.");
    Task<OrderIdReservation> ReserveLiquidationIdAsync(
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Liquidation reservation is not supported.");
    /// <summary>
    /// False by default, like the protection check.
    /// </summary>
    bool IsLiquidationReservationCurrent(OrderLiquidationPlan plan) => false;
    Task SendLiquidationAsync(
        OrderLiquidationPlan plan, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Liquidation is not supported.");
    /// <summary>
    /// An override returns the broker's fingerprint both with and without quantity, as an
    /// OrderAmendmentNativeReview.
    /// </summary>
    Task<OrderAmendmentNativeReview> ReviewAmendmentWithQuantityEvidenceAsync(
        OrderAmendmentPlan plan, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Complete OCA amendment review is not supported.");
    Task<string> ReviewAmendmentAsync(
        OrderAmendmentPlan plan, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Native amendment review is not supported.");
    Task AmendOrderAsync(
        string operationId, OrderAmendmentPlan plan,
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Order amendment is not supported.");
    /// <summary>
    /// Both amendment and cancellation take an operationId alongside the plan.
    /// </summary>
    Task CancelOrderAsync(
        string operationId, OrderCancellationPlan plan,
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Order cancellation is not supported by this transport.");
}

/// <summary>
/// The broker's own fingerprints of an amended order, with and without its quantity.
/// </summary>
public sealed record OrderAmendmentNativeReview(
    string Fingerprint,
    string QuantityIndependentFingerprint);
