/*
 * Tallies replay events per instrument and event kind for a backtest, works out which simulated
 * fills are visible at a replay position, and exposes a read-only view of backtest state.
 * BacktestCoverage is seeded by Reset and fed one event at a time through Observe. It is read
 * through Snapshot, which copies its counters into rows. BacktestExecutionQuery keeps state
 * between Read calls, so a growing fill list is scanned only for its new entries and annotation
 * rows are rebuilt only when their inputs change. BacktestDisplaySnapshot forwards most figures to
 * the BacktestResult it wraps and also carries lists and counts set inside the assembly.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

internal sealed class BacktestCoverage
{
    /// <summary>
    /// Keys are the trimmed, upper-cased instrument key and the event kind, so keys that differ
    /// only in case or surrounding spaces share one cell.
    /// </summary>
    private readonly Dictionary<(string, ReplayEventKind), Cell> _cells = new();

    /// <summary>
    /// Seeds Quote and RealtimeBar cells for every expected key so an instrument that never delivers an
    /// event still shows up as a zero row. Blank keys are skipped and duplicates after trimming and
    /// upper-casing collapse into one cell.
    /// </summary>
    public void Reset(IEnumerable<string> expectedKeys)
    {
        _cells.Clear();
        foreach (string key in expectedKeys.Where(key => !string.IsNullOrWhiteSpace(key)))
        {
            foreach (ReplayEventKind kind in new[] { ReplayEventKind.Quote, ReplayEventKind.RealtimeBar })
            {
                _cells.TryAdd((key.Trim().ToUpperInvariant(), kind), new Cell());
            }
        }
    }

    /// <summary>
    /// Counts one event into its cell and creates the cell for any key or kind that Reset did not
    /// seed. Warmup events only raise Warmup, while study events raise Study and track First, Last
    /// and the largest receipt gap. Context and Future are counted in both phases.
    /// </summary>
    public void Observe(ReplayEvent item, bool warmup)
    {
        // Events without an instrument key are ignored entirely, so they appear in no row.
        if (string.IsNullOrWhiteSpace(item.InstrumentKey)) return;
        var key = (item.InstrumentKey.Trim().ToUpperInvariant(), item.Kind);
        if (!_cells.TryGetValue(key, out Cell? cell)) _cells[key] = cell = new Cell();
        if (warmup) cell.Warmup++;
        else
        {
            cell.Study++;
            cell.First ??= item.AvailableAtUtc;
            // Gap is the largest difference between consecutive study events' availability times,
            // taken in arrival order. Example: events at 10:00:00, 10:00:05 and 10:00:03 give
            // differences of 5s and -2s, which leaves Gap at 5s. Gap starts at zero, so a negative
            // difference never lowers it.
            if (cell.Last is { } previous)
            {
                cell.Gap = TimeSpan.FromTicks(Math.Max(cell.Gap.Ticks,
                    (item.AvailableAtUtc - previous).Ticks));
            }

            // Last follows the most recently observed event, not the latest time, so it can move
            // backwards when events arrive out of time order.
            cell.Last = item.AvailableAtUtc;
        }
        if (item.IsContext) cell.Context++;
        // The event's own timestamp comes from the first payload present, in the order quote, bar,
        // trade, depth. An event with none of them is never counted as Future.
        DateTimeOffset? eventTime = item.Quote?.TimestampUtc ??
            item.Bar?.TimestampUtc ?? item.Trade?.TimestampUtc ?? item.Depth?.TimestampUtc;
        if (eventTime is { } time && time > item.AvailableAtUtc) cell.Future++;
    }

    public int Count => _cells.Count;

    /// <summary>
    /// Rows are sorted by ordinal key and then by the kind's enum order, and limit applies after
    /// sorting, so a limit of 10 returns the first ten rows of that order. Each call copies the
    /// current counters, so returned rows do not change as later events are observed.
    /// </summary>
    public IReadOnlyList<BacktestCoverageRow> Snapshot(int limit = int.MaxValue) =>
        _cells.OrderBy(static pair => pair.Key.Item1, StringComparer.Ordinal)
            .ThenBy(static pair => pair.Key.Item2)
            .Take(limit)
            .Select(pair => new BacktestCoverageRow(pair.Key.Item1, pair.Key.Item2,
                pair.Value.Warmup, pair.Value.Study, pair.Value.Context,
                pair.Value.Future, pair.Value.First, pair.Value.Last, pair.Value.Gap))
            .ToArray();

    private sealed class Cell
    {
        public long Warmup;
        public long Study;
        public long Context;
        public long Future;
        public DateTimeOffset? First;
        public DateTimeOffset? Last;
        public TimeSpan Gap;
    }
}

/// <summary>
/// Callers get read-only access. The collections and counts can be set only inside the assembly
/// during initialization, and they default to empty rather than null. The remaining properties read
/// straight from the wrapped BacktestResult on each access.
/// </summary>
public sealed class BacktestDisplaySnapshot
{
    private readonly BacktestResult _metadata;
    public BacktestStudyProgress Study { get; internal init; } = new();
    public IReadOnlyDictionary<string, decimal> FeesByCurrency { get; internal init; } =
        new Dictionary<string, decimal>();
    public IReadOnlyList<SimulatedPositionSnapshot> Positions { get; internal init; } =
        Array.Empty<SimulatedPositionSnapshot>();
    public IReadOnlyList<SimulatedWorkingOrder> WorkingOrders { get; internal init; } =
        Array.Empty<SimulatedWorkingOrder>();
    public IReadOnlyList<SimulatedFill> Fills { get; internal init; } = Array.Empty<SimulatedFill>();
    public IReadOnlyList<FutureTrendDecision> Decisions { get; internal init; } =
        Array.Empty<FutureTrendDecision>();
    public IReadOnlyList<AutoTradeDecision> AutoTradeDecisions { get; internal init; } =
        Array.Empty<AutoTradeDecision>();
    public IReadOnlyList<BacktestStrategyDispatch> StrategyDispatches { get; internal init; } =
        Array.Empty<BacktestStrategyDispatch>();
    public IReadOnlyList<SimulatedOrderEvent> OrderEvents { get; internal init; } =
        Array.Empty<SimulatedOrderEvent>();
    public IReadOnlyList<BacktestCoverageRow> Coverage { get; internal init; } =
        Array.Empty<BacktestCoverageRow>();
    internal BacktestDisplaySnapshot(BacktestResult metadata) { _metadata = metadata; }
    public BacktestConfiguration Configuration => _metadata.Configuration;
    public decimal? Equity => _metadata.Equity;
    public decimal? RealizedNet => _metadata.RealizedNet;
    public decimal? Unrealized => _metadata.Unrealized;
    public decimal? MaximumDrawdown => _metadata.MaximumDrawdown;
    public decimal ObservedMaximumDrawdown => _metadata.ObservedMaximumDrawdown;
    public decimal? OpenQuantity => _metadata.OpenQuantity;
    public string Status => _metadata.Status;
    public string SignalRuleVersion => _metadata.SignalRuleVersion;
    public string ExecutionModelVersion => _metadata.ExecutionModelVersion;
    public int PendingSignalBars => _metadata.PendingSignalBars;
    public DateTimeOffset? LastPositionMarkUtc => _metadata.LastPositionMarkUtc;
    public bool? PositionMarkFresh => _metadata.PositionMarkFresh;
    public SimulatedAccountValuation Account => _metadata.Account;
    public long ComputedThroughSequence { get; internal init; }
    public SimulatedPortfolioRisk? PortfolioRisk { get; internal init; }
    public SimulatedLiquidityStatistics? LiquidityStatistics { get; internal init; }
    public int FillCount { get; internal init; }
    public int ClosedTradeCount { get; internal init; }
    public int EquityPointCount { get; internal init; }
    public int DecisionCount { get; internal init; }
    public int AutoTradeDecisionCount { get; internal init; }
    public int DispatchCount { get; internal init; }
    public int BracketCount { get; internal init; }
    public int OrderEventCount { get; internal init; }
    public int CoverageCount { get; internal init; }
    public int EligibleFtfSignals { get; internal init; }
    public int AcceptedAutoEntries { get; internal init; }
}

internal sealed class BacktestExecutionQuery
{
    private int _examined;
    private long _lastSequence;
    private DateTimeOffset _lastTime;
    private DateTimeOffset _position;
    private long _maximumSequence;
    private ResolvedInstrument? _instrument;
    private int _visible = -1;
    /// <summary>
    /// Once any fill is seen out of sequence or time order, this stays false until Reset or a
    /// shorter fill list restarts the scan.
    /// </summary>
    private bool _ordered = true;
    private IReadOnlyList<ReplayExecutionAnnotation> _rows = Array.Empty<ReplayExecutionAnnotation>();
    /// <summary>
    /// Clearing _instrument makes the next Read rebuild its rows, because the instrument comparison
    /// can no longer match.
    /// </summary>
    public void Reset() { _examined = 0; _visible = -1; _ordered = true; _lastSequence = 0; _lastTime = default; _instrument = null; _rows = Array.Empty<ReplayExecutionAnnotation>(); }
    public IReadOnlyList<ReplayExecutionAnnotation> Read(IReadOnlyList<SimulatedFill> fills, BacktestConfiguration configuration, ResolvedInstrument instrument, DateTimeOffset position, long maximumSequence)
    {
        // A list shorter than what was already scanned is treated as a new list, and the scan
        // restarts from the beginning.
        if (fills.Count < _examined) Reset();
        // This holds the count from before the scan; if it equals fills.Count afterwards, this
        // call found no new fills.
        int examined = _examined;
        // Only fills added since the previous call are checked, and each is compared with the last
        // fill scanned.
        while (_examined < fills.Count)
        {
            SimulatedFill fill = fills[_examined];
            if (_examined > 0 && (fill.Sequence < _lastSequence || fill.TimeUtc < _lastTime))
                _ordered = false;
            _lastSequence = fill.Sequence;
            _lastTime = fill.TimeUtc;
            _examined++;
        }
        int visible = fills.Count;
        // When fills are non-decreasing in both Sequence and TimeUtc, the condition holds for a
        // leading run and fails after it, so the binary search finds that run's length. Example:
        // sequences 1, 2 and 3 with maximumSequence 2 and a later position give visible 2.
        // Unordered fills leave visible at the full count.
        if (_ordered)
        {
            int low = 0, high = fills.Count;
            while (low < high)
            {
                int middle = low + (high - low) / 2;
                SimulatedFill candidate = fills[middle];
                if (candidate.Sequence <= maximumSequence && candidate.TimeUtc <= position) low = middle + 1;
                else high = middle;
            }
            visible = low;
        }
        // Cached rows are reused when the instrument and the visible count match, and either the
        // fills are ordered (so the count alone fixes the prefix) or nothing new was scanned and
        // position and maximumSequence are unchanged.
        if (_instrument == instrument && _visible == visible &&
            (_ordered || examined == fills.Count && _position == position &&
             _maximumSequence == maximumSequence)) return _rows;
        // Build sees only the first visible fills, through a Prefix view rather than a copied
        // list. Its output is copied into a read-only array that later calls return.
        _rows = Array.AsReadOnly(ReplayExecutionAnnotations.Build(instrument, position, null,
            new Prefix(fills, visible), configuration, maximumSequence).ToArray());
        _instrument = instrument; _visible = visible; _position = position;
        _maximumSequence = maximumSequence;
        return _rows;
    }
    /// <summary>
    /// Read-through view of the first count items of source. Indexing at or beyond count throws
    /// even when source holds more items.
    /// </summary>
    private sealed class Prefix : IReadOnlyList<SimulatedFill>
    {
        private readonly IReadOnlyList<SimulatedFill> source; private readonly int count;
        public Prefix(IReadOnlyList<SimulatedFill> source, int count) { this.source = source; this.count = count; }
        public int Count => count;
        public SimulatedFill this[int index] => index < 0 || index >= count ? throw new ArgumentOutOfRangeException(nameof(index)) : source[index];
        public IEnumerator<SimulatedFill> GetEnumerator() { for (int i = 0; i < count; i++) yield return source[i]; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
