/*
 * Pairs a resolved instrument with its quote preferences, plus optional benchmarks, a
 * system-instrument flag and a runtime snapshot.
 */
namespace TALRIVO.Domain;

public sealed record ReplayInstrument(
    ResolvedInstrument Instrument,
    QuotePreferences Preferences,
    IReadOnlyList<BenchmarkRelation>? Benchmarks = null,
    bool IsSystemInstrument = false,
    ReplayRuntimeStatus? RuntimeStatus = null);
