using System.Runtime.CompilerServices;
using System.Threading.Channels;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Application.Coordinators;

/// <summary>
/// Holds the runtime state of every workspace instrument: its quote, bars, tape, depth and feed
/// statuses, with the indicators derived from them. Every change publishes a new immutable state
/// to the readers of ReadUpdatesAsync.
/// </summary>
public sealed class InstrumentRuntimeCoordinator
{
    private const int MaxBars = 30000;
    private const int MaxHistoricalBars = 30000;
    private const int MaxDailyBars = 400;
    private const int MaxTradePrints = 1000;

    /// <summary>
    /// Guards the entries, their order, the benchmark map and the reader list.
    /// </summary>
    private readonly object _sync = new();
    private readonly TimeProvider _clock;
    private readonly bool _requireRecordedUtcAvailability;
    /// <summary>
    /// Keeps insertion order for Snapshot and the sweeps, since the dictionary does not.
    /// </summary>
    private readonly List<string> _order = [];
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _benchmarkOf = new(StringComparer.OrdinalIgnoreCase);
    private readonly RelativeStrengthCoordinator _relativeStrength;
    private readonly List<Channel<InstrumentRuntimeState>> _readers = [];

    /// <summary>
    /// With requireRecordedUtcAvailability, staleness is measured from each record's own UTC
    /// timestamp; without it, from the clock time at which the record was applied, as a replay
    /// whose clock follows event availability needs.
    /// </summary>
    public InstrumentRuntimeCoordinator(TimeProvider? clock = null, bool requireRecordedUtcAvailability = true)
    {
        _clock = clock ?? TimeProvider.System;
        _requireRecordedUtcAvailability = requireRecordedUtcAvailability;
        _relativeStrength = new RelativeStrengthCoordinator(utcNow: () => _clock.GetUtcNow());
    }

    /// <summary>
    /// Anchor minutes the relative-strength calculation is missing, for the broker to backfill.
    /// </summary>
    public Base100AnchorBackfillQueue AnchorBackfillQueue => _relativeStrength.AnchorBackfillQueue;

    public IReadOnlyList<InstrumentRuntimeState> Snapshot()
    {
        lock (_sync) return [.. _order.Select(key => _entries[key].State)];
    }

    public InstrumentRuntimeState? GetState(string instrumentKey)
    {
        lock (_sync) return _entries.TryGetValue(instrumentKey.Trim(), out var entry) ? entry.State : null;
    }

    /// <summary>
    /// Adds the instrument or refreshes its contract and preferences, keeping its data. The
    /// selected, subscribed and system flags apply when the instrument is added; writeDefaults
    /// fills a preference set that names no instrument with this instrument's key.
    /// </summary>
    public void EnsureInstrument(ResolvedInstrument instrument, QuotePreferences preferences,
        bool writeDefaults = false, bool selected = false, bool subscribed = false, bool isSystemInstrument = false)
    {
        if (writeDefaults && string.IsNullOrWhiteSpace(preferences.InstrumentKey))
            preferences = preferences with { InstrumentKey = instrument.StableKey };
        lock (_sync)
        {
            var key = instrument.StableKey;
            // This runs for existing instruments too, so relative strength sees a refreshed
            // contract.
            _relativeStrength.EnsureInstrument(instrument);
            if (_entries.TryGetValue(key, out var entry))
            {
                // An existing instrument keeps its subscription, role and data; only its contract
                // and preferences change.
                Update(entry, entry.State with { Instrument = instrument, Preferences = preferences });
                return;
            }
            _order.Add(key);
            // A new instrument is published directly, without going through Update.
            _entries[key] = entry = new Entry(new InstrumentRuntimeState
            {
                Instrument = instrument,
                Preferences = preferences,
                IsSubscribed = subscribed,
                IsSystemInstrument = isSystemInstrument,
                LastUpdatedUtc = _clock.GetUtcNow()
            });
            Publish(entry.State);
        }
    }

    /// <summary>
    /// Shows or (with null) clears the progress of one named history request of the instrument.
    /// </summary>
    public void SetHistoryRetrieval(string instrumentKey, string request, HistoryRetrievalActivity? activity) =>
        Change(instrumentKey, state =>
        {
            var retrieval = new Dictionary<string, HistoryRetrievalActivity>(state.HistoryRetrieval);
            if (activity is null) retrieval.Remove(request);
            else retrieval[request] = activity;
            return state with { HistoryRetrieval = retrieval };
        });

