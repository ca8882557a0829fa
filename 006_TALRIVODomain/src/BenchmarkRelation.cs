namespace TALRIVO.Domain;

/// <summary>Pairs a source instrument with the benchmark its relative strength is measured against.</summary>
public sealed record BenchmarkRelation
{
    public string SourceInstrumentKey { get; init; } = string.Empty;
    public string BenchmarkInstrumentKey { get; init; } = string.Empty;
    public string BenchmarkDisplaySymbol { get; init; } = string.Empty;
}
