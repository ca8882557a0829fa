namespace TALRIVO.Domain;

/// <summary>Defaults of the heatmap window layout (the window's own size and its 5-second sort).</summary>
public static class HeatMapLayoutMigration
{
    public const double DefaultWidth = 760;
    public const double DefaultHeight = 400;
    public const int DefaultSortIntervalSeconds = 5;
}

/// <summary>Market names of a saved layout: "US", otherwise French presentation ("FR").</summary>
public static class WorkspaceDisplayModes
{
    public static string Normalize(string? value) =>
        string.Equals(value?.Trim(), nameof(WorkspaceDisplayMode.US), StringComparison.OrdinalIgnoreCase)
            ? nameof(WorkspaceDisplayMode.US)
            : nameof(WorkspaceDisplayMode.FR);
}

/// <summary>Heatmap grouping: "Activity" or "Stock", otherwise "Industry".</summary>
public static class HeatMapDisplayModes
{
    public static string Normalize(string? value) => value?.Trim() switch
    {
        "Activity" => "Activity",
        "Stock" => "Stock",
        _ => "Industry"
    };
}

/// <summary>Schema versions of stored replay documents.</summary>
public static class ReplayArchiveFormat
{
    /// <summary>Schema of a single-strategy backtest run document.</summary>
    public const int BacktestSchemaVersion = 8;
}

/// <summary>How an order parameter takes part in reconciling the broker's view with the reviewed one.</summary>
public enum NativeParameterComparison
{
    Compare,
    Ignore
}

/// <summary>Marks how reconciliation compares one order property, and why.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public sealed class ComparisonSemanticsAttribute : Attribute
{
    public NativeParameterComparison Comparison { get; set; }
    public string Reason { get; set; } = string.Empty;
}