    public void SetInstrumentRole(string instrumentKey, bool isSystemInstrument) =>
        Change(instrumentKey, state => state with { IsSystemInstrument = isSystemInstrument });

    /// <summary>
    /// Restores the subscription and feed statuses a recording captured for the instrument.
    /// </summary>
    public void ApplyReplayStatus(string instrumentKey, ReplayRuntimeStatus status) =>
        Change(instrumentKey, state => state with
        {
            IsSubscribed = status.IsSubscribed,
            IsStale = status.IsStale,
            QuoteStatus = status.QuoteStatus,
            BarsStatus = status.BarsStatus,
            TapeStatus = status.TapeStatus,
            DepthStatus = status.DepthStatus,
            LastBrokerMessage = status.LastBrokerMessage,
            LastBrokerErrorCode = status.LastBrokerErrorCode
        });

    public void SetBenchmarks(IEnumerable<BenchmarkRelation> relations)
    {
        // The relations are read once, outside the lock.
        var list = relations.ToArray();
        lock (_sync)
        {
            _relativeStrength.SetBenchmarks(list);
            _benchmarkOf.Clear();
            // Relations with a blank source are skipped, and a later relation for the same source
            // replaces an earlier one.
            foreach (var relation in list.Where(item => !string.IsNullOrWhiteSpace(item.SourceInstrumentKey)))
                _benchmarkOf[relation.SourceInstrumentKey.Trim()] = relation.BenchmarkInstrumentKey.Trim();
            // Every instrument is recomputed, since any benchmark may have changed.
            foreach (var key in _order) Update(_entries[key], _entries[key].State);
        }
    }

    /// <summary>
    /// Drops the instruments whose keys are not listed; system instruments such as the market
    /// pulse stay, since the watchlist never lists them.
    /// </summary>
    public void RemoveMissing(IEnumerable<string> keys)
    {
        var desired = new HashSet<string>(keys.Select(key => key.Trim()), StringComparer.OrdinalIgnoreCase);
        lock (_sync)
        {
            // The list is copied because _order is modified inside the loop.
            foreach (var key in _order.Where(key => !desired.Contains(key) && !_entries[key].State.IsSystemInstrument).ToArray())
            {
                _order.Remove(key);
                _entries.Remove(key);
            }
            // Removal publishes nothing, so readers learn of it only through Snapshot. System
            // instruments stay in the relative-strength set.
            _relativeStrength.RemoveMissing(_order);
        }
    }

    public void ApplyPreferences(QuotePreferences preferences) =>
        Change(preferences.InstrumentKey, state => state with { Preferences = preferences });

    /// <summary>
    /// A capability learned from an earlier subscription sets the status of its feed.
    /// </summary>
    public void ApplyBrokerCapability(BrokerFeedCapability capability) =>
        Change(capability.InstrumentKey, state => WithFeed(state, capability.Feed, new InstrumentFeedStatus
        {
            State = capability.State,
            ErrorCode = capability.ErrorCode,
            Message = capability.Message,
            LastDataUtc = Feed(state, capability.Feed).LastDataUtc
        }));

    /// <summary>
    /// Marks the instrument subscribed before the broker call; each enabled feed waits for its
    /// first data and each disabled one is shown inactive with the reason.
    /// </summary>
    public void MarkSubscriptionRequested(string instrumentKey, IReadOnlyList<BrokerFeedKind> disabledOptionalFeeds,
        IReadOnlyList<BrokerFeedKind> brokerCapabilityDisabledFeeds) =>
        Change(instrumentKey, state =>
        {
            var next = state with { IsSubscribed = true, IsStale = false, LastBrokerMessage = "Subscription requested." };
            // Every feed kind is visited. A feed the broker cannot provide keeps its earlier data
            // time, which takes precedence over a preference that disables it.
            foreach (var feed in Enum.GetValues<BrokerFeedKind>())
                next = WithFeed(next, feed, brokerCapabilityDisabledFeeds.Contains(feed)
                    ? Feed(state, feed) with { State = InstrumentFeedStateKind.Unsupported, Message = "Not available for this contract." }
                    : disabledOptionalFeeds.Contains(feed)
                        ? new InstrumentFeedStatus { State = InstrumentFeedStateKind.Inactive, Message = "Disabled in preferences." }
                        : new InstrumentFeedStatus { State = InstrumentFeedStateKind.Pending, Message = "Waiting for data." });
            return next;
        });

