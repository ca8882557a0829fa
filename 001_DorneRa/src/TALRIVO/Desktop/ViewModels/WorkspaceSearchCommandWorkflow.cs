using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// Coordinates the inner-frame symbol search command without mutating WorkspaceViewModel directly.
/// </summary>
public sealed class WorkspaceSearchCommandWorkflow
{
    /// <summary>
    /// Executes the search step and returns the presenter-friendly status message.
    /// </summary>
    /// <param name="search">Search workflow state owned by the shell ViewModel.</param>
    /// <param name="searchAsync">Delegate that queries configured instrument providers.</param>
    /// <param name="cancellationToken">Cancellation token for the search command.</param>
    /// <returns>Status message for the inner-frame search area.</returns>
    public async Task<string> SearchAsync(
        SearchWorkflowViewModel search,
        Func<string, CancellationToken, Task<IReadOnlyList<ResolvedInstrument>>> searchAsync,
        CancellationToken cancellationToken = default)
    {
        // Any failure, including a cancellation, becomes status text instead of an exception, so
        // the command never faults the UI.
        try
        {
            return await search.SearchAsync(searchAsync, cancellationToken);
        }
        catch (Exception ex)
        {
            // Only the exception message is shown, so inner exceptions and stack traces are not
            // included.
            return ex.Message;
        }
    }
}
