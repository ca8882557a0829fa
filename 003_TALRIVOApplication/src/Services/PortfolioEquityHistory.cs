/*
 * Rebuilds an account's observed net-liquidation history from a recorded replay. BuildAsync reads
 * exactly the first eventsProcessed archive events, keeps the portfolio events of one recording
 * that bear on the chosen account and connection, and passes them to Reconstruct. Reconstruct
 * replays those inputs through a RecordedPortfolioCoordinator and emits a point for each usable
 * NetLiquidation value, with a per-currency running peak and drawdown. Continuity losses go
 * through the local Break, which logs a gap, clears all peaks and starts a new segment. Points are
 * then summarised per segment and per local day, and the inputs are fingerprinted.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class PortfolioEquityHistory
{
    public static async Task<PortfolioEquityReport> BuildAsync(
        IReplayArchive reader, ReplayArchiveDescriptor archive, long eventsProcessed,
        string sourceRecordingId, string account, string connection,
        PortfolioEquityConfiguration configuration, string productVersion,
        CancellationToken token = default, DateTimeOffset? positionUtc = null)
    {
        token.ThrowIfCancellationRequested();
        if (eventsProcessed < 0 || eventsProcessed > archive.EventCount) throw new ArgumentOutOfRangeException(nameof(eventsProcessed));
        // An archive without parts is treated as its own single part.
        var parts = archive.Parts.Count == 0 ? [archive] : archive.Parts;
        if (!parts.Any(part => part.Kind == ReplayRecordingKind.Portfolio && part.SourceRecordingId == sourceRecordingId))
            throw new ArgumentException("The selected portfolio recording is not in the captured archive.");
        // connections maps each (account, generation) to the connection named by its latest
        // SnapshotStarted.
        var inputs = new List<PortfolioEquityInput>(); var connections = new Dictionary<(string Account, string Generation), string>(); long events = 0;
        // With eventsProcessed at zero no event is read, so the position stays at the archive
        // start.
        DateTimeOffset position = archive.StartUtc;
        if (eventsProcessed > 0)
        {
            await foreach (var item in ReplayArchiveStream.ReadAsync(reader, archive, token))
            {
                // Every event counts toward the prefix, not only portfolio events, and position
                // follows the last one read.
                token.ThrowIfCancellationRequested(); position = item.AvailableAtUtc; events++;
                if (item.SourceRecordingId == sourceRecordingId && item.Portfolio is { } portfolio)
                {
                    var key = (portfolio.Account, portfolio.Generation);
                    // The mapping is stored before the filter below, so a snapshot's own start
                    // event already resolves to its connection.
                    if (portfolio.Kind == PortfolioEventKind.SnapshotStarted) connections[key] = portfolio.Connection;
                    // A SnapshotStarted onto the requested connection is kept even for another
                    // account, so that the account switch later breaks continuity.
                    if (portfolio.Kind == PortfolioEventKind.SnapshotStarted && portfolio.Connection == connection ||
                        (portfolio.Account == account && connections.GetValueOrDefault(key) == connection))
                        inputs.Add(new PortfolioEquityInput(portfolio, item.AvailableAtUtc));
                }
                if (events == eventsProcessed) break;
            }
        }
        // Reached when the stream ends before the requested prefix.
        if (events != eventsProcessed) throw new InvalidDataException("The captured replay prefix could not be read in full.");
        // A chosen position may only lie between the last read event and the archive end.
        if (positionUtc is { } selected) { if (selected < position || selected > archive.EndUtc) throw new ArgumentOutOfRangeException(nameof(positionUtc)); position = selected; }
        return Reconstruct(new(){Archive=archive,EventsProcessed=events,PositionUtc=position,SourceRecordingId=sourceRecordingId,Account=account,Connection=connection,Configuration=configuration,ProductVersion=productVersion,Inputs=inputs}, token);
    }

    public static PortfolioEquityReport Reconstruct(PortfolioEquityReport input, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        if (input.SchemaVersion != 1 || input.Method != "observed-net-liquidation-v1")
            throw new InvalidDataException("Unsupported equity history format.");
        if (string.IsNullOrWhiteSpace(input.Account) || string.IsNullOrWhiteSpace(input.Connection) || string.IsNullOrWhiteSpace(input.SourceRecordingId))
            throw new ArgumentException("A recorded account, connection and source are required.");
        if (input.Configuration.MaximumObservationGapSeconds is < 1 or > 86400)
            throw new ArgumentException("Observation gap must be between 1 and 86400 seconds.");
        var zone = TimeZoneInfo.FindSystemTimeZoneById(input.Configuration.ReportingTimeZoneId);
        var gap = TimeSpan.FromSeconds(input.Configuration.MaximumObservationGapSeconds);
        var coordinator = new RecordedPortfolioCoordinator(); var points = new List<PortfolioEquityPoint>(); var gaps = new List<PortfolioEquityGap>();
        var peaks = new Dictionary<string,(decimal Value,DateTimeOffset Time)>(StringComparer.Ordinal); int segment = 0, ordinal = 0; PortfolioSnapshot? current = null;
        foreach (var observed in input.Inputs)
        {
            token.ThrowIfCancellationRequested(); ordinal++;
            var portfolioEvent = observed.Event; var available = observed.AvailableAtUtc;
            // Inputs must be no later than the captured position, received no later than they
            // became available, and in non-decreasing availability order; Inputs[ordinal-2] is the
            // previous input.
            if (available > input.PositionUtc || portfolioEvent.ReceivedAtUtc > available || (ordinal > 1 && available < input.Inputs[ordinal-2].AvailableAtUtc)) throw new InvalidDataException("Equity input availability is invalid for the captured replay prefix.");
            var previous = current;
            // The coordinator is fed the event's receipt time as its availability, with the
            // 1-based ordinal as its sequence.
            coordinator.Apply(new ReplayEvent{ Kind = ReplayEventKind.Portfolio, Sequence = ordinal, AvailableAtUtc = portfolioEvent.ReceivedAtUtc, SourceRecordingId = input.SourceRecordingId, Portfolio = portfolioEvent });
            // current is the first snapshot row for the account and connection, or null when there
            // is none.
            current = coordinator.Snapshot().Where(row => row.Portfolio.Account == input.Account && row.Portfolio.Connection == input.Connection)
                .Select(row => row.Portfolio).FirstOrDefault();
            // Every snapshot start splits the history, whichever account it belongs to.
            if (portfolioEvent.Kind == PortfolioEventKind.SnapshotStarted) Break(available, portfolioEvent.Account == input.Account ? "New account snapshot; continuity must be re-established." : "Another account was selected on this connection.");
            if (current?.State != PortfolioState.Ready)
            {
                // Only the step from Ready to not Ready logs a gap; later not-Ready events are
                // skipped silently.
                if (previous?.State == PortfolioState.Ready) Break(available, "Account snapshot is unavailable or incomplete.");
                continue;
            }
            if (portfolioEvent.Generation != current.Generation || portfolioEvent.Account != input.Account) continue;
            // The comparison is against the previous snapshot's Currency value for the same
            // currency, so a value with no earlier match also counts as a change.
            if (portfolioEvent.Kind == PortfolioEventKind.AccountValue && portfolioEvent.Value?.Key == "Currency" && previous?.Values.FirstOrDefault(value => value.Key == "Currency" && value.Currency == portfolioEvent.Value.Currency)?.RawValue != portfolioEvent.Value.RawValue)
                Break(available, "Reported account currency changed; no conversion was inferred.");
            // While already Ready, only a NetLiquidation update in this event yields observations;
            // on the step into Ready, every NetLiquidation value in the snapshot is taken.
            var observationValues = previous?.State == PortfolioState.Ready
                ? portfolioEvent.Kind == PortfolioEventKind.AccountValue && portfolioEvent.Value?.Key == "NetLiquidation" ? [portfolioEvent.Value] : Enumerable.Empty<AccountValue>()
                : current.Values.Where(value => value.Key == "NetLiquidation");
            if (previous?.State != PortfolioState.Ready && !observationValues.Any()) Break(available, "Complete snapshot contains no NetLiquidation observation.");
            foreach (var value in observationValues)
            {
                // A value is rejected when its currency or number is missing, the number differs
                // from its re-parsed raw text, it was received after the event, or it is more than
                // the gap older than the event's availability.
                if (string.IsNullOrWhiteSpace(value.Currency) || value.Number is not {} amount || PortfolioProjection.ParseNumber(value.RawValue) != amount || value.ReceivedAtUtc > portfolioEvent.ReceivedAtUtc || available - value.ReceivedAtUtc > gap)
                { Break(available, "NetLiquidation amount, currency or receipt time is unavailable, inconsistent or too old."); continue; }
                // The stored time is the previous accepted observation for that currency, so this
                // checks the spacing between consecutive observations; Break clears peaks, so the
                // next line starts afresh.
                if (peaks.TryGetValue(value.Currency, out var peak) && (value.ReceivedAtUtc < peak.Time || value.ReceivedAtUtc - peak.Time > gap))
                    Break(available, "NetLiquidation observation gap or backwards receipt time; peak restarted.");
                // For example, with a peak of 1000 and an amount of 950 the drawdown is 50 and the
                // percentage 5; an amount of 1100 raises the peak to 1100 with zero drawdown.
                var peakValue = peaks.TryGetValue(value.Currency, out peak) ? Math.Max(peak.Value, amount) : amount;
                var drawdown = peakValue - amount;
                // The percentage is null when the peak is zero or negative.
                points.Add(new(ordinal, portfolioEvent.Id, available, value.ReceivedAtUtc, portfolioEvent.Generation, value.Currency, segment, amount, peakValue, drawdown, peakValue > 0 ? 100 * drawdown / peakValue : null));
                peaks[value.Currency] = (peakValue, value.ReceivedAtUtc);
            }
        }
        // Conditions are checked in order; an empty peaks table means a Break came after the last
        // point.
        string status = current?.State != PortfolioState.Ready ? "Last account state is unavailable or incomplete; historical observations only."
            : points.Count == 0 ? "No usable NetLiquidation observation in the captured prefix."
            : input.PositionUtc - points[^1].ValueReceivedAtUtc > gap ? "Last NetLiquidation observation is older than the configured gap; no value is extrapolated."
            : peaks.Count == 0 ? "Last NetLiquidation observation is unusable; historical observations only." : "Observed account value at the captured prefix; cash-flow effects are not separated.";
        var segments = points.GroupBy(point => (point.Currency, point.Segment)).Select(group => Period(group, group.Key.Currency, group.Key.Segment, null)).ToArray();
        // Days are calendar days of each point's availability in the reporting time zone.
        var daily = points.GroupBy(point => (point.Currency, point.Segment, Day: DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(point.AvailableAtUtc, zone).DateTime)))
            .Select(group => Period(group, group.Key.Currency, group.Key.Segment, group.Key.Day)).ToArray();
        // Only inputs are hashed, with default serializer options, so derived results never feed
        // their own fingerprint.
        var fingerprint = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(new
        { input.SchemaVersion, input.Method, input.Account, input.Connection, input.SourceRecordingId, input.Archive, input.EventsProcessed, input.PositionUtc, input.Configuration, input.Inputs })));
        token.ThrowIfCancellationRequested();
        // Assumptions are reset to a fresh report's default, so stored assumptions cannot differ
        // after verification.
        return input with { InputSha256=fingerprint, Points=points, Gaps=gaps, Segments=segments, Daily=daily, Status=status, Assumptions=new PortfolioEquityReport().Assumptions };

        // Break reads the current ordinal, clears peaks for all currencies, and moves every later
        // point into a new segment.
        void Break(DateTimeOffset time, string reason) { gaps.Add(new(ordinal,time,reason)); peaks.Clear(); segment++; }
    }

    /// <summary>
    /// Groups are never empty and keep input order, so the first and last rows give the opening and
    /// closing values; Max over nullable percentages ignores nulls.
    /// </summary>
    private static PortfolioEquityPeriod Period(IEnumerable<PortfolioEquityPoint> source, string currency, int segment, DateOnly? day)
    { var rows = source.ToArray(); return new(currency,segment,day,rows.Length,rows[0].Value,rows[^1].Value,rows[^1].Value-rows[0].Value,rows.Max(row=>row.Drawdown),rows.Max(row=>row.DrawdownPercent)); }
}
