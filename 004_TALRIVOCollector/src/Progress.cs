using System.Linq;
using System.Collections.Concurrent;
namespace TALRIVO.Collector;

/// <summary>One Reader/Streamer's progress.</summary>
/// <remarks>
/// <list type="bullet">
/// <item><c>Name</c> — the streamer's name (e.g. "ibkr1m")</item>
/// <item><c>Fraction</c> — 0..1 for this streamer's current request range</item>
/// <item><c>Status</c> — state label ("RUNNING", "EMPTY", "DENIED", "SKIPPED", etc.)</item>
/// <item><c>SavedWindows</c> — time windows saved by this streamer this session</item>
/// </list>
/// </remarks>
public sealed record StreamProgress(string Name, double Fraction, string Status)
{
    /// <summary>
    /// Defaults to an empty array rather than null, so readers can enumerate it without a null
    /// check.
    /// </summary>
    public CollectionWindow[] SavedWindows { get; init; } = Array.Empty<CollectionWindow>();
}

/// <summary>One instrument's collection progress.</summary>
/// <remarks>
/// <list type="bullet">
/// <item><c>ConId</c> — IBKR contract ID</item>
/// <item><c>Symbol</c> — display symbol (e.g. "MES 202606")</item>
/// <item><c>Streams</c> — every stream row for this contract in the current workbench</item>
/// <item><c>Reason</c> — failure/skip reason, if any</item>
/// <item><c>Windows</c> — populated time windows saved/merged this session</item>
/// <item><c>TimeZoneId</c> — timezone of the windows above</item>
/// <item><c>Complete</c> — every stream is <c>AVAILABLE</c></item>
/// <item><c>Incomplete</c> — some stream is <c>DENIED</c>, <c>EMPTY</c>, <c>ERROR</c>, or <c>SKIPPED</c></item>
/// </list>
/// </remarks>
public sealed record ContractProgress(int ConId, string Symbol, StreamProgress[] Streams, string? Reason = null)
{
    public CollectionWindow[] Windows { get; init; } = Array.Empty<CollectionWindow>();

    /// <summary>
    /// Defaults to "UTC" when the producer sets no zone; Windows should be read in this zone.
    /// </summary>
    public string TimeZoneId { get; init; } = "UTC";
    /// <summary>
    /// With an empty Streams array this is true, since All holds vacuously; a contract with no
    /// stream rows counts as complete.
    /// </summary>
    public bool Complete => this.Streams.All(s => s.Status == "AVAILABLE");
    /// <summary>
    /// Complete and Incomplete can both be false at once, for example while a stream is still
    /// "RUNNING", so neither is the negation of the other. Status comparisons are exact and
    /// case-sensitive.
    /// </summary>
    public bool Incomplete => this.Streams.Any(s => s.Status is "DENIED" or "EMPTY" or "ERROR" or "SKIPPED");
}

/// <summary>
/// Progress of a collection pipeline run.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><c>Stage</c> - high-level pipeline stage</item>
/// <item><c>Message</c> - human-readable headline</item>
/// <item><c>JobId</c> - collector ingest job identifier</item>
/// <item><c>Group</c> - backtest/data group name</item>
/// <item><c>SessionDate</c> - session date being collected</item>
/// <item><c>Symbol</c> - instrument symbol, redundant with ConId but convenient for display</item>
/// <item><c>ConId</c> - IBKR contract ID</item>
/// <item><c>Stream</c> - data stream name</item>
/// <item><c>PlanKnown</c> - whether the request plan has been built</item>
/// <item><c>Fraction</c> - 0-1 progress fraction</item>
/// <item><c>Contracts</c> - per-contract progress</item>
/// <item><c>UploadedRows</c> - total rows uploaded so far</item>
/// <item><c>Pages</c> - total IBKR pages fetched so far</item>
/// <item><c>Cursor</c> - last historical cursor returned by IBKR</item>
/// <item><c>Window</c> - currently active collection window</item>
/// <item><c>WaitUntil</c> - if non-null, pacing is holding the request until after this time</item>
/// <item><c>StartedAt</c> - when this pipeline run started</item>
/// <item><c>Elapsed</c> - time elapsed since <c>StartedAt</c></item>
/// <item><c>Remaining</c> - estimated time remaining, if known</item>
/// <item><c>RowsPerSecond</c> - current ingest throughput, if measurable</item>
/// <item><c>UpdatedAt</c> - when status was recorded</item>
/// </list>
/// </remarks>
public sealed record CollectionProgress
{
    public CollectionStage Stage { get; init; }
    /// <summary>
    /// Identifier strings below default to empty rather than null.
    /// </summary>
    public string Message { get; init; } = "";

    public string JobId { get; init; } = "";
    public string Group { get; init; } = "";
    public string SessionDate { get; init; } = "";
    public string Symbol { get; init; } = "";
    public int ConId { get; init; }
    public string Stream { get; init; } = "";

    public bool PlanKnown { get; init; }
    public double Fraction { get; init; }
    /// <summary>
    /// Empty by default, so an empty array can mean the plan is not yet known as well as no
    /// contracts; check PlanKnown to tell them apart.
    /// </summary>
    public ContractProgress[] Contracts { get; init; } = [];
    public long UploadedRows { get; init; }
    public long Pages { get; init; }

    public DateTimeOffset? Cursor { get; init; }
    public CollectionWindow? Window { get; init; }
    public DateTimeOffset? WaitUntil { get; init; }

    public DateTimeOffset? StartedAt { get; init; }
    /// <summary>
    /// Elapsed is stored, not computed from StartedAt, so it stays fixed at the value recorded at
    /// UpdatedAt.
    /// </summary>
    public TimeSpan Elapsed { get; init; }
    public TimeSpan? Remaining { get; init; }

    public double? RowsPerSecond { get; init; }
    public DateTimeOffset UpdatedAt { get; init; }

    /// <summary>
    /// Every stage not listed here counts as inactive, so a new CollectionStage member stays
    /// inactive until it is added to this pattern. WaitingForPacing counts as active even though no
    /// request is in flight.
    /// </summary>
    public bool Active => this.Stage is
        CollectionStage.Connecting or
        CollectionStage.Pacing or
        CollectionStage.Preparing or
        CollectionStage.Downloading or
        CollectionStage.Finalizing;
}
