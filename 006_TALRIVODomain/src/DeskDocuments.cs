namespace TALRIVO.Domain;

public enum DeskEventCategory
{
    Session,
    Operator,
    Recovery,
    Time,
    Calendar
}

public enum DeskEventLevel
{
    Info,
    Warning,
    Error
}

/// <summary>State of a broker P&amp;L subscription.</summary>
public enum BrokerPnlState
{
    Updated = 0,
    Waiting = 1,
    Unavailable = 2,
    Received = Updated
}

/// <summary>An opening position lot declared before the first recorded execution.</summary>
public sealed record TradeOpeningLot
{
    public string Id { get; init; } = string.Empty;
    public ResolvedInstrument Instrument { get; init; } = null!;
    public decimal SignedQuantity { get; init; }
    public decimal Price { get; init; }
    public DateTimeOffset OpenedAtUtc { get; init; }
    public decimal NativeFees { get; init; }
    public string Strategy { get; init; } = string.Empty;
}

/// <summary>Pixel layout of the 20-dot range rail: label widths and the left edge of every slot.</summary>
public sealed record WorkspaceRangeRailGeometry(
    double TotalWidth,
    double LowLabelWidth,
    double HighLabelWidth,
    double HighLabelLeft,
    IReadOnlyList<double> SlotOffsets);
