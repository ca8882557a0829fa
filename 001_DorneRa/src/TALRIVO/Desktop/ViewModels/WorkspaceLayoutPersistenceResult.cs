/*
 * Pairs a workspace layout with a status message: Saved leaves the message empty, Failed carries
 * one, and HasStatusMessage tells the two apart.
 */
namespace TALRIVO.Desktop.ViewModels;

using TALRIVO.Domain;

public sealed record WorkspaceLayoutPersistenceResult(WorkspaceLayoutDocument Layout, string StatusMessage)
{
    /// <summary>
    /// A message that is only whitespace counts as no message.
    /// </summary>
    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public static WorkspaceLayoutPersistenceResult Saved(WorkspaceLayoutDocument layout)
    {
        return new WorkspaceLayoutPersistenceResult(layout, string.Empty);
    }

    public static WorkspaceLayoutPersistenceResult Failed(WorkspaceLayoutDocument layout, string statusMessage)
    {
        return new WorkspaceLayoutPersistenceResult(layout, statusMessage);
    }
}
