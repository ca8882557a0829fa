namespace TALRIVO.Domain;

/// <summary>
/// Full state snapshot of a replay at a point in time.
/// Captured by the replay engine for state restoration and audit.
/// </summary>
public sealed record ReplaySnapshot(
    ReplayPlaybackState State,
    DateTimeOffset PositionUtc,
    long EventsProcessed,
    IReadOnlyList<InstrumentRuntimeState> Instruments)
{
    /// <summary>
    /// Defaults to an empty array rather than null, so readers of a snapshot built without ledgers
    /// can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<RecordedTradingSnapshot> TradingLedgers { get; init; } =
        Array.Empty<RecordedTradingSnapshot>();

    /// <summary>
    /// Each entry is keyed by its source recording, so one snapshot can hold portfolios from
    /// several recordings.
    /// </summary>
    public IReadOnlyList<RecordedPortfolioSnapshot> Portfolios { get; init; } =
        Array.Empty<RecordedPortfolioSnapshot>();

    /// <summary>
    /// Sequence orders entries; SourceRecordingId ties each event back to the recording it came
    /// from.
    /// </summary>
    public IReadOnlyList<RecordedPortfolioJournalEntry> PortfolioJournal { get; init; } =
        Array.Empty<RecordedPortfolioJournalEntry>();
}

/// <summary>
/// Portfolio state captured for one known recording during exact replay.
/// </summary>
public sealed record RecordedPortfolioSnapshot(
    string SourceRecordingId,
    PortfolioSnapshot Portfolio);

/// <summary>
/// Portfolio journal entry with explicit recording provenance.
/// </summary>
public sealed record RecordedPortfolioJournalEntry(
    long Sequence,
    string SourceRecordingId,
    PortfolioEvent Event);
