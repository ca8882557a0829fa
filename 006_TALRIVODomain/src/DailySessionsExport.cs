/*
 * Immutable record bundling daily analysis rows with their instrument, benchmark and capture
 * timestamp.
 */
namespace TALRIVO.Domain;

public sealed record DailySessionsExport(
	DateTimeOffset CapturedAtUtc,
	ResolvedInstrument Instrument,
	ResolvedInstrument Benchmark,
	IReadOnlyList<DailyAnalysisRow> Sessions);
