/*
 * Feed states for an instrument. Zero, the default value, is Inactive.
 */
namespace TALRIVO.Domain;

public enum InstrumentFeedStateKind
{
    Inactive = 0,
    Pending = 1,
    Live = 2,
    Frozen = 3,
    Delayed = 4,
    DelayedFrozen = 5,
    Unsupported = 6,
    Error = 7
}
