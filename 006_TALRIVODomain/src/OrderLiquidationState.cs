/*
 * Liquidation lifecycle from preparation through transmission to a fill or terminal outcome.
 */
namespace TALRIVO.Domain;

public enum OrderLiquidationState
{
    Prepared,
    TransmissionClaimed,
    SentAwaitingBroker,
    Uncertain,
    Filled,
    TerminalPartialOrUnfilled,
    Discarded,
    StoppedBeforeSend
}
