/*
 * Lays out a rail of 20 dots between low and high labels and maps prices onto it. Create works out
 * dot positions for a footer width. ResolveMarkerIndex and ResolveFilledCount place a last price
 * within a low-high range. The ResolveColoredRange overloads turn slot indexes into the run of
 * slots to colour, either from a reference slot or from the fixed middle slot 9.
 */
namespace TALRIVO.Domain;

public static class WorkspaceRangeRail
{
    public const int SlotCount = 20;
    /// <summary>
    /// Slot 9 of 0 to 19 serves as the middle. It is the result for an empty or inverted range and
    /// the reference for the one-argument ResolveColoredRange.
    /// </summary>
    public const int MidSlotIndex = 9;
    public const double DotSize = 4;
    public const double CompactFooterWidth = 326;
    public const double ExpandedFooterWidth = 529;
    public const double DefaultFooterWidth = CompactFooterWidth;
    public const double LowLabelWidth = 36;
    public const double HighLabelWidth = 36;
    public const double LabelInset = 0;
    public const double TerminalGap = 8;

    public static WorkspaceRangeRailGeometry Create(double totalWidth = CompactFooterWidth)
    {
        const double dotSize = DotSize;
        const double minimumWidth = 92d;
        // Widths under 92 are raised to 92.
        var resolvedWidth = Math.Max(totalWidth, minimumWidth);
        var lowLabelWidth = LowLabelWidth;
        var highLabelWidth = HighLabelWidth;
        var labelInset = LabelInset;
        var terminalGap = TerminalGap;
        // At width 326, slotRight is 290, slotLeft 40, dotRight 278 and the rail 238 wide. The
        // spacing is 238 / 19, about 12.53, so the left edges run from 40 to 278.
        var slotRight = resolvedWidth - highLabelWidth - labelInset;
        var slotLeft = lowLabelWidth + labelInset + 4;
        var dotRight = slotRight - terminalGap - dotSize;
        var coloredRailWidth = Math.Max(0d, dotRight - slotLeft);
        // Divides by the 19 gaps so the first dot starts at slotLeft and the last starts at
        // dotRight.
        var spacing = coloredRailWidth / (SlotCount - 1);
        var slotLeftEdges = Enumerable.Range(0, SlotCount)
            .Select(index => slotLeft + (spacing * index))
            .ToArray();

        return new WorkspaceRangeRailGeometry(
            resolvedWidth,
            lowLabelWidth,
            highLabelWidth,
            slotRight,
            slotLeftEdges);
    }

    /// <summary>
    /// Low 100, high 110 and last 105 give 0.5 × 19 = 9.5, rounded away from zero to 10. A last
    /// price outside the range clamps to slot 0 or 19.
    /// </summary>
    public static int ResolveMarkerIndex(decimal low, decimal high, decimal last)
    {
        // A zero or inverted range returns the middle slot.
        if (high <= low)
        {
            return MidSlotIndex;
        }

        var position = decimal.Clamp((last - low) / (high - low), 0m, 1m);
        return Math.Clamp((int)Math.Round((double)(position * (SlotCount - 1)), MidpointRounding.AwayFromZero), 0, SlotCount - 1);
    }

    /// <summary>Slot indexes of the reference price and of the last price on the same rail.</summary>
    public static (int ReferenceIndex, int LastIndex) ResolvePosition(decimal low, decimal high, decimal last, decimal reference) =>
        (ResolveMarkerIndex(low, high, reference), ResolveMarkerIndex(low, high, last));

    /// <summary>
    /// The slots from the reference (exclusive) to the last price (inclusive); (-1, -1) when they
    /// share a slot. For example, last 12 from reference 7 gives 8 to 12, and last 3 gives 3 to 6.
    /// </summary>
    public static (int FirstIndex, int LastIndex) ResolveColoredRange(int lastIndex, int referenceIndex)
    {
        // Out-of-range indexes are clamped first, so -5 acts as 0.
        var last = Math.Clamp(lastIndex, 0, SlotCount - 1);
        var reference = Math.Clamp(referenceIndex, 0, SlotCount - 1);
        if (last == reference) return (-1, -1);
        return last < reference ? (last, reference - 1) : (reference + 1, last);
    }

    /// <summary>
    /// Counts filled slots from 0 to 20 rather than giving an index: the floor of the fraction
    /// times 20. So 105 in 100 to 110 gives 10, and any last at or above high gives 20.
    /// </summary>
    public static int ResolveFilledCount(decimal low, decimal high, decimal last)
    {
        const int fullSlotCount = SlotCount;

        if (high <= low)
        {
            // A zero or inverted range is half full, 10 slots.
            return fullSlotCount / 2;
        }

        var position = decimal.Clamp((last - low) / (high - low), 0m, 1m);
        return Math.Clamp((int)Math.Floor(position * fullSlotCount), 0, fullSlotCount);
    }

    /// <summary>
    /// Works like the two-argument overload with reference 9. Marker 4 gives 4 to 8, marker 15
    /// gives 10 to 15, and marker 9 gives (-1, -1).
    /// </summary>
    public static (int FirstIndex, int LastIndex) ResolveColoredRange(int markerIndex)
    {
        var safeIndex = Math.Clamp(markerIndex, 0, SlotCount - 1);

        if (safeIndex == MidSlotIndex)
        {
            return (-1, -1);
        }

        return safeIndex < MidSlotIndex
            ? (safeIndex, MidSlotIndex - 1)
            : (MidSlotIndex + 1, safeIndex);
    }
}
