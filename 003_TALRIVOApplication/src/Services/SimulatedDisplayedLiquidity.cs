/*
 * Tracks how much displayed quote size at each side and price is still unconsumed by simulated
 * fills, per instrument identity. Observe records each eligible live quote, Limit and Consume draw
 * on the level written by that same quote, and Bind re-keys or merges books when an instrument
 * gains a contract id. Counters for observations, unchanged sizes, stale quotes and clipped
 * requests feed Statistics and are cleared by Reset.
 */
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
/// <summary>Per-contract displayed-size capacity. A simulated fill debits capacity; a later snapshot refreshes it.</summary>
public sealed class SimulatedDisplayedLiquidity
{
    /// <summary>
    /// Displayed is the quoted size and Available is what remains after fills; Sequence and
    /// SourceRecordingId tie the level to the quote event that wrote it.
    /// </summary>
    private sealed record Level(decimal Displayed, decimal Available, long Sequence, string SourceRecordingId);
    private sealed class Book { public Dictionary<(string Side, decimal Price), Level> Levels { get; } = new(); public DateTimeOffset LatestTimestamp; }
    private readonly BacktestLiquidityPolicy _policy;
    private long _observations, _unchanged, _stale, _constrained;
    private readonly Dictionary<string, Book> _books = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps instrument keys to canonical identities; keys with no entry fall back to the key-based
    /// form in Identity.
    /// </summary>
    private readonly Dictionary<string, string> _identities = new(StringComparer.OrdinalIgnoreCase);
    public SimulatedDisplayedLiquidity(BacktestLiquidityPolicy? policy = null)
    {
        _policy = policy ?? BacktestLiquidityPolicy.PreserveMeasuredConsumption;
        // Rejects numeric casts that lie outside the enum.
        if (!Enum.IsDefined(_policy)) throw new ArgumentException("Unsupported displayed-liquidity policy.", nameof(policy));
    }
    public BacktestLiquidityPolicy Policy => _policy;
    public SimulatedLiquidityStatistics Statistics => new(
        _policy, _observations, _unchanged, _stale, _constrained, _books.Values.Distinct().Sum(b => b.Levels.Count));
    public void Reset() { _books.Clear(); _identities.Clear(); _observations = _unchanged = _stale = _constrained = 0; }
    public void Bind(ResolvedInstrument instrument)
    {
        string generic = instrument.StableKey;
        string canonical = instrument.ConId > 0 ? $"IB:{instrument.ConId}" : "KEY:" + generic.ToUpperInvariant();
        string previous = Identity(generic);
        if (previous == canonical) return;
        // An identity already bound to a contract id is not moved; only this key is redirected.
        if (previous.StartsWith("IB:", StringComparison.Ordinal))
        {
            _identities[generic] = canonical;
            return;
        }
        if (_books.TryGetValue(previous, out var old))
        {
            if (!_books.TryGetValue(canonical, out var existing)) _books[canonical] = old;
            else if (!ReferenceEquals(existing, old))
            {
                foreach (var pair in old.Levels)
                {
                    if (!existing.Levels.TryGetValue(pair.Key, out var current))
                    {
                        existing.Levels[pair.Key] = pair.Value;
                        continue;
                    }
                    // The newer sequence supplies the displayed size, and the consumption from
                    // both books is charged against it; for example, 100/80 merged with a newer
                    // 90/85 gives 90 with 90 - 25 = 65 available.
                    var winner = pair.Value.Sequence > current.Sequence ? pair.Value : current;
                    decimal consumption = (current.Displayed - current.Available) + (pair.Value.Displayed - pair.Value.Available);
                    existing.Levels[pair.Key] = winner with { Available = Math.Max(0, winner.Displayed - consumption) };
                }
                if (old.LatestTimestamp > existing.LatestTimestamp) existing.LatestTimestamp = old.LatestTimestamp;
            }
            _books.Remove(previous);
        }
        // Other keys aliased to the old identity follow it, so none points at the removed book.
        foreach (string pending in _identities.Where(pair => pair.Value == previous)
            .Select(pair => pair.Key).ToArray()) _identities[pending] = canonical;
        _identities[generic] = canonical;
    }
    public void Observe(ReplayEvent item)
    {
        // Only live, unhalted quotes that were available by their own replay time update capacity.
        if (item.IsContext || item.Kind != ReplayEventKind.Quote || item.Quote is not { } q ||
            q.TimestampUtc > item.AvailableAtUtc || q.FeedState is not (null or InstrumentFeedStateKind.Live) ||
            q.HaltState != TradingHaltState.NotHalted) return;
        string identity = Identity(item.InstrumentKey);
        if (!_books.TryGetValue(identity, out var book)) _books[identity] = book = new();
        // A quote older than the book is ignored, and it counts once for each side.
        if (q.TimestampUtc < book.LatestTimestamp) { _stale += 2; return; }
        book.LatestTimestamp = q.TimestampUtc;
        ObserveSide(book, item, "BID", q.Bid, q.BidSize);
        ObserveSide(book, item, "ASK", q.Ask, q.AskSize);
    }
    private void ObserveSide(Book book, ReplayEvent item, string side, decimal price, decimal size)
    {
        // A non-positive price or a negative size leaves the level untouched.
        if (price <= 0 || size < 0) return;
        _observations++;
        var key = (side, price);
        decimal available = size;
        if (book.Levels.TryGetValue(key, out var previous))
        {
            // Replaying the same event must not rebuild capacity that fills have already consumed.
            if (previous.Sequence == item.Sequence && previous.SourceRecordingId == item.SourceRecordingId) return;
            if (size == previous.Displayed) _unchanged++;
            // Under this policy, size changes shift the remaining capacity instead of resetting
            // it; for example, 100 displayed with 60 available becomes 80 at 120, 30 at 70, and 0
            // at 20. Any other policy resets Available to the new size.
            if (_policy == BacktestLiquidityPolicy.PreserveMeasuredConsumption)
            {
                available = size >= previous.Displayed
                    ? previous.Available + (size - previous.Displayed)
                    : Math.Max(0, previous.Available - (previous.Displayed - size));
            }
        }
        book.Levels[key] = new(size, available, item.Sequence, item.SourceRecordingId);
    }
    public decimal Available(ReplayEvent item, bool buy)
    {
        if (item.IsContext || item.Kind != ReplayEventKind.Quote || item.Quote is not { } q ||
            q.TimestampUtc > item.AvailableAtUtc || q.FeedState is not (null or InstrumentFeedStateKind.Live) ||
            q.HaltState != TradingHaltState.NotHalted) return 0;
        // Capacity exists only for the exact quote that last wrote the level: same timestamp,
        // sequence, recording and displayed size. Otherwise the result is 0.
        if ((buy ? item.Quote?.Ask : item.Quote?.Bid) is not { } price ||
            !_books.TryGetValue(Identity(item.InstrumentKey), out var book) ||
            item.Quote.TimestampUtc != book.LatestTimestamp ||
            !book.Levels.TryGetValue((buy ? "ASK" : "BID", price), out var level) ||
            level.Sequence != item.Sequence || level.SourceRecordingId != item.SourceRecordingId ||
            level.Displayed != (buy ? q.AskSize : q.BidSize)) return 0;
        return level.Available;
    }
    public decimal Limit(ReplayEvent item, bool buy, decimal requested)
    {
        if (requested < 0) throw new ArgumentOutOfRangeException(nameof(requested));
        decimal available = Available(item, buy);
        // Counts requests that were clipped, which includes any request against a quote with zero
        // capacity.
        if (requested > available) _constrained++;
        return Math.Min(requested, available);
    }
    public SimulatedLiquidityConsumption Consume(ReplayEvent item, bool buy, decimal quantity)
    {
        decimal available = Available(item, buy);
        // A positive Available guarantees that the book and level exist, so the indexers below
        // cannot miss.
        if (quantity <= 0 || quantity > available) throw new InvalidOperationException("A fill cannot exceed the unconsumed displayed capacity of its current quote.");
        string identity = Identity(item.InstrumentKey);
        string side = buy ? "ASK" : "BID";
        decimal price = buy ? item.Quote!.Ask : item.Quote!.Bid;
        var book = _books[identity];
        var level = book.Levels[(side, price)];
        decimal after = available - quantity;
        book.Levels[(side, price)] = level with { Available = after };
        return new(_policy, identity, side, price, item.Sequence, item.SourceRecordingId, item.Quote.TimestampUtc,
            level.Displayed, available, quantity, after) { QuoteComponents = item.Quote.Components };
    }

    /// <summary>
    /// The fallback matches the KEY: form that Bind uses when there is no contract id.
    /// </summary>
    private string Identity(string key) => _identities.GetValueOrDefault(key, "KEY:" + key.ToUpperInvariant());
}
