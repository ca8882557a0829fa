/*
 * Ready is zero and the default, and each of the other eight members names a different condition
 * that is not ready.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public enum MarketDashboardStatus
{
    Ready,
    InvalidConfiguration,
    MissingInstrument,
    AmbiguousInstrument,
    MissingAnchor,
    NoAlignedBars,
    StaleData,
    InsufficientHistory,
    NoCandidates
}
