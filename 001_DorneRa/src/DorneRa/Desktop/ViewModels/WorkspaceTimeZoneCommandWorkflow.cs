/*
 * Decides what a time-zone selection change should do, returning a result record instead of
 * acting. A null selection yields a fallback to the option matching WorkspaceTimeZone.DefaultId
 * with nothing applied or persisted; a non-null selection is applied, and layout persistence
 * follows the initialized flag.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceTimeZoneCommandWorkflow
{
    /// <summary>
    /// Converts a possibly-null time-zone selection into explicit workspace
    /// effects. A valid selection is persisted only once the shell is initialized.
    /// </summary>
    public WorkspaceTimeZoneCommandResult ApplySelection(
        TimeZoneOptionViewModel? selected,
        IEnumerable<TimeZoneOptionViewModel> availableTimeZones,
        bool initialized)
    {
        if (selected is null)
        {
            return WorkspaceTimeZoneCommandResult.Fallback(
                TimeZoneOptionViewModel.Resolve(availableTimeZones, WorkspaceTimeZone.DefaultId));
        }

        return WorkspaceTimeZoneCommandResult.Apply(initialized);
    }
}

public sealed record WorkspaceTimeZoneCommandResult(
    TimeZoneOptionViewModel? FallbackSelection,
    bool ShouldApplySelection,
    bool ShouldPersistLayout)
{
    public static WorkspaceTimeZoneCommandResult Fallback(TimeZoneOptionViewModel fallbackSelection) =>
        new(fallbackSelection, false, false);

    /// <summary>
    /// FallbackSelection stays null here, which distinguishes this case from Fallback.
    /// </summary>
    public static WorkspaceTimeZoneCommandResult Apply(bool shouldPersistLayout) =>
        new(null, true, shouldPersistLayout);
}
