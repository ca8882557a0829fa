/*
 * Nine phases from NotStarted, which is zero and the default, through Stopped, each counting up by
 * one.
 */
namespace TALRIVO.Application.Services;

public enum StrategyObservationLifecyclePhase
{
    NotStarted = 0,
    Preparing,
    Preloading,
    Ready,
    Active,
    EntriesSuspended,
    RecoveryRequired,
    Error,
    Stopped
}
