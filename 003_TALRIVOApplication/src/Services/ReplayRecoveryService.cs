/*
 * Recovers one session's five-second bars for each requested instrument into an existing recording
 * and reports how each instrument fared. RecoverAsync walks the instruments in list order. For
 * each one it resolves the schedule and session date, derives the trading windows, requests each
 * hour chunk from the broker, turns the bars into replay events and hands them to the appender in
 * a single call. Progress moves through the Schedule, Bars and Append phases on one record that is
 * copied forward. Each instrument ends as exactly one instrument result, and ReplayRecoveryResult
 * derives its committed and failed counts from those results.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Input to RecoverAsync: RecordingPath must not be blank, and Instruments are processed one at a
/// time in list order.
/// </summary>
public sealed record ReplayRecoveryRequest
{
    public string RecordingPath { get; init; } = string.Empty;

    public DateOnly SessionDate { get; init; }

    public ReplaySessionPlan? SessionPlan { get; init; }

    public IReadOnlyList<ReplayInstrument> Instruments { get; init; } = Array.Empty<ReplayInstrument>();

    public bool IncludeHistoricalQuotes { get; init; } = true;

    public bool UseRegularTradingHours { get; init; }

    /// <summary>
    /// Passed to the appender unchanged; its effect on data already in the recording is decided
    /// there.
    /// </summary>
    public bool ReplaceExistingInstrumentData { get; init; }
}

public sealed record ReplayRecoveryProgress
{
    /// <summary>
    /// One-based position, so the first of three instruments reports 1 of 3.
    /// </summary>
    public int InstrumentIndex { get; init; }

    public int InstrumentCount { get; init; }

    public string InstrumentKey { get; init; } = string.Empty;

    public string InstrumentLabel { get; init; } = string.Empty;

    public DateOnly SessionDate { get; init; }

    public string ScheduleSource { get; init; } = string.Empty;

    public string Phase { get; init; } = string.Empty;

    public int BarCount { get; init; }

    public int TradeCount { get; init; }

    public int QuoteCount { get; init; }

    public int TickPages { get; init; }
}

public sealed record ReplayRecoveryInstrumentResult
{
    public string InstrumentKey { get; init; } = string.Empty;

    public string InstrumentLabel { get; init; } = string.Empty;

    public DateOnly SessionDate { get; init; }

    public string ScheduleSource { get; init; } = string.Empty;

    public string ScheduleEvidence { get; init; } = string.Empty;

    public bool Committed { get; init; }

    public int BarCount { get; init; }

    public int TradeCount { get; init; }

    public int QuoteCount { get; init; }

    /// <summary>
    /// The number of whole five-second intervals in the resolved windows, set even when no bars
    /// arrive, so it can be compared with BarCount.
    /// </summary>
    public int ExpectedBarCount { get; init; }

    public int TickPages { get; init; }

    public string Message { get; init; } = string.Empty;
}

public sealed record ReplayRecoveryResult
{
    public IReadOnlyList<ReplayRecoveryInstrumentResult> Instruments { get; init; } =
        Array.Empty<ReplayRecoveryInstrumentResult>();

    public int CommittedCount => Instruments.Count(item => item.Committed);

    /// <summary>
    /// Counts every result that was not committed, which includes dates with no trading window and
    /// sessions where the broker returned nothing, not only exceptions.
    /// </summary>
    public int FailedCount => Instruments.Count(item => !item.Committed);
}

/// <summary>
/// Fills a recording with one session's five-second bars from the broker: for each instrument the
/// session schedule is resolved (from the plan or the contract), the bars are requested hour by
/// hour and appended to the recording in one commit. This broker session offers no historical
/// ticks, so trades and quotes are not recovered.
/// </summary>
public sealed class ReplayRecoveryService(IBrokerSessionClient broker, IReplayRecordingAppender recordings)
{
    /// <summary>
    /// Used both for the expected bar count and to shift each bar's availability to the end of its
    /// interval.
    /// </summary>
    private static readonly TimeSpan BarInterval = TimeSpan.FromSeconds(5);

    public async Task<ReplayRecoveryResult> RecoverAsync(
        ReplayRecoveryRequest request,
        IProgress<ReplayRecoveryProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Whitespace counts as missing, and the check runs before any broker call.
        if (string.IsNullOrWhiteSpace(request.RecordingPath))
            throw new ArgumentException("Choose the recording to recover into.", nameof(request));
        var results = new List<ReplayRecoveryInstrumentResult>();
        for (var index = 0; index < request.Instruments.Count; index++)
        {
            var definition = request.Instruments[index];
            // Falls back to the stable key when the display symbol is blank, so progress and
            // results always carry some label.
            var label = string.IsNullOrWhiteSpace(definition.Instrument.DisplaySymbol) ? definition.Instrument.StableKey : definition.Instrument.DisplaySymbol;
            var report = new ReplayRecoveryProgress
            {
                InstrumentIndex = index + 1,
                InstrumentCount = request.Instruments.Count,
                InstrumentKey = definition.Instrument.StableKey,
                InstrumentLabel = label,
                Phase = "Schedule"
            };
            progress?.Report(report);
            // Built before the try block so that a failure during schedule resolution still
            // reports the key, the label and the requested date.
            var result = new ReplayRecoveryInstrumentResult { InstrumentKey = definition.Instrument.StableKey, InstrumentLabel = label, SessionDate = request.SessionDate };
            try
            {
                var selection = ReplayRecoverySessionPlanResolver.Resolve(request, definition);
                var instrument = selection.Definition.Instrument;
                // The same flag also goes into each broker request, so the windows and the
                // broker's filter agree.
                var windows = request.UseRegularTradingHours
                    ? MarketSessionResolver.GetRegularSessionWindows(instrument, selection.SessionDate)
                    : MarketSessionResolver.GetTradingSessionWindows(instrument, selection.SessionDate);
                // Integer division drops a trailing partial interval. For example, a 6.5-hour
                // window gives 23,400 s / 5 = 4,680 expected bars, and a 7-second window gives 1.
                result = result with
                {
                    SessionDate = selection.SessionDate,
                    ScheduleSource = selection.ScheduleSource,
                    ScheduleEvidence = selection.ScheduleEvidence,
                    ExpectedBarCount = (int)windows.Sum(window => (window.EndUtc - window.StartUtc).Ticks / BarInterval.Ticks)
                };
                report = report with { SessionDate = selection.SessionDate, ScheduleSource = selection.ScheduleSource, Phase = "Bars" };
                // With no window, no broker call is made and the instrument is reported as not
                // committed.
                if (windows.Count == 0)
                {
                    results.Add(result with { Message = "The schedule has no trading window on this date." });
                    continue;
                }

                // Each bar becomes available one interval after its timestamp (a bar stamped
                // 14:00:00 is available at 14:00:05) and is restamped with the instrument's stable
                // key.
                var events = new List<ReplayEvent>();
                foreach (var window in windows)
                foreach (var (from, to) in SessionRecoveryPlanner.HourChunks(window.StartUtc, window.EndUtc))
                {
                    // One request per chunk, ending at the chunk's end and spanning exactly its
                    // length, so consecutive chunks cover the window without gaps.
                    var bars = await broker.BackfillHistoricalRealtimeBarsAsync(instrument, new HistoricalRealtimeBarBackfillRequest
                    {
                        InstrumentKey = instrument.StableKey,
                        EndTimestampUtc = to,
                        Duration = to - from,
                        BarSize = "5 secs",
                        WhatToShow = "TRADES",
                        UseRegularTradingHours = request.UseRegularTradingHours,
                        TimeZoneId = "UTC",
                        Reason = "replay-recovery"
                    }, cancellationToken);
                    // Only bars inside the requested half-open chunk are kept, so chunks never
                    // overlap.
                    events.AddRange(bars
                        .Where(bar => bar.TimestampUtc >= from && bar.TimestampUtc < to)
                        .OrderBy(bar => bar.TimestampUtc)
                        .Select(bar => new ReplayEvent
                        {
                            Kind = ReplayEventKind.RealtimeBar,
                            InstrumentKey = instrument.StableKey,
                            AvailableAtUtc = bar.TimestampUtc + BarInterval,
                            Bar = bar with { InstrumentKey = instrument.StableKey }
                        }));
                    // Reported after every chunk with the running total, so the count grows chunk
                    // by chunk.
                    report = report with { BarCount = events.Count };
                    progress?.Report(report);
                }

                // Nothing is appended when every chunk came back empty, so the recording is left
                // untouched for this instrument.
                if (events.Count == 0)
                {
                    results.Add(result with { Message = "The broker returned no bars for this session; nothing was written." });
                    continue;
                }

                progress?.Report(report with { Phase = "Append" });
                // All of the instrument's events go to the appender in a single call, and its
                // added and skipped counts feed the message.
                var appended = await recordings.AppendRecoveredAsync(request.RecordingPath, selection.Definition, events,
                    request.ReplaceExistingInstrumentData, cancellationToken);
                results.Add(result with
                {
                    Committed = true,
                    BarCount = events.Count,
                    Message = $"{appended.AddedEvents:N0} bars added, {appended.SkippedExistingEvents:N0} already recorded. Historical trades and quotes are not available from this broker session."
                });
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Any failure other than cancellation becomes this instrument's message and the
                // loop continues; cancellation propagates out of RecoverAsync, so the results
                // gathered so far are not returned.
                results.Add(result with { Message = exception.Message });
            }
        }

        // Holds one entry per requested instrument, in request order.
        return new ReplayRecoveryResult { Instruments = results };
    }
}
