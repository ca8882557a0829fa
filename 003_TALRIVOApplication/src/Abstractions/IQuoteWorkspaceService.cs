using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

/// <summary>
/// Application-facing workspace service that puts together the session, catalog, preferences,
/// layout, archive and operations monitoring behind one contract.
/// </summary>
public interface IQuoteWorkspaceService
{
    BrokerSessionSnapshot Session { get; }
    /// <summary>
    /// Empty until a futures rollover has run.
    /// </summary>
    FuturesRolloverResult LastFuturesRollover { get; }

    /// <summary>
    /// Call before the other members.
    /// </summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);
    Task<WorkspaceLayoutDocument> LoadLayoutAsync(CancellationToken cancellationToken = default);
    Task SaveLayoutAsync(WorkspaceLayoutDocument document, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ResolvedInstrument>> LoadWatchlistAsync(CancellationToken cancellationToken = default);
    Task SaveWatchlistAsync(IReadOnlyList<ResolvedInstrument> instruments, CancellationToken cancellationToken = default);
    Task ConnectAsync(BrokerSessionOptions options, CancellationToken cancellationToken = default);
    Task DisconnectAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ResolvedInstrument>> SearchAsync(string query, CancellationToken cancellationToken = default);
    Task<ResolvedInstrument> ResolveAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no subscription request, unlike the session client, so callers here cannot pass one.
    /// </summary>
    Task<BrokerSubscriptionResult> SubscribeAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a result object rather than the raw bar list the session client returns.
    /// </summary>
    Task<HistoricalRealtimeBarBackfillResult> BackfillHistoricalRealtimeBarsAsync(
        ResolvedInstrument instrument,
        HistoricalRealtimeBarBackfillRequest request,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// maxBars caps how many archived bars between fromUtc and toUtc are returned.
    /// </summary>
    Task<IReadOnlyList<RealtimeBarSnapshot>> LoadArchivedRealtimeBarsAsync(
        ResolvedInstrument instrument,
        DateTimeOffset fromUtc,
        DateTimeOffset toUtc,
        int maxBars,
        CancellationToken cancellationToken = default);
    Task UnsubscribeAsync(string instrumentKey, CancellationToken cancellationToken = default);
    ValueTask<QuotePreferences> LoadPreferencesAsync(string instrumentKey, CancellationToken cancellationToken = default);
    ValueTask SavePreferencesAsync(QuotePreferences preferences, CancellationToken cancellationToken = default);

    /// <summary>
    /// The Get methods return point-in-time copies for first display; the matching Read methods
    /// stream later changes.
    /// </summary>
    IReadOnlyList<InstrumentRuntimeState> GetRuntimeSnapshot();
    IReadOnlyList<IBrokerDiagnosticsEvent> GetDiagnosticsSnapshot();
    IReadOnlyList<BrokerOperationSnapshot> GetOperationsSnapshot();
    /// <summary>
    /// Applies new operation settings synchronously with no token, so it cannot be cancelled.
    /// </summary>
    void ApplyOperationSettings(BrokerOperationSettings settings);
    IAsyncEnumerable<BrokerSessionSnapshot> ReadSessionUpdatesAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<InstrumentRuntimeState> ReadRuntimeUpdatesAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<IBrokerDiagnosticsEvent> ReadDiagnosticsAsync(CancellationToken cancellationToken = default);
    IAsyncEnumerable<BrokerOperationSnapshot> ReadOperationsAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Outcome of one historical five-second bar request; Bars are the bars the broker returned.
/// </summary>
public sealed record HistoricalRealtimeBarBackfillResult
{
    public string InstrumentKey { get; init; } = string.Empty;
    public IReadOnlyList<RealtimeBarSnapshot> Bars { get; init; } = Array.Empty<RealtimeBarSnapshot>();
    public int BarCount => Bars.Count;
    public string Message { get; init; } = string.Empty;
}
