/*
 * Tells whether dashboard account data comes from live observation or from a recording.
 */
namespace TALRIVO.Application.Services;

public enum AccountDashboardSource
{
    LiveObservation = 0,
    Recording = 1
}
