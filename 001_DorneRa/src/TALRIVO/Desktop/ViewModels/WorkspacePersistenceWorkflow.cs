/*
 * Serializes layout and window-state saves through one shared gate.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspacePersistenceWorkflow
{
    /// <summary>
    /// Both methods use this single-slot gate, so no two saves run at the same time, whichever
    /// method starts them.
    /// </summary>
    private readonly SemaphoreSlim _layoutSaveGate = new(1, 1);

    public async Task<WorkspaceLayoutPersistenceResult> PersistLayoutAsync(
        WorkspaceLayoutDocument layout,
        Func<WorkspaceLayoutDocument, Task> saveLayoutAsync)
    {
        await _layoutSaveGate.WaitAsync();
        // Any exception from the save becomes a Failed result whose message starts with "Layout
        // save failed: ", so callers receive a result instead of an exception.
        try
        {
            await saveLayoutAsync(layout);
            return WorkspaceLayoutPersistenceResult.Saved(layout);
        }
        catch (Exception exception)
        {
            return WorkspaceLayoutPersistenceResult.Failed(
                layout,
                "Layout save failed: " + exception.Message);
        }
        finally
        {
            // Releasing in finally frees the gate even when the save throws.
            _layoutSaveGate.Release();
        }
    }

    public async Task PersistWindowStateAsync(
        WorkspaceLayoutDocument layout,
        IReadOnlyList<ResolvedInstrument> watchlist,
        Func<WorkspaceLayoutDocument, Task> saveLayoutAsync,
        Func<IReadOnlyList<ResolvedInstrument>, Task> saveWatchlistAsync)
    {
        await _layoutSaveGate.WaitAsync();
        // Unlike PersistLayoutAsync, exceptions here reach the caller, but finally still releases
        // the gate.
        try
        {
            await saveLayoutAsync(layout);
            // An empty watchlist skips the watchlist save; only the layout is written.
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
