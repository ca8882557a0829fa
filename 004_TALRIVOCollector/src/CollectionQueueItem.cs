using System.Text.Json.Serialization;

namespace TALRIVO.Collector;

/// <summary>One project-scoped local Collector work target.</summary>
public sealed record CollectionQueueItem
{
    /// <summary>
    /// An empty string until the backend assigns one; QueueDetailAsync and QueueActionAsync take
    /// this value as their job id.
    /// </summary>
    public string Id { get; init; } = "";
    public string GroupId { get; init; } = "";
    public string Label { get; init; } = "";
    public string SessionDate { get; init; } = "";
    public string Origin { get; init; } = "DAILY";
    /// <summary>
    /// Defaults to QUEUED, so a target built without a status reads as waiting to be collected.
    /// </summary>
    public string Status { get; init; } = "QUEUED";
    public long Records { get; init; }
    public string Error { get; init; } = "";
    /// <summary>The saved retry time, or DateTimeOffset.MinValue when none is set.</summary>
    public DateTimeOffset NextAttemptAt { get; init; }
    /// <summary>The number of contracts this queued target resolved to.</summary>
    public int ContractCount { get; init; }
    public int Complete { get; init; }
    public int Processed { get; init; }
    public double Fraction { get; init; }
    public bool PlanKnown { get; init; }
    public string[] Members { get; init; } = [];
    public CollectionProgress Progress { get; init; } = new();
}
