/*
 * Contract for storing the installation credential state: load, save and delete. Load can return
 * null.
 */
namespace TALRIVO.Commercial;

public interface IInstallationCredentialStore
{
    Task<InstallationCredentialState?> LoadAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(InstallationCredentialState state, CancellationToken cancellationToken = default);
    Task DeleteAsync(CancellationToken cancellationToken = default);
}
