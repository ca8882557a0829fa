/*
 * Defines the contract for a transport that connects to the IB API and exposes what it receives as
 * separate async streams, one per kind of session, diagnostic, tick, bar or depth data. Request
 * methods cover contract search and resolution, live subscriptions and historical data. Each
 * Subscribe method returns an int request id that the matching Unsubscribe method takes. Being
 * IAsyncDisposable, the transport is released with await using or DisposeAsync.
 */
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using TALRIVO.Domain;
using IBApi;

namespace TALRIVO.IB.Transport.Official;

/// <summary>
/// Transport to the official IB API.
/// </summary>
public interface IOfficialIbTransport : IAsyncDisposable
{
    bool IsConnected { get; }
    /// <summary>
    /// Nullable, so callers must handle a missing server version.
    /// </summary>
    int? ServerVersion { get; }
    string ServerTime { get; }
    /// <summary>
    /// Each data kind has its own stream, so a consumer reads only what it needs; the token ends
    /// that enumeration.
    /// </summary>
    IAsyncEnumerable<OfficialIbSessionEvent> ReadSessionEventsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<IBrokerDiagnosticsEvent> ReadDiagnosticsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<OfficialIbPriceTick> ReadPriceTicksAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<OfficialIbSizeTick> ReadSizeTicksAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<OfficialIbStringTick> ReadStringTicksAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<OfficialIbGenericTick> ReadGenericTicksAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<OfficialIbRealtimeBarTick> ReadRealtimeBarsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<OfficialIbTradeTick> ReadTradeTicksAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<OfficialIbDepthTick> ReadDepthTicksAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the domain layer's BrokerSessionOptions rather than IB types for connection settings.
    /// </summary>
    Task ConnectAsync(BrokerSessionOptions options, CancellationToken cancellationToken = default);
    Task DisconnectAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ContractDescription>> SearchAsync(string query, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a single ContractDetails, while ResolveManyAsync returns a list of matches for the
    /// same contract.
    /// </summary>
    Task<ContractDetails> ResolveAsync(Contract contract, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ContractDetails>> ResolveManyAsync(Contract contract, CancellationToken cancellationToken = default);
    Task<int> SubscribeMarketDataAsync(Contract contract, CancellationToken cancellationToken = default);
    Task<int> SubscribeRealtimeBarsAsync(Contract contract, CancellationToken cancellationToken = default);
    Task<int> SubscribeTickByTickTradesAsync(Contract contract, CancellationToken cancellationToken = default);
    Task<int> SubscribeMarketDepthAsync(Contract contract, CancellationToken cancellationToken = default);
    /// <summary>
    /// Bars come back as one completed list, unlike the streamed subscription feeds.
    /// </summary>
    Task<IReadOnlyList<OfficialIbHistoricalBar>> RequestHistoricalDataAsync(Contract contract, OfficialIbHistoricalDataRequest request, CancellationToken cancellationToken = default);
    Task UnsubscribeMarketDataAsync(int requestId, CancellationToken cancellationToken = default);
    Task UnsubscribeRealtimeBarsAsync(int requestId, CancellationToken cancellationToken = default);
    Task UnsubscribeTickByTickTradesAsync(int requestId, CancellationToken cancellationToken = default);
    Task UnsubscribeMarketDepthAsync(int requestId, CancellationToken cancellationToken = default);
}
