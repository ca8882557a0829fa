/*
 * Brings together persisted workspace data, the broker session, per-instrument runtime state and
 * diagnostics behind one service. InitializeAsync restores the layout and watchlist without a
 * connection and replays archived realtime bars, minute bars, daily bars and trades into the
 * runtime. ConnectAsync runs a futures rollover and subscribes the watchlist and the market-pulse
 * roles. It then applies benchmark relations, backfills intraday bars and starts two periodic
 * monitors, which DisconnectAsync and DisposeAsync stop before the broker is torn down. Two
 * one-slot semaphores serialize rollover runs and make an overlapping intraday backfill pass
 * return at once. Subscription outcomes are saved as broker capabilities, which later
 * subscriptions read back to disable optional feeds.
 */
using System.Linq;
using System.Threading.Channels;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Coordinators;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed partial class QuoteWorkspaceService : IQuoteWorkspaceService, IAsyncDisposable
{
    /// <summary>
    /// Caps the realtime bars and the 1-min bars replayed per instrument at startup. The loaders
    /// sort by timestamp and use TakeLast, so the newest bars are kept. With 40000 archived bars in
    /// the window, only the last 30000 reach the runtime.
    /// </summary>
    private const int StartupArchiveReplayMaxBars = 30000;
    /// <summary>
    /// Caps the trade prints replayed per instrument at startup; the newest 1000 are kept after
    /// sorting by timestamp.
    /// </summary>
    private const int StartupArchiveReplayMaxTrades = 1000;
    /// <summary>
    /// Limits how many archived bars the intraday backfill planner sees for one window, the newest
    /// ones, for both the realtime and the minute scans.
    /// </summary>
    private const int IntradayBackfillArchiveScanMaxBars = 30000;
    /// <summary>
    /// Workspace-local time of day at or after which ResolveStartupIntradayArchiveWindow returns
    /// null, so startup replays no intraday bars or trades.
    /// </summary>
    private static readonly TimeOnly StartupArchiveReplayCutoff = new(22, 15);
    /// <summary>
    /// Period of the rollover monitor. A tick on a workspace date that already has a completed run
    /// is skipped, so a failed run is retried on the next hourly tick.
    /// </summary>
    private static readonly TimeSpan FuturesRolloverCheckInterval = TimeSpan.FromHours(1);
    /// <summary>
    /// Period of the intraday backfill monitor. The first pass after connecting comes from
    /// ConnectAsync itself, and the monitor's first tick follows one period later.
    /// </summary>
    private static readonly TimeSpan IntradayBarBackfillCheckInterval = TimeSpan.FromMinutes(2);

    private readonly WorkspaceCoordinator _workspace;
    private readonly BrokerSessionCoordinator _broker;
    private readonly InstrumentRuntimeCoordinator _runtime;
    private readonly DiagnosticsCoordinator _diagnostics;
    /// <summary>
    /// Optional. When it is null every archive loader returns an empty list and the intraday
    /// backfill pass returns at once.
    /// </summary>
    private readonly IMarketDataArchiveReader? _marketDataArchiveReader;
    private readonly ITradeEvidenceVerifier? _tradeEvidenceVerifier;
    /// <summary>
    /// Built in the constructor from the same coordinators and clock, so rollover decisions use the
    /// injected time provider.
    /// </summary>
    private readonly FuturesRolloverService _futuresRollover;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Held for the whole of each rollover run. ConnectAsync and the monitor both wait on it, so a
    /// second run queues behind the first instead of overlapping it.
    /// </summary>
    private readonly SemaphoreSlim _futuresRolloverGate = new(1, 1);
    /// <summary>
    /// Taken with a zero timeout, so a backfill pass that finds it held is skipped rather than
    /// queued.
    /// </summary>
    private readonly SemaphoreSlim _intradayBackfillGate = new(1, 1);
    /// <summary>
    /// Each monitor has a cancellation source and task pair. Both are null while the monitor is
    /// stopped, and its Stop method resets them to null.
    /// </summary>
    private CancellationTokenSource? _futuresRolloverMonitorCancellation;
    private CancellationTokenSource? _intradayBackfillMonitorCancellation;
    private Task? _futuresRolloverMonitorTask;
    private Task? _intradayBackfillMonitorTask;
    /// <summary>
    /// Workspace-local date of the last rollover run that completed without throwing. The monitor
    /// compares it with today and skips the run when they are equal.
    /// </summary>
    private DateOnly? _lastFuturesRolloverDate;

    /// <summary>
    /// Holds FuturesRolloverResult.Empty until the first run and is replaced by every completed
    /// run. The resubscription step reads its Replacements after the gate is released.
    /// </summary>
    public FuturesRolloverResult LastFuturesRollover { get; private set; } = FuturesRolloverResult.Empty;

    /// <summary>
    /// Optional dependencies default to null. The clock falls back to the system provider and is
    /// passed to both the rollover service and the opportunity service, so one injected clock
    /// drives all timing.
    /// </summary>
    public QuoteWorkspaceService(
        WorkspaceCoordinator workspace,
        BrokerSessionCoordinator broker,
        InstrumentRuntimeCoordinator runtime,
        DiagnosticsCoordinator diagnostics,
        IMarketDataArchiveReader? marketDataArchiveReader = null,
        FuturesRolloverOptions? futuresRolloverOptions = null,
        TimeProvider? timeProvider = null,
        ISessionMarketCloud? sessionBarCache = null,
        Func<CancellationToken, Task<MarketOpportunitySettings>>? opportunitySettings = null,
        ITradeEvidenceVerifier? tradeEvidenceVerifier = null)
    {
        _tradeEvidenceVerifier = tradeEvidenceVerifier;
        _workspace = workspace;
        _broker = broker;
        _runtime = runtime;
        _diagnostics = diagnostics;
        _marketDataArchiveReader = marketDataArchiveReader;
        // Must be assigned before the next two lines, which hand _timeProvider to the services
        // they build.
        _timeProvider = timeProvider ?? TimeProvider.System;
        _futuresRollover = new FuturesRolloverService(workspace, broker, runtime, diagnostics, futuresRolloverOptions, _timeProvider);
        SessionBarCache = sessionBarCache;
        // The lambda reads Session on every call, so the opportunity service always sees the
        // broker's current snapshot rather than one captured here.
        Opportunities = new MarketOpportunityService(runtime, () => Session, opportunitySettings, _timeProvider);
    }

    /// <summary>
    /// Read-through to the broker coordinator's current snapshot; nothing is cached in this class.
    /// </summary>
    public BrokerSessionSnapshot Session => _broker.Snapshot;

    /// <summary>
    /// Restores state without any broker call. Each watchlist instrument is registered as neither
    /// selected nor subscribed, and its saved capabilities and archived data are then applied.
    /// Benchmarks are applied only after every instrument exists, and the opportunity service
    /// starts last.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await _diagnostics.PrimeAsync(cancellationToken);
        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        // Cached for the rest of the class; SaveLayoutAsync keeps this copy current.
        _layout = layout;
        // Operation settings from the saved layout reach the broker before any connection is
        // attempted.
        ApplyOperationSettings(layout.Operations);
        var watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);

        foreach (var instrument in watchlist)
        {
            var preferences = await _workspace.LoadPreferencesAsync(instrument.StableKey, cancellationToken);
            // The instrument is ensured first, because the capabilities and archived data applied
            // below are keyed by its StableKey.
            _runtime.EnsureInstrument(instrument, preferences, selected: false, subscribed: false);
            var capabilities = await _workspace.LoadBrokerCapabilitiesAsync(instrument.StableKey, cancellationToken);
            foreach (var capability in capabilities)
            {
                _runtime.ApplyBrokerCapability(capability);
            }

            // Realtime bars from local midnight until now. The list is empty on weekends, after
            // the 22:15 cutoff or when there is no archive reader.
            var archivedBars = await LoadRecentArchiveForStartupAsync(instrument, cancellationToken);
            _runtime.ApplyHistoricalRealtimeBars(archivedBars);

            // 1-min bars from the same startup window, capped the same way.
            var archivedMinuteBars = await LoadRecentHistoricalBarsForStartupAsync(instrument, cancellationToken);
            _runtime.ApplyHistoricalBars(archivedMinuteBars);

            // Up to seven daily bars, which the runtime receives one at a time in date order.
            var dailyBars = await LoadRecentDailyBarsForStartupAsync(instrument, cancellationToken);
            foreach (var dailyBar in dailyBars)
            {
                _runtime.ApplyDailyBar(dailyBar);
            }

            // Trades read only for the window's market date, at most 1000 of them.
            var archivedTrades = await LoadRecentArchivedTradesForStartupAsync(instrument, cancellationToken);
            _runtime.ApplyHistoricalTradePrints(archivedTrades);
        }

        // Relations are resolved against the full watchlist, so this runs after the loop has
        // registered every instrument.
        await ApplyBenchmarkRelationsAsync(layout, watchlist, cancellationToken);
        await Opportunities.StartAsync(cancellationToken);
    }

    public Task<WorkspaceLayoutDocument> LoadLayoutAsync(CancellationToken cancellationToken = default)
        => _workspace.LoadLayoutAsync(cancellationToken).AsTask();

    /// <summary>
    /// The runtime gets the new benchmarks before the document is persisted. If saving throws, the
    /// runtime keeps the new relations while _layout still holds the previous document.
    /// </summary>
    public async Task SaveLayoutAsync(WorkspaceLayoutDocument document, CancellationToken cancellationToken = default)
    {
        var watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);
        // When the document lists no relations, the resolver may infer them from the watchlist;
        // ApplyBenchmarkRelationsAsync reports that case as inferred.
        var resolvedBenchmarks = LegacyBenchmarkRelationResolver.Resolve(document.Benchmarks, watchlist);
        _runtime.SetBenchmarks(resolvedBenchmarks);
        await _workspace.SaveLayoutAsync(document, cancellationToken);
        _layout = document;
    }

    public Task<IReadOnlyList<ResolvedInstrument>> LoadWatchlistAsync(CancellationToken cancellationToken = default)
        => _workspace.LoadWatchlistAsync(cancellationToken).AsTask();

    /// <summary>
    /// Persists the list and drops runtime entries whose keys are not in it. It then ensures each
    /// listed instrument and reapplies benchmarks. It subscribes nothing, so newly added
    /// instruments stay unsubscribed until SubscribeAsync or a reconnect.
    /// </summary>
    public async Task SaveWatchlistAsync(IReadOnlyList<ResolvedInstrument> instruments, CancellationToken cancellationToken = default)
    {
        await _workspace.SaveWatchlistAsync(instruments, cancellationToken);
        // RemoveMissing receives the keys that stay, so any runtime instrument outside this set is
        // removed.
        _runtime.RemoveMissing(instruments.Select(instrument => instrument.StableKey));

        foreach (var instrument in instruments)
        {
            var preferences = await _workspace.LoadPreferencesAsync(instrument.StableKey, cancellationToken);
            _runtime.EnsureInstrument(instrument, preferences, selected: false, subscribed: false);
        }

        // The layout is loaded from storage here rather than taken from the _layout cache.
        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        await ApplyBenchmarkRelationsAsync(layout, instruments, cancellationToken);
    }

    /// <summary>
    /// The order matters. Rollover runs before the watchlist is subscribed, and market pulse and
    /// benchmarks follow the watchlist subscriptions. The monitors start only after the first
    /// backfill pass has finished.
    /// </summary>
    public async Task ConnectAsync(BrokerSessionOptions options, CancellationToken cancellationToken = default)
    {
        await _broker.ConnectAsync(options, cancellationToken);
        // Replacements are not resubscribed here, because nothing is subscribed yet and the
        // subscription loop below follows.
        await RunFuturesRolloverCoreAsync(resubscribeReplacements: false, cancellationToken);
        var watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);
        foreach (var instrument in watchlist)
        {
            // One failing subscription throws out of ConnectAsync. The remaining instruments,
            // market pulse, backfill and monitors are then not reached.
            await SubscribeAsync(instrument, cancellationToken);
        }

        // Reloaded because SubscribeAsync may have replaced watchlist entries with contracts
        // re-resolved for their trading schedule.
        watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);
        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        await SubscribeMarketPulseAsync(layout.MarketPulse, cancellationToken);
        await ApplyBenchmarkRelationsAsync(layout, watchlist, cancellationToken);
        // Runs one backfill pass right away; the monitor started next repeats it every two minutes
        // while the broker is connected.
        await BackfillIntradayRealtimeBarsAsync(watchlist, cancellationToken);
        StartIntradayBackfillMonitor();
        StartFuturesRolloverMonitor();
    }

    /// <summary>
    /// The monitors are cancelled and awaited first. The broker then disconnects and every runtime
    /// instrument is marked unsubscribed.
    /// </summary>
    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        await StopIntradayBackfillMonitorAsync();
        await StopFuturesRolloverMonitorAsync();
        await DisconnectCoreAsync(cancellationToken);
    }

    public Task<IReadOnlyList<ResolvedInstrument>> SearchAsync(string query, CancellationToken cancellationToken = default)
        => _broker.SearchAsync(query, cancellationToken);

    public Task<ResolvedInstrument> ResolveAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default)
        => _broker.ResolveAsync(instrument, cancellationToken);

    /// <summary>
    /// The contract is refreshed when its schedule is stale, and its disabled optional feeds are
    /// computed from preferences and saved capabilities. The runtime records the request before the
    /// broker call. Preferences, capabilities and the requested mark use the original key, while
    /// the runtime and the broker receive the possibly refreshed instrument.
    /// </summary>
    public async Task<BrokerSubscriptionResult> SubscribeAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default)
    {
        var subscriptionInstrument = await RefreshContractScheduleIfMissingAsync(instrument, cancellationToken);
        var preferences = await _workspace.LoadPreferencesAsync(instrument.StableKey, cancellationToken);
        var brokerCapabilities = await _workspace.LoadBrokerCapabilitiesAsync(instrument.StableKey, cancellationToken);
        // Kept as its own list because the request reports capability-disabled feeds apart from
        // the full disabled set.
        var brokerCapabilityDisabledFeeds = BuildBrokerCapabilityDisabledOptionalFeeds(brokerCapabilities);
        // Depth is added to the disabled set when the preferences returned by WithTradeDepth have
        // depth switched off.
        var disabledOptionalFeeds = BuildDisabledOptionalFeeds(WithTradeDepth(preferences, instrument.StableKey), brokerCapabilityDisabledFeeds);
        var request = new BrokerSubscriptionRequest
        {
            DisabledOptionalFeeds = disabledOptionalFeeds,
            BrokerCapabilityDisabledOptionalFeeds = brokerCapabilityDisabledFeeds
        };

        _runtime.EnsureInstrument(subscriptionInstrument, preferences, selected: false, subscribed: false);
        foreach (var capability in brokerCapabilities)
        {
            _runtime.ApplyBrokerCapability(capability);
        }
        // Marks the subscription as requested before the broker call, using the original key and
        // both disabled-feed lists.
        _runtime.MarkSubscriptionRequested(instrument.StableKey, disabledOptionalFeeds, brokerCapabilityDisabledFeeds);

        // An exception from the broker call, from persisting capabilities or from recording
        // diagnostics lands in the bare catch. The instrument is marked unsubscribed and the
        // exception is rethrown unchanged, cancellation included.
        try
        {
            var result = await _broker.SubscribeAsync(subscriptionInstrument, cancellationToken, request);
            // Saved capabilities are read back by the next SubscribeAsync and by InitializeAsync,
            // so an unavailable feed can be disabled before it is requested again.
            await PersistSubscriptionResultAsync(result, cancellationToken);
            await RecordSkippedFeedDiagnosticsAsync(result, cancellationToken);
            return result;
        }
        catch
        {
            _runtime.MarkUnsubscribed(instrument.StableKey, "Subscription failed.");
            throw;
        }
    }

    /// <summary>
    /// Subscribes each enabled market-pulse role as a system instrument; a role that cannot be
    /// resolved or subscribed is reported and skipped.
    /// </summary>
    private async Task SubscribeMarketPulseAsync(MarketPulseLayoutDocument pulse, CancellationToken cancellationToken)
    {
        // Only enabled items are processed, in ascending DisplayOrder. Each role succeeds or fails
        // on its own.
        foreach (var item in pulse.Items.Where(item => item.Enabled).OrderBy(item => item.DisplayOrder))
        {
            var instrument = await ResolveMarketPulseInstrumentAsync(item, cancellationToken);
            if (instrument is null)
            {
                // An unresolvable role produces a warning and never reaches SubscribeAsync.
                await RecordMarketPulseDiagnosticAsync(item.Role, "No contract could be resolved.", BrokerDiagnosticSeverity.Warning, cancellationToken);
                continue;
            }

            try
            {
                await SubscribeAsync(instrument, cancellationToken);
                // The role flag is set only after SubscribeAsync returns, so a failed role never
                // carries it.
                _runtime.SetInstrumentRole(instrument.StableKey, true);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                await RecordMarketPulseDiagnosticAsync(item.Role, "Subscription failed: " + exception.Message, BrokerDiagnosticSeverity.Warning, cancellationToken);
            }
        }
    }

    /// <summary>
    /// A stored key is used first, but only when the runtime already holds that instrument.
    /// Otherwise each role resolves a fixed seed through the broker. CAC 40 and Dow Jones fall back
    /// to a symbol search, and oil and gold take a contract from a futures chain. Roles without an
    /// arm return null.
    /// </summary>
    private async Task<ResolvedInstrument?> ResolveMarketPulseInstrumentAsync(MarketPulseItemDefinition item, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(item.ResolvedInstrumentKey))
        {
            var state = _runtime.GetState(item.ResolvedInstrumentKey);
            if (state is not null)
            {
                return state.Instrument;
            }
        }

        // For CAC 40, a failed seed resolve yields null, so ?? searches "CAC40" and resolves the
        // first IND candidate named CAC40. If that also fails, the role is null and
        // SubscribeMarketPulseAsync logs a warning.
        return item.Role switch
        {
            MarketPulseRole.Cac40 => await TryResolveMarketPulseSeedAsync(new ResolvedInstrument { Symbol = "CAC40", DisplaySymbol = "CAC40", SecurityType = "IND", Exchange = "MONEP", Currency = "EUR" }, cancellationToken)
                ?? await TryResolveMarketPulseSearchAsync("CAC40", MarketPulseRole.Cac40, cancellationToken),
            MarketPulseRole.DowJones => await TryResolveMarketPulseSeedAsync(new ResolvedInstrument { Symbol = "INDU", DisplaySymbol = "INDU", SecurityType = "IND", Exchange = "CME", Currency = "USD" }, cancellationToken)
                ?? await TryResolveMarketPulseSearchAsync("INDU", MarketPulseRole.DowJones, cancellationToken),
            MarketPulseRole.EurUsd => await TryResolveMarketPulseSeedAsync(new ResolvedInstrument { Symbol = "EUR", DisplaySymbol = "EUR.USD", SecurityType = "CASH", Exchange = "IDEALPRO", Currency = "USD" }, cancellationToken),
            MarketPulseRole.Oil => await TryResolveMarketPulseFutureAsync("CL", "NYMEX", cancellationToken),
            MarketPulseRole.Gold => await TryResolveMarketPulseFutureAsync("GC", "COMEX", cancellationToken),
            MarketPulseRole.Bitcoin => await TryResolveMarketPulseSeedAsync(new ResolvedInstrument { Symbol = "BRTI", DisplaySymbol = "BRTI", SecurityType = "IND", Exchange = "CME", Currency = "USD" }, cancellationToken),
            _ => null
        };
    }


    /// <summary>
    /// A resolve error other than cancellation is traced and turned into null, which lets the
    /// caller's ?? move on to the search fallback.
    /// </summary>
    private async Task<ResolvedInstrument?> TryResolveMarketPulseSeedAsync(ResolvedInstrument seed, CancellationToken cancellationToken)
    {
        try
        {
            return await _broker.ResolveAsync(seed, cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            await _diagnostics.RecordAsync(new IBrokerDiagnosticsEvent
            {
                TimestampUtc = DateTimeOffset.UtcNow,
                Severity = BrokerDiagnosticSeverity.Trace,
                Kind = BrokerDiagnosticKind.Market,
                Source = "market-pulse",
                InstrumentKey = seed.StableKey,
                Message = seed.DisplaySymbol + ": direct market-pulse resolve failed: " + exception.Message
            }, cancellationToken);
            return null;
        }
    }
    /// <summary>
    /// Searches the broker, takes the first candidate that matches the role and normalizes it. It
    /// then resolves it through the same seed path. It returns null when nothing matches or any
    /// step throws, cancellation excepted.
    /// </summary>
    private async Task<ResolvedInstrument?> TryResolveMarketPulseSearchAsync(string query, MarketPulseRole role, CancellationToken cancellationToken)
    {
        try
        {
            var candidates = await _broker.SearchAsync(query, cancellationToken);
            // The first match in the broker's order wins; later matching candidates are ignored.
            var candidate = candidates.FirstOrDefault(instrument => MatchesMarketPulseRole(instrument, role));
            if (candidate is null)
            {
                return null;
            }

            var normalized = NormalizeMarketPulseSearchCandidate(candidate);
            return await TryResolveMarketPulseSeedAsync(normalized, cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            await RecordMarketPulseDiagnosticAsync(role, "Search fallback failed: " + exception.Message, BrokerDiagnosticSeverity.Trace, cancellationToken);
            return null;
        }
    }

    /// <summary>
    /// Only CAC 40 and Dow Jones have rules, and both need security type IND and the exact symbol,
    /// ignoring case. Every other role returns false, so a search for it finds nothing.
    /// </summary>
    private static bool MatchesMarketPulseRole(ResolvedInstrument instrument, MarketPulseRole role)
        => role switch
        {
            MarketPulseRole.Cac40 when instrument.SecurityType.Equals("IND", StringComparison.OrdinalIgnoreCase)
                && instrument.Symbol.Equals("CAC40", StringComparison.OrdinalIgnoreCase) => true,
            MarketPulseRole.DowJones when instrument.SecurityType.Equals("IND", StringComparison.OrdinalIgnoreCase)
                && instrument.Symbol.Equals("INDU", StringComparison.OrdinalIgnoreCase) => true,
            _ => false
        };

    /// <summary>
    /// An index candidate with an empty Exchange but a PrimaryExchange gets a copy with Exchange
    /// set to PrimaryExchange. For example, Exchange "" and PrimaryExchange "MONEP" become Exchange
    /// "MONEP". All other candidates are returned unchanged.
    /// </summary>
    private static ResolvedInstrument NormalizeMarketPulseSearchCandidate(ResolvedInstrument instrument)
    {
        if (instrument.SecurityType.Equals("IND", StringComparison.OrdinalIgnoreCase)
            && string.IsNullOrWhiteSpace(instrument.Exchange)
            && !string.IsNullOrWhiteSpace(instrument.PrimaryExchange))
        {
            return instrument with { Exchange = instrument.PrimaryExchange };
        }

        return instrument;
    }
    /// <summary>
    /// Asks for the USD FUT chain of the symbol on the given exchange. It returns the first chain
    /// entry whose symbol matches, ignoring case, in the broker's order. The bare catch turns every
    /// exception into null.
    /// </summary>
    private async Task<ResolvedInstrument?> TryResolveMarketPulseFutureAsync(string symbol, string exchange, CancellationToken cancellationToken)
    {
        try
        {
            var chain = await _broker.FindFutureChainAsync(
                new ResolvedInstrument
                {
                    Symbol = symbol,
                    DisplaySymbol = symbol,
                    SecurityType = "FUT",
                    Exchange = exchange,
                    Currency = "USD"
                },
                cancellationToken);
            return chain.FirstOrDefault(instrument => instrument.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The role name goes into InstrumentKey, because these messages are written when no instrument
    /// key has been resolved.
    /// </summary>
    private Task RecordMarketPulseDiagnosticAsync(MarketPulseRole role, string message, BrokerDiagnosticSeverity severity, CancellationToken cancellationToken)
        => _diagnostics.RecordAsync(new IBrokerDiagnosticsEvent
        {
            TimestampUtc = DateTimeOffset.UtcNow,
            Severity = severity,
            Kind = BrokerDiagnosticKind.Market,
            Source = "market-pulse",
            InstrumentKey = role.ToString(),
            Message = FormatMarketPulseRole(role) + ": " + message
        }, cancellationToken);

    /// <summary>
    /// Display names for messages; any other role falls back to its enum name.
    /// </summary>
    private static string FormatMarketPulseRole(MarketPulseRole role)
        => role switch
        {
            MarketPulseRole.Cac40 => "CAC 40",
            MarketPulseRole.DowJones => "Dow Jones",
            MarketPulseRole.EurUsd => "EUR/USD",
            MarketPulseRole.Oil => "Oil",
            MarketPulseRole.Gold => "Gold",
            MarketPulseRole.Bitcoin => "Bitcoin",
            _ => role.ToString()
        };

    /// <summary>
    /// Re-resolves the contract only when NeedsContractScheduleRefresh says so. The watchlist entry
    /// is replaced only when the resolved StableKey equals the original, ignoring case, but the
    /// resolved instrument is returned either way. On a non-cancellation failure it records a
    /// warning and returns the original instrument, so subscribing continues with its old schedule.
    /// </summary>
    private async Task<ResolvedInstrument> RefreshContractScheduleIfMissingAsync(
        ResolvedInstrument instrument,
        CancellationToken cancellationToken)
    {
        if (!NeedsContractScheduleRefresh(instrument, _timeProvider.GetUtcNow().ToUniversalTime()))
        {
            return instrument;
        }

        try
        {
            var resolved = await _broker.ResolveAsync(instrument, cancellationToken);
            if (resolved.StableKey.Equals(instrument.StableKey, StringComparison.OrdinalIgnoreCase))
            {
                await ReplaceWatchlistInstrumentAsync(instrument.StableKey, resolved, cancellationToken);
            }

            return resolved;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            await _diagnostics.RecordAsync(
                new IBrokerDiagnosticsEvent
                {
                    TimestampUtc = DateTimeOffset.UtcNow,
                    Severity = BrokerDiagnosticSeverity.Warning,
                    Kind = BrokerDiagnosticKind.Market,
                    Source = "contract-details",
                    InstrumentKey = instrument.StableKey,
                    Message = $"{instrument.DisplaySymbol}: unable to refresh contract schedule: {exception.Message}"
                },
                cancellationToken);
            return instrument;
        }
    }

    /// <summary>
    /// Returns false for a ConId of 0 or less, so such contracts are never refreshed. It returns
    /// true when the zone, trading hours or liquid hours are blank, or when the zone cannot be
    /// found. Otherwise it returns true unless both hours strings contain today's exchange-local
    /// date as a yyyyMMdd token.
    /// </summary>
    private static bool NeedsContractScheduleRefresh(ResolvedInstrument instrument, DateTimeOffset nowUtc)
    {
        if (instrument.ConId <= 0)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(instrument.TimeZoneId)
            || string.IsNullOrWhiteSpace(instrument.TradingHours)
            || string.IsNullOrWhiteSpace(instrument.LiquidHours))
        {
            return true;
        }

        // Short zone names are mapped to region ids before lookup; any other value is looked up as
        // given after trimming.
        var timeZoneId = instrument.TimeZoneId.Trim() switch
        {
            "EST" => "US/Eastern",
            "CST" => "US/Central",
            "MST" => "US/Mountain",
            "PST" => "US/Pacific",
            "MET" => "Europe/Paris",
            "GB-Eire" => "Europe/London",
            "Hongkong" => "Asia/Hong_Kong",
            "Japan" => "Asia/Tokyo",
            var value => value
        };

        TimeZoneInfo timeZone;
        try
        {
            timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        }
        catch (TimeZoneNotFoundException)
        {
            // An unknown or invalid zone makes the schedule count as stale, so the contract is
            // re-resolved rather than the check throwing.
            return true;
        }
        catch (InvalidTimeZoneException)
        {
            return true;
        }

        // The date is taken in the exchange's zone, not the workspace's. The ordinal Contains
        // accepts the token anywhere in the string.
        var todayToken = TimeZoneInfo.ConvertTime(nowUtc, timeZone).ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
        return !instrument.TradingHours.Contains(todayToken, StringComparison.Ordinal)
            || !instrument.LiquidHours.Contains(todayToken, StringComparison.Ordinal);
    }

    /// <summary>
    /// Replaces every entry whose key matches, ignoring case, and keeps the list order. It saves
    /// only when at least one entry matched, so an instrument outside the watchlist leaves storage
    /// untouched.
    /// </summary>
    private async Task ReplaceWatchlistInstrumentAsync(
        string originalInstrumentKey,
        ResolvedInstrument replacement,
        CancellationToken cancellationToken)
    {
        var watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);
        var replaced = false;
        var updatedWatchlist = watchlist
            .Select(instrument =>
            {
                if (!instrument.StableKey.Equals(originalInstrumentKey, StringComparison.OrdinalIgnoreCase))
                {
                    return instrument;
                }

                replaced = true;
                return replacement;
            })
            .ToArray();

        if (replaced)
        {
            await _workspace.SaveWatchlistAsync(updatedWatchlist, cancellationToken);
        }
    }

    /// <summary>
    /// Keeps the capabilities the classifier marks for disabling and returns their feed kinds, each
    /// once.
    /// </summary>
    private static IReadOnlyList<BrokerFeedKind> BuildBrokerCapabilityDisabledOptionalFeeds(
        IReadOnlyList<BrokerFeedCapability> capabilities)
        => capabilities
            .Where(BrokerCapabilityClassifier.ShouldDisableOptionalFeed)
            .Select(capability => capability.Feed)
            .Distinct()
            .ToArray();

    /// <summary>
    /// Starts from a copy of the capability-disabled feeds and adds Depth when preferences turn
    /// depth off. Distinct keeps Depth only once when a capability has already disabled it.
    /// </summary>
    private static IReadOnlyList<BrokerFeedKind> BuildDisabledOptionalFeeds(
        QuotePreferences preferences,
        IReadOnlyList<BrokerFeedKind> brokerCapabilityDisabledFeeds)
    {
        var disabled = brokerCapabilityDisabledFeeds.ToList();
        if (!preferences.Feeds.DepthEnabled)
        {
            disabled.Add(BrokerFeedKind.Depth);
        }

        return disabled
            .Distinct()
            .ToArray();
    }

    public Task<HistoricalRealtimeBarBackfillResult> BackfillHistoricalRealtimeBarsAsync(
        ResolvedInstrument instrument,
        HistoricalRealtimeBarBackfillRequest request,
        CancellationToken cancellationToken = default)
        => _broker.BackfillHistoricalRealtimeBarsAsync(instrument, request, cancellationToken);

    /// <summary>
    /// Returns an empty list when there is no reader or maxBars is 0 or less. It reads every
    /// workspace-local date from the start date's to the end date's, inclusive, with the same UTC
    /// bounds each time. It then sorts all bars by timestamp and keeps the newest maxBars. A from
    /// after to gives a later start date, so no date is read.
    /// </summary>
    public async Task<IReadOnlyList<RealtimeBarSnapshot>> LoadArchivedRealtimeBarsAsync(
        ResolvedInstrument instrument,
        DateTimeOffset fromUtc,
        DateTimeOffset toUtc,
        int maxBars,
        CancellationToken cancellationToken = default)
    {
        if (_marketDataArchiveReader is null || maxBars <= 0)
        {
            return Array.Empty<RealtimeBarSnapshot>();
        }

        // The reader is asked per market date, and those dates are computed in the default
        // workspace zone, not the instrument's zone.
        var timeZone = WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId);
        var fromLocalDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(fromUtc, timeZone).Date);
        var toLocalDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(toUtc, timeZone).Date);
        var bars = new List<RealtimeBarSnapshot>();

        for (var marketDate = fromLocalDate; marketDate <= toLocalDate; marketDate = marketDate.AddDays(1))
        {
            await foreach (var bar in _marketDataArchiveReader.ReadRealtimeBarsAsync(marketDate, instrument.StableKey, fromUtc, toUtc, cancellationToken))
            {
                bars.Add(bar);
            }
        }

        return bars
            .OrderBy(bar => bar.TimestampUtc)
            .TakeLast(maxBars)
            .ToArray();
    }

    /// <summary>
    /// Same date-by-date scan, sort and newest-maxBars cap as LoadArchivedRealtimeBarsAsync, with
    /// the reader also filtering by bar size.
    /// </summary>
    private async Task<IReadOnlyList<HistoricalBarSnapshot>> LoadArchivedHistoricalBarsAsync(
        ResolvedInstrument instrument,
        DateTimeOffset fromUtc,
        DateTimeOffset toUtc,
        string barSize,
        int maxBars,
        CancellationToken cancellationToken)
    {
        if (_marketDataArchiveReader is null || maxBars <= 0)
        {
            return Array.Empty<HistoricalBarSnapshot>();
        }

        var timeZone = WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId);
        var fromLocalDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(fromUtc, timeZone).Date);
        var toLocalDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(toUtc, timeZone).Date);
        var bars = new List<HistoricalBarSnapshot>();

        for (var marketDate = fromLocalDate; marketDate <= toLocalDate; marketDate = marketDate.AddDays(1))
        {
            await foreach (var bar in _marketDataArchiveReader.ReadHistoricalBarsAsync(marketDate, instrument.StableKey, barSize, fromUtc, toUtc, cancellationToken))
            {
                bars.Add(bar);
            }
        }

        return bars
            .OrderBy(bar => bar.TimestampUtc)
            .TakeLast(maxBars)
            .ToArray();
    }

    /// <summary>
    /// Returns an empty list without a reader. Otherwise it reads daily bars for ten
    /// workspace-local dates ending today.
    /// </summary>
    private async Task<IReadOnlyList<DailyBarSnapshot>> LoadRecentDailyBarsForStartupAsync(
        ResolvedInstrument instrument,
        CancellationToken cancellationToken)
    {
        if (_marketDataArchiveReader is null)
        {
            return Array.Empty<DailyBarSnapshot>();
        }

        var timeZone = WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId);
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(_timeProvider.GetUtcNow(), timeZone).Date);
        var bars = new List<DailyBarSnapshot>();

        // Scans today and the nine prior local dates, ten days in all, so the last archived daily
        // bars are found across weekends and holidays.
        for (var offset = 0; offset < 10; offset++)
        {
            var marketDate = today.AddDays(-offset);
            await foreach (var bar in _marketDataArchiveReader.ReadDailyBarsAsync(marketDate, instrument.StableKey, cancellationToken: cancellationToken))
            {
                bars.Add(bar);
            }
        }

        // Sorts by date, then by timestamp within a date, so TakeLast keeps the most recent bars.
        return bars
            .OrderBy(bar => bar.Date)
            .ThenBy(bar => bar.TimestampUtc)
            .TakeLast(7) // Today's and the six completed days the week view reads
            .ToArray();
    }

    /// <summary>
    /// The broker call comes first. If it throws, the runtime state is left as it was.
    /// </summary>
    public async Task UnsubscribeAsync(string instrumentKey, CancellationToken cancellationToken = default)
    {
        await _broker.UnsubscribeAsync(instrumentKey, cancellationToken);
        _runtime.MarkUnsubscribed(instrumentKey, "Unsubscribed.");
    }

    public ValueTask<QuotePreferences> LoadPreferencesAsync(string instrumentKey, CancellationToken cancellationToken = default)
        => _workspace.LoadPreferencesAsync(instrumentKey, cancellationToken);

    /// <summary>
    /// The runtime receives the preferences only after they are persisted, so a failed save leaves
    /// the runtime unchanged.
    /// </summary>
    public async ValueTask SavePreferencesAsync(QuotePreferences preferences, CancellationToken cancellationToken = default)
    {
        await _workspace.SavePreferencesAsync(preferences, cancellationToken);
        _runtime.ApplyPreferences(preferences);
    }

    public IReadOnlyList<InstrumentRuntimeState> GetRuntimeSnapshot() => _runtime.Snapshot();

    public IReadOnlyList<IBrokerDiagnosticsEvent> GetDiagnosticsSnapshot() => _diagnostics.Snapshot();

    public IReadOnlyList<BrokerOperationSnapshot> GetOperationsSnapshot() => _broker.GetOperationsSnapshot();

    /// <summary>
    /// Also called by InitializeAsync with the operation settings stored in the layout.
    /// </summary>
    public void ApplyOperationSettings(BrokerOperationSettings settings) => _broker.ApplyOperationSettings(settings);

    public IAsyncEnumerable<BrokerSessionSnapshot> ReadSessionUpdatesAsync(CancellationToken cancellationToken = default)
        => _broker.ReadSessionUpdatesAsync(cancellationToken);

    public IAsyncEnumerable<InstrumentRuntimeState> ReadRuntimeUpdatesAsync(CancellationToken cancellationToken = default)
        => _runtime.ReadUpdatesAsync(cancellationToken);

    public IAsyncEnumerable<IBrokerDiagnosticsEvent> ReadDiagnosticsAsync(CancellationToken cancellationToken = default)
        => _diagnostics.ReadAsync(cancellationToken);

    public IAsyncEnumerable<BrokerOperationSnapshot> ReadOperationsAsync(CancellationToken cancellationToken = default)
        => _broker.ReadOperationsAsync(cancellationToken);


    /// <summary>
    /// For each instrument with a backfill window, archived realtime and minute bars are loaded and
    /// evaluated. A complete archive is applied to the runtime and traced. Otherwise 1-min
    /// validation may be requested and merged. If volume is still incomplete, a realtime backfill
    /// is requested from the broker. Failures for one instrument are recorded and the loop moves
    /// on, but cancellation propagates.
    /// </summary>
    private async Task BackfillIntradayRealtimeBarsAsync(IReadOnlyList<ResolvedInstrument> instruments, CancellationToken cancellationToken)
    {
        if (_marketDataArchiveReader is null)
        {
            return;
        }

        // With a zero timeout the wait returns false at once while another pass holds the gate.
        // ConnectAsync and a monitor tick therefore never run two passes together, and the later
        // caller simply returns.
        if (!await _intradayBackfillGate.WaitAsync(0, cancellationToken))
        {
            return;
        }

        try
        {
            // One timestamp serves every instrument, so all windows and volume checks in a pass
            // share the same now.
            var nowUtc = _timeProvider.GetUtcNow().ToUniversalTime();
            foreach (var instrument in instruments)
            {
                // Without a window the instrument gets nothing in this pass, not even the archived
                // bars.
                if (!IntradayRealtimeBarBackfillPlanner.TryResolveWindow(instrument, nowUtc, out var window))
                {
                    continue;
                }

                var existingBars = await LoadArchivedRealtimeBarsAsync(
                    instrument,
                    window.StartUtc,
                    window.EndUtc,
                    IntradayBackfillArchiveScanMaxBars,
                    cancellationToken);
                var existingMinuteBars = await LoadArchivedHistoricalBarsAsync(
                    instrument,
                    window.StartUtc,
                    window.EndUtc,
                    "1 min",
                    IntradayBackfillArchiveScanMaxBars,
                    cancellationToken);
                // Evaluate looks only at realtime bars, while EvaluateVolume also weighs the
                // minute bars.
                var decision = IntradayRealtimeBarBackfillPlanner.Evaluate(instrument, window, existingBars);
                var volumeDecision = IntradayRealtimeBarBackfillPlanner.EvaluateVolume(
                    instrument,
                    nowUtc,
                    existingBars,
                    existingMinuteBars);
                var request = decision.Request;
                // Either condition is enough: complete volume skips the realtime request even when
                // Evaluate produced one.
                if (request is null || volumeDecision.IsComplete)
                {
                    _runtime.ApplyHistoricalRealtimeBars(existingBars);
                    _runtime.ApplyHistoricalBars(existingMinuteBars);
                    await _diagnostics.RecordAsync(
                        new IBrokerDiagnosticsEvent
                        {
                            TimestampUtc = DateTimeOffset.UtcNow,
                            Severity = BrokerDiagnosticSeverity.Trace,
                            Kind = BrokerDiagnosticKind.Market,
                            Source = "intraday-bars-backfill",
                            InstrumentKey = instrument.StableKey,
                            Message =
                                $"{instrument.DisplaySymbol}: intraday volume complete ({volumeDecision.ObservedBars}/{volumeDecision.ExpectedBars}, missing {volumeDecision.MissingBars}, first {FormatDecisionTimestamp(decision.FirstArchivedUtc)}, last {FormatDecisionTimestamp(decision.LastArchivedUtc)}, {volumeDecision.Status})."
                        },
                        cancellationToken);
                    continue;
                }

                // Minute validation runs only when some realtime bars exist and the reason differs
                // from that exact phrase, ignoring case. An empty archive or that reason goes
                // straight to the realtime request.
                if (existingBars.Count > 0 && !decision.Reason.Equals("last bar before end tolerance", StringComparison.OrdinalIgnoreCase))
                {
                    var minuteRequest = IntradayRealtimeBarBackfillPlanner.CreateMinuteValidationRequest(instrument, window);
                    await _diagnostics.RecordAsync(
                        new IBrokerDiagnosticsEvent
                        {
                            TimestampUtc = DateTimeOffset.UtcNow,
                            Severity = BrokerDiagnosticSeverity.Info,
                            Kind = BrokerDiagnosticKind.Market,
                            Source = "intraday-minute-validation",
                            InstrumentKey = instrument.StableKey,
                            Message =
                                $"{instrument.DisplaySymbol}: requesting 1-min validation for {decision.MissingCount} missing 5-sec bars."
                        },
                        cancellationToken);

                    try
                    {
                        var minuteBackfill = await _broker.BackfillHistoricalRealtimeBarsAsync(
                            instrument,
                            minuteRequest,
                            cancellationToken);
                        // The returned bars are converted using the minute request's bar size,
                        // what-to-show and trading-hours flag.
                        var minuteBars = minuteBackfill.Bars
                            .Select(bar => ToHistoricalBar(bar, minuteRequest))
                            .ToArray();
                        // Appended to the archived minute bars without removing duplicates.
                        existingMinuteBars = existingMinuteBars
                            .Concat(minuteBars)
                            .ToArray();
                        // The runtime receives the merged minute bars even if the volume check
                        // below still fails.
                        _runtime.ApplyHistoricalBars(existingMinuteBars);

                        volumeDecision = IntradayRealtimeBarBackfillPlanner.EvaluateVolume(
                            instrument,
                            nowUtc,
                            existingBars,
                            existingMinuteBars);
                        // If the merged minute bars make the volume complete, the archived
                        // realtime bars are applied and the realtime request is skipped for this
                        // instrument.
                        if (volumeDecision.IsComplete)
                        {
                            _runtime.ApplyHistoricalRealtimeBars(existingBars);

                            await _diagnostics.RecordAsync(
                                new IBrokerDiagnosticsEvent
                                {
                                    TimestampUtc = DateTimeOffset.UtcNow,
                                    Severity = BrokerDiagnosticSeverity.Info,
                                    Kind = BrokerDiagnosticKind.Market,
                                    Source = "intraday-minute-validation",
                                    InstrumentKey = instrument.StableKey,
                                    Message =
                                        $"{instrument.DisplaySymbol}: 1-min validation accepted missing 5-sec bars ({volumeDecision.Status})."
                                },
                                cancellationToken);
                            continue;
                        }
                    }
                    catch (Exception exception) when (exception is not OperationCanceledException)
                    {
                        await _diagnostics.RecordAsync(
                            new IBrokerDiagnosticsEvent
                            {
                                TimestampUtc = DateTimeOffset.UtcNow,
                                Severity = BrokerDiagnosticSeverity.Warning,
                                Kind = BrokerDiagnosticKind.Market,
                                Source = "intraday-minute-validation",
                                InstrumentKey = instrument.StableKey,
                                Message = instrument.DisplaySymbol + ": 1-min validation failed: " + exception.Message
                            },
                            cancellationToken);
                    }
                }

                // Reached when validation was skipped, failed or left volume incomplete. It logs
                // the counts and the window about to be requested.
                await _diagnostics.RecordAsync(
                    new IBrokerDiagnosticsEvent
                    {
                        TimestampUtc = DateTimeOffset.UtcNow,
                        Severity = BrokerDiagnosticSeverity.Info,
                        Kind = BrokerDiagnosticKind.Market,
                        Source = "intraday-bars-backfill",
                        InstrumentKey = instrument.StableKey,
                        Message =
                            $"{instrument.DisplaySymbol}: intraday 5-sec archive incomplete ({decision.ExistingCount}/{decision.ExpectedCount}, missing {decision.MissingCount}, allowed {decision.AllowedMissingCount}, first {FormatDecisionTimestamp(decision.FirstArchivedUtc)}, last {FormatDecisionTimestamp(decision.LastArchivedUtc)}); requesting {FormatRequestWindow(request)}."
                    },
                    cancellationToken);

                try
                {
                    await _broker.BackfillHistoricalRealtimeBarsAsync(instrument, request, cancellationToken);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    await _diagnostics.RecordAsync(
                        new IBrokerDiagnosticsEvent
                        {
                            TimestampUtc = DateTimeOffset.UtcNow,
                            Severity = BrokerDiagnosticSeverity.Warning,
                            Kind = BrokerDiagnosticKind.Market,
                            Source = "intraday-bars-backfill",
                            InstrumentKey = instrument.StableKey,
                            Message = instrument.DisplaySymbol + ": intraday 5-sec backfill failed: " + exception.Message
                        },
                        cancellationToken);
                }
            }
        }
        finally
        {
            // Released in finally, so an exception or cancellation cannot leave the gate held. A
            // held gate would make every later pass skip.
            _intradayBackfillGate.Release();
        }
    }

    /// <summary>
    /// Null prints as "-". Otherwise the offset's own clock time is printed with a literal UTC
    /// suffix, for example "14:05:10 UTC".
    /// </summary>
    private static string FormatDecisionTimestamp(DateTimeOffset? timestampUtc)
        => timestampUtc is null
            ? "-"
            : timestampUtc.Value.ToString("HH:mm:ss 'UTC'");

    /// <summary>
    /// The start is derived as end minus duration. An end of 14:30:00 with a 30-minute duration
    /// prints "14:00:00-14:30:00 UTC" followed by the bar size in parentheses.
    /// </summary>
    private static string FormatRequestWindow(HistoricalRealtimeBarBackfillRequest request)
    {
        var from = request.EndTimestampUtc.Subtract(request.Duration);
        return $"{from:HH:mm:ss}-{request.EndTimestampUtc:HH:mm:ss} UTC ({request.BarSize})";
    }

    /// <summary>
    /// Price, volume and count fields are copied from the bar. Bar size, what-to-show and the
    /// trading-hours flag are taken from the request that produced it.
    /// </summary>
    private static HistoricalBarSnapshot ToHistoricalBar(
        RealtimeBarSnapshot bar,
        HistoricalRealtimeBarBackfillRequest request)
        => new()
        {
            InstrumentKey = bar.InstrumentKey,
            TimestampUtc = bar.TimestampUtc,
            BarSize = request.BarSize,
            WhatToShow = request.WhatToShow,
            UseRegularTradingHours = request.UseRegularTradingHours,
            Open = bar.Open,
            High = bar.High,
            Low = bar.Low,
            Close = bar.Close,
            Wap = bar.Wap,
            Volume = bar.Volume,
            TradeCount = bar.TradeCount
        };
    /// <summary>
    /// Resolves the relations, hands them to the runtime and records one info event whose wording
    /// depends on the source. If the layout lists relations, it reports the loaded count. With none
    /// listed and 0 resolved, it reports that nothing could be inferred. With none listed and 2
    /// resolved, it reads "Inferred 2 legacy benchmark relation(s) from the watchlist."
    /// </summary>
    private async Task ApplyBenchmarkRelationsAsync(
        WorkspaceLayoutDocument layout,
        IReadOnlyList<ResolvedInstrument> watchlist,
        CancellationToken cancellationToken)
    {
        var benchmarks = LegacyBenchmarkRelationResolver.Resolve(layout.Benchmarks, watchlist);

        _runtime.SetBenchmarks(benchmarks);
        await _diagnostics.RecordAsync(new IBrokerDiagnosticsEvent
        {
            TimestampUtc = DateTimeOffset.UtcNow,
            Severity = BrokerDiagnosticSeverity.Info,
            Kind = BrokerDiagnosticKind.ChartView,
            Source = "benchmarks",
            Message = layout.Benchmarks.Count > 0
                ? $"Loaded {benchmarks.Count} configured benchmark relation(s)."
                : benchmarks.Count == 0
                    ? "No configured benchmark relation and no legacy benchmark pair could be inferred from the watchlist."
                    : $"Inferred {benchmarks.Count} legacy benchmark relation(s) from the watchlist."
        }, cancellationToken);
    }
    /// <summary>
    /// Both monitors are stopped first, so no loop is still running when the opportunity service,
    /// the broker and the archive reader are disposed in that order. The reader is disposed only if
    /// it implements IAsyncDisposable.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await StopIntradayBackfillMonitorAsync();
        await StopFuturesRolloverMonitorAsync();
        await Opportunities.DisposeAsync();
        if (_broker is not null)
        {
            await _broker.DisposeAsync();
        }

        if (_marketDataArchiveReader is IAsyncDisposable archiveDisposable)
        {
            await archiveDisposable.DisposeAsync();
        }
    }

    private async Task DisconnectCoreAsync(CancellationToken cancellationToken)
    {
        // Every runtime instrument is marked unsubscribed after the broker disconnect returns; if
        // the disconnect throws, they keep their state.
        await _broker.DisconnectAsync(cancellationToken);
        _runtime.MarkAllUnsubscribed("Disconnected.");
    }

    /// <summary>
    /// Does nothing while the current task is still running. A finished or faulted task is replaced
    /// by a new loop with a fresh cancellation source.
    /// </summary>
    private void StartIntradayBackfillMonitor()
    {
        if (_intradayBackfillMonitorTask is { IsCompleted: false })
        {
            return;
        }

        _intradayBackfillMonitorCancellation = new CancellationTokenSource();
        _intradayBackfillMonitorTask = MonitorIntradayBackfillAsync(_intradayBackfillMonitorCancellation.Token);
    }

    /// <summary>
    /// Cancels and awaits the loop and absorbs only OperationCanceledException. It then disposes
    /// the source and clears both fields so a later Start can begin again.
    /// </summary>
    private async Task StopIntradayBackfillMonitorAsync()
    {
        if (_intradayBackfillMonitorCancellation is null)
        {
            return;
        }

        await _intradayBackfillMonitorCancellation.CancelAsync();
        if (_intradayBackfillMonitorTask is not null)
        {
            try
            {
                await _intradayBackfillMonitorTask;
            }
            catch (OperationCanceledException)
            {
            }
        }

        _intradayBackfillMonitorCancellation.Dispose();
        _intradayBackfillMonitorCancellation = null;
        _intradayBackfillMonitorTask = null;
    }

    /// <summary>
    /// The timer runs on the injected clock. Cancellation makes WaitForNextTickAsync throw, which
    /// ends the loop. Ticks while the broker is not connected are skipped. A failing pass becomes a
    /// warning, and the loop keeps running.
    /// </summary>
    private async Task MonitorIntradayBackfillAsync(CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(IntradayBarBackfillCheckInterval, _timeProvider);
        while (await timer.WaitForNextTickAsync(cancellationToken))
        {
            if (_broker.Snapshot.State != BrokerConnectionState.Connected)
            {
                continue;
            }

            try
            {
                // The watchlist is reloaded each tick, so edits and rollover replacements are
                // picked up without restarting the monitor.
                var watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);
                await BackfillIntradayRealtimeBarsAsync(watchlist, cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                await _diagnostics.RecordAsync(
                    new IBrokerDiagnosticsEvent
                    {
                        TimestampUtc = DateTimeOffset.UtcNow,
                        Severity = BrokerDiagnosticSeverity.Warning,
                        Kind = BrokerDiagnosticKind.Market,
                        Source = "intraday-bars-backfill",
                        Message = "Intraday 5-sec backfill monitor failed: " + exception.Message
                    },
                    cancellationToken);
            }
        }
    }

    /// <summary>
    /// Same start rule as the intraday monitor: a running task is kept and a finished one is
    /// replaced.
    /// </summary>
    private void StartFuturesRolloverMonitor()
    {
        if (_futuresRolloverMonitorTask is { IsCompleted: false })
        {
            return;
        }

        _futuresRolloverMonitorCancellation = new CancellationTokenSource();
        _futuresRolloverMonitorTask = MonitorFuturesRolloverAsync(_futuresRolloverMonitorCancellation.Token);
    }

    /// <summary>
    /// Mirrors StopIntradayBackfillMonitorAsync for the rollover loop.
    /// </summary>
    private async Task StopFuturesRolloverMonitorAsync()
    {
        if (_futuresRolloverMonitorCancellation is null)
        {
            return;
        }

        await _futuresRolloverMonitorCancellation.CancelAsync();
        if (_futuresRolloverMonitorTask is not null)
        {
            try
            {
                await _futuresRolloverMonitorTask;
            }
            catch (OperationCanceledException)
            {
            }
        }

        _futuresRolloverMonitorCancellation.Dispose();
        _futuresRolloverMonitorCancellation = null;
        _futuresRolloverMonitorTask = null;
    }

    /// <summary>
    /// Hourly ticks are skipped while disconnected and on a date that already has a completed run.
    /// A run that throws leaves the date unrecorded, so the next connected tick tries again.
    /// </summary>
    private async Task MonitorFuturesRolloverAsync(CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(FuturesRolloverCheckInterval, _timeProvider);
        while (await timer.WaitForNextTickAsync(cancellationToken))
        {
            if (_broker.Snapshot.State != BrokerConnectionState.Connected)
            {
                continue;
            }

            var today = ResolveWorkspaceDate();
            if (_lastFuturesRolloverDate == today)
            {
                continue;
            }

            try
            {
                await RunFuturesRolloverCoreAsync(resubscribeReplacements: true, cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                await _diagnostics.RecordAsync(
                    new IBrokerDiagnosticsEvent
                    {
                        TimestampUtc = DateTimeOffset.UtcNow,
                        Severity = BrokerDiagnosticSeverity.Warning,
                        Kind = BrokerDiagnosticKind.Market,
                        Source = "futures-rollover",
                        Message = "Futures rollover monitor failed: " + exception.Message
                    },
                    cancellationToken);
            }
        }
    }

    /// <summary>
    /// Waits for the gate without a timeout, so concurrent runs queue. The running flag is cleared
    /// in finally, with changed still false if the run threw. Resubscription and benchmark
    /// reapplication happen after the gate is released.
    /// </summary>
    private async Task RunFuturesRolloverCoreAsync(bool resubscribeReplacements, CancellationToken cancellationToken)
    {
        await _futuresRolloverGate.WaitAsync(cancellationToken);
        SetRolloverRunning(true);
        var changed = false;
        try
        {
            LastFuturesRollover = await _futuresRollover.RunAsync(cancellationToken);
            changed = LastFuturesRollover.Changed;
            // Recorded only after RunAsync returns, so a failed run leaves the date unchanged.
            _lastFuturesRolloverDate = ResolveWorkspaceDate();
        }
        finally
        {
            SetRolloverRunning(false, changed);
            _futuresRolloverGate.Release();
        }

        // ConnectAsync passes false because it subscribes the whole watchlist afterwards. The
        // monitor passes true because its replacements must take over live subscriptions.
        if (!resubscribeReplacements || !LastFuturesRollover.Changed)
        {
            return;
        }

        // Each previous contract is unsubscribed before its replacement is subscribed. An
        // exception stops the loop and skips the benchmark step, and the monitor records it as a
        // warning.
        foreach (var replacement in LastFuturesRollover.Replacements)
        {
            await _broker.UnsubscribeAsync(replacement.Previous.StableKey, cancellationToken);
            await SubscribeAsync(replacement.Replacement, cancellationToken);
        }

        // Relations are reapplied so they resolve against the watchlist as it stands after the
        // replacements.
        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        var watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);
        await ApplyBenchmarkRelationsAsync(layout, watchlist, cancellationToken);
    }

    /// <summary>
    /// Today's date in the default workspace zone, used for the monitor's once-per-date check.
    /// </summary>
    private DateOnly ResolveWorkspaceDate()
    {
        var timeZone = WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId);
        return DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(_timeProvider.GetUtcNow(), timeZone).Date);
    }

    private Task<IReadOnlyList<RealtimeBarSnapshot>> LoadRecentArchiveForStartupAsync(
        ResolvedInstrument instrument,
        CancellationToken cancellationToken)
    {
        // A null window returns an empty completed task without touching the archive reader.
        var window = ResolveStartupIntradayArchiveWindow();
        if (window is null)
        {
            return Task.FromResult<IReadOnlyList<RealtimeBarSnapshot>>(Array.Empty<RealtimeBarSnapshot>());
        }

        return LoadArchivedRealtimeBarsAsync(
            instrument,
            window.Value.FromUtc,
            window.Value.ToUtc,
            StartupArchiveReplayMaxBars,
            cancellationToken);
    }

    private Task<IReadOnlyList<HistoricalBarSnapshot>> LoadRecentHistoricalBarsForStartupAsync(
        ResolvedInstrument instrument,
        CancellationToken cancellationToken)
    {
        var window = ResolveStartupIntradayArchiveWindow();
        if (window is null)
        {
            return Task.FromResult<IReadOnlyList<HistoricalBarSnapshot>>(Array.Empty<HistoricalBarSnapshot>());
        }

        return LoadArchivedHistoricalBarsAsync(
            instrument,
            window.Value.FromUtc,
            window.Value.ToUtc,
            "1 min",
            StartupArchiveReplayMaxBars,
            cancellationToken);
    }

    /// <summary>
    /// Unlike the bar loaders, this reads only the window's single market date, then sorts by
    /// timestamp and keeps the newest 1000 trades.
    /// </summary>
    private async Task<IReadOnlyList<TradePrint>> LoadRecentArchivedTradesForStartupAsync(
        ResolvedInstrument instrument,
        CancellationToken cancellationToken)
    {
        if (_marketDataArchiveReader is null)
        {
            return Array.Empty<TradePrint>();
        }

        var window = ResolveStartupIntradayArchiveWindow();
        if (window is null)
        {
            return Array.Empty<TradePrint>();
        }

        var trades = new List<TradePrint>();
        await foreach (var trade in _marketDataArchiveReader.ReadTradePrintsAsync(
            window.Value.MarketDate,
            instrument.StableKey,
            window.Value.FromUtc,
            window.Value.ToUtc,
            cancellationToken))
        {
            trades.Add(trade);
        }

        return trades
            .OrderBy(trade => trade.TimestampUtc)
            .TakeLast(StartupArchiveReplayMaxTrades)
            .ToArray();
    }

    /// <summary>
    /// Today's workspace-local date and the UTC span from local midnight to now that startup replay
    /// reads.
    /// </summary>
    private readonly record struct StartupIntradayArchiveWindow(
        DateOnly MarketDate,
        DateTimeOffset FromUtc,
        DateTimeOffset ToUtc);

    /// <summary>
    /// Returns null on Saturday or Sunday and at or after 22:15 local. Otherwise the span runs from
    /// today's local midnight, converted to UTC, up to now. For example, a Tuesday at 09:30 local
    /// gives midnight-to-09:30 local, expressed in UTC, while a weekday at 22:20 gives null.
    /// </summary>
    private StartupIntradayArchiveWindow? ResolveStartupIntradayArchiveWindow()
    {
        var timeZone = WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId);
        var nowUtc = _timeProvider.GetUtcNow();
        var nowLocal = TimeZoneInfo.ConvertTime(nowUtc, timeZone);
        var marketDate = DateOnly.FromDateTime(nowLocal.Date);

        if (nowLocal.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday
            || TimeOnly.FromDateTime(nowLocal.DateTime) >= StartupArchiveReplayCutoff)
        {
            return null;
        }

        // The kind is made Unspecified so ConvertTimeToUtc reads the value as a time in the
        // workspace zone; a Local kind paired with another zone throws.
        var localDayStart = DateTime.SpecifyKind(marketDate.ToDateTime(TimeOnly.MinValue), DateTimeKind.Unspecified);
        var fromUtc = new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(localDayStart, timeZone));
        return new StartupIntradayArchiveWindow(marketDate, fromUtc, nowUtc);
    }

    /// <summary>
    /// Each feed result is classified. Feeds with no classification are skipped, and the rest are
    /// saved as capabilities stamped with the current UTC time.
    /// </summary>
    private async ValueTask PersistSubscriptionResultAsync(BrokerSubscriptionResult result, CancellationToken cancellationToken)
    {
        foreach (var feed in result.Feeds)
        {
            var classification = BrokerCapabilityClassifier.ClassifySubscriptionResult(feed);
            if (classification is null)
            {
                continue;
            }

            await _workspace.SaveBrokerCapabilityAsync(new BrokerFeedCapability
            {
                InstrumentKey = result.InstrumentKey,
                Feed = feed.Feed,
                State = classification.Value,
                RequestId = feed.RequestId,
                ErrorCode = feed.ErrorCode,
                Message = feed.Message,
                LastObservedUtc = DateTimeOffset.UtcNow
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Only skipped feeds produce events, at Info severity, with the source named after the feed
    /// kind.
    /// </summary>
    private async ValueTask RecordSkippedFeedDiagnosticsAsync(BrokerSubscriptionResult result, CancellationToken cancellationToken)
    {
        foreach (var skipped in result.Feeds.Where(feed => feed.State == BrokerFeedSubscriptionState.Skipped))
        {
            await _diagnostics.RecordAsync(new IBrokerDiagnosticsEvent
            {
                TimestampUtc = DateTimeOffset.UtcNow,
                Severity = BrokerDiagnosticSeverity.Info,
                Kind = BrokerDiagnosticKind.Subscription,
                Source = ToDiagnosticSource(skipped.Feed),
                InstrumentKey = result.InstrumentKey,
                Message = skipped.Message
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Any feed kind without its own arm is reported under the "broker" source.
    /// </summary>
    private static string ToDiagnosticSource(BrokerFeedKind feed)
        => feed switch
        {
            BrokerFeedKind.Quote => "quote",
            BrokerFeedKind.Bars => "bars",
            BrokerFeedKind.Tape => "tape",
            BrokerFeedKind.Depth => "depth",
            _ => "broker"
        };
}
