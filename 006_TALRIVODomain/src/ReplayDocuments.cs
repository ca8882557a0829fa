/*
 * Replay playback states, recording kinds and event kinds, plus text identifiers for where a
 * session schedule came from.
 */
namespace TALRIVO.Domain;

public enum ReplayPlaybackState{Empty,Ready,Playing,Paused,Completed,Faulted}
public enum ReplayRecordingKind{Market,Portfolio,Combined,Trading,VerifiedBackup,CloudManifest}
public enum ReplayEventKind{Instrument,Quote,RealtimeBar,HistoricalRealtimeBar,HistoricalBar,DailyBar,TradePrint,MarketDepth,Portfolio,Trading,Capture}
/// <summary>
/// Sources are string constants rather than enum members, so matching them depends on exact text,
/// case included.
/// </summary>
public static class ReplaySessionScheduleSources{public const string BrokerContractDetails="broker-contract-details";public const string OperatorReviewedOverride="operator-reviewed-override";}
