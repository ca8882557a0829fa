/*
 * Protection lifecycle from preparation through transmission to observed, terminal, discarded or
 * stopped.
 */
namespace TALRIVO.Domain;

public enum OrderProtectionState
{
    Prepared,
    TransmissionClaimed,
    SentAwaitingBroker,
    Uncertain,
    ObservedProtection,
    TerminalBeforeProtection,
    Discarded,
    StoppedBeforeSend
}
