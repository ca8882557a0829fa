namespace TALRIVO.Domain;

// Progress of a backtest in flight: the current phase, the running total of events processed, and the
// clock position once replay has started.
public sealed record BacktestJobProgress(string Phase, long EventsProcessed, DateTimeOffset? PositionUtc);
