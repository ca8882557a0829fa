/*
 * Pairs a workspace layout document with a status message: Saved leaves the message empty, and
 * Failed stores the given text.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record WorkspaceLayoutPersistenceResult(
    WorkspaceLayoutDocument Layout,
    string StatusMessage)
{
    /// <summary>
    /// Null, empty or whitespace-only text counts as no message, so a Failed result given blank
    /// text looks like a saved one here.
    /// </summary>
    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public static WorkspaceLayoutPersistenceResult Saved(WorkspaceLayoutDocument layout) =>
        new(layout, string.Empty);

    public static WorkspaceLayoutPersistenceResult Failed(WorkspaceLayoutDocument layout, string statusMessage) =>
        new(layout, statusMessage);
}