    public void MarkUnsubscribed(string instrumentKey, string message) =>
        Change(instrumentKey, state => Unsubscribed(state, message));

    public void MarkAllUnsubscribed(string message)
    {
        lock (_sync)
            foreach (var key in _order) Update(_entries[key], Unsubscribed(_entries[key].State, message));
    }

    /// <summary>
    /// A subscribed instrument is stale when its newest quote, bar or print is older than the
    /// maximum age. With requireRthForStale, quiet data outside the regular session is expected
    /// and never stale.
    /// </summary>
    public void MarkStale(TimeSpan maximumAge, bool requireRthForStale)
    {
        // One time is read for the whole sweep, so every instrument is judged against the same
        // instant.
        var now = _clock.GetUtcNow();
        lock (_sync)
        {
            foreach (var key in _order)
            {
                var entry = _entries[key];
                var state = entry.State;
                // A subscribed instrument that has never received data counts as stale.
                var stale = state.IsSubscribed && (entry.LastDataUtc is not { } last || now - last > maximumAge)
                    && (!requireRthForStale || MarketSessionResolver.Resolve(state.Instrument, now) == MarketSessionState.Open);
                // Publishing only on a change keeps a periodic sweep from flooding readers.
                if (stale != state.IsStale) Update(entry, state with { IsStale = stale });
            }
        }
    }

    public void ApplyQuote(QuoteTick quote) =>
        Change(quote.InstrumentKey, state => state with
        {
            Quote = quote,
            IsStale = false,
            QuoteStatus = state.QuoteStatus with
            {
                State = quote.FeedState ?? InstrumentFeedStateKind.Live,
                LastDataUtc = quote.TimestampUtc
            }
        }, quote.TimestampUtc);

    public void ApplyRealtimeBar(RealtimeBarSnapshot bar)
    {
        lock (_sync)
        {
            if (!_entries.TryGetValue(bar.InstrumentKey.Trim(), out var entry)) return;
            // Relative strength is fed before Update, because Update computes the indicators from
            // it.
            _relativeStrength.ApplyRealtimeBar(bar);
            var state = entry.State;
            var next = state with
            {
                Bars = Merge(state.Bars, [bar], item => item.TimestampUtc, MaxBars),
                IsStale = false,
                BarsStatus = state.BarsStatus with { State = InstrumentFeedStateKind.Live, LastDataUtc = bar.TimestampUtc }
            };
            Touch(entry, bar.TimestampUtc);
            Update(entry, next, tapeBar: bar);
            // This runs after this instrument's state is stored, because the dependents read the
            // benchmark's current state while computing their indicators.
            RefreshDependents(entry.State.Instrument.StableKey);
        }
    }

    public void ApplyHistoricalRealtimeBar(RealtimeBarSnapshot bar) => ApplyHistoricalRealtimeBars([bar]);

    /// <summary>
    /// Adds archived or backfilled five-second bars; they fill history and never count as live
    /// feed data.
    /// </summary>
    public void ApplyHistoricalRealtimeBars(IReadOnlyList<RealtimeBarSnapshot> bars)
    {
        lock (_sync)
        {
            foreach (var group in bars.GroupBy(bar => bar.InstrumentKey.Trim(), StringComparer.OrdinalIgnoreCase))
            {
                // Historical bars neither touch the staleness time nor set the feed live, and they
                // raise no tape events.
                if (!_entries.TryGetValue(group.Key, out var entry)) continue;
                _relativeStrength.ApplyRealtimeBars(group);
                Update(entry, entry.State with { Bars = Merge(entry.State.Bars, group, item => item.TimestampUtc, MaxBars) });
                RefreshDependents(entry.State.Instrument.StableKey);
            }
        }
    }

