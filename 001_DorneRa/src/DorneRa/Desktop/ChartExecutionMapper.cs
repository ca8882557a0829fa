namespace DorneRa.Desktop;

/// <summary>Execution marker sent to the chart.</summary>
internal sealed record ChartExecutionRow(
    string Id,
    long BarTimestamp,
    decimal Price,
    bool Buy,
    string Description);

/// <summary>Execution marker batch for one chart context and instrument.</summary>
internal sealed record ChartExecutionBatch(
    string ContextId,
    string InstrumentKey,
    string Account,
    string Connection,
    string State,
    string Message,
    int TotalExecutions,
    int ChartableExecutions,
    IReadOnlyList<ChartExecutionRow> Rows);
