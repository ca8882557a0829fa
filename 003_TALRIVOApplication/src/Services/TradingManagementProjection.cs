/*
 * Flattens the cancellation, amendment, liquidation and protection entries of a ledger snapshot
 * into one list of status rows, sorted newest first. Each row carries a fixed action label, a
 * subject symbol taken from the entry's instrument, the state name, a canned confirmation sentence
 * and two flags derived only from the state. The public confirmation methods map each state enum
 * to its sentence. The private overloads decide whether a state may already have reached the
 * broker, and the display helper picks the subject text.
 */
namespace TALRIVO.Application.Services;

using TALRIVO.Domain;

/// <summary>
/// Redacted, broker-free projection of management intents.
/// </summary>
public sealed record TradingManagementStatus(
    string Action,
    string Id,
    string Subject,
    string Lifecycle,
    string Confirmation,
    bool MayHaveTransmitted,
    bool BrokerOutcomeConfirmed,
    DateTimeOffset UpdatedAtUtc,
    string Message);

/// <summary>
/// Combines the four independent intent ledgers into one ordered presentation
/// boundary while preserving each typed state-machine implementation.
/// </summary>
public static class TradingManagementProjection
{
    /// <summary>
    /// Each of the four sequences is mapped separately because each reaches its instrument by a
    /// different path, then concatenated and sorted once. BrokerOutcomeConfirmed is true only for
    /// the states named inline per kind; for amendments that is three states, including
    /// ObservedRebalancedQuantity. Sorting is by UpdatedAtUtc descending, then Action and Id
    /// ordinally, so the order is repeatable. For example, an amendment and a cancellation stamped
    /// at the same instant list "Amendment" first, and two cancellations at the same instant fall
    /// back to Id order. ToArray materialises the result, so the row list is fixed when this method
    /// returns.
    /// </summary>
    public static IReadOnlyList<TradingManagementStatus> Project(
        TradingLedgerSnapshot ledger)
        => ledger.Cancellations.Select(item =>
                new TradingManagementStatus(
                "Cancellation", item.Id,
                Display(item.Plan.Target.Order.Instrument), item.State.ToString(),
                CancellationConfirmation(item.State),
                MayHaveTransmitted(item.State),
                item.State is OrderCancellationState.ConfirmedCancelled
                    or OrderCancellationState.FilledBeforeCancellation, item.UpdatedAtUtc,
                item.Message))
            .Concat(ledger.Amendments.Select(item => new TradingManagementStatus(
                    "Amendment", item.Id,
                    Display(item.Plan.Target.Order.Instrument), item.State.ToString(),
                    AmendmentConfirmation(item.State), MayHaveTransmitted(item.State),
                    (item.State is OrderAmendmentState.ObservedRequestedParameters
                        or OrderAmendmentState.TerminalBeforeConfirmation)
                    || item.State == OrderAmendmentState.ObservedRebalancedQuantity,
                    item.UpdatedAtUtc, item.Message)))
            .Concat(ledger.Liquidations.Select(item =>
                new TradingManagementStatus(
                    "Liquidation", item.Id,
                    Display(item.Plan.Parent.Plan.Draft.Instrument), item.State.ToString(),
                    LiquidationConfirmation(item.State),
                    MayHaveTransmitted(item.State),
                    item.State is OrderLiquidationState.Filled
                        or OrderLiquidationState.TerminalPartialOrUnfilled,
                    item.UpdatedAtUtc, item.Message)))
            .Concat(ledger.Protections.Select(item =>
                new TradingManagementStatus(
                    "Protection", item.Id,
                    Display(item.Plan.Exposure.Parent.Plan.Draft.Instrument),
                    item.State.ToString(), ProtectionConfirmation(item.State),
                    MayHaveTransmitted(item.State),
                    item.State is OrderProtectionState.ObservedProtection
                        or OrderProtectionState.TerminalBeforeProtection,
                    item.UpdatedAtUtc,
                    item.Message)))
            .OrderByDescending(item => item.UpdatedAtUtc)
            .ThenBy(item => item.Action, StringComparer.Ordinal)
            .ThenBy(item => item.Id, StringComparer.Ordinal)
            .ToArray();

