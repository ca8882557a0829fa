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

    /// <summary>
    /// The futures-rollover revision: layout and watchlist saves name the revision they were
    /// built from, and a save from an older revision, or one made while a rollover runs, is
    /// refused.
    /// </summary>
    WorkspaceRolloverState RolloverState { get; }
    Task SaveLayoutAtRolloverRevisionAsync(WorkspaceLayoutDocument document, long revision, CancellationToken cancellationToken = default);
    Task SaveWatchlistAtRolloverRevisionAsync(IReadOnlyList<ResolvedInstrument> instruments, long revision, CancellationToken cancellationToken = default);
    Task<DashboardLayoutDocument> SaveDashboardAsync(DashboardLayoutDocument dashboard, long revision, CancellationToken cancellationToken = default);
    /// <summary>
    /// Sets the intraday (base-100) benchmark of one instrument; a blank benchmark key removes it.
    /// </summary>
    Task SetIntradayBenchmarkAsync(string instrumentKey, string benchmarkKey, long revision, CancellationToken cancellationToken = default);
    Task ApplyPresetAsync(WorkspacePreset preset, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ResolvedInstrument>> FindFutureChainAsync(ResolvedInstrument seed, CancellationToken cancellationToken = default);
    bool ContainsRuntimeInstrument(string instrumentKey);

    /// <summary>
    /// Startup: while the read lease is held, LoadStartupCardsAsync records its timings into
    /// LastStartupCardLoading; while the recovery deferral is held, scheduled session recoveries
    /// wait and start when it is released.
    /// </summary>
    IDisposable HoldStartupReads();
    IDisposable DeferSessionRecovery();
    /// <summary>
    /// Each key is "conId\0primaryExchange\0routingExchange\0currency\0secondaryExchanges\0symbol\0securityType"
    /// of a watchlist instrument; its capabilities and archived session are loaded into the runtime.
    /// </summary>
    Task LoadStartupCardsAsync(IReadOnlyList<string> cardKeys, CancellationToken cancellationToken = default);
    StartupCardLoading LastStartupCardLoading { get; }

    /// <summary>
    /// Archived five-second bars of the session range, or the bars the session already holds.
    /// </summary>
    Task<IReadOnlyList<RealtimeBarSnapshot>> LoadSessionBarsAsync(ResolvedInstrument instrument, DateTimeOffset fromUtc, DateTimeOffset toUtc, int maxBars, CancellationToken cancellationToken = default);
    /// <summary>False when no session recovery is configured.</summary>
    bool ScheduleSessionBarRecovery(ResolvedInstrument instrument);
    /// <summary>
    /// Recovers the instrument's session now, reporting each step; returns the final status.
    /// </summary>
    Task<string> RecoverTransactionsAsync(string instrumentKey, IProgress<string>? progress = null, CancellationToken cancellationToken = default);
    Task RefreshHeaderSubscriptionsAsync(CancellationToken cancellationToken = default);
    Task RetryMarketDepthAsync(string instrumentKey, CancellationToken cancellationToken = default);
    /// <summary>
    /// Depth runs while the instrument's trade window is visible, whatever its saved preference.
    /// </summary>
    Task SetTradeDepthVisibleAsync(string instrumentKey, bool visible, CancellationToken cancellationToken = default);
    Task SetApiWritesEnabledAsync(BrokerConnectionIdentity connection, string managedAccounts, bool enabled, CancellationToken cancellationToken = default);
    void ConfigureDiagnosticRecording(DebugWindowSettings settings);
    IReadOnlyList<MarketCaptureQueueSnapshot> GetCaptureHealth();
    /// <summary>
    /// Verifies each published trade record against the IB observation it names and attaches it to
    /// that print (the IB figures stay as observed); nothing is attached unless every entry verifies.
    /// </summary>
    Task ImportTradeEvidenceAsync(IReadOnlyList<TradeEvidenceImport> evidence, CancellationToken cancellationToken = default);
    /// <summary>Reads the archived prints of one instrument and date again and lists those that form no price; returns a status line.</summary>
    Task<string> LoadOtherOperationsAsync(string instrumentKey, DateOnly marketDate, CancellationToken cancellationToken = default);
}

/// <summary>Timings of the startup card loads made under one read lease, in milliseconds.</summary>
public sealed record StartupCardLoading
{
    public static StartupCardLoading Empty { get; } = new();

    public IReadOnlyList<StartupCardLoadingEntry> Cards { get; init; } = [];
    public double TotalMs { get; init; }
    /// <summary>Flushing captured market data to the archive before the first read.</summary>
    public double CaptureFlushMs { get; init; }
    public double DailyBarsReadMs { get; init; }
    /// <summary>Time spent loading cards after the broker session connected.</summary>
    public double AfterConnectionMs { get; init; }
    public double BenchmarksMs { get; init; }
}

/// <summary>
/// One card's startup load. The lock waits are the time spent waiting for the shared archive
/// read gate.
/// </summary>
public sealed record StartupCardLoadingEntry
{
    public string Symbol { get; init; } = string.Empty;
    public string InstrumentKey { get; init; } = string.Empty;
    public double TotalMs { get; init; }
    public double RuntimeContextMs { get; init; }
    public double CapabilitiesMs { get; init; }
    public double SessionBarsMs { get; init; }
    public double SessionBarsLockWaitMs { get; init; }
    public double HistoryMs { get; init; }
    public double DailyBarsMs { get; init; }
    public double TradesMs { get; init; }
    public double TradesLockWaitMs { get; init; }
    public int TradesRead { get; init; }
    public double ScreenUpdateMs { get; init; }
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
