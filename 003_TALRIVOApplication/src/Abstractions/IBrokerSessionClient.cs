/*
 * Declares the contract for one broker session: connect and disconnect, search and resolve
 * instruments, find a futures chain, subscribe or unsubscribe per instrument, and request
 * historical realtime-bar backfills. Market data, diagnostics and session changes come out as
 * async streams that callers read alongside the request methods. Snapshot gives the current
 * session state at any time, and ReadSessionUpdatesAsync yields later snapshots. The interface
 * extends IAsyncDisposable, so a client is released through asynchronous disposal.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IBrokerSessionClient : IAsyncDisposable
{
    BrokerSessionSnapshot Snapshot { get; }
    IAsyncEnumerable<BrokerSessionSnapshot> ReadSessionUpdatesAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<IBrokerDiagnosticsEvent> ReadDiagnosticsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<QuoteTick> ReadQuoteTicksAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<RealtimeBarSnapshot> ReadRealtimeBarsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<TradePrint> ReadTradePrintsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<MarketDepthSnapshot> ReadMarketDepthAsync(CancellationToken cancellationToken = default);
    Task ConnectAsync(BrokerSessionOptions options, CancellationToken cancellationToken = default);
    Task DisconnectAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ResolvedInstrument>> SearchAsync(string query, CancellationToken cancellationToken = default);
    Task<ResolvedInstrument> ResolveAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ResolvedInstrument>> FindFutureChainAsync(
        ResolvedInstrument seed,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// The request parameter is optional and comes after the cancellation token, so a caller that
    /// passes only an instrument gets null here.
    /// </summary>
    Task<BrokerSubscriptionResult> SubscribeAsync(
        ResolvedInstrument instrument,
        CancellationToken cancellationToken = default,
        BrokerSubscriptionRequest? request = null);
    /// <summary>
    /// Both backfill overloads take an instrument and return realtime bars; only the request type
    /// differs, either a base-100 anchor request or a general historical request.
    /// </summary>
    Task<IReadOnlyList<RealtimeBarSnapshot>> BackfillHistoricalRealtimeBarsAsync(
        ResolvedInstrument instrument,
        Base100AnchorBackfillRequest request,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RealtimeBarSnapshot>> BackfillHistoricalRealtimeBarsAsync(
        ResolvedInstrument instrument,
        HistoricalRealtimeBarBackfillRequest request,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Unsubscribing takes only the instrument key string, not the ResolvedInstrument that
    /// SubscribeAsync takes.
    /// </summary>
    Task UnsubscribeAsync(string instrumentKey, CancellationToken cancellationToken = default);
    /// <summary>
    /// Allows or withdraws order requests to the real accounts of the given connection; the
    /// outcome shows in Snapshot (ApiWriteRequestsAllowed, ApiWriteAccessCheck and its message).
    /// </summary>
    Task SetApiWritesEnabledAsync(BrokerConnectionIdentity connection, string managedAccounts, bool enabled,
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("This broker session cannot change its API write permission.");
}