    public void ApplyHistoricalBars(IReadOnlyList<HistoricalBarSnapshot> bars)
    {
        lock (_sync)
            foreach (var group in bars.GroupBy(bar => bar.InstrumentKey.Trim(), StringComparer.OrdinalIgnoreCase))
                if (_entries.TryGetValue(group.Key, out var entry))
                    Update(entry, entry.State with
                    {
                        HistoricalBars = Merge(entry.State.HistoricalBars, group,
                            item => (item.TimestampUtc, item.BarSize, item.WhatToShow), MaxHistoricalBars)
                    });
    }

    public void ApplyDailyBar(DailyBarSnapshot bar) =>
        Change(bar.InstrumentKey, state => state with
        {
            DailyBars = [.. state.DailyBars.Where(item => item.Date != bar.Date).Append(bar)
                .OrderBy(item => item.Date).TakeLast(MaxDailyBars)]
        });

    /// <summary>
    /// A live print is stamped as one IB observation (identity, receipt time, the contract's routing
    /// and primary exchange); prints that form no price go to OtherOperations instead of the tape.
    /// </summary>
    public void ApplyTradePrint(TradePrint trade) =>
        Change(trade.InstrumentKey, state => WithTrades(state, [trade with
        {
            ObservationId = trade.ObservationId ?? Guid.NewGuid().ToString("N"),
            ReceivedAtUtc = trade.ReceivedAtUtc == default ? _clock.GetUtcNow() : trade.ReceivedAtUtc,
            RequestedExchange = trade.RequestedExchange ?? NullIfEmpty(state.Instrument.Exchange),
            PrimaryExchange = trade.PrimaryExchange ?? NullIfEmpty(state.Instrument.PrimaryExchange)
        }]) with
        {
            TapeStatus = state.TapeStatus with { State = InstrumentFeedStateKind.Live, LastDataUtc = trade.TimestampUtc }
        }, trade.TimestampUtc);

    /// <summary>The print of any instrument whose TradePricePolicy.OriginalIdentity is the given one.</summary>
    public TradePrint? FindTradePrint(string originalIdentity)
    {
        lock (_sync)
            return _entries.Values.SelectMany(entry => entry.State.Tape.Concat(entry.State.OtherOperations))
                .FirstOrDefault(print => TradePricePolicy.OriginalIdentity(print) == originalIdentity);
    }

    /// <summary>Attaches the evidence to the observed print, which moves to the tape or OtherOperations as it now qualifies.</summary>
    public void ApplyTradeEvidence(TradePrint observation, TradeQualificationEvidence evidence)
    {
        var identity = TradePricePolicy.OriginalIdentity(observation);
        // The observation is removed from both lists by identity first, so it lands in exactly one
        // list according to its new evidence. No timestamp is passed, so neither the staleness
        // time nor the tape status moves.
        Change(observation.InstrumentKey, state => WithTrades(state with
        {
            Tape = [.. state.Tape.Where(print => TradePricePolicy.OriginalIdentity(print) != identity)],
            OtherOperations = [.. state.OtherOperations.Where(print => TradePricePolicy.OriginalIdentity(print) != identity)]
        }, [observation with { QualificationEvidence = evidence }]));
    }

    public void ApplyHistoricalTradePrint(TradePrint trade) => ApplyHistoricalTradePrints([trade]);

    public void ApplyHistoricalTradePrints(IReadOnlyList<TradePrint> trades)
    {
        lock (_sync)
            foreach (var group in trades.GroupBy(trade => trade.InstrumentKey.Trim(), StringComparer.OrdinalIgnoreCase))
                if (_entries.TryGetValue(group.Key, out var entry))
                    Update(entry, WithTrades(entry.State, [.. group]));
    }

    /// <summary>Prints that form prices join the tape, the others OtherOperations; a list that gains nothing stays as it is.</summary>
    private static InstrumentRuntimeState WithTrades(InstrumentRuntimeState state, IReadOnlyList<TradePrint> trades)
    {
        // A lookup returns an empty group for a missing key, so a batch of only eligible prints
        // leaves OtherOperations untouched.
        var eligible = trades.ToLookup(TradePricePolicy.IsEligible);
        return state with
        {
            Tape = eligible[true].Any() ? Merge(state.Tape, eligible[true], TradeKey, MaxTradePrints) : state.Tape,
            OtherOperations = eligible[false].Any() ? Merge(state.OtherOperations, eligible[false], TradeKey, MaxTradePrints) : state.OtherOperations
        };
    }

