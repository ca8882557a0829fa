namespace TALRIVO.Domain;

// One backtest, in full: replay N immutable recordings under one immutable configuration.
public sealed record BacktestJob
{
    /// <summary>
    /// Required, so a payload without a schema version fails to deserialize instead of defaulting
    /// to zero.
    /// </summary>
    public required int SchemaVersion { get; init; }

    /// <summary>
    /// Required; the empty default applies only to InitialDefinitions, not to recordings.
    /// </summary>
    public required IReadOnlyList<string> Recordings { get; init; }
    public required BacktestConfiguration Configuration { get; init; }
    public IReadOnlyList<ReplayInstrument> InitialDefinitions { get; init; } = [];

    // An optional execution-authority envelope; left out of the JSON when absent.
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public ReplaySessionPlan? SessionPlan { get; init; }
    /// <summary>
    /// Defaults to false when the JSON leaves it out.
    /// </summary>
    public bool AcceptEstimatedAvailability { get; init; }
    public string Label { get; init; } = "";
}
