/*
 * Declares the ports the application layer depends on: stores for order intents, portfolio events
 * and manual order amounts, sources of committed market events and cloud journal pages, and a
 * benchmark price index. It also declares a small revision guard for workspace saves. Each of the
 * five intent stores has the same four calls: create, transition against an expected state, get by
 * id, and list. Market subscriptions are async-disposable streams that also expose a nullable
 * Failure. The journal port supplies default bodies for every member except Files and
 * ReadPageAsync, so an implementer must supply only those two.
 */
namespace TALRIVO.Application.Abstractions;

using TALRIVO.Domain;

/// <summary>
/// Pairs a workspace revision counter with a flag telling whether a rollover is in progress;
/// RequireRevision checks a caller's revision against both.
/// </summary>
public sealed record WorkspaceRolloverState(long Revision, bool IsRunning)
{
    /// <summary>
    /// The shared starting state is revision 0 with no rollover running.
    /// </summary>
    public static WorkspaceRolloverState Initial { get; } = new(0, false);

    // A caller may refresh and save only the workspace it loaded; it cannot force a rollover swap.
    public void RequireRevision(long revision)
    {
        // For example, with state (5, false), RequireRevision(4) throws and RequireRevision(5)
        // returns. With state (5, true), every revision throws, 5 included, so no save can pass
        // while a rollover is running.
        if (IsRunning || Revision != revision)
            throw new InvalidOperationException(
                "The workspace configuration changed. Refresh the workspace before saving this change.");
    }
}

public interface IOrderIntentStore
{
    /// <summary>
    /// Raised after an intent was created or moved to another state.
    /// </summary>
    event Action<OrderIntent>? Changed;
    Task CreateAsync(OrderIntent intent, CancellationToken cancellationToken = default);
    /// <summary>
    /// The caller passes the state it expects the intent to be in as a separate argument, apart
    /// from the intent object it hands over.
    /// </summary>
    Task TransitionAsync(OrderIntent intent, OrderIntentState expectedState, CancellationToken cancellationToken = default);
    Task<OrderIntent> GetAsync(string id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OrderIntent>> ListAsync(CancellationToken cancellationToken = default);
}
/// <summary>
/// Same create, transition, get and list calls as IOrderIntentStore, but with no Changed event to
/// subscribe to.
/// </summary>
public interface IOrderProtectionStore
{
    Task CreateAsync(OrderProtectionIntent intent, CancellationToken cancellationToken = default);
    Task TransitionAsync(OrderProtectionIntent intent, OrderProtectionState expectedState, CancellationToken cancellationToken = default);
    Task<OrderProtectionIntent> GetAsync(string id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OrderProtectionIntent>> ListAsync(CancellationToken cancellationToken = default);
}
public interface IOrderCancellationStore
{
    Task CreateAsync(OrderCancellationIntent intent, CancellationToken cancellationToken = default);
    Task TransitionAsync(OrderCancellationIntent intent, OrderCancellationState expectedState, CancellationToken cancellationToken = default);
    Task<OrderCancellationIntent> GetAsync(string id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OrderCancellationIntent>> ListAsync(CancellationToken cancellationToken = default);
}
public interface IOrderAmendmentStore
{
    Task CreateAsync(OrderAmendmentIntent intent, CancellationToken cancellationToken = default);
    Task TransitionAsync(OrderAmendmentIntent intent, OrderAmendmentState expectedState, CancellationToken cancellationToken = default);
    Task<OrderAmendmentIntent> GetAsync(string id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OrderAmendmentIntent>> ListAsync(CancellationToken cancellationToken = default);
}
public interface IOrderLiquidationStore
{
    Task CreateAsync(OrderLiquidationIntent intent, CancellationToken cancellationToken = default);
    Task TransitionAsync(OrderLiquidationIntent intent, OrderLiquidationState expectedState, CancellationToken cancellationToken = default);
    Task<OrderLiquidationIntent> GetAsync(string id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OrderLiquidationIntent>> ListAsync(CancellationToken cancellationToken = default);
}
/// <summary>
/// Events are appended one at a time and snapshots are saved whole. A snapshot is loaded by account
/// and connection and may be null. The journal is read by account alone, 500 entries by default.
/// </summary>
public interface IPortfolioStore
{
    Task AppendAsync(PortfolioEvent item, CancellationToken cancellationToken = default);
    Task SaveSnapshotAsync(PortfolioSnapshot snapshot, CancellationToken cancellationToken = default);
    Task<PortfolioSnapshot?> LoadSnapshotAsync(string account, string connection, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PortfolioJournalEntry>> ReadJournalAsync(string account, int limit = 500, CancellationToken cancellationToken = default);
}
public interface IManualOrderAmountsStore
{
    /// <summary>
    /// Amounts are loaded and saved whole, keyed only by the account string.
    /// </summary>
    Task<TALRIVO.Application.Services.LegacyManualOrderAmounts> LoadAsync(string account, CancellationToken cancellationToken = default);
    Task SaveAsync(string account, TALRIVO.Application.Services.LegacyManualOrderAmounts amounts, CancellationToken cancellationToken = default);
}
public interface ICommittedMarketSource
{
    /// <summary>
    /// The subscription buffer capacity defaults to 10000 unless the caller gives another value.
    /// </summary>
    Task<ICommittedMarketSubscription> SubscribeCommittedAsync(int capacity = 10000,
        CancellationToken token = default);
}

public interface IPrimedCommittedMarketSource
{
    /// <summary>
    /// History is requested from a UTC calendar date, and the returned subscription reports the
    /// boundary of that history through its History property.
    /// </summary>
    Task<IPrimedCommittedMarketSubscription> SubscribeWithHistoryAsync(DateOnly fromUtcDate,
        int capacity = 10000, CancellationToken token = default);
}

public interface ICommittedMarketSubscription : IAsyncDisposable
{
    IAsyncEnumerable<CommittedMarketEvent> ReadAllAsync(CancellationToken token = default);
    Exception? Failure { get; }
}

public interface IPrimedCommittedMarketSubscription : ICommittedMarketSubscription
{
    CommittedMarketHistoryBoundary History { get; }
}
public interface IOrderedBrokerMarketClient
{
    void EnableOrderedMarketDelivery();
    IAsyncEnumerable<BrokerMarketMessage> ReadMarketEventsAsync(CancellationToken cancellationToken = default);
}

public interface IMarketCloudJournal
{
    string[] Files();
    /// <summary>
    /// Pages are read per path with an "after" position as a long, while each event in the returned
    /// page carries its Sequence as a string.
    /// </summary>
    Task<MarketCloudPage> ReadPageAsync(string path, long after, CancellationToken token);
    /// <summary>
    /// If an implementer does not override these members, bar reads return an empty list, purges
    /// report false, IndexedFiles is empty and PurgeIndexAsync completes without doing anything.
    /// </summary>
    Task<IReadOnlyList<ReplayEvent>> ReadBarsAsync(int conId, DateTimeOffset from, DateTimeOffset to, CancellationToken token)
        => Task.FromResult<IReadOnlyList<ReplayEvent>>(Array.Empty<ReplayEvent>());
    Task<bool> PurgeConfirmedAsync(string path, Guid sourceId, long sequence, CancellationToken token)
        => Task.FromResult(false);

