/*
 * Order direction plus lifecycle, risk-stage, reconciliation-method and simulated-action enums for
 * orders. Intent and cancellation states share the same Prepared-to-Uncertain prefix in the same
 * order, so those matching members carry equal underlying values.
 */
namespace TALRIVO.Domain;

public enum OrderDirection{Buy,Sell}
public enum OrderIntentState{Prepared,TransmissionClaimed,SentAwaitingBroker,Uncertain,Reconciled,Discarded,StoppedBeforeSend}
public enum OrderCancellationState{Prepared,TransmissionClaimed,SentAwaitingBroker,Uncertain,ConfirmedCancelled,FilledBeforeCancellation,Discarded,StoppedBeforeSend}
public enum OrderRiskCheckStage{Preparation,BeforeClaim,BeforeTransport}
public enum OrderAmendmentRiskStage{Preparation,AfterNativeReview,BeforeClaim,BeforeTransport}
public enum OrderReconciliationMethod{OperatorStructureV1,AutomaticProtectedBracketV1}
public enum SimulatedOrderAction{Accepted,Activated,PartiallyFilled,Filled,Expired,Cancelled,Triggered,Adjusted,QuantityReduced}