    /// <summary>
    /// Returns one fixed sentence per cancellation state. Any value not named here, such as an
    /// integer cast to the enum, gets the generic refresh-and-review text instead of throwing. Both
    /// ConfirmedCancelled and FilledBeforeCancellation count as a confirmed broker outcome in
    /// Project, so each sentence describes what was observed rather than success.
    /// </summary>
    public static string CancellationConfirmation(OrderCancellationState state)
        => state switch
        {
            OrderCancellationState.Prepared =>
                "Prepared only; no broker call and no cancellation confirmed.",
            OrderCancellationState.TransmissionClaimed =>
                "Transmission claimed durably; broker outcome not confirmed.",
            OrderCancellationState.SentAwaitingBroker =>
                "Native cancellation returned; refresh orders before calling it confirmed.",
            OrderCancellationState.Uncertain =>
                "Transport outcome uncertain; reconcile before any further action; never resend automatically.",
            OrderCancellationState.ConfirmedCancelled =>
                "Broker cancellation outcome observed in a fresh snapshot.",
            OrderCancellationState.FilledBeforeCancellation =>
                "Broker fill outcome observed before cancellation; reconcile the remaining exposure.",
            OrderCancellationState.Discarded =>
                "Discarded before send; no broker cancellation was requested.",
            OrderCancellationState.StoppedBeforeSend =>
                "Stopped before send; no broker cancellation was requested.",
            _ => "Unknown cancellation lifecycle; refresh and review."
        };

    /// <summary>
    /// Amendment sentences keep apart an observed parameter change, an observed rebalanced exit
    /// quantity and a target that turned terminal first. Project treats all three of those states
    /// as a confirmed broker outcome. Its TransmissionClaimed and SentAwaitingBroker states are not
    /// confirmed, and any state not named here falls through to the generic text.
    /// </summary>
    public static string AmendmentConfirmation(OrderAmendmentState state)
        => state switch
        {
            OrderAmendmentState.Prepared =>
                "Prepared only; no broker call and no amendment confirmed.",
            OrderAmendmentState.TransmissionClaimed =>
                "Transmission claimed durably; requested parameters are not confirmed.",
            OrderAmendmentState.SentAwaitingBroker =>
                "Native amendment returned; refresh orders before calling it confirmed.",
            OrderAmendmentState.Uncertain =>
                "Transport outcome uncertain; reconcile before any further action; never resend automatically.",
            OrderAmendmentState.ObservedRequestedParameters =>
                "Requested native parameters observed in a fresh snapshot; this is not a fill.",
            OrderAmendmentState.ObservedRebalancedQuantity =>
                "Requested exit quantity observed in a fresh snapshot; review remaining exposure.",
            OrderAmendmentState.TerminalBeforeConfirmation =>
                "Target became terminal before requested parameters were confirmed; amendment outcome was not accepted.",
            OrderAmendmentState.Discarded =>
                "Discarded before send; no broker amendment was requested.",
            OrderAmendmentState.StoppedBeforeSend =>
                "Stopped before send; no broker amendment was requested.",
            _ => "Unknown amendment lifecycle; refresh and review."
        };

    /// <summary>
    /// Filled and TerminalPartialOrUnfilled are the only liquidation states Project treats as
    /// confirmed. The terminal-partial sentence points to possible residual exposure, because a
    /// terminal order does not mean a full exit. Unnamed values use the fallback text.
    /// </summary>
    public static string LiquidationConfirmation(OrderLiquidationState state)
        => state switch
        {
            OrderLiquidationState.Prepared =>
                "Prepared only; no broker call and no exit confirmed.",
            OrderLiquidationState.TransmissionClaimed =>
                "Transmission claimed durably; execution is not confirmed.",
            OrderLiquidationState.SentAwaitingBroker =>
                "Native market exit returned; execution is not confirmed; refresh orders and portfolio before calling it executed.",
            OrderLiquidationState.Uncertain =>
                "Transport outcome uncertain; reconcile orders and portfolio; never resend automatically.",
            OrderLiquidationState.Filled =>
                "Full requested market exit observed; verify the portfolio is flat in a fresh snapshot.",
            OrderLiquidationState.TerminalPartialOrUnfilled =>
                "Terminal market exit observed, but residual exposure remains or the fill was partial.",
            OrderLiquidationState.Discarded =>
                "Discarded before send; no broker exit was requested.",
            OrderLiquidationState.StoppedBeforeSend =>
                "Stopped before send; no broker exit was requested.",
            _ => "Unknown liquidation lifecycle; refresh and review."
        };

