/*
 * Keeps a local market journal and queued recovery bundles uploaded to a cloud service, and
 * restores bar history for an instrument from the journal, the loaded session and the cloud.
 * StartAsync loads or creates a persisted state holding the installation id, a cursor per journal
 * day, the first day synchronized automatically, uploaded coverage, legacy indexes and
 * user-requested days. Each pass of SynchronizeOnceAsync runs under a single-entry semaphore: it
 * drains pending recovery files first, then uploads journal days page by page, saving the state
 * after every confirmed upload so a restart resumes from the last cursor. An optional background
 * pump repeats these passes. The shutdown methods cancel the pump, wait for it, then run one final
 * pass under an eight-second limit, and disposal may then purge confirmed old days.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Commercial;

/// <summary>
/// intervalSeconds is clamped to 10..300 by the pump; retentionDays defaults to one day and is
/// never taken below one.
/// </summary>
public sealed class MarketCloudSync(MarketCloudClient client, IInstallationCredentialStore credentials, IMarketCloudJournal journal, string directory, Func<IReadOnlyList<ReplayEvent>, CancellationToken, Task> restore, Func<int> intervalSeconds, Func<bool> keepArchives, Func<int>? retentionDays = null) : ISessionMarketCloud, IAsyncDisposable
{
    /// <summary>
    /// Cancels the background pump; the flush, shutdown and dispose paths cancel it and wait for
    /// the pump task before their final pass.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Serializes synchronization passes and requested-day changes, so cursors and the state file
    /// are not changed by two callers at once.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Guards _localCoverage, which the pump, restores and queued recoveries all update.
    /// </summary>
    private readonly object _coverageGate = new();
    private readonly List<MarketCoverage> _localCoverage = [];
    /// <summary>
    /// Null until StartAsync succeeds; several methods use null to mean synchronization never
    /// started.
    /// </summary>
    private State? _state;
    private Task? _pump;
    /// <summary>
    /// Set when a pass ran out of its upload budget; the pump then waits two seconds instead of the
    /// configured interval, and a closing flush reports Deferred.
    /// </summary>
    private bool _backlog;
    /// <summary>
    /// Day file name the user asked to send first; cleared once that day has nothing left to
    /// upload.
    /// </summary>
    private string? _priorityFile;
    private string StatePath => Path.Combine(directory, "market-sync.json");
    /// <summary>
    /// Recovery bundles wait here as JSON files whose names start with zero-padded UTC ticks, so
    /// ordinal name order is queue order.
    /// </summary>
    private string Pending => Path.Combine(directory, "market-pending");
    public event Action<string>? StatusChanged;
    public event Action<MarketSyncActivity>? ActivityChanged;
    public MarketSyncActivity Activity { get; private set; } = new(MarketSyncPhase.Idle, null, null);
    /// <summary>
    /// Bars the session already holds in memory; restoring skips cloud bars identical to them.
    /// </summary>
    public Func<ResolvedInstrument, DateTimeOffset, DateTimeOffset, IReadOnlyList<ReplayEvent>?>? ReadLoadedSessionBars { get; init; }

    /// <summary>
    /// Sorts one contract's entries by start and folds each into the last kept entry when both
    /// share a stream and the ranges touch or overlap; e.g. BARS 09:00–09:30 and 09:30–10:00 become
    /// 09:00–10:00, Empty only if both were empty.
    /// </summary>
    public IReadOnlyList<MarketCoverage> LocalCoverage(int conId)
    {
        lock (_coverageGate)
        {
            var req = new List<MarketCoverage>();
            foreach (var item in _localCoverage.Where(c => c.ConId == conId).OrderBy(c => c.From))
                if (req.Count > 0 && req[^1].To >= item.From && req[^1].Stream == item.Stream) req[^1] = req[^1] with { To = Max(req[^1].To, item.To), Empty = req[^1].Empty && item.Empty };
                else req.Add(item);
            // The merged list replaces the stored entries, so repeated calls keep the list from
            // growing.
            _localCoverage.RemoveAll(c => c.ConId == conId);
            _localCoverage.AddRange(req);
            return req;
        }
        static DateTimeOffset Max(DateTimeOffset a, DateTimeOffset b) => a > b ? a : b;
    }
    public async Task StartAsync(CancellationToken token = default, bool background = true)
    {
        // A second call is ignored once state is loaded.
        if (_state is not null) return;
        Directory.CreateDirectory(directory);
        Directory.CreateDirectory(Pending);
        var credential = await credentials.LoadAsync(token) ?? throw new InvalidOperationException("Market sync requires activation.");
        // A new state sets FirstDate to yesterday (UTC), so older days go up only when requested,
        // and records already-indexed journal files as legacy so disposal never purges their
        // indexes.
        var state = File.Exists(StatePath) ? JsonSerializer.Deserialize<State>(await File.ReadAllTextAsync(StatePath, token), MarketCloudClient.Json) : new(credential.InstallationId, [], DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-1), [], journal.IndexedFiles().Select(Path.GetFileName).OfType<string>().ToList());
        // A missing or unreadable state body is reported the same way as a state from another
        // installation.
        if (state is null || state.InstallationId != credential.InstallationId) throw new InvalidDataException("The market cache belongs to a different installation; its data will not be uploaded.");
        _state = state;
        lock (_coverageGate) _localCoverage.AddRange(state.Coverage);
        // Bundles still queued from an earlier run count as local coverage before they are
        // uploaded.
        foreach (var file in Directory.GetFiles(Pending, "*.json").Order(StringComparer.Ordinal))
        {
            var bundle = await ReadBundle(file, token);
            lock (_coverageGate) _localCoverage.Add(bundle.Coverage);
        }
        // Saving at once fixes FirstDate and the legacy list for later runs.
        await SaveState(token);
        // With background false the caller must drive SynchronizeOnceAsync itself.
        if (background) _pump = Task.Run(RunAsync);
    }
    public async Task SynchronizeOnceAsync(CancellationToken token = default)
    {
        await _gate.WaitAsync(token);
        try
        {
            var state = _state ?? throw new InvalidOperationException("Initialize market synchronization first.");
            var current = await credentials.LoadAsync(token) ?? throw new InvalidOperationException("Market activation is unavailable.");
            // Credentials are re-read each pass; a changed installation stops uploading rather
            // than mixing data.
            if (current.InstallationId != state.InstallationId) throw new InvalidDataException("The market installation changed; upload stopped.");
            _backlog = false;
            // One budget of 40 uploads per pass covers bundles and journal pages together.
            var budget = 40;
            foreach (var file in Directory.GetFiles(Pending, "*.json").Order(StringComparer.Ordinal))
            {
                var bundle = await ReadBundle(file, token);
                // Events are numbered from 1; 450 events go up as parts recovery:0, recovery:1 and
                // recovery:2 of 200, 200 and 50 rows.
                var events = bundle.Events.Select((e, i) => ToCloud(bundle.Instrument, e, i + 1)).ToArray();
                foreach (var (rows, index) in events.Chunk(200).Select((rows, index) => (rows, index))) await client.UploadAsync(bundle.SourceId, "recovery:" + index, rows, [], token);
                await client.UploadAsync(bundle.SourceId, "coverage", [], [bundle.Coverage], token);
                state.Coverage.Add(bundle.Coverage with { SourceId = bundle.SourceId.ToString() });
                await SaveState(token);
                // The file is deleted only after the state is saved, so a failure earlier leaves
                // the bundle to be sent again with the same source id and part names.
                File.Delete(file);
                // Breaking here leaves the budget at zero, so the journal loop below uploads
                // nothing this pass.
                if (--budget == 0) { _backlog = true; break; }
            }
            // A day the user asked to send goes first, and is sent even when it predates FirstDate.
            foreach (var file in journal.Files().OrderBy(f => Path.GetFileName(f) != _priorityFile))
            {
                var name = Path.GetFileName(file);
                // Names that are not yyyy-MM-dd dates are skipped, as are days before FirstDate
                // unless they were requested.
                if (!DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", out var date) || date < state.FirstDate && !state.Requested.Contains(name)) continue;
                Report(MarketSyncPhase.Preparing, name);
                while (budget > 0)
                {
                    // A day without a cursor is read from sequence 0.
                    if (!state.Cursors.TryGetValue(name, out var cursor)) { cursor = null; }
                    var page = await journal.ReadPageAsync(file, cursor?.Sequence ?? 0, token);
                    // The thrown error stops the pass before the cursor is overwritten; the pump
                    // then reports Blocked.
                    if (cursor is not null && cursor.SourceId != page.SourceId) throw new InvalidDataException("The market recording changed identity; upload stopped to preserve its cursor.");
                    // No events beyond the cursor means the day is fully confirmed, which also
                    // ends a priority request.
                    if (page.LastSequence == (cursor?.Sequence ?? 0)) { if (name == _priorityFile) _priorityFile = null; break; }
                    Report(MarketSyncPhase.Uploading, name);
                    // An empty page still advances the cursor below without an upload; the part
                    // name spans the first and last sequence of the page.
                    if (page.Events.Count > 0) await client.UploadAsync(page.SourceId, $"journal:{page.Events[0].Sequence}:{page.LastSequence}", page.Events, [], token);
                    // The cursor moves only after the upload returns, so a crash resends the page
                    // instead of skipping it.
                    state.Cursors[name] = new(page.SourceId, page.LastSequence);
                    await SaveState(token);
                    Publish($"Market sync: {page.Events.Count:N0} events confirmed · last sync {DateTimeOffset.Now:HH:mm:ss}.");
                    // Returning skips the Idle report, leaving the phase at Uploading until the
                    // pump's short retry.
                    if (--budget == 0) { _backlog = true; return; }
                }
            }
            Report(MarketSyncPhase.Idle, null);
        }
        finally { _gate.Release(); }
    }

    public async Task QueueRecoveryAsync(ResolvedInstrument instrument, IReadOnlyList<ReplayEvent> events, MarketCoverage coverage, CancellationToken token)
    {
        if (_state is null) throw new InvalidOperationException("Market cloud was not initialized.");
        var bundle = new RecoveryBundle(Guid.NewGuid(), instrument, events.ToArray(), coverage);
        // The bundle is written before its coverage is recorded, so the coverage is never listed
        // without a file to back it.
        await AtomicWrite(Path.Combine(Pending, $"{DateTime.UtcNow.Ticks:D19}-{bundle.SourceId:N}.json"), bundle, token);
        lock (_coverageGate) _localCoverage.Add(coverage);
    }

    public async Task<IReadOnlyList<MarketCoverage>> RestoreAsync(ResolvedInstrument instrument, DateTimeOffset from, DateTimeOffset to, CancellationToken token)
    {
        var local = await journal.ReadBarsAsync(instrument.ConId, from, to, token);
        // Bars already held locally, keyed by timestamp; DistinctBy keeps the journal bar over the
        // session bar for the same time.
        var localBars = local.Concat(ReadLoadedSessionBars?.Invoke(instrument, from, to) ?? []).Where(e => e.Bar is not null).DistinctBy(e => e.Bar!.TimestampUtc).ToDictionary(e => e.Bar!.TimestampUtc, e => e.Bar!);
        // All journal events are replayed in batches of 500, tagged as coming from the local
        // cache.
        foreach (var batch in local.Chunk(500)) await restore([.. batch.Select(e => Rebind(e, instrument.StableKey) with { SourceRecordingId = "LOCAL_CACHE" })], token);
        // Each local bar adds a five-second BARS coverage entry starting at its timestamp.
        lock (_coverageGate) foreach (var bar in local.Where(e => e.Bar is not null)) _localCoverage.Add(new(instrument.ConId, "BARS", bar.Bar!.TimestampUtc, bar.Bar.TimestampUtc.AddSeconds(5), false, null, null));
        // Bounds are sent as escaped UTC round-trip strings.
        var query = $"/api/v1/market-stream?stream=BARS&conId={instrument.ConId}&from={Uri.EscapeDataString(from.ToUniversalTime().ToString("O"))}&to={Uri.EscapeDataString(to.ToUniversalTime().ToString("O"))}";
        // A first request asks only for the cloud coverage, which also names collector jobs for
        // the loop below and becomes the return value.
        var first = await client.SendAsync(query + "&coverage=1", token: token);
        var coverage = first.GetProperty("coverage").Deserialize<MarketCoverage[]>(MarketCloudClient.Json) ?? [];
        // Pages through the stream until the response's nextOffset is null.
        for (int? offset = 0; offset is not null;)
        {
            var response = await client.SendAsync($"{query}&offset={offset}", null, token);
            // Non-bar events always pass; a cloud bar is dropped only when a local bar at the same
            // timestamp matches it in every price, volume, trade count and WAP.
            var restored = response.GetProperty("events").EnumerateArray().Select(row => Rebind(JsonSerializer.Deserialize<ReplayEvent>(row.GetProperty("payload").GetString()!)
            ?? throw new InvalidDataException("Invalid restored market event."), instrument.StableKey)).Where(e => e.Bar is null || !localBars.TryGetValue(e.Bar.TimestampUtc, out var b) || b.Close != e.Bar.Close || b.Open != e.Bar.Open || b.High != e.Bar.High || b.Low != e.Bar.Low || b.Volume != e.Bar.Volume || b.TradeCount != e.Bar.TradeCount || b.Wap != e.Bar.Wap).ToArray();
            await restore(restored, token);
            offset = response.GetProperty("nextOffset").ValueKind is JsonValueKind.Null ? null : response.GetProperty("nextOffset").GetInt32();
        }
        // Each distinct collector job named in the coverage is paged separately and converted by
        // CollectorBar.
        foreach (var source in coverage.Where(c => c.Origin == "COLLECTOR" && c.SourceId is not null).Select(c => c.SourceId!).Distinct())
            for (int? offset = 0; offset is not null;)
            {
                var response = await client.SendAsync($"{query}&collectorJobId={source}&offset={offset}", token: token);
                var restored = response.GetProperty("events").EnumerateArray().Select(row => CollectorBar(row, instrument)).ToArray();
                await restore(restored, token);
                offset = response.GetProperty("nextOffset").ValueKind is JsonValueKind.Null ? null : response.GetProperty("nextOffset").GetInt32();
            }
        return coverage;
    }
    /// <summary>
    /// Collector rows carry numbers as invariant strings: timestamp as Unix seconds, volume as a
    /// decimal truncated to a long; only tradeCount is a JSON number.
    /// </summary>
    internal static ReplayEvent CollectorBar(JsonElement row, ResolvedInstrument instrument) => new()
    {
        Kind = ReplayEventKind.HistoricalBar, InstrumentKey = instrument.StableKey, IsContext = true, AvailableAtUtc = DateTimeOffset.UtcNow,
        Bar = new()
        {
            InstrumentKey = instrument.StableKey, TimestampUtc = DateTimeOffset.FromUnixTimeSeconds(long.Parse(row.GetProperty("timestamp").GetString()!, CultureInfo.InvariantCulture)),
            Open = Decimal(row, "open"), High = Decimal(row, "high"), Low = Decimal(row, "low"), Close = Decimal(row, "close"), Wap = Decimal(row, "wap"), Volume = decimal.ToInt64(Decimal(row, "volume")), TradeCount = row.GetProperty("tradeCount").GetInt32(),
        },
    };

    /// <summary>
    /// Throws when the property is absent or not a string.
    /// </summary>
    private static decimal Decimal(JsonElement row, string name) => decimal.Parse(row.GetProperty(name).GetString()!, CultureInfo.InvariantCulture);

    public static MarketCloudEvent ToCloud(ResolvedInstrument instrument, ReplayEvent item, long sequence)
    {
        var id = sequence.ToString(CultureInfo.InvariantCulture);
        // The stream follows the first payload present: quote, then trade, then bar; an event with
        // none of them throws.
        var stream = item.Quote is not null ? "QUOTE" : item.Trade is not null ? "TRADES" : "BARS";
        var whole = item.Quote?.TimestampUtc ?? item.Trade?.TimestampUtc ?? item.Bar!.TimestampUtc;
        return new(id, instrument.ConId, stream, whole.ToUniversalTime(), "IB_HISTORICAL", JsonSerializer.Serialize(item));
    }
    /// <summary>
    /// Points the event and each present payload at the given instrument key, marks it as context
    /// and clears Ingress.
    /// </summary>
    internal static ReplayEvent Rebind(ReplayEvent item, string key) => item with
    {
        InstrumentKey = key,
        IsContext = true,
        Ingress = null,
        Quote = item.Quote is null ? null : item.Quote with { InstrumentKey = key },
        Bar = item.Bar is null ? null : item.Bar with { InstrumentKey = key },
        Trade = item.Trade is null ? null : item.Trade with { InstrumentKey = key },
    };
    private async Task RunAsync()
    {
        try { while (!_stop.IsCancellationRequested)
        {
            var success = false;
            // A cancellation caused by stopping ends the loop; any other failure is published,
            // marks the phase Blocked, and the loop waits and retries.
            try { await SynchronizeOnceAsync(_stop.Token); success = true; }
            catch (OperationCanceledException) when (_stop.IsCancellationRequested) { return; }
            catch (Exception ex) { Publish("Market sync pending: " + ex.Message); Report(MarketSyncPhase.Blocked, null); }
            // A successful pass with backlog retries after 2 seconds; otherwise the interval is
            // clamped, so 5 becomes 10 and 600 becomes 300.
            await Task.Delay(TimeSpan.FromSeconds(success && _backlog ? 2 : Math.Clamp(intervalSeconds(), 10, 300)), _stop.Token);
        } } catch (OperationCanceledException) when (_stop.IsCancellationRequested) { }
    }
    /// <summary>
    /// Each subscriber runs separately and its exceptions are swallowed, so one failing handler
    /// neither skips the others nor fails the pass.
    /// </summary>
    private void Publish(string value) { foreach (var subscriber in StatusChanged?.GetInvocationList() ?? []) try { ((Action<string>)subscriber)(value); } catch { } }
    private void Report(MarketSyncPhase phase, string? file)
    {
        // Every report carries the current priority day alongside the phase and file.
        Activity = new(phase, file, _priorityFile);
        foreach (var subscriber in ActivityChanged?.GetInvocationList() ?? []) try { ((Action<MarketSyncActivity>)subscriber)(Activity); } catch { }
    }

    /// <summary>
    /// Enrols one local market day for upload (also one older than automatic sync covers) and
    /// makes it the first day of the next pass.
    /// </summary>
    public async Task RequestStorageUploadAsync(string fileName, CancellationToken token)
    {
        var name = Path.GetFileName(fileName);
        // The check runs before taking the gate, so a missing day fails at once even while a pass
        // is running.
        if (!journal.Files().Any(file => Path.GetFileName(file) == name)) throw new FileNotFoundException("The market day is no longer stored on this computer.", name);
        await _gate.WaitAsync(token);
        try
        {
            var state = _state ?? throw new InvalidOperationException("Market cloud was not initialized.");
            // A day is enrolled once; the state is saved only when the list changes.
            if (!state.Requested.Contains(name)) { state.Requested.Add(name); await SaveState(token); }
            _priorityFile = name;
        }
        finally { _gate.Release(); }
        // Re-reports the current phase so subscribers see the new priority day.
        Report(Activity.Phase, Activity.File);
    }

    /// <summary>
    /// Stops the pump and makes one last pass: Confirmed when nothing is left to send, Deferred
    /// when data stays queued (it goes on the next start), NoBatch when sync never started.
    /// </summary>
    public async Task<MarketClosingUpload> FlushClosingAsync(string reason, CancellationToken token)
    {
        // Nothing was ever started, so there is no batch to flush.
        if (_state is null) return MarketClosingUpload.NoBatch;
        if (!_stop.IsCancellationRequested) await _stop.CancelAsync();
        // Waiting for the pump ensures its running pass is finished before the final one.
        if (_pump is not null) await _pump;
        try
        {
            await SynchronizeOnceAsync(token);
            // Confirmed requires no leftover budget, no queued bundle, and every automatic day at
            // its last sequence.
            if (!_backlog && !Directory.EnumerateFiles(Pending, "*.json").Any() && await AllEnrolledFilesConfirmed(token))
            {
                Publish($"{reason}: confirmed.");
                return MarketClosingUpload.Confirmed;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || token.IsCancellationRequested)
        {
            // Errors, and cancellations of this token, become Deferred; a cancellation from
            // another source still propagates.
            Publish($"{reason} deferred: {ex.Message} Local data is retained.");
        }
        return MarketClosingUpload.Deferred;
    }

    /// <summary>
    /// Without a finished local save nothing is published and null is returned.
    /// </summary>
    public async Task<MarketClosingUpload?> StopForShutdownAsync(bool localSaved)
    {
        // Without a local save the pump is only stopped; no final pass runs.
        if (!localSaved)
        {
            if (!_stop.IsCancellationRequested) await _stop.CancelAsync();
            if (_pump is not null) await _pump;
            return null;
        }
        using var final = new CancellationTokenSource(TimeSpan.FromSeconds(8));
        return await FlushClosingAsync("Final captured-data cloud publication", final.Token);
    }
    /// <summary>
    /// Callers use this only after _state has been set.
    /// </summary>
    private Task SaveState(CancellationToken token) => AtomicWrite(StatePath, _state!, token);
    private static async Task<RecoveryBundle> ReadBundle(string file, CancellationToken token) => JsonSerializer.Deserialize<RecoveryBundle>(await File.ReadAllTextAsync(file, token), MarketCloudClient.Json) ?? throw new InvalidDataException("Invalid pending recovery.");
    private static async Task AtomicWrite<T>(string file, T data, CancellationToken token)
    {
        // Writing to a unique temporary file beside the target and moving it over the target means
        // readers see either the old file or the complete new one.
        var temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try { await File.WriteAllTextAsync(temporary, JsonSerializer.Serialize(data, MarketCloudClient.Json), token); File.Move(temporary, file, true); }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
    public async ValueTask DisposeAsync()
    {
        if (!_stop.IsCancellationRequested) await _stop.CancelAsync();
        if (_pump is not null) await _pump;
        if (_state is not null) {
            using var final = new CancellationTokenSource(TimeSpan.FromSeconds(8));
            // Purging happens only when archives are not kept, no bundle is queued and every
            // automatic day is confirmed.
            try { await SynchronizeOnceAsync(final.Token); if (!keepArchives() && !Directory.EnumerateFiles(Pending, "*.json").Any() && await AllEnrolledFilesConfirmed(final.Token)) {
                // A day older than today minus the retention days (at least one) with a cursor is
                // purged up to that cursor; the cursor is dropped only when the journal reports
                // the purge done.
                foreach (var file in journal.Files())
                    if (DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", out var date) && date < DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-Math.Max(1, retentionDays?.Invoke() ?? 1)) && _state.Cursors.TryGetValue(Path.GetFileName(file), out var cursor) && await journal.PurgeConfirmedAsync(file, cursor.SourceId, cursor.Sequence, final.Token)) { _state.Cursors.Remove(Path.GetFileName(file)); await SaveState(final.Token); }
                // Indexes are purged only for non-legacy days from FirstDate up to before
                // yesterday.
                foreach (var file in journal.IndexedFiles())
                    if (!_state.LegacyIndexes.Contains(Path.GetFileName(file)) && DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", out var date) && date >= _state.FirstDate && date < DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-1)) await journal.PurgeIndexAsync(file, final.Token);
            } } catch (Exception ex) { Publish("Market sync pending: " + ex.Message + " Local data is retained."); }
        }
        // Disposed last, after the pump and final pass no longer use its token.
        _stop.Dispose();
    }
    private async Task<bool> AllEnrolledFilesConfirmed(CancellationToken token)
    {
        // A day from FirstDate on is unconfirmed when it has no cursor, its recording identity
        // changed, or events exist past the cursor; requested days before FirstDate are not
        // checked.
        foreach (var file in journal.Files())
            if (DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", out var date) && date >= _state!.FirstDate && (!_state.Cursors.TryGetValue(Path.GetFileName(file), out var cursor) || (await journal.ReadPageAsync(file, cursor.Sequence, token)) is var page && (page.SourceId != cursor.SourceId || page.LastSequence != cursor.Sequence))) return false;
        return true;
    }
    /// <summary>
    /// Identity of a day's recording and the last sequence the cloud confirmed for it.
    /// </summary>
    private sealed record Cursor(Guid SourceId, long Sequence);
    /// <summary>
    /// The persisted sync state; Requested may be absent in a stored file and then starts empty.
    /// </summary>
    private sealed record State(Guid InstallationId, Dictionary<string, Cursor> Cursors, DateOnly FirstDate, List<MarketCoverage> Coverage, List<string> LegacyIndexes, List<string>? Requested = null)
    {
        public List<string> Requested { get; init; } = Requested ?? [];
    }
    /// <summary>
    /// One queued recovery: its source id names the uploads, and its coverage is sent after the
    /// events.
    /// </summary>
    private sealed record RecoveryBundle(Guid SourceId, ResolvedInstrument Instrument, ReplayEvent[] Events, MarketCoverage Coverage);
}

/// <summary>
/// Blocked is reported after a pump pass fails; the next successful pass sets the phase again.
/// </summary>
public enum MarketSyncPhase { Idle, Preparing, Uploading, Blocked }

/// <summary>What the market sync is doing now: the day it works on and the day asked first.</summary>
public sealed record MarketSyncActivity(MarketSyncPhase Phase, string? File, string? PriorityFile);

/// <summary>The outcome of the closing upload; the default means no batch was published.</summary>
public enum MarketClosingUpload { NoBatch, Confirmed, Deferred }
