/*
 * Observation states in which Idle is zero, so an unset value reads as Idle.
 */
namespace TALRIVO.Application.Services;

public enum CommittedObservationState
{
    Idle = 0,
    Observing = 1,
    Completed = 2,
    Stopped = 3,
    Faulted = 4
}
