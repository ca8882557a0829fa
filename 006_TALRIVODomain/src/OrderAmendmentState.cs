/*
 * Amendment lifecycle from preparation through transmission to an observed broker outcome or stop.
 */
namespace TALRIVO.Domain;

public enum OrderAmendmentState
{
    Prepared,
    TransmissionClaimed,
    SentAwaitingBroker,
    Uncertain,
    ObservedRequestedParameters,
    TerminalBeforeConfirmation,
    Discarded,
    StoppedBeforeSend,
    ObservedRebalancedQuantity
}
