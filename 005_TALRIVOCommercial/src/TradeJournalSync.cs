using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>
/// Uploads the trading journal to the cloud in sequence order, keeping the last confirmed
/// sequence in trade-sync.json, so a restart resumes where the server left off.
/// </summary>
public sealed class TradeJournalSync(HttpClient http, Uri origin, IInstallationCredentialStore credentials, ITradingStore store, string statePath) : IAsyncDisposable
{
    private readonly MarketCloudClient _client = new(http, origin, credentials);
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly CancellationTokenSource _stop = new();
    private Task? _pump;
    public event Action<string>? StatusChanged;

    /// <summary>
    /// The ??= makes repeated calls reuse the running pump instead of starting a second loop.
    /// </summary>
    public void Start(TimeSpan? interval = null) => _pump ??= Task.Run(async () =>
    {
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                try { await SynchronizeOnceAsync(_stop.Token); }
                catch (OperationCanceledException) when (_stop.IsCancellationRequested) { return; }
                catch (Exception error) { StatusChanged?.Invoke("Trade sync pending: " + error.Message); }
                await Task.Delay(interval ?? TimeSpan.FromSeconds(60), _stop.Token);
            }
        }
        catch (OperationCanceledException) when (_stop.IsCancellationRequested) { }
    });

    /// <summary>Sends every entry after the confirmed sequence, 200 per batch.</summary>
    public async Task SynchronizeOnceAsync(CancellationToken token = default)
    {
        // The gate serialises the pump and the final pass in StopAsync, so two passes never upload
        // the same entries at once.
        await _gate.WaitAsync(token);
        try
        {
            var identity = await credentials.LoadAsync(token) ?? throw new InvalidOperationException("Activate DorneRa before synchronizing trades.");
            var cursor = File.Exists(statePath)
                ? JsonSerializer.Deserialize<Cursor>(await File.ReadAllTextAsync(statePath, token), MarketCloudClient.Json)
                : null;
            // A journal confirmed for another installation starts over rather than skipping entries.
            var confirmed = cursor is not null && cursor.InstallationId == identity.InstallationId ? cursor.Sequence : 0;
            var batch = new List<TradingJournalEntry>();
            var sent = 0;
            await foreach (var entry in store.ReadAfterAsync(confirmed, token))
            {
                batch.Add(entry);
                // The cursor advances after every confirmed batch. For example, 450 pending
                // entries go as 200, 200 and 50, and a failure in the third batch keeps 400
                // confirmed.
                if (batch.Count == 200) { confirmed = await UploadAsync(identity.InstallationId, batch, token); sent += batch.Count; batch.Clear(); }
            }
            if (batch.Count > 0) { confirmed = await UploadAsync(identity.InstallationId, batch, token); sent += batch.Count; }
            StatusChanged?.Invoke(sent == 0
                ? $"Trade sync: up to date · {DateTimeOffset.Now:HH:mm:ss}."
                : $"Trade sync: {sent:N0} journal entries confirmed · {DateTimeOffset.Now:HH:mm:ss}.");
        }
        finally { _gate.Release(); }
    }

    private async Task<long> UploadAsync(Guid installationId, IReadOnlyList<TradingJournalEntry> entries, CancellationToken token)
    {
        // Entries arrive in sequence order, so the last entry carries the highest sequence of the
        // batch.
        var last = entries[^1].Sequence;
        var result = await _client.SendAsync("/api/v1/trade-journal", new
        {
            schemaVersion = 1,
            installationId,
            entries = entries.Select(entry => new { entry.Sequence, payload = JsonSerializer.Serialize(entry.Event) }),
        }, token);
        // The server must echo exactly the batch's last sequence. Anything else throws before the
        // cursor is written, so the batch is sent again on the next pass.
        if (!result.TryGetProperty("lastSequence", out var confirmed) || confirmed.GetInt64() != last)
            throw new InvalidDataException("The backend did not confirm the complete trade batch.");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(statePath))!);
        // Writing to a temporary file and then moving it means trade-sync.json is never left
        // half-written.
        var temporary = statePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(new Cursor(installationId, last), MarketCloudClient.Json), token);
            File.Move(temporary, statePath, true);
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
        return last;
    }

    /// <summary>Stops the pump; with synchronize set, one last pass runs (bounded to 8 seconds).</summary>
    public async Task StopAsync(bool synchronize)
    {
        // The pump is cancelled and awaited first so the final pass cannot overlap a loop pass.
        if (!_stop.IsCancellationRequested) await _stop.CancelAsync();
        if (_pump is not null) await _pump;
        if (!synchronize) return;
        using var final = new CancellationTokenSource(TimeSpan.FromSeconds(8));
        try { await SynchronizeOnceAsync(final.Token); }
        catch (Exception error) { StatusChanged?.Invoke("Trade sync pending: " + error.Message + " Local data is retained."); }
    }

    /// <summary>
    /// Disposal stops without a final pass.
    /// </summary>
    public async ValueTask DisposeAsync() { await StopAsync(false); _stop.Dispose(); }

    private sealed record Cursor(Guid InstallationId, long Sequence);
}
