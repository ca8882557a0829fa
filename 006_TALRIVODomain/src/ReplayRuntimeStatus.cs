/*
 * Holds a point-in-time record of an instrument's subscription, staleness, per-feed status and
 * last broker message, built from live runtime state through Capture.
 */
namespace TALRIVO.Domain;

public sealed record ReplayRuntimeStatus(
    bool IsPresent,
    bool IsSubscribed,
    bool IsStale,
    InstrumentFeedStatus QuoteStatus,
    InstrumentFeedStatus BarsStatus,
    InstrumentFeedStatus TapeStatus,
    InstrumentFeedStatus DepthStatus,
    string LastBrokerMessage,
    int? LastBrokerErrorCode,
    DateTimeOffset LastUpdatedUtc)
{
    /// <summary>
    /// Reads every status field from the given state at call time; isPresent is the only value not
    /// taken from state, and it defaults to true.
    /// </summary>
    public static ReplayRuntimeStatus Capture(InstrumentRuntimeState state, bool isPresent = true)
        => new(
            isPresent,
            state.IsSubscribed,
            state.IsStale,
            state.QuoteStatus,
            state.BarsStatus,
            state.TapeStatus,
            state.DepthStatus,
            state.LastBrokerMessage,
            state.LastBrokerErrorCode,
            state.LastUpdatedUtc);
}
