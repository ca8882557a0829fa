/*
 * Validates observation headers and frames against a recorded market-history prefix that precedes
 * a session. A header names its history as ordered daily recordings. Frame indexes up to the
 * prefix's total event count map onto those recordings and must stay warm-up frames with proposals
 * disabled. Frame checks first defer to the combined observation contract.
 */
using System.Globalization;

namespace TALRIVO.Domain;
/// <summary>
/// EventCount and LastSequence must be equal, which ValidateHeader checks.
/// </summary>
public sealed record CommittedMarketHistoryPart(string RecordingPath, long EventCount, long LastSequence);

/// <summary>
/// Recorded prefix preceding a session.
/// </summary>
public sealed record CommittedMarketHistoryBoundary(DateOnly FromUtcDate, IReadOnlyList<CommittedMarketHistoryPart> Parts)
{
    /// <summary>
    /// Checked addition throws OverflowException instead of wrapping.
    /// </summary>
    public long EventCount => Parts.Aggregate(0L, (sum, part) => checked(sum + part.EventCount));
}

public static class StrategyObservationHistoryContract
{
    /// <summary>
    /// Ties schema version, method, strategy and combined labels together, then checks the history
    /// boundary.
    /// </summary>
    public static void ValidateHeader(StrategyObservationHeader header)
    {
        bool accountPriority = header.Method == "committed-combined-account-priority-v4";
        // The combined method, Combined strategy and non-null labels must all agree; schema 3 is
        // only for combined, while combined allows 3 or 4.
        if (accountPriority != (header.Configuration.Signals.Strategy == BacktestStrategy.Combined)
            || (accountPriority != (header.Configuration.CombinedLabels != null))
            || (accountPriority && header.Schema is not (3 or 4))
            || (!accountPriority && header.Schema == 3))
            throw new InvalidDataException("Combined observations require schema 3 or 4, their method and member labels.");
        if ((header.Configuration.Risk.MaxAccountStopRisk != null && header.Schema < 4)
            || (header.Schema == 4 && header.Method is not ("committed-signal-component-freshness-v3" or "committed-combined-account-priority-v4")))
            throw new InvalidDataException("Account stop-risk evidence requires observation schema 4 and current account selection.");
        // Schema 1 without history is the only version exempt from a boundary.
        if (header is { Schema: 1, History: null }) return;
        if (header.Schema is not (2 or 3 or 4) || header.History is not { } boundary)
            throw new InvalidDataException("Unsupported observation history contract.");
        var paths = new HashSet<string>(StringComparer.Ordinal);
        DateOnly? previous = null;
        foreach (var part in boundary.Parts)
        {
            // Backslashes become slashes so the date file name parses on any platform, e.g.
            // "rec\yyyy-MM-dd.ext" gives "yyyy-MM-dd". Days must be unique, strictly increasing
            // and no earlier than FromUtcDate; an empty part list passes.
            if (string.IsNullOrWhiteSpace(part.RecordingPath) || !paths.Add(part.RecordingPath) || part.EventCount <= 0 || part.LastSequence != part.EventCount
                || !DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(part.RecordingPath.Replace('\\', '/')), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
                || day < boundary.FromUtcDate || previous is { } before && day <= before)
                throw new InvalidDataException("Invalid or incomplete recorded history boundary.");
            previous = day;
        }
        // Evaluated only so an overflowing total throws here rather than later.
        _ = boundary.EventCount;
    }

    /// <summary>Frames within recorded history are warm-up evidence; live proposals begin only after its prefix.</summary>
    public static void ValidateFrame(StrategyObservationHeader header, StrategyObservationFrame frame)
    {
        CombinedObservationContract.ValidateFrame(header, frame);
        if (header.History is not { } boundary) return;
        // Running total of events in earlier parts. With parts of 100 and 50 events, frame 130
        // lands in the second part and its sequence must be 30. Frames past the total are not
        // checked here.
        long counted = 0;
        foreach (var part in boundary.Parts)
        {
            long next = checked(counted + part.EventCount);
            if (frame.Index <= next)
            {
                if (frame.Index <= 0 || frame.ProposalsEnabled || frame.RecordingPath != part.RecordingPath
                    || frame.MarketEvent.Sequence != frame.Index - counted)
                    throw new InvalidDataException("Observation warm-up differs from its bound recorded prefix or enabled proposals prematurely.");
                return;
            }
            counted = next;
        }
    }
}
