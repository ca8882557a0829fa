/*
 * Immutable tick-backfill request; unset properties default to trades, all trading hours, the
 * workspace time zone and a replay-recovery reason.
 */
namespace TALRIVO.Domain;

public sealed record HistoricalTicksBackfillRequest
{
	public string InstrumentKey { get; init; } = string.Empty;

	/// <summary>
	/// The initializer runs at construction, so an unset end is the moment the request was created.
	/// </summary>
	public DateTimeOffset EndTimestampUtc { get; init; } = DateTimeOffset.UtcNow;

	public string WhatToShow { get; init; } = "Trades";

	public bool UseRegularTradingHours { get; init; }

	public bool IgnoreSize { get; init; }

	public string TimeZoneId { get; init; } = WorkspaceTimeZone.DefaultId;

	public string Reason { get; init; } = "replay-recovery";
}