    string[] IndexedFiles() => Array.Empty<string>();
    Task PurgeIndexAsync(string path, CancellationToken token) => Task.CompletedTask;
}

/// <summary>
/// Counts of events added and of existing events skipped, plus whether a definition was added
/// during an append.
/// </summary>
public sealed record ReplayRecordingAppendResult(int AddedEvents, int SkippedExistingEvents, bool DefinitionAdded);

public interface IPortfolioArchiveSource
{
    Task<ReplayArchiveDescriptor> CaptureArchiveAsync(CancellationToken token = default);
    IReplayArchive ArchiveReader { get; }
}
public interface IBenchmarkPriceIndex : IDisposable
{
    /// Later same timestamps must not replace the first broker sample retained in this index.
    void AddFirst(DateTimeOffset timestamp, decimal price);
    /// <summary>
    /// Find returns a nullable price, so callers must handle a timestamp with no stored sample.
    /// </summary>
    decimal? Find(DateTimeOffset timestamp);
    void Reset();
}

public interface IConfigurableDiagnosticsStore
{
    void ConfigureRecording(DebugWindowSettings settings);
}

/// <summary>
/// Covers one contract stream over a time range. Empty marks a range with no data, and SourceId and
/// Origin default to null.
/// </summary>
public sealed record MarketCoverage(
    int ConId,
    string Stream,
    DateTimeOffset From,
    DateTimeOffset To,
    bool Empty,
    string? SourceId = null,
    string? Origin = null);


public sealed record MarketCloudEvent(string Sequence, int ConId, string Stream, DateTimeOffset Timestamp, string Provenance, string Payload);
public sealed record MarketCloudPage(Guid SourceId, long LastSequence, IReadOnlyList<MarketCloudEvent> Events);
