/*
 * Declares an ingress stamp of stream, sequence and receipt time, plus two broker market message
 * kinds: a capture pause, and a barrier carrying a completion source.
 */
namespace TALRIVO.Domain;
public sealed record MarketIngressStamp(string StreamId, long Sequence, DateTimeOffset ReceivedAtUtc);
public abstract record BrokerMarketMessage;
public sealed record BrokerCapturePause(CapturePauseInfo Pause) : BrokerMarketMessage;
public sealed record BrokerMarketBarrier(System.Threading.Tasks.TaskCompletionSource Completion, bool InvalidateMarketFeeds = false) : BrokerMarketMessage;
