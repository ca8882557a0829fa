/*
 * Portfolio load states, Empty by default, and eleven kinds of portfolio events.
 */
namespace TALRIVO.Domain;

public enum PortfolioState{Empty,Loading,Ready,Unavailable,Faulted,Historical}
public enum PortfolioEventKind{AccountValue,Position,ValuesComplete,PositionsComplete,Invalidated,Error,Reconciliation,ConnectionRestored,SnapshotStarted,BrokerPnl,Capture}
