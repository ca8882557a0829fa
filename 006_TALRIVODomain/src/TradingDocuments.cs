/*
 * Trading ledger states, with the same members as the portfolio states, and twenty event kinds
 * spanning snapshot, order, execution, risk and capture events.
 */
namespace TALRIVO.Domain;

public enum TradingLedgerState{Empty,Loading,Ready,Unavailable,Faulted,Historical}
public enum TradingEventKind{SnapshotStarted,OpenOrder,OrderStatus,Execution,Commission,OpenOrdersComplete,ExecutionsComplete,CompletedOrdersComplete,Invalidated,Error,OrderIntentChanged,OrderCancellationChanged,OrderAmendmentChanged,OrderRiskRejected,OrderLiquidationChanged,OrderProtectionChanged,ScheduledCloseChanged,StrategyPaperChanged,OrderAmendmentRiskChecked,Capture}
