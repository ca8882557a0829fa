/*
 * Runs a search through the search view model and returns its text result, or an exception's
 * message.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceSearchCommandWorkflow
{
    public async Task<string> SearchAsync(
        SearchWorkflowViewModel search,
        Func<string, CancellationToken, Task<IReadOnlyList<TALRIVO.Domain.ResolvedInstrument>>> searchAsync,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await search.SearchAsync(searchAsync, cancellationToken);
        }
        catch (Exception exception)
        {
            // Catching Exception also catches OperationCanceledException, so a cancelled search
            // returns a message instead of throwing.
            return exception.Message;
        }
    }
}
