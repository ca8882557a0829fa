/*
 * Keeps separate FR and US quote-card layouts in one document, and every set passes through
 * Normalize before it is stored. Normalize rejects an invalid set as a whole; otherwise it returns
 * the cards with trimmed keys and snapped coordinates. The document overload applies this to both
 * regions and stores LastAppliedRegion in upper case. Remap normalises first, rewrites keys, drops
 * collisions, then normalises again, so its result meets the same rules.
 */
namespace TALRIVO.Domain;

/// <summary>One remembered quote-card placement. The key is the normalised instrument key.</summary>
public sealed record QuoteCardPlacement(string InstrumentKey, double X, double Y, int ZIndex, bool Visible);

/// <summary>FR and US define separate card choice and placement. Switching sets never deletes the other.</summary>
public static class QuoteCardSetLayouts
{
    /// <summary>
    /// Input is trimmed and upper-cased, so " fr" becomes "FR". Any other value throws.
    /// </summary>
    public static string Region(string value) =>
        value.Trim().ToUpperInvariant() is not ("FR" or "US")
            ? throw new ArgumentException("Select the FR or US quote layout.")
            : value.Trim().ToUpperInvariant();

    /// <summary>
    /// The region is checked even when the document is null, so a bad region throws instead of
    /// returning null.
    /// </summary>
    public static QuoteCardSet? Get(QuoteCardSetsDocument? document, string region) =>
        Region(region) == "FR" ? document?.FR : document?.US;

    public static QuoteCardSetsDocument Put(QuoteCardSetsDocument? document, string region, QuoteCardSet set)
    {
        // The set is validated before the region, so an invalid set throws even when the region is
        // also invalid.
        var normalized = Normalize(set);
        return Region(region) == "FR"
            ? (document ?? new QuoteCardSetsDocument()) with { FR = normalized }
            : (document ?? new QuoteCardSetsDocument()) with { US = normalized };
    }

    /// <summary>Every bounded finite key is shown once. A set holds between 1 and 500 cards.</summary>
    public static QuoteCardSet Normalize(QuoteCardSet set)
    {
        // Duplicates are found by comparing trimmed keys without regard to case. "AAPL" and "
        // aapl" count as one key, so the whole set is rejected.
        if (set.SavedAtUtc == default || set.Cards is null || set.Cards.Count is < 1 or > 500 ||
            set.Cards.Any(card => card is null || string.IsNullOrWhiteSpace(card.InstrumentKey) ||
                card.InstrumentKey.Length > 512 || !double.IsFinite(card.X) || !double.IsFinite(card.Y) ||
                card.X is < 0 or > 1_000_000 || card.Y is < 0 or > 1_000_000 || card.ZIndex < 0) ||
            set.Cards.Select(card => card.InstrumentKey.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count() != set.Cards.Count)
            throw new ArgumentException("Invalid saved quote layout. Each card needs one unique key and finite canvas coordinates.");
        return set with
        {
            Cards = set.Cards.Select(card => card with
            {
                InstrumentKey = card.InstrumentKey.Trim(),
                X = WorkspacePanelLayout.Snap(card.X),
                Y = WorkspacePanelLayout.Snap(card.Y)
            }).ToList()
        };
    }

    public static QuoteCardSetsDocument? Normalize(QuoteCardSetsDocument? document)
    {
        if (document is null) return null;
        // This call only validates and throws on a bad region; the assignment below stores the
        // upper-cased form.
        if (document.LastAppliedRegion is not null) Region(document.LastAppliedRegion);
        return document with
        {
            FR = document.FR is null ? null : Normalize(document.FR),
            US = document.US is null ? null : Normalize(document.US),
            LastAppliedRegion = document.LastAppliedRegion is null ? null : Region(document.LastAppliedRegion)
        };
    }

    /// <summary>Rewrites each card key through the map. When keys collide, a card whose key was unchanged wins.</summary>
    public static QuoteCardSetsDocument? Remap(QuoteCardSetsDocument? document, Func<string, string> map)
    {
        document = Normalize(document);
        if (document is null) return null;
        QuoteCardSet? remapSet(QuoteCardSet? set) => set is null ? null : set with
        {
            Cards = set.Cards
                .OrderBy(card => map(card.InstrumentKey).Equals(card.InstrumentKey, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .Select(card => card with { InstrumentKey = map(card.InstrumentKey) })
                .DistinctBy(card => card.InstrumentKey, StringComparer.OrdinalIgnoreCase)
                .ToList()
        };
        // Normalising again rejects the document when the map yields a blank, overlong or
        // case-variant duplicate key.
        return Normalize(document with { FR = remapSet(document.FR), US = remapSet(document.US) });
    }
}
