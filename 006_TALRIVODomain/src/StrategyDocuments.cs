/*
 * Strategy observation lifecycle states and per-observation dispositions, NoSignal by default.
 */
namespace TALRIVO.Domain;

public enum StrategyObservationState{Idle,Observing,Completed,Stopped,Faulted}
public enum StrategyObservationDisposition{NoSignal,Disabled,Rejected,Eligible}
