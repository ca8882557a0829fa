using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>
/// Keeps the local strategy-profile library and the account's cloud copy alike, profile by name;
/// the settings hash of each profile at the last sync is kept in the state file.
/// </summary>
public sealed class CloudStrategyProfileSync(StrategyProfilesApiClient api, IStrategyProfileStore store, string statePath)
{
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task SynchronizeAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var known = await JsonFile.ReadAsync<Dictionary<string, string>>(statePath, cancellationToken) ?? [];
            var synchronized = await TwoWaySync.RunAsync(
                await store.ListAsync(cancellationToken), await api.ListAsync(cancellationToken), known,
                profile => profile.Name, profile => profile.SettingsSha256, profile => profile.UpdatedUtc,
                profile => api.PutAsync(profile, cancellationToken),
                profile => api.DeleteAsync(profile.Id, cancellationToken),
                (remote, local) => store.SaveAsync(remote.Name, remote.Settings, local, cancellationToken),
                local => store.DeleteAsync(local, cancellationToken));
            await JsonFile.WriteAsync(statePath, synchronized, cancellationToken);
        }
        finally { _gate.Release(); }
    }
}
