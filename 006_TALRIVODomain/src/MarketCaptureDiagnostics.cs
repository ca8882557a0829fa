/*
 * Immutable diagnostic snapshots of one capture pipeline stage's queue, holding counters, wait
 * ages and writer completion or error state. Archive write figures can be nested as a separate
 * record.
 */
namespace TALRIVO.Domain;

public sealed record MarketCaptureQueueSnapshot
{
	public required string Stage { get; init; }

	public int? Capacity { get; init; }

	public long Enqueued { get; init; }

	public long Dequeued { get; init; }

	public int Queued { get; init; }

	public int HighWatermark { get; init; }

	public int WaitingWriters { get; init; }

	public TimeSpan? OldestQueuedAge { get; init; }

	public TimeSpan? OldestWriterWait { get; init; }

	public TimeSpan? LastQueueWait { get; init; }

	public TimeSpan MaxQueueWait { get; init; }

	public long EnqueuedRecords { get; init; }

	public int QueuedRecords { get; init; }

	public bool WriterCompleted { get; init; }

	public string? ErrorType { get; init; }

	/// <summary>
	/// Null when the snapshot carries no archive write figures.
	/// </summary>
	public MarketArchiveWriteSnapshot? ArchiveWrites { get; init; }
}

/// <summary>
/// A positional record, so its equality and deconstruction follow this parameter order.
/// </summary>
public sealed record MarketArchiveWriteSnapshot(
	long ConfirmedRecords,
	int InFlightRecords,
	long UnconfirmedFailedRecords,
	TimeSpan? OldestInFlightAge,
	TimeSpan? LastFlushDuration);