    /// <summary>
    /// ObservedProtection and TerminalBeforeProtection are the only protection states Project
    /// treats as confirmed. The terminal case warns that exposure may be left without protection,
    /// because the prior order ended before the replacement was seen.
    /// </summary>
    public static string ProtectionConfirmation(OrderProtectionState state)
        => state switch
        {
            OrderProtectionState.Prepared =>
                "Prepared only; no broker call and no protection confirmed.",
            OrderProtectionState.TransmissionClaimed =>
                "Transmission claimed durably; protection is not confirmed.",
            OrderProtectionState.SentAwaitingBroker =>
                "Native protection returned; refresh orders before calling it observed.",
            OrderProtectionState.Uncertain =>
                "Transport outcome uncertain; reconcile before any further action; never resend automatically.",
            OrderProtectionState.ObservedProtection =>
                "Protection observed in a fresh snapshot; price and execution are not guaranteed.",
            OrderProtectionState.TerminalBeforeProtection =>
                "Prior order became terminal before replacement protection was observed; exposure may be unprotected.",
            OrderProtectionState.Discarded =>
                "Discarded before send; no broker protection was requested.",
            OrderProtectionState.StoppedBeforeSend =>
                "Stopped before send; no broker protection was requested.",
            _ => "Unknown protection lifecycle; refresh and review."
        };

    /// <summary>
    /// A cancellation counts as possibly sent unless it is Prepared, Discarded or
    /// StoppedBeforeSend. Every other value returns true, including Uncertain and any unnamed enum
    /// value. For example, TransmissionClaimed yields true and Discarded yields false.
    /// </summary>
    private static bool MayHaveTransmitted(OrderCancellationState state)
        => state != OrderCancellationState.Prepared
            && state is not OrderCancellationState.Discarded
                and not OrderCancellationState.StoppedBeforeSend;

    /// <summary>
    /// Applies the same three-state exclusion to amendments, so every other amendment state, named
    /// or not, reports a possible transmission.
    /// </summary>
    private static bool MayHaveTransmitted(OrderAmendmentState state)
        => state != OrderAmendmentState.Prepared
            && state is not OrderAmendmentState.Discarded
                and not OrderAmendmentState.StoppedBeforeSend;

    /// <summary>
    /// Applies the same three-state exclusion to liquidations, so SentAwaitingBroker, Uncertain,
    /// Filled and TerminalPartialOrUnfilled all report a possible transmission.
    /// </summary>
    private static bool MayHaveTransmitted(OrderLiquidationState state)
        => state != OrderLiquidationState.Prepared
            && state is not OrderLiquidationState.Discarded
                and not OrderLiquidationState.StoppedBeforeSend;

    /// <summary>
    /// Applies the same three-state exclusion to protections, so any other protection state reports
    /// that it may have reached the broker.
    /// </summary>
    private static bool MayHaveTransmitted(OrderProtectionState state)
        => state != OrderProtectionState.Prepared
            && state is not OrderProtectionState.Discarded
                and not OrderProtectionState.StoppedBeforeSend;

    /// <summary>
    /// Prefers DisplaySymbol, then Symbol, then StableKey, treating whitespace-only values as
    /// missing. For example, a DisplaySymbol of "  " with a Symbol of "ABC" yields "ABC". StableKey
    /// is returned unchecked when both earlier fields are blank.
    /// </summary>
    private static string Display(ResolvedInstrument instrument)
        => string.IsNullOrWhiteSpace(instrument.DisplaySymbol)
            ? string.IsNullOrWhiteSpace(instrument.Symbol)
                ? instrument.StableKey
                : instrument.Symbol
            : instrument.DisplaySymbol;
}
