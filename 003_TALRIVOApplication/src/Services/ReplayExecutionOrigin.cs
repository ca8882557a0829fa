/*
 * Marks a replayed execution as recorded or simulated, and Recorded is zero, the default.
 */
namespace TALRIVO.Application.Services;

public enum ReplayExecutionOrigin
{
    Recorded = 0,
    Simulated = 1
}
