/*
 * Rebuilds portfolio snapshots from recorded events, keyed by recording, account and generation,
 * and keeps a bounded journal of the raw events. Apply is called once per event in replay order. A
 * snapshot-start event records which connection a generation uses and starts fresh state under
 * that connection. Later events find that state through the stored connection.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class RecordedPortfolioCoordinator
{
    /// <summary>
    /// Stores the connection name from the latest snapshot start for each (recording, account,
    /// generation); non-start events resolve their state key through it.
    /// </summary>
    private readonly Dictionary<(string Archive, string Account, string Generation), string> _connections = new();
    private readonly Dictionary<(string Archive, string Account, string Generation), PortfolioSnapshot> _states = new();
    private readonly Queue<RecordedPortfolioJournalEntry> _journal = new();

    public void Apply(ReplayEvent item)
    {
        var entry = item.Portfolio ?? throw new InvalidDataException("Missing portfolio event.");
        var source = item.SourceRecordingId ?? throw new InvalidDataException("Missing portfolio recording identity.");
        _journal.Enqueue(new RecordedPortfolioJournalEntry(item.Sequence, source, entry));
        while (_journal.Count > 500) _journal.Dequeue();
        var key = (source, entry.Account, entry.Generation);
        // Recordings do not carry the original process generation. A new start
        // of snapshot is the only valid boundary for replacing state.
        if (entry.Kind == PortfolioEventKind.SnapshotStarted)
        {
            _connections[key] = entry.Connection;
            // Every other stored state for this recording and account is marked Unavailable but
            // keeps its last values; ToArray copies the keys because the dictionary is written
            // inside the loop.
            foreach (var old in _states.Keys.Where(item => item.Archive == source && item.Account == entry.Account && item.Generation != entry.Connection).ToArray())
            {
                _states[old] = _states[old] with
                {
                    State = PortfolioState.Unavailable,
                    Message = "Another account/generation was selected. These are last recorded values."
                };
            }
            // Any earlier state under this connection is replaced by the start event projected
            // onto an empty snapshot.
            _states[(source, entry.Account, entry.Connection)] = PortfolioProjection.Apply(new PortfolioSnapshot(), entry);
            return;
        }
        if (!_connections.TryGetValue(key, out var current))
        {
            // The unknown: prefix keeps this placeholder apart from real connection entries; a
            // later orphan event for the same generation overwrites it.
            _states[(source, entry.Account, $"unknown:{entry.Generation}")] = new PortfolioSnapshot
            {
                Account = entry.Account,
                Generation = entry.Generation,
                State = PortfolioState.Unavailable,
                Message = $"No start of snapshot was recorded for this generation. {entry.Message}"
            };
            return;
        }
        var state = (source, entry.Account, current);
        // The event is dropped if no state exists or the stored snapshot has another generation;
        // an invalidation changes only the message.
        if (_states.TryGetValue(state, out var snapshot) && snapshot.Generation == entry.Generation)
            _states[state] = entry.Kind == PortfolioEventKind.Invalidated
                ? snapshot with { Message = entry.Message }
                : PortfolioProjection.Apply(snapshot, entry);
    }

    public IReadOnlyList<RecordedPortfolioSnapshot> Snapshot() => _states
        .OrderBy(pair => pair.Key.Archive).ThenBy(pair => pair.Key.Account).ThenBy(pair => pair.Key.Item3)
        .Select(pair => new RecordedPortfolioSnapshot(pair.Key.Archive, pair.Value)).ToArray();

    public IReadOnlyList<RecordedPortfolioJournalEntry> Journal() => _journal.ToArray();
}
