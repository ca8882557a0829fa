/*
 * Runs one historical collection job as a resumable state machine whose whole position lives in a
 * checkpoint file. It plans the contracts and their session windows, defers the job while
 * schedules or sessions are not final, and registers the plan with the backend once. It then walks
 * each contract's streams in StreamOrder, paging rows from the broker and uploading them in
 * chunks. Save is called after every step that changes the position, so a restarted run picks up
 * at the same contract, stream, window, cursor and offset. Finally it reports a job-level result
 * and deletes the checkpoint.
 */
using System.IO;
using System.Diagnostics;

namespace TALRIVO.Collector;

public sealed class CollectionExecutor(ICollectionBackend backend, IHistoricalCollectionBroker broker, string checkpointPath, Action<string>? progress = null, TimeProvider? time = null, Action<CollectionProgress>? visualProgress = null, Func<CancellationToken, Task>? pageBoundary = null)
{
    private readonly ICollectionBackend backend = backend;
    private readonly IHistoricalCollectionBroker broker = broker;
    private readonly string checkpointPath = checkpointPath;
    private readonly Action<string>? progress = progress;
    private readonly TimeProvider? time = time;
    private readonly Action<CollectionProgress>? visualProgress = visualProgress;
    private readonly Func<CancellationToken, Task>? pageBoundary = pageBoundary;
    /// <summary>
    /// Stopwatch timestamp of the last backend progress report; zero means none has been sent, so
    /// the first save after the plan is accepted reports at once.
    /// </summary>
    private long _lastProgress;
    /// <summary>
    /// Always writes the checkpoint, but backend progress is throttled to one call per 10 seconds
    /// and only once PlanAccepted is true. pageBoundary fires only when no page is pending, so it
    /// sees positions between pages rather than halfway through an upload.
    /// </summary>
    private async Task Save(CollectionCheckpoint state, CancellationToken ct)
    {
        await CollectorFiles.WriteAtomicAsync(checkpointPath, state, ct);
        if (state.PlanAccepted)
        {
            if (_lastProgress == 0 || Stopwatch.GetElapsedTime(_lastProgress) >= TimeSpan.FromSeconds(10))
            {
                await backend.ReportProgressAsync(state.Job, CollectionProgressProjection.From(state, CollectionStage.Downloading, "Confirmed progress is saved."), ct);
                _lastProgress = Stopwatch.GetTimestamp();
            }
        }
        if (state.PlanAccepted && state.Pending is null && pageBoundary is not null)
            await pageBoundary(ct);
    }
    private void Publish(CollectionCheckpoint state, CollectionStage stage, string message) =>
        visualProgress?.Invoke(CollectionProgressProjection.From(state, stage, message));

