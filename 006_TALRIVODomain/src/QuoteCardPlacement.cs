namespace TALRIVO.Domain;

/// <summary>
/// Per-symbol positions for all quote cards, keyed by symbol+side.
/// </summary>
public sealed record QuoteCardSetsDocument
{
    /// <summary>
    /// Either region may be null when no layout was saved for it.
    /// </summary>
    public QuoteCardSet? FR { get; init; }
    public QuoteCardSet? US { get; init; }

    /// <summary>Last active region for auto-applying on next symbol change (fallback).</summary>
    public string? LastAppliedRegion { get; init; }
}

/// <summary>Saved layout for one region. Cards are keyed by symbol+side.</summary>
public sealed record QuoteCardSet
{
    /// <summary>
    /// Defaults to the creation time; deserialized data supplies its own value.
    /// </summary>
    public DateTimeOffset SavedAtUtc { get; init; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Defaults to an empty list, so a set with no saved cards is valid.
    /// </summary>
    public List<QuoteCardPlacement> Cards { get; init; } = [];
}
