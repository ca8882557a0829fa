using System.Text.Json;
using TALRIVO.Application.Commercial;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>
/// Broker login profiles shared by the account's installations. The local cache answers at once;
/// SynchronizeAsync sends pending local changes and takes newer remote ones. When the catalog has
/// never been written, it is seeded from the profiles in the shared desktop settings, if the
/// client may probe them.
/// </summary>
public sealed class CloudConnectionCatalog(CommercialSettingsApiClient client, string cachePath) : IConnectionCatalog
{
    /// <summary>
    /// One gate serializes load, save and sync, so reads and writes of the cache file never
    /// interleave.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    public event Action<IReadOnlyList<BrokerConnectionProfile>>? ProfilesChanged;
    public event Action<ConnectionCatalogFailure>? SynchronizationFailed;
    public IReadOnlyList<string> ConflictingProfileNames { get; private set; } = [];

    public async Task<IReadOnlyList<BrokerConnectionProfile>> LoadLocalAsync(IReadOnlyList<BrokerConnectionProfile> current,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // An existing cache always wins over the workspace's list, even when that cache holds
            // no profiles.
            if (await JsonFile.ReadAsync<Cache>(cachePath, cancellationToken) is { } cache) return cache.Profiles;
            // The workspace's own profiles become the first catalog and wait for upload.
            await JsonFile.WriteAsync(cachePath, new Cache(current.ToList(), "", 0, true), cancellationToken);
            return current;
        }
        finally { _gate.Release(); }
    }

    public async Task<bool> SaveAsync(IReadOnlyList<BrokerConnectionProfile> profiles, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cache = await JsonFile.ReadAsync<Cache>(cachePath, cancellationToken);
            // The ETag and revision are kept, so the next sync can still tell whether the remote
            // changed since the last upload.
            await JsonFile.WriteAsync(cachePath, new Cache(profiles.ToList(), cache?.ETag ?? "", cache?.Revision ?? 0, true), cancellationToken);
            return true;
        }
        finally { _gate.Release(); }
    }

    public async Task SynchronizeAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // A missing cache file counts as empty and not pending, which makes seeding possible.
            var cache = await JsonFile.ReadAsync<Cache>(cachePath, cancellationToken) ?? new Cache([], "", 0, false);
            var remote = await client.FetchAsync(CloudSettingsResource.ConnectionCatalog, cancellationToken);
            // Seeding happens only when the remote catalog has no document, nothing local is
            // pending and the client may read the desktop settings. Seeded profiles are marked
            // pending so they get uploaded below.
            if (remote.Document is null && !cache.Pending && client.CanRead(CloudSettingsResource.Settings) &&
                (await client.FetchAsync(CloudSettingsResource.Settings, cancellationToken)).Document is { } desktop &&
                desktop.TryGetProperty("layout", out var layout) && layout.TryGetProperty("connectionProfiles", out var seeded))
                cache = cache with { Profiles = seeded.Deserialize<List<BrokerConnectionProfile>>(CommercialHttp.Json) ?? [], Pending = true };
            if (cache.Pending)
            {
                var local = cache.Profiles.Count;
                // The revision differs from the cached one, so another installation wrote the
                // catalog after our last sync.
                if (remote.Revision != cache.Revision && remote.Document is { } changed)
                {
                    // Both sides changed: profiles named alike but different are the conflict;
                    // otherwise the two lists are joined, the local copy winning for equal names.
                    var theirs = Profiles(changed);
                    ConflictingProfileNames = cache.Profiles.Where(mine => theirs.Any(other => Name(other) == Name(mine) && !Same(other, mine)))
                        .Select(Name).ToArray();
                    if (ConflictingProfileNames.Count > 0)
                    {
                        SynchronizationFailed?.Invoke(ConnectionCatalogFailure.Conflict);
                        // Nothing is written, so the cache stays pending and the conflicting names
                        // stay visible until a later sync clears them.
                        return;
                    }
                    // Example: local [A, B] and remote [B, C], with B identical on both sides,
                    // give [A, B, C].
                    cache = cache with { Profiles = [.. cache.Profiles, .. theirs.Where(other => cache.Profiles.All(mine => Name(mine) != Name(other)))] };
                }
                // The put is conditional on the fetched ETag. A conflict it raises is reported as
                // Conflict by the catch below.
                var written = await client.PutAsync(CloudSettingsResource.ConnectionCatalog,
                    JsonSerializer.SerializeToElement(new { profiles = cache.Profiles }, CommercialHttp.Json), remote.ETag, cancellationToken);
                await JsonFile.WriteAsync(cachePath, new Cache(cache.Profiles, written.ETag, written.Revision, false), cancellationToken);
                ConflictingProfileNames = [];
                // Profiles taken from the other side in the join reach the workspace too.
                if (cache.Profiles.Count != local) ProfilesChanged?.Invoke(cache.Profiles);
                return;
            }
            // With nothing pending, the remote list is taken only when its revision moved.
            if (remote.Document is { } document && remote.Revision != cache.Revision)
            {
                var profiles = Profiles(document);
                await JsonFile.WriteAsync(cachePath, new Cache(profiles, remote.ETag, remote.Revision, false), cancellationToken);
                ProfilesChanged?.Invoke(profiles);
            }
        }
        catch (Exception error) when (error is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Cancellation of this call's own token propagates. Every other failure, including a
            // cancellation from elsewhere, is reported.
            SynchronizationFailed?.Invoke(error is CloudSettingsConflictException ? ConnectionCatalogFailure.Conflict : ConnectionCatalogFailure.Unavailable);
        }
        finally { _gate.Release(); }
    }

    private static List<BrokerConnectionProfile> Profiles(JsonElement document) =>
        document.GetProperty("profiles").Deserialize<List<BrokerConnectionProfile>>(CommercialHttp.Json) ?? [];

    /// <summary>
    /// A profile with no "name" property gets "", so all such profiles share one name.
    /// </summary>
    private static string Name(BrokerConnectionProfile profile) =>
        JsonSerializer.SerializeToElement(profile, CommercialHttp.Json).TryGetProperty("name", out var name) ? name.ToString() : "";

    /// <summary>
    /// This compares serialized JSON text, so any differing field value makes two profiles
    /// different.
    /// </summary>
    private static bool Same(BrokerConnectionProfile left, BrokerConnectionProfile right) =>
        JsonSerializer.Serialize(left, CommercialHttp.Json) == JsonSerializer.Serialize(right, CommercialHttp.Json);

    /// <summary>
    /// Pending means the local profiles have not yet been uploaded.
    /// </summary>
    private sealed record Cache(List<BrokerConnectionProfile> Profiles, string ETag, long Revision, bool Pending);
}