    public async Task ExecuteAsync(CollectionJob job, CancellationToken ct)
    {
        var state = await CollectorFiles.ReadAsync<CollectionCheckpoint>(checkpointPath, ct);
        // A checkpoint left by a different job is moved aside to ".previous", overwriting any
        // older copy, and a fresh state starts with streams ordered bars, bid/ask, trades. A null
        // state also takes this branch because the null-propagated Id never equals job.Id.
        if (state?.Job.Id != job.Id)
        {
            if (state is not null) File.Move(checkpointPath, checkpointPath + ".previous", true);
            state = new CollectionCheckpoint { Job = job, StreamOrder = ["BARS", "BID_ASK", "TRADES"] };
        }
        state.Job = job;
        Publish(state, CollectionStage.Preparing, "Preparing contracts and IB session schedules…");
        // Contracts is set only once per checkpoint, so a resumed run keeps the plan it saved
        // instead of resolving again.
        if (state.Contracts is null)
        {
            if (job.Plan is not null)
                state.Contracts = job.Plan;
            else
            {
            var resolved = await broker.ResolveAsync(job.Definition, job.SessionDate, ct);
            var planned = new List<CollectionContract>();
            foreach (var candidate in resolved)
            {
                progress?.Invoke($"IB sessions: {candidate.LocalSymbol}");
                visualProgress?.Invoke(new CollectionProgress { Stage = CollectionStage.Preparing, JobId = job.Id, Group = job.Label, SessionDate = job.SessionDate, Symbol = candidate.LocalSymbol, Message = $"Checking the session schedule for {candidate.LocalSymbol}…" });
                // A candidate matching a job reference by ConId and Exchange is reused as given,
                // without a schedule lookup.
                var same = job.References.FirstOrDefault(r => r.ConId == candidate.ConId && r.Exchange == candidate.Exchange);
                if (same is not null) { planned.Add(same); continue; }
                try
                {
                    var schedule = await broker.ScheduleAsync(candidate, job.SessionDate, job.Definition.UseRegularTradingHours, ct);
                    // Candidates with no session windows for the date are dropped from the plan.
                    if (schedule.Windows.Length != 0) planned.Add(candidate with { Windows = schedule.Windows, TimeZoneId = schedule.TimeZoneId });
                }
                catch (HistoricalSchedulePendingException)
                {
                    await backend.DeferAsync(job, (time ?? TimeProvider.System).GetUtcNow().AddMinutes(30), "Waiting for IB to publish today's session schedule.", ct);
                    // The checkpoint is removed on deferral, so the next attempt rebuilds the plan
                    // from scratch.
                    if (File.Exists(checkpointPath)) File.Delete(checkpointPath);
                    Publish(state, CollectionStage.Waiting, "Waiting for today's IB session schedule.");
                    return;
                }
            }
            state.Contracts = planned.ToArray();
            var clockNow = (time ?? TimeProvider.System).GetUtcNow();
            // If a resolved contract was left out of the plan and the session date is today in
            // that contract's exchange zone, the missing schedule may still appear later, so the
            // job is deferred. The zone falls back to the definition's zone when the contract has
            // none. The check matches on ConId only.
            if (resolved.Any(c => !planned.Any(p => p.ConId == c.ConId) && job.SessionDate == TimeZoneInfo.ConvertTime(clockNow, HistoricalIbClient.ExchangeZone(string.IsNullOrEmpty(c.TimeZoneId) ? job.Definition.TimeZoneId : c.TimeZoneId)).ToString("yyyy-MM-dd")))
            {
                await backend.DeferAsync(job, clockNow.AddMinutes(30), "Waiting for IB to publish today's session schedule.", ct);
                if (File.Exists(checkpointPath)) File.Delete(checkpointPath);
                Publish(state, CollectionStage.Waiting, "Waiting for today's IB session schedule.");
                return;
            }
            }
            await Save(state, ct);
        }
        var now = (time ?? TimeProvider.System).GetUtcNow();
        // Collection waits until 15 minutes after the latest window end. For example, windows
        // ending at 20:00 and 21:00 give 21:15. With no windows at all, end equals now, the job
        // does not wait, and it goes on to an empty plan that finishes as SKIPPED.
        var end = (state.Contracts.SelectMany(c => c.Windows).Select(w => w.End.AddMinutes(15))).DefaultIfEmpty(now).Max();
        if (end > now) { await backend.DeferAsync(state.Job, end, "The IB session has not ended yet (15-minute margin).", ct); visualProgress?.Invoke(CollectionProgressProjection.From(state, CollectionStage.Waiting, "Waiting for the session to close, plus the 15-minute margin.") with { WaitUntil = end }); if (File.Exists(checkpointPath)) File.Delete(checkpointPath); return; }
        // The plan is sent to the backend only once; the flag is saved so a resumed run skips
        // PlanAsync.
        if (!state.PlanAccepted)
        {
            await backend.PlanAsync(state.Job, state.Contracts, ct);
            state.PlanAccepted = true;
            await Save(state, ct);
        }
        Publish(state, CollectionStage.Downloading, "Session plan ready. Retrieving historical data…");
        while (state.ContractIndex < state.Contracts.Length)
        {
            var contract = state.Contracts[state.ContractIndex];
            // The report is carried in the checkpoint across restarts. It is seeded from an
            // earlier report for the same ConId and Exchange, so streams already marked AVAILABLE
            // are skipped below.
            state.Report ??= job.PreviousReports.FirstOrDefault(r => r.ConId == contract.ConId && r.Exchange == contract.Exchange) ?? new CapabilityReport { ConId = contract.ConId, Symbol = contract.LocalSymbol, Exchange = contract.Exchange };
            // A contract that has a SourceJobId is treated as fully available, and all three
            // phases are skipped.
            if (contract.SourceJobId is not null)
            {
                state.Report = state.Report with { BidAsk = "AVAILABLE", Trades = "AVAILABLE", Bars = "AVAILABLE" };
                state.Phase = 3;
            }
            while (state.Phase < 3)
            {
                // Phase indexes StreamOrder and runs 0 to 2. At 3 the contract is done.
                var stream = state.StreamOrder[state.Phase];
                if ((stream == "BID_ASK" ? state.Report.BidAsk : stream == "TRADES" ? state.Report.Trades : state.Report.Bars) == "AVAILABLE")
                {
                    state.Phase++;
                    await Save(state, ct);
                    Publish(state, CollectionStage.Downloading, "Reusing an already saved stream.");
                    continue;
                }
                progress?.Invoke($"{job.SessionDate} · {contract.LocalSymbol} · {stream}");
                try
                {
                    // Stored bar coverage is fetched once per contract and saved, so pages can
                    // skip ranges already held.
                    if (stream == "BARS" && state.SavedBars is null)
                    {
                        state.SavedBars = await backend.BarCoverageAsync(contract, ct);
                        await Save(state, ct);
                    }
                    while (state.WindowIndex < contract.Windows.Length)
                    {
                        var window = contract.Windows[state.WindowIndex];
                        // Bars page forward from the window start, while bid/ask and trades page
                        // backward from the window end. Cursor 0 marks a window that has not
                        // started.
                        if (state.Cursor == 0) state.Cursor = (stream == "BARS" ? window.Start : window.End).ToUnixTimeSeconds();
                        if (state.Pending is null)
                        {
                            var cursor = DateTimeOffset.FromUnixTimeSeconds(state.Cursor);
                            Publish(state, CollectionStage.Downloading, $"Retrieving {stream} from IB…");
                            CollectionRow[] rows;
                            if (stream == "BARS")
                            {
                                // When stored coverage spans the cursor, the cursor jumps to the
                                // coverage end, capped at the window end, without calling the
                                // broker. The window advances once the cursor reaches its end.
                                var stored = (state.SavedBars ?? []).Where(c => c.From <= cursor && c.To > cursor).OrderByDescending(c => c.To).FirstOrDefault();
                                if (stored is not null)
                                {
                                    state.ReusedBars |= !stored.Empty;
                                    state.Cursor = (stored.To < window.End ? stored.To : window.End).ToUnixTimeSeconds();
                                    if (state.Cursor >= window.End.ToUnixTimeSeconds()) { state.WindowIndex++; state.Cursor = 0; }
                                    await Save(state, ct);
                                    Publish(state, CollectionStage.Downloading, "Reusing confirmed 5-second bars from your market history.");
                                    continue;
                                }
                                // A bar page spans at most one hour and stops early where the next
                                // stored coverage begins. With cursor 10:00 and window end 10:40,
                                // pageEnd is 10:40; coverage starting at 10:20 cuts it to 10:20.
                                var pageEnd = cursor.AddHours(1) < window.End ? cursor.AddHours(1) : window.End;
                                var next = (state.SavedBars ?? []).Where(c => c.From > cursor && c.From < pageEnd).OrderBy(c => c.From).FirstOrDefault();
                                if (next is not null) pageEnd = next.From;
                                rows = await broker.BarsAsync(contract, cursor, pageEnd, job.Definition.UseRegularTradingHours, ct);
                                state.Pending = rows.Where(r => r.Timestamp >= state.Cursor && r.Timestamp < pageEnd.ToUnixTimeSeconds()).ToArray();
                                state.NextCursor = pageEnd.ToUnixTimeSeconds();
                                state.WindowFinished = pageEnd >= window.End;
                            }
                            else
                            {
                                // Tick pages are requested ending at the cursor. The kept rows lie
                                // in [window start, cursor), and the next cursor is the oldest
                                // timestamp returned. The window is treated as finished when fewer
                                // than 1000 rows come back or that timestamp reaches the window
                                // start.
                                rows = await broker.TicksAsync(contract, cursor, stream, job.Definition.UseRegularTradingHours, ct);
                                state.Pending = rows.Where(r => r.Timestamp >= window.Start.ToUnixTimeSeconds() && r.Timestamp < state.Cursor).ToArray();
                                state.NextCursor = rows.Length == 0 ? window.Start.ToUnixTimeSeconds() : rows.Min(r => r.Timestamp);
                                state.WindowFinished = rows.Length < 1000 || state.NextCursor <= window.Start.ToUnixTimeSeconds();
                                if (rows.Length != 0 && state.NextCursor >= state.Cursor)
                                    throw new InvalidDataException("IB historical pagination did not advance; collection remains incomplete.");
                            }
                            // The key is built from the cursor before it advances. After a
                            // restart, a pending page keeps its saved key, so every chunk is sent
                            // again under the same batch id.
                            state.PageKey = $"{stream}:{contract.ConId}:{state.WindowIndex}:{state.Cursor}";
                            state.Offset = 0;
                            await Save(state, ct);
                        }
                        while (state.Offset < state.Pending.Length)
                        {
                            // Uploads go in chunks of up to 2000 rows, for example 0, 2000 and
                            // 4000 for 4500 rows. Offset is saved after each chunk, so a restart
                            // resends at most the chunk that was in flight.
                            var chunk = state.Pending.Skip(state.Offset).Take(2000).ToArray();
                            Publish(state, CollectionStage.Uploading, $"Saving {chunk.Length:N0} rows to ClickHouse…");
                            await backend.UploadAsync(job, new CollectionBatch($"{state.PageKey}:{state.Offset}", contract.ConId, stream, chunk), ct);
                            state.Offset += chunk.Length;
                            state.Count += chunk.Length;
                            state.UploadedRows += chunk.Length;
                            await Save(state, ct);
                        }
                        // The cursor moves to NextCursor only after the whole page is uploaded, so
                        // a crash before this point replays the stored page rather than asking the
                        // broker again.
                        state.Pages++;
                        state.Pending = null;
                        state.Cursor = state.NextCursor;
                        if (state.WindowFinished) { state.WindowIndex++; state.Cursor = 0; }
                        await Save(state, ct);
                        Publish(state, CollectionStage.Downloading, $"{stream} page saved. Continuing the session…");
                    }
                    // A stream counts as available if any rows were uploaded for it, or, for bars,
                    // if non-empty stored coverage was reused.
                    var complete = state.Count > 0 || (stream == "BARS" && state.ReusedBars);
                    SetReport(state, complete ? "AVAILABLE" : "EMPTY", complete ? null : "No historical data for this stream and session.");
                    state.Phase++;
                }
                catch (HistoricalIbException ex) when (ex.PermissionDenied || ex.Code == 200)
                {
                    SetReport(state, ex.PermissionDenied ? "DENIED" : "ERROR", ex.Message.Length > 1000 ? ex.Message[..1000] : ex.Message);
                    state.Phase++;
                }
                // The per-stream position is cleared so the next phase starts at its first window.
                state.WindowIndex = 0; state.Cursor = 0; state.Count = 0; state.Pending = null; state.Offset = 0;
                await Save(state, ct);
                Publish(state, CollectionStage.Downloading, "Stream processed.");
            }
            // The finished report is recorded and per-contract state is reset before moving to the
            // next contract.
            state.Reports.Add(state.Report!);
            state.Report = null;
            state.ContractIndex++;
            state.Phase = 0;
            state.SavedBars = null;
            state.ReusedBars = false;
            await Save(state, ct);
            Publish(state, CollectionStage.Downloading, "Contract processed.");
        }
        // No contracts gives SKIPPED, all complete gives COMPLETE, at least one complete gives
        // PARTIAL, and none complete gives BLOCKED.
        var result = state.Reports.Count == 0 ? "SKIPPED" : state.Reports.All(r => r.Complete) ? "COMPLETE" : state.Reports.Any(r => r.Complete) ? "PARTIAL" : "BLOCKED";
        Publish(state, CollectionStage.Finalizing, "Confirming the session results with the backend…");
        await backend.FinishAsync(job, [.. state.Reports], result, result == "BLOCKED" ? "Bid/ask, trades and bars are required for a complete replay." : null, ct);
        // The checkpoint is deleted only after FinishAsync returns, so a failed finish repeats
        // just the finish step.
        if (File.Exists(checkpointPath)) File.Delete(checkpointPath);
        progress?.Invoke($"{job.Label} · {job.SessionDate} : {result}");
        Publish(state, CollectionStage.Finished, result == "COMPLETE" ? "Session saved · all required streams are available." : result == "SKIPPED" ? "No trading session found for this date." : "Session processed · some required streams are unavailable. See contract details.");
    }

    /// <summary>
    /// Writes the result into the field for the stream at the current Phase, so callers must call
    /// it before incrementing Phase. Each call replaces Reason, leaving the last stream's reason in
    /// the report.
    /// </summary>
    private static void SetReport(CollectionCheckpoint state, string result, string? reason)
    {
        state.Report = state.StreamOrder[state.Phase] switch
        {
            "BID_ASK" => state.Report! with { BidAsk = result, Reason = reason },
            "TRADES" => state.Report! with { Trades = result, Reason = reason },
            _ => state.Report! with { Bars = result, Reason = reason }
        };
    }
}
