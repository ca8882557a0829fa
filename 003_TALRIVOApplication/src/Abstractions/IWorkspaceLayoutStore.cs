/*
 * Loads and saves the workspace layout document. LoadAsync may return null, so callers need a
 * fallback layout.
 */
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IWorkspaceLayoutStore
{
    ValueTask<WorkspaceLayoutDocument?> LoadAsync(CancellationToken cancellationToken = default);
    ValueTask SaveAsync(WorkspaceLayoutDocument document, CancellationToken cancellationToken = default);
}
