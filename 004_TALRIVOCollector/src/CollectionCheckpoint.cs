/*
 * Groups a collection job's plan, its current position (contract, phase, window, cursor), running
 * totals and page state into settable properties with no logic of its own.
 */
namespace TALRIVO.Collector;

public sealed class CollectionCheckpoint
{
    public CollectionJob Job { get; set; } = new();
    public CollectionContract[]? Contracts { get; set; }
    public bool PlanAccepted { get; set; }
    /// <summary>
    /// Defaults to the same three stream names, in the same order, that the diagnostic samples.
    /// </summary>
    public string[] StreamOrder { get; set; } = ["BID_ASK", "TRADES", "BARS"];
    public int ContractIndex { get; set; }
    public int Phase { get; set; }
    public int WindowIndex { get; set; }
    public long Cursor { get; set; }
    public long Count { get; set; }
    public long UploadedRows { get; set; }
    public long Pages { get; set; }
    public CapabilityReport? Report { get; set; }

    public List<CapabilityReport> Reports { get; set; } = [];
    public CollectionRow[]? Pending { get; set; }
    public int Offset { get; set; }
    public long NextCursor { get; set; }
    public bool WindowFinished { get; set; }
    public string PageKey { get; set; } = "";
    public SavedBarCoverage[]? SavedBars { get; set; }
    public bool ReusedBars { get; set; }
}
