namespace TALRIVO.Application.Services;

/// <summary>
/// Where the trading desk keeps its scan settings and window layout between sessions.
/// </summary>
public interface ITradingDeskStore
{
    Task<TradingDeskPresentation> LoadAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(TradingDeskPresentation presentation, CancellationToken cancellationToken = default);
}

/// <summary>
/// The trading desk's scan settings with its chosen view, filters, columns and window size.
/// </summary>
public sealed record TradingDeskPresentation
{
    public MarketOpportunitySettings Scan { get; init; } = new();
    public string Filter { get; set; } = "All stocks";
    public string MarketFilter { get; set; } = "Active market";
    public double WindowWidth { get; set; } = 1200d;
    public double WindowHeight { get; set; } = 760d;
    public string SelectedView { get; set; } = "Opportunities";
    public string SortColumn { get; init; } = "State";
    public bool Descending { get; init; }
    public string[] ColumnOrder { get; init; } = [];
    public string[] HiddenColumns { get; init; } = [];
    public Dictionary<string, double> ColumnWidths { get; init; } = new();
}

/// <summary>
/// A quote counts as fresh from its last trade, or, for instruments that trade rarely, from the
/// bar heartbeat that the feed keeps sending.
/// </summary>
public enum QuoteFreshnessRule
{
    LastTrade,
    BarHeartbeat
}

/// <summary>
/// What the opportunity scan watches: the FCE/YM pair of the future-trend block, the notional a
/// stock's displayed liquidity must cover, and how old a quote may be.
/// </summary>
public sealed record MarketOpportunitySettings
{
    /// <summary>
    /// An empty key selects the only listed contract of the family, if there is exactly one.
    /// </summary>
    public string SourceKey { get; init; } = string.Empty;
    public string BenchmarkKey { get; init; } = string.Empty;
    public decimal LiquidityNotional { get; init; } = 1000m;
    public int MaximumQuoteAgeSeconds { get; init; } = 30;
    public QuoteFreshnessRule QuoteFreshness { get; init; } = QuoteFreshnessRule.LastTrade;

    public TimeSpan LastTradeAge() => TimeSpan.FromSeconds(Math.Max(1, MaximumQuoteAgeSeconds));
}
