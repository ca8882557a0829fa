/*
 * Paper strategy states, outcome kinds for each step including refresh and combined-batch events,
 * refresh modes, and the single consent scope for paper sessions.
 */
namespace TALRIVO.Domain;

public enum StrategyPaperState{Active,Completed,Stopped,Faulted,StopRequired}
public enum StrategyPaperOutcome{Activated,Skipped,AttemptClaimed,Prepared,Submitted,Stopped,Completed,Faulted,RefreshStarted,RefreshCompleted,IdleRefreshStarted,IdleRefreshCompleted,CombinedBatchStarted,CombinedMemberSkipped,CombinedBatchCompleted}
public enum StrategyPaperRefreshMode{OwnedSnapshotsAfterSubmissionV1,OwnedSnapshotsPeriodicV2}
public enum PaperSessionConsentScope{StrategyMandate}
