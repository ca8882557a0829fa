/*
 * Holds the result of reviewing legacy parameter rows against a proposed workspace preset.
 * Per-disposition counts are derived from the rows, and CanCreate combines them with the preset's
 * instrument count. Screen mappings are optional and range-checked through the quote frame rule.
 */
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public sealed record LegacyParameterReviewRow(
    int Row,
    string Parameter,
    LegacyParameterDisposition Disposition,
    string Target,
    string Before,
    string After,
    string Note)
{
    public string SourceValue { get; init; } = "";
}

public sealed record LegacyParameterReview(
    string Sha256,
    int SourceRows,
    WorkspacePreset Proposed,
    IReadOnlyList<LegacyParameterReviewRow> Rows)
{
    public LegacyQuoteScreenMapping? ScreenMapping { get; init; }
    public LegacyTradeScreenMapping? TradeScreenMapping { get; init; }
    public LegacyDeskWindowMapping? DeskWindowMapping { get; init; }
    /// <summary>
    /// Each count rescans Rows on every access; nothing is cached.
    /// </summary>
    public int Mapped => Rows.Count(row => row.Disposition == LegacyParameterDisposition.Mapped);
    public int Preserved => Rows.Count(row => row.Disposition == LegacyParameterDisposition.Preserved);
    public int Invalid => Rows.Count(row => row.Disposition == LegacyParameterDisposition.Invalid);
    /// <summary>
    /// Preserved rows neither allow nor block creation. For example, 3 mapped, 2 preserved, 0
    /// invalid and 120 instruments gives true.
    /// </summary>
    public bool CanCreate => Mapped > 0 && Invalid == 0 && Proposed.Instruments.Count <= 500;
}

public sealed record LegacyQuoteScreenFrame(int OriginX, int OriginY, double UnitsPerCanvasUnit)
{
    public void Validate()
    {
        // Both bounds are inclusive. NaN or infinite scales fail the IsFinite test before the
        // range test.
        if (OriginX is < -1_000_000 or > 1_000_000 ||
            OriginY is < -1_000_000 or > 1_000_000 ||
            !double.IsFinite(UnitsPerCanvasUnit) ||
            UnitsPerCanvasUnit is < 0.5 or > 4)
            throw new ArgumentException("Choose an origin from -1000000 to 1000000 and a scale from 0.5 to 4.");
    }
}

public sealed record LegacyQuoteScreenMapping(LegacyQuoteScreenFrame? FR = null, LegacyQuoteScreenFrame? US = null);

public sealed record LegacyTradeScreenMapping(int SourceX, int SourceY, double SourceScale, int TargetX, int TargetY, double TargetScale)
{
    public void Validate()
    {
        // Temporary frames apply the same limits and message to both ends. If the source throws,
        // the target is never checked.
        new LegacyQuoteScreenFrame(SourceX, SourceY, SourceScale).Validate();
        new LegacyQuoteScreenFrame(TargetX, TargetY, TargetScale).Validate();
    }
}
