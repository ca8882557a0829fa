/*
 * Holds a screen and an MDI coordinate mapping plus optional conversion flags, checked together by
 * Validate.
 */
namespace TALRIVO.Persistence;

public sealed record LegacyDeskWindowMapping(
    LegacyTradeScreenMapping Screen, LegacyTradeScreenMapping Mdi,
    bool ConvertHeatMapFr = false, bool ConvertHeatMapUs = false, bool ConvertDebug = false,
    bool ConvertEvents = false)
{
    public void Validate()
    {
        Screen.Validate(); Mdi.Validate();
        // MDI child coordinates are local to the MDI area, so any nonzero source offset is
        // rejected.
        if (Mdi.SourceX != 0 || Mdi.SourceY != 0)
            throw new ArgumentException("Legacy child coordinates start at the MDI area's local origin (0, 0).");
    }
}
