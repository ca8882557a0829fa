/*
 * Describes a backtest sweep. It holds one shared set of recordings, initial definitions, an
 * optional session plan and an availability flag, plus named cases that each carry their own
 * configuration, where a BacktestJob holds one.
 */
namespace TALRIVO.Domain;

public sealed record BacktestCampaign
{
    public required int SchemaVersion { get; init; }
    public string Label { get; init; } = "";
    public required IReadOnlyList<string> Recordings { get; init; }
    public IReadOnlyList<ReplayInstrument> InitialDefinitions { get; init; } = [];
    /// <summary>
    /// A null plan is left out of the written JSON instead of being written as null.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public ReplaySessionPlan? SessionPlan { get; init; }
    public bool AcceptEstimatedAvailability { get; init; }
    public required IReadOnlyList<BacktestCampaignCase> Cases { get; init; }
}

public sealed record BacktestCampaignCase(string Name, BacktestConfiguration Configuration);
