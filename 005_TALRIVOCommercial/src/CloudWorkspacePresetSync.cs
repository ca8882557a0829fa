using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>
/// Keeps the session desk's workspace presets and the account's cloud copy alike, preset by id.
/// A preset taken from another computer keeps this computer's own broker connection.
/// </summary>
public sealed class CloudWorkspacePresetSync(WorkspacePresetsApiClient api, ISessionPlanStore store, string statePath,
    Func<CancellationToken, Task<WorkspaceLayoutDocument?>> loadLocalWorkspace)
{
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task SynchronizeAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var known = await JsonFile.ReadAsync<Dictionary<string, string>>(statePath, cancellationToken) ?? [];
            var workspace = await loadLocalWorkspace(cancellationToken);
            var synchronized = await TwoWaySync.RunAsync(
                await store.ReadPresetsAsync(cancellationToken), await api.ListAsync(cancellationToken), known,
                preset => preset.Id, Version, preset => preset.SavedAtUtc,
                preset => api.PutAsync(preset, cancellationToken),
                preset => api.DeleteAsync(preset.Id, cancellationToken),
                (remote, _) => store.SavePresetAsync(workspace is null ? remote : remote with
                {
                    Layout = remote.Layout with { Connection = workspace.Connection },
                }, cancellationToken),
                local => store.DeletePresetAsync(local.Id, cancellationToken));
            await JsonFile.WriteAsync(statePath, synchronized, cancellationToken);
        }
        finally { _gate.Release(); }
    }

    /// <summary>The connection is left out, since each computer keeps its own.</summary>
    private static string Version(WorkspacePreset preset)
    {
        var node = JsonSerializer.SerializeToNode(preset, CommercialHttp.Json)!;
        node["layout"]?.AsObject().Remove("connection");
        return Convert.ToHexStringLower(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(node.ToJsonString())));
    }
}
