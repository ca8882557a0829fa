/*
 * Runs the add command for the selected search result. With no selection, or when resolving it
 * yields null, it returns a no-op result. Otherwise it adds the resolved instrument and wraps the
 * add result. Any exception from either callback becomes a status message naming the selected
 * symbol.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceAddSelectedCommandWorkflow
{
    public async Task<WorkspaceAddSelectedCommandResult> AddSelectedAsync(
        SearchResultViewModel? selected,
        Func<Task<TALRIVO.Domain.ResolvedInstrument?>> resolveSelectedAsync,
        Func<TALRIVO.Domain.ResolvedInstrument, Task<WorkspaceAddWorkflowResult>> addResolvedAsync)
    {
        if (selected is null)
            return WorkspaceAddSelectedCommandResult.NoOp();

        try
        {
            var resolved = await resolveSelectedAsync();
            if (resolved is null)
                return WorkspaceAddSelectedCommandResult.NoOp();

            var addResult = await addResolvedAsync(resolved);
            return WorkspaceAddSelectedCommandResult.FromAddResult(addResult);
        }
        catch (Exception ex)
        {
            // The selection's own display symbol is used because the resolved instrument may not
            // exist when the failure happens.
            return WorkspaceAddSelectedCommandResult.Status(
                $"Unable to add {selected.Instrument.DisplaySymbol}: {ex.Message}");
        }
    }
}

public sealed record WorkspaceAddSelectedCommandResult(
    WorkspaceAddWorkflowResult? AddResult,
    string StatusMessage,
    bool HasStatusMessage)
{
    public static WorkspaceAddSelectedCommandResult FromAddResult(WorkspaceAddWorkflowResult addResult)
        => new(addResult, addResult.StatusMessage, HasStatusMessage: true);

    public static WorkspaceAddSelectedCommandResult Status(string statusMessage)
        => new(AddResult: null, statusMessage, HasStatusMessage: true);

    /// <summary>
    /// An empty message with HasStatusMessage false marks that there is no status to show.
    /// </summary>
    public static WorkspaceAddSelectedCommandResult NoOp()
        => new(AddResult: null, string.Empty, HasStatusMessage: false);
}