    /// <summary>
    /// Two prints with the same time, price, size and exchange merge into one tape entry.
    /// </summary>
    private static (DateTimeOffset, decimal, decimal, string) TradeKey(TradePrint item) => (item.TimestampUtc, item.Price, item.Size, item.Exchange);

    private static string? NullIfEmpty(string value) => value.Length == 0 ? null : value;

    /// <summary>
    /// A reset book clears the depth until the next full book arrives.
    /// </summary>
    public void ApplyMarketDepth(MarketDepthSnapshot depth) =>
        Change(depth.InstrumentKey, state => state with
        {
            MarketDepth = depth.IsReset ? null : depth,
            DepthStatus = state.DepthStatus with { State = InstrumentFeedStateKind.Live, LastDataUtc = depth.TimestampUtc }
        }, depth.TimestampUtc);

    /// <summary>
    /// Streams every published state until the token is cancelled; each reader gets every update.
    /// </summary>
    public async IAsyncEnumerable<InstrumentRuntimeState> ReadUpdatesAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The channel exists only once enumeration starts. States published earlier are not
        // replayed, so a reader needs Snapshot for the current picture.
        var channel = Channel.CreateUnbounded<InstrumentRuntimeState>(new UnboundedChannelOptions { SingleReader = true });
        lock (_sync) _readers.Add(channel);
        try
        {
            await foreach (var state in channel.Reader.ReadAllAsync(cancellationToken))
                yield return state;
        }
        finally
        {
            // This runs on cancellation and also when the consumer stops enumerating early, so
            // abandoned readers stop receiving states.
            lock (_sync) _readers.Remove(channel);
        }
    }

    private void Change(string instrumentKey, Func<InstrumentRuntimeState, InstrumentRuntimeState> change,
        DateTimeOffset? recordedUtc = null)
    {
        lock (_sync)
        {
            // Keys are trimmed and matched ignoring case. Unknown instruments are ignored.
            if (!_entries.TryGetValue(instrumentKey.Trim(), out var entry)) return;
            if (recordedUtc is { } recorded) Touch(entry, recorded);
            Update(entry, change(entry.State));
        }
    }

    private void Touch(Entry entry, DateTimeOffset recordedUtc) =>
        entry.LastDataUtc = _requireRecordedUtcAvailability ? recordedUtc : _clock.GetUtcNow();

    /// <summary>
    /// Recomputes the indicators of the changed state and publishes it.
    /// </summary>
    private void Update(Entry entry, InstrumentRuntimeState next, RealtimeBarSnapshot? tapeBar = null)
    {
        var now = _clock.GetUtcNow();
        // Indicators receives entry.State as the previous state, so it must run before the
        // assignment. LastUpdatedUtc is the clock time, not the record time.
        entry.State = next with { Indicators = Indicators(entry.State, next, now, tapeBar), LastUpdatedUtc = now };
        Publish(entry.State);
    }

    private void RefreshDependents(string benchmarkKey)
    {
        // Only sources that name this key directly are refreshed. No chain of benchmarks is
        // followed.
        foreach (var (source, benchmark) in _benchmarkOf.Where(pair => pair.Value.Equals(benchmarkKey, StringComparison.OrdinalIgnoreCase)).ToArray())
            if (_entries.TryGetValue(source, out var dependent)) Update(dependent, dependent.State);
    }

    private void Publish(InstrumentRuntimeState state)
    {
        // Writes happen under the lock, so every reader sees the states in the order they changed.
        // An unbounded channel never refuses a write, and a slow reader's backlog keeps growing.
        foreach (var reader in _readers) reader.Writer.TryWrite(state);
    }

    private InstrumentRuntimeIndicators Indicators(InstrumentRuntimeState previous, InstrumentRuntimeState state,
        DateTimeOffset now, RealtimeBarSnapshot? tapeBar)
    {
        var last = previous.Indicators;
        var triggers = state.Preferences.Triggers;
        var quote = state.Quote;
        var old = previous.Quote;
        var key = state.Instrument.StableKey;
        // benchmarkKey is set whenever a relation exists, even if the benchmark has no entry. The
        // fallback is told a benchmark is configured in that case.
        var benchmark = _benchmarkOf.TryGetValue(key, out var benchmarkKey) && _entries.TryGetValue(benchmarkKey, out var other)
            ? other.State : null;
        var fallback = FallbackTrendCalculator.Compute(state, benchmark, now, benchmarkKey is not null);
        var strength = _relativeStrength.Compute(state);
        // A positive bid keeps the percentage below from dividing by zero. For example, bid 100
        // and ask 100.05 give 0.05 points and 0.05 percent.
        var twoSided = quote is { Bid: > 0m, Ask: > 0m } && quote.Ask >= quote.Bid;
        // When the alert is enabled, a bar that reaches the alert value raises only the alert and
        // not the event. For example, with event 500 and alert 2000, a volume of 800 is an event
        // and 2500 is only an alert.
        var tapeEvent = tapeBar is not null && triggers.TapeTransactionEventEnabled
            && tapeBar.Volume >= triggers.TapeTransactionEventValue
            && (!triggers.TapeTransactionAlertEnabled || tapeBar.Volume < triggers.TapeTransactionAlertValue);
        var tapeAlert = tapeBar is not null && triggers.TapeTransactionAlertEnabled
            && tapeBar.Volume >= triggers.TapeTransactionAlertValue;
        // The day volume is reused only when the bar list is the same object and the contract is
        // unchanged. Merge always builds a new list, so any bar change recomputes it.
        // SetBenchmarks and RefreshDependents pass the same bars, so they skip the recomputation.
        var volume = ReferenceEquals(previous.Bars, state.Bars) && previous.Instrument == state.Instrument
            ? last.DayVolume
            : IntradayRealtimeBarBackfillPlanner.EvaluateVolume(state.Instrument, now, state.Bars, state.HistoricalBars);
        return last with
        {
            BenchmarkInstrumentKey = strength.BenchmarkInstrumentKey.Length > 0 ? strength.BenchmarkInstrumentKey : benchmarkKey ?? string.Empty,
            BenchmarkDisplaySymbol = strength.BenchmarkDisplaySymbol.Length > 0 ? strength.BenchmarkDisplaySymbol : benchmark?.Instrument.DisplaySymbol ?? string.Empty,
            RelativeStrengthAnchorId = strength.Anchor?.Id ?? string.Empty,
            RelativeStrengthStatus = strength.IsAvailable ? strength.Status : fallback.Status,
            SourceBase100 = strength.SourceBase100,
            BenchmarkBase100 = strength.BenchmarkBase100,
            MainTrend = strength.IsAvailable ? strength.Delta : fallback.Main,
            MainTrendUsesBase100 = strength.IsAvailable,
            InstantTrend = fallback.Instant,
            RelativeStrengthPoints = strength.Points,
            SpreadPoints = twoSided ? quote!.Ask - quote.Bid : null,
            SpreadPercent = twoSided ? (quote!.Ask - quote.Bid) / quote.Bid * 100m : 0m,
            DayVolume = volume,
            VolumeRate = VolumeRate(state.Bars, volume, now),
            NewHighRevision = last.NewHighRevision + (quote?.SessionHigh > old?.SessionHigh ? 1 : 0),
            NewLowRevision = last.NewLowRevision + (quote?.SessionLow < old?.SessionLow ? 1 : 0),
            BookBlockEventActive = triggers.BookBlockEventEnabled && quote is not null && triggers.BookBlockEventValue > 0
                && Math.Max(quote.BidSize, quote.AskSize) >= triggers.BookBlockEventValue,
            BookBlockAlertActive = triggers.BookBlockAlertEnabled && quote is not null && triggers.BookBlockAlertValue > 0
                && Math.Max(quote.BidSize, quote.AskSize) >= triggers.BookBlockAlertValue,
            SpreadAlertActive = triggers.BookSpreadAlertEnabled && twoSided && triggers.BookSpreadAlertValue > 0
                && quote!.Ask - quote.Bid >= triggers.BookSpreadAlertValue,
            TapeEventActive = tapeBar is null ? last.TapeEventActive : tapeEvent,
            TapeAlertActive = tapeBar is null ? last.TapeAlertActive : tapeAlert,
            TapeEventRevision = last.TapeEventRevision + (tapeEvent ? 1 : 0),
            TapeAlertRevision = last.TapeAlertRevision + (tapeAlert ? 1 : 0)
        };
    }

    /// <summary>
    /// Volume of the last minute of bars against the day's average volume per minute; zero while
    /// either is unknown.
    /// </summary>
    private static decimal VolumeRate(IReadOnlyList<RealtimeBarSnapshot> bars, ReconstructedVolumeSnapshot day, DateTimeOffset now)
    {
        if (bars.Count == 0 || day.TotalVolume <= 0 || day.WindowStartUtc is not { } start || now <= start) return 0m;
        var minutes = (decimal)(Min(now, day.WindowEndUtc ?? now) - start).TotalMinutes;
        // A window under a minute is reported as zero rather than divided by a near-zero length.
        if (minutes < 1m) return 0m;
        // TakeWhile stops at the first bar older than a minute. This only works because Merge
        // keeps Bars newest first; any other order would undercount.
        var lastMinute = bars.TakeWhile(bar => now - bar.TimestampUtc <= TimeSpan.FromMinutes(1)).Sum(bar => bar.Volume);
        // For example, 390000 shares over a 390-minute window is 1000 per minute. With 2500 in the
        // last minute the rate is 2.5. Math.Round here rounds midpoints to even.
        return Math.Round(lastMinute / (day.TotalVolume / minutes), 2);
    }

    private static DateTimeOffset Min(DateTimeOffset left, DateTimeOffset right) => left <= right ? left : right;

    /// <summary>
    /// Newest first, one record per key, the later one winning, cut to the capacity.
    /// </summary>
    private static IReadOnlyList<T> Merge<T, TKey>(IReadOnlyList<T> current, IEnumerable<T> incoming,
        Func<T, TKey> key, int capacity) where T : class where TKey : notnull
    {
        var merged = new Dictionary<TKey, T>();
        foreach (var item in current) merged[key(item)] = item;
        foreach (var item in incoming) merged[key(item)] = item;
        return [.. merged.Values.OrderByDescending(item => Timestamp(item)).Take(capacity)];
    }

    /// <summary>
    /// Types not listed here all share the default time, so their order after Merge is not defined.
    /// Historical bars of different sizes can share a time.
    /// </summary>
    private static DateTimeOffset Timestamp<T>(T item) => item switch
    {
        RealtimeBarSnapshot bar => bar.TimestampUtc,
        HistoricalBarSnapshot bar => bar.TimestampUtc,
        TradePrint trade => trade.TimestampUtc,
        _ => default
    };

    private static InstrumentRuntimeState Unsubscribed(InstrumentRuntimeState state, string message)
    {
        // Every feed goes inactive but keeps its last data time, while earlier codes are dropped.
        var idle = new InstrumentFeedStatus { State = InstrumentFeedStateKind.Inactive, Message = message };
        return state with
        {
            IsSubscribed = false,
            IsStale = false,
            QuoteStatus = idle with { LastDataUtc = state.QuoteStatus.LastDataUtc },
            BarsStatus = idle with { LastDataUtc = state.BarsStatus.LastDataUtc },
            TapeStatus = idle with { LastDataUtc = state.TapeStatus.LastDataUtc },
            DepthStatus = idle with { LastDataUtc = state.DepthStatus.LastDataUtc },
            LastBrokerMessage = message
        };
    }

    private static InstrumentFeedStatus Feed(InstrumentRuntimeState state, BrokerFeedKind feed) => feed switch
    {
        BrokerFeedKind.Quote => state.QuoteStatus,
        BrokerFeedKind.Bars => state.BarsStatus,
        BrokerFeedKind.Tape => state.TapeStatus,
        _ => state.DepthStatus
    };

    private static InstrumentRuntimeState WithFeed(InstrumentRuntimeState state, BrokerFeedKind feed, InstrumentFeedStatus status) => feed switch
    {
        BrokerFeedKind.Quote => state with { QuoteStatus = status },
        BrokerFeedKind.Bars => state with { BarsStatus = status },
        BrokerFeedKind.Tape => state with { TapeStatus = status },
        _ => state with { DepthStatus = status }
    };

    /// <summary>
    /// LastDataUtc lives outside the published state and drives staleness only. Both fields change
    /// only under _sync.
    /// </summary>
    private sealed class Entry(InstrumentRuntimeState state)
    {
        public InstrumentRuntimeState State = state;
        public DateTimeOffset? LastDataUtc;
    }
}
