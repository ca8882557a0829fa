/*
 * Serializes layout saves through one single-slot semaphore, so on one instance PersistLayoutAsync
 * and PersistWindowStateAsync never run their save delegates at the same time.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// View-model workflows extracted from the workspace composition surface.
/// </summary>
public sealed class WorkspacePersistenceWorkflow
{
    /// <summary>
    /// Initial and maximum count of 1 let one save run; the others wait in WaitAsync.
    /// </summary>
    private readonly SemaphoreSlim _layoutSaveGate = new(1, 1);

    /// <summary>Persists the layout.</summary>
    public async Task<WorkspaceLayoutPersistenceResult> PersistLayoutAsync(
        WorkspaceLayoutDocument layout,
        Func<WorkspaceLayoutDocument, Task> saveLayoutAsync)
    {
        await _layoutSaveGate.WaitAsync();
        try
        {
            await saveLayoutAsync(layout);
            return WorkspaceLayoutPersistenceResult.Saved(layout);
        }
        catch (Exception exception)
        {
            // Any exception from the save delegate becomes a Failed result carrying its message.
            return WorkspaceLayoutPersistenceResult.Failed(
                layout,
                $"Layout save failed: {exception.Message}");
        }
        finally
        {
            _layoutSaveGate.Release();
        }
    }

    /// <summary>Persists the window state.</summary>
    public async Task PersistWindowStateAsync(
        WorkspaceLayoutDocument layout,
        IReadOnlyList<ResolvedInstrument> watchlist,
        Func<WorkspaceLayoutDocument, Task> saveLayoutAsync,
        Func<IReadOnlyList<ResolvedInstrument>, Task> saveWatchlistAsync)
    {
        // Unlike PersistLayoutAsync, exceptions here are not caught and reach the caller.
        await _layoutSaveGate.WaitAsync();
        try
        {
            await saveLayoutAsync(layout);

            // The layout is saved first; the watchlist delegate runs only when the list is
            // non-empty.
            if (watchlist.Count > 0)
            {
                await saveWatchlistAsync(watchlist);
            }
        }
        finally
        {
            _layoutSaveGate.Release();
        }
    }
}
