/*
 * Declares the portfolio and trading capture clients and the trading journal store. Each client
 * exposes a session snapshot and an async event stream, and it starts and stops capture for an
 * account and a generation. An acknowledged drain is opt-in: a Supports flag defaults to false,
 * and the matching drain method throws unless it is overridden. The store appends trading events
 * and reads journal entries back, with a default ReadAfterAsync built on a full read.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IBrokerPortfolioClient
{
    BrokerSessionSnapshot Snapshot { get; }
    IAsyncEnumerable<PortfolioEvent> ReadPortfolioEventsAsync(
        CancellationToken cancellationToken = default);
    Task SubscribePortfolioAsync(
        string account, string generation, CancellationToken cancellationToken = default);
    Task UnsubscribePortfolioAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// False by default, which matches the throwing default of StopAndDrainPortfolioAsync.
    /// </summary>
    bool SupportsPortfolioDrain => false;
    Task StopAndDrainPortfolioAsync(
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Acknowledged portfolio capture drain is not supported.");
}

public interface IBrokerTradingClient
{
    BrokerSessionSnapshot Snapshot { get; }
    IAsyncEnumerable<TradingEvent> ReadTradingEventsAsync(
        CancellationToken cancellationToken = default);
    Task ObserveTradingAsync(
        string account, string generation, CancellationToken cancellationToken = default);
    Task StopObservingTradingAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// False by default, which matches the throwing default of StopAndDrainTradingAsync.
    /// </summary>
    bool SupportsTradingDrain => false;
    Task StopAndDrainTradingAsync(
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Acknowledged trading capture drain is not supported.");
}

public interface ITradingStore
{
    Task AppendAsync(TradingEvent item, CancellationToken cancellationToken = default);
    IAsyncEnumerable<TradingJournalEntry> ReadAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The default reads the whole journal through ReadAsync and filters it, yielding only entries
    /// whose Sequence is strictly greater, in ReadAsync's order; for example, sequence 5 yields 6
    /// onward.
    /// </summary>
    async IAsyncEnumerable<TradingJournalEntry> ReadAfterAsync(
        long sequence,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken = default)
    {
        // Because this is an async iterator, the check runs when enumeration starts, not when the
        // method is called; zero is allowed.
        ArgumentOutOfRangeException.ThrowIfNegative(sequence);
        await foreach (var entry in ReadAsync(cancellationToken))
            if (entry.Sequence > sequence) yield return entry;
    }
}
