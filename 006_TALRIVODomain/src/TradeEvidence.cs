namespace TALRIVO.Domain;

/// <summary>Whether a trade print may form prices: a regular trade, one whose nature is not established, or one shown to stand outside price formation.</summary>
public enum TradePriceEligibility { Eligible, Unqualified, Excluded }

/// <summary>What a publisher's trade record says about an IB print; Flags are the conditions that keep the trade out of the last-sale price (none = regular trade).</summary>
public sealed record TradeQualificationEvidence
{
    public string Venue { get; init; } = string.Empty;
    public decimal? ReportedPrice { get; init; }
    public IReadOnlyList<string> Flags { get; init; } = [];
    public DateTimeOffset? ExecutionTimestampUtc { get; init; }
    public DateTimeOffset? PublicationTimestampUtc { get; init; }
    public string Publisher { get; init; } = string.Empty;
    public string TradingSystem { get; init; } = string.Empty;
    public string ProviderTradeId { get; init; } = string.Empty;
    public string SourceUrl { get; init; } = string.Empty;
    public string Sha256 { get; init; } = string.Empty;
}

/// <summary>One entry of an imported evidence file (JSON array): the published trade record that qualifies one IB observation.</summary>
public sealed record TradeEvidenceImport
{
    /// <summary>TradePricePolicy.OriginalIdentity of the IB print (the "Observation" line of Other operations).</summary>
    public string Observation { get; init; } = string.Empty;
    public string SourceUrl { get; init; } = string.Empty;
    public string ProviderTradeId { get; init; } = string.Empty;
    /// <summary>Expected SHA-256 (hex) of the document at SourceUrl; empty accepts the document fetched.</summary>
    public string Sha256 { get; init; } = string.Empty;
}

/// <summary>
/// Decides which prints form prices. Evidence decides when present; otherwise an IB print with no special
/// condition is a regular trade and one carrying conditions stays unqualified. A print without a positive price
/// and size is excluded.
/// </summary>
public static class TradePricePolicy
{
    public static TradePriceEligibility Eligibility(TradePrint print) =>
        print.Price <= 0 || print.Size <= 0 ? TradePriceEligibility.Excluded
        : print.QualificationEvidence is { } evidence
            ? evidence.Flags.Count == 0 ? TradePriceEligibility.Eligible : TradePriceEligibility.Excluded
        : print.SpecialConditions.Trim().Length == 0 ? TradePriceEligibility.Eligible : TradePriceEligibility.Unqualified;

    public static bool IsEligible(TradePrint print) => Eligibility(print) == TradePriceEligibility.Eligible;

    /// <summary>A bar forms prices when its OHLC is sound (same test as the replay coverage analysis).</summary>
    public static bool IsEligible(RealtimeBarSnapshot bar) =>
        bar.Low > 0 && bar.High >= bar.Low && bar.Open >= bar.Low && bar.Open <= bar.High && bar.Close >= bar.Low && bar.Close <= bar.High;

    public static string Reason(TradePrint print) => (Eligibility(print), print.QualificationEvidence) switch
    {
        (TradePriceEligibility.Excluded, { } evidence) => $"Excluded by {evidence.Publisher}: {string.Join(", ", evidence.Flags)}",
        (TradePriceEligibility.Excluded, null) => "No positive price and size",
        (TradePriceEligibility.Eligible, { } evidence) => $"Regular trade confirmed by {evidence.Publisher}",
        (TradePriceEligibility.Unqualified, _) => $"IB conditions '{print.SpecialConditions.Trim()}' not qualified",
        _ => "Regular IB trade"
    };

    /// <summary>The identity of the IB observation a print stands for, kept by its qualified copies; empty for prints without one (read back from the archive).</summary>
    public static string OriginalIdentity(TradePrint print) =>
        string.IsNullOrWhiteSpace(print.ObservationId) ? string.Empty : $"{print.InstrumentKey}|{print.ObservationId}";
}
