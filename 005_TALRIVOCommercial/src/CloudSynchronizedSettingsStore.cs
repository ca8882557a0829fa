using System.Text.Json;
using System.Text.Json.Nodes;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Commercial;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

public sealed record CloudSettingsSynchronizationState(string Message, DateTimeOffset? LastSynchronizedUtc = null);

/// <summary>
/// Layout, watchlist, quote preferences and trading-desk settings saved locally first and shared
/// through the account's settings document. This computer's broker connection and feed
/// capabilities stay local. A received layout is handed to the workspace (TryTakeSharedSettings),
/// which merges it over its own with ApplyReceivedSettings.
/// </summary>
public sealed class CloudSynchronizedSettingsStore(
    IWorkspaceLayoutStore layoutStore,
    IInstrumentStateStore stateStore,
    ICloudSettingsClient client,
    string cachePath,
    IConnectionSelection? connectionSelection = null,
    ITradingDeskStore? tradingDeskStore = null,
    IReadOnlyList<Func<CancellationToken, Task>>? resourceSynchronizations = null) : IWorkspaceLayoutStore, IInstrumentStateStore
{
    /// <summary>
    /// Guards the cache file and _shared. TryTakeSharedSettings only tries it and never waits.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private WorkspaceLayoutDocument? _shared;
    private bool _stopped;
    public event Action<CloudSettingsSynchronizationState>? SynchronizationStateChanged;
    public event Action? SharedSettingsChanged;
    public CloudSettingsSynchronizationState SynchronizationState { get; private set; } = new("Cloud settings have not been synchronized yet.");

    public ValueTask<WorkspaceLayoutDocument?> LoadAsync(CancellationToken cancellationToken = default) => layoutStore.LoadAsync(cancellationToken);

    public async ValueTask SaveAsync(WorkspaceLayoutDocument document, CancellationToken cancellationToken = default)
    {
        // The local store is written first, then the change is marked pending. The cloud is not
        // contacted here.
        await layoutStore.SaveAsync(document, cancellationToken);
        await MarkPendingAsync(cancellationToken);
        // The connection goes to the per-installation selection instead of the shared document.
        // Its failures are ignored because the local save already happened.
        if (connectionSelection is not null && JsonSerializer.SerializeToElement(document, CommercialHttp.Json).TryGetProperty("connection", out var connection))
        {
            try { await connectionSelection.SaveAsync(connection, cancellationToken); }
            catch (Exception) when (!cancellationToken.IsCancellationRequested) { }
        }
    }

    public ValueTask<IReadOnlyList<ResolvedInstrument>> LoadWatchlistAsync(CancellationToken cancellationToken = default) => stateStore.LoadWatchlistAsync(cancellationToken);

    public async ValueTask SaveWatchlistAsync(IReadOnlyList<ResolvedInstrument> instruments, CancellationToken cancellationToken = default)
    {
        await stateStore.SaveWatchlistAsync(instruments, cancellationToken);
        await MarkPendingAsync(cancellationToken);
    }

    public ValueTask<QuotePreferences> LoadPreferencesAsync(string instrumentKey, CancellationToken cancellationToken = default) => stateStore.LoadPreferencesAsync(instrumentKey, cancellationToken);

    public async ValueTask SavePreferencesAsync(QuotePreferences preferences, CancellationToken cancellationToken = default)
    {
        await stateStore.SavePreferencesAsync(preferences, cancellationToken);
        await MarkPendingAsync(cancellationToken);
    }

    public ValueTask<IReadOnlyList<BrokerFeedCapability>> LoadBrokerCapabilitiesAsync(string instrumentKey, CancellationToken cancellationToken = default) =>
        stateStore.LoadBrokerCapabilitiesAsync(instrumentKey, cancellationToken);

    /// <summary>
    /// Capabilities are not marked pending because they stay on this computer.
    /// </summary>
    public ValueTask SaveBrokerCapabilityAsync(BrokerFeedCapability capability, CancellationToken cancellationToken = default) =>
        stateStore.SaveBrokerCapabilityAsync(capability, cancellationToken);

    internal Task<TradingDeskPresentation> LoadTradingDeskAsync(CancellationToken cancellationToken) =>
        (tradingDeskStore ?? throw new InvalidOperationException("No trading-desk store is configured.")).LoadAsync(cancellationToken);

    internal async Task SaveTradingDeskAsync(TradingDeskPresentation presentation, CancellationToken cancellationToken)
    {
        await (tradingDeskStore ?? throw new InvalidOperationException("No trading-desk store is configured.")).SaveAsync(presentation, cancellationToken);
        await MarkPendingAsync(cancellationToken);
    }

    /// <summary>
    /// Runs the other cloud resources' syncs, then sends local changes or takes the remote
    /// document. Never throws but for cancellation; a failure reads as Unavailable.
    /// </summary>
    public async Task<CloudSettingsRefreshResult> RefreshAsync(CancellationToken cancellationToken = default)
    {
        // After StopAsync, refreshes do nothing and report Unavailable.
        if (_stopped) return CloudSettingsRefreshResult.Unavailable;
        // Each resource sync runs outside the gate, and its failure is ignored, so one failing
        // resource blocks neither the others nor the settings.
        foreach (var synchronize in resourceSynchronizations ?? [])
        {
            try { await synchronize(cancellationToken); }
            catch (Exception) when (!cancellationToken.IsCancellationRequested) { }
        }
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // A missing cache counts as pending with no ETag, so the first refresh pushes the
            // local settings.
            var cache = await JsonFile.ReadAsync<Cache>(cachePath, cancellationToken) ?? new Cache("", 0, true);
            // Pending changes are pushed without fetching first. PushAsync handles a conflicting
            // put.
            if (cache.Pending) return Report(await PushAsync(cache, cancellationToken));
            var remote = await client.FetchAsync(cancellationToken);
            // The hash is cleared so the document is sent even if it equals the last one. Current
            // is reported as Empty (first publish), and any other result as Conflict.
            if (remote.Document is null) return Report(await PushAsync(cache with { ETag = remote.ETag, Hash = null }, cancellationToken) == CloudSettingsRefreshResult.Current ? CloudSettingsRefreshResult.Empty : CloudSettingsRefreshResult.Conflict);
            if (remote.Revision == cache.Revision) return Report(CloudSettingsRefreshResult.Current);
            // The remote document is applied before the cache is written, so a failed apply leaves
            // the old revision and the next refresh retries.
            await ApplyRemoteAsync(remote.Document.Value, cancellationToken);
            // Storing the hash lets PushAsync skip an identical document later.
            await JsonFile.WriteAsync(cachePath, new Cache(remote.ETag, remote.Revision, false, Hash(remote.Document.Value)), cancellationToken);
            return Report(CloudSettingsRefreshResult.Applied);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            return Report(CloudSettingsRefreshResult.Unavailable);
        }
        finally { _gate.Release(); }
    }

    /// <summary>Sends pending local changes, if any.</summary>
    public async Task FlushAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cache = await JsonFile.ReadAsync<Cache>(cachePath, cancellationToken) ?? new Cache("", 0, true);
            if (cache.Pending) Report(await PushAsync(cache, cancellationToken));
        }
        finally { _gate.Release(); }
    }

    /// <summary>Stops synchronizing; with synchronize set, pending changes are sent first.</summary>
    public async Task StopAsync(bool synchronize)
    {
        // The final flush is limited to 8 seconds.
        if (synchronize && !_stopped)
        {
            using var final = new CancellationTokenSource(TimeSpan.FromSeconds(8));
            await FlushAsync(final.Token);
        }
        _stopped = true;
    }

    /// <summary>
    /// Takes the layout received last (null when none is waiting). False only while a refresh is
    /// writing it, so the caller asks again.
    /// </summary>
    public bool TryTakeSharedSettings(out WorkspaceLayoutDocument? layout)
    {
        layout = null;
        // Wait(0) never blocks. It fails while any operation holds the gate.
        if (!_gate.Wait(0)) return false;
        // Taking clears _shared, so each received layout is handed out once.
        try { (layout, _shared) = (_shared, null); return true; }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Three-way merge: each field the received document changed since the baseline overwrites the
    /// current one; every other field keeps the current value. Objects merge field by field.
    /// </summary>
    public static WorkspaceLayoutDocument ApplyReceivedSettings(WorkspaceLayoutDocument baseline, WorkspaceLayoutDocument current, WorkspaceLayoutDocument received) =>
        Merge(JsonSerializer.SerializeToNode(baseline, CommercialHttp.Json), JsonSerializer.SerializeToNode(current, CommercialHttp.Json),
            JsonSerializer.SerializeToNode(received, CommercialHttp.Json)).Deserialize<WorkspaceLayoutDocument>(CommercialHttp.Json)!;

    private static JsonNode? Merge(JsonNode? baseline, JsonNode? current, JsonNode? received)
    {
        // Keys present only in the current object keep their value. Keys in the received object
        // are merged recursively.
        if (received is JsonObject theirs && current is JsonObject mine)
        {
            var merged = new JsonObject();
            foreach (var (name, value) in mine) merged[name] = value?.DeepClone();
            foreach (var (name, value) in theirs) merged[name] = Merge((baseline as JsonObject)?[name], mine[name], value);
            return merged;
        }
        // Arrays and scalars are replaced whole. Example: baseline 1, current 2, received 1 gives
        // 2. Received 3 gives 3.
        return JsonNode.DeepEquals(baseline, received) ? current?.DeepClone() : received?.DeepClone();
    }

    private async Task MarkPendingAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var cache = await JsonFile.ReadAsync<Cache>(cachePath, cancellationToken) ?? new Cache("", 0, true);
            await JsonFile.WriteAsync(cachePath, cache with { Pending = true }, cancellationToken);
        }
        finally { _gate.Release(); }
        // The state is updated outside the gate, after the pending flag is on disk.
        SynchronizationState = new("Workspace saved locally; cloud sync pending.", SynchronizationState.LastSynchronizedUtc);
        SynchronizationStateChanged?.Invoke(SynchronizationState);
    }

    /// <summary>
    /// On a conflict the remote document is taken (the workspace merges its layout) and the local
    /// side stays pending, so the merged result goes out on the next pass.
    /// </summary>
    private async Task<CloudSettingsRefreshResult> PushAsync(Cache cache, CancellationToken cancellationToken)
    {
        try
        {
            // A document equal to the one last synchronized is not sent again, so applying a received
            // layout does not bounce it back as a new revision.
            var document = await BuildDocumentAsync(cancellationToken);
            // An unchanged document clears Pending without a put.
            if (Hash(document) == cache.Hash)
            {
                await JsonFile.WriteAsync(cachePath, cache with { Pending = false }, cancellationToken);
                return CloudSettingsRefreshResult.Current;
            }
            // The put is conditional on the cached ETag. A mismatch lands in the conflict handler.
            var written = await client.PutAsync(document, cache.ETag, cancellationToken);
            await JsonFile.WriteAsync(cachePath, new Cache(written.ETag, written.Revision, false, Hash(document)), cancellationToken);
            return CloudSettingsRefreshResult.Current;
        }
        catch (CloudSettingsConflictException)
        {
            // The cache keeps Pending true with the new ETag, so the next push is conditional on
            // the document just fetched.
            var remote = await client.FetchAsync(cancellationToken);
            if (remote.Document is { } document) await ApplyRemoteAsync(document, cancellationToken);
            await JsonFile.WriteAsync(cachePath, new Cache(remote.ETag, remote.Revision, true, remote.Document is { } taken ? Hash(taken) : null), cancellationToken);
            return CloudSettingsRefreshResult.Conflict;
        }
    }

    private async Task<JsonElement> BuildDocumentAsync(CancellationToken cancellationToken)
    {
        var layout = JsonSerializer.SerializeToNode(await layoutStore.LoadAsync(cancellationToken), CommercialHttp.Json) as JsonObject;
        // This computer's connection is never put into the shared document.
        layout?.Remove("connection");
        var watchlist = await stateStore.LoadWatchlistAsync(cancellationToken);
        var preferences = new JsonObject();
        // Preferences are sent only for instruments on the watchlist.
        foreach (var instrument in watchlist)
            preferences[instrument.StableKey] = JsonSerializer.SerializeToNode(await stateStore.LoadPreferencesAsync(instrument.StableKey, cancellationToken), CommercialHttp.Json);
        return JsonSerializer.SerializeToElement(new JsonObject
        {
            ["schemaVersion"] = 1,
            ["layout"] = layout,
            ["watchlist"] = JsonSerializer.SerializeToNode(watchlist, CommercialHttp.Json),
            ["preferences"] = preferences,
            ["tradingDesk"] = tradingDeskStore is null ? null : JsonSerializer.SerializeToNode(await tradingDeskStore.LoadAsync(cancellationToken), CommercialHttp.Json),
        });
    }

    private async Task ApplyRemoteAsync(JsonElement document, CancellationToken cancellationToken)
    {
        // Each section is applied only when present and of the expected JSON kind. Other sections
        // leave local state unchanged.
        if (document.TryGetProperty("watchlist", out var watchlist) && watchlist.ValueKind == JsonValueKind.Array)
            await stateStore.SaveWatchlistAsync(watchlist.Deserialize<List<ResolvedInstrument>>(CommercialHttp.Json) ?? [], cancellationToken);
        if (document.TryGetProperty("preferences", out var preferences) && preferences.ValueKind == JsonValueKind.Object)
            foreach (var item in preferences.EnumerateObject())
                if (item.Value.Deserialize<QuotePreferences>(CommercialHttp.Json) is { } value)
                    await stateStore.SavePreferencesAsync(value, cancellationToken);
        if (tradingDeskStore is not null && document.TryGetProperty("tradingDesk", out var desk) && desk.ValueKind == JsonValueKind.Object)
            await tradingDeskStore.SaveAsync(desk.Deserialize<TradingDeskPresentation>(CommercialHttp.Json)!, cancellationToken);
        if (document.TryGetProperty("layout", out var layout) && JsonNode.Parse(layout.GetRawText()) is JsonObject received)
        {
            // The received layout carries this computer's own connection, never another's.
            JsonElement? connection = null;
            if (connectionSelection is not null)
            {
                try { connection = await connectionSelection.LoadAsync(cancellationToken); }
                catch (Exception) when (!cancellationToken.IsCancellationRequested) { }
            }
            // Without a selection entry, the connection currently in the local layout is kept.
            if (connection is null && JsonSerializer.SerializeToElement(await layoutStore.LoadAsync(cancellationToken), CommercialHttp.Json) is { ValueKind: JsonValueKind.Object } local
                && local.TryGetProperty("connection", out var own))
                connection = own;
            if (connection is { } value) received["connection"] = JsonNode.Parse(value.GetRawText());
            // Only the latest received layout waits. An earlier one not yet taken is replaced.
            _shared = received.Deserialize<WorkspaceLayoutDocument>(CommercialHttp.Json);
            SharedSettingsChanged?.Invoke();
        }
    }

    private CloudSettingsRefreshResult Report(CloudSettingsRefreshResult result)
    {
        // Unavailable keeps the last successful time. Other results stamp the local time.
        var now = result is CloudSettingsRefreshResult.Unavailable ? SynchronizationState.LastSynchronizedUtc : DateTimeOffset.Now;
        SynchronizationState = new(result switch
        {
            CloudSettingsRefreshResult.Current => $"Workspace synchronized with the cloud · {now:HH:mm:ss}.",
            CloudSettingsRefreshResult.Applied => $"Cloud settings applied · {now:HH:mm:ss}.",
            CloudSettingsRefreshResult.Empty => $"Workspace published to the cloud · {now:HH:mm:ss}.",
            CloudSettingsRefreshResult.Conflict => "Cloud settings changed on another computer; they were merged here and will be sent again.",
            _ => "Workspace saved locally; the cloud is unavailable.",
        }, now);
        SynchronizationStateChanged?.Invoke(SynchronizationState);
        return result;
    }

    /// <summary>
    /// This hashes the raw JSON text, so any change in the serialized text counts as a change.
    /// </summary>
    private static string Hash(JsonElement document) =>
        Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(document.GetRawText())));

    private sealed record Cache(string ETag, long Revision, bool Pending, string? Hash = null);
}
