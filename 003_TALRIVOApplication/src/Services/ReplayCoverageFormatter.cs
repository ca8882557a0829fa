/*
 * Turns a replay coverage report into one-line text summaries. FormatReport counts instruments per
 * coverage status, picks an overall label from the worst status present, and joins the non-zero
 * counts with the five-second bar totals. FormatInstrument renders a single instrument's line. All
 * counts use N0 formatting, so digit grouping follows the current culture.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class ReplayCoverageFormatter
{
    public static string FormatReport(ReplayCoverageReport report)
    {
        if (report.Instruments.Count == 0)
        {
            return "Data coverage: no measurable instrument evidence was found.";
        }

        var complete = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Complete);
        var duplicateOnly = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.CompleteWithDuplicates);
        var incomplete = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Incomplete);
        var anomalous = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Invalid);
        var unverifiable = report.Instruments.Count(item => item.Status == ReplayCoverageStatus.Unknown);
        // The worst status wins: any Invalid instrument gives "anomalies found" even if others are
        // incomplete. For example, 3 complete, 1 incomplete and 0 invalid yields "partial / review
        // required". Duplicates only affect the label when nothing worse is present.
        var overallLabel = anomalous > 0
            ? "anomalies found"
            : incomplete > 0 || unverifiable > 0
                ? "partial / review required"
                : duplicateOnly > 0
                    ? "complete with duplicates"
                    : "complete";
        var statusParts = new List<string>();
        AddStatus(statusParts, complete, "complete");
        AddStatus(statusParts, duplicateOnly, "complete with duplicates");
        AddStatus(statusParts, incomplete, "incomplete");
        AddStatus(statusParts, anomalous, "anomalous");
        AddStatus(statusParts, unverifiable, "unverifiable");
        // The warm-up segment is added only when context bars were seen, so a zero count adds no
        // trailing text.
        var warmup = report.ContextBarEvents == 0 ? string.Empty : $" · warm-up bars ignored {report.ContextBarEvents:N0}";
        return $"Data coverage: {overallLabel} · {report.Instruments.Count:N0} instrument(s) · {string.Join(" · ", statusParts)} · 5 sec bars {report.UniqueBars:N0} unique/{report.BarEvents:N0} recorded · " +
               $"duplicates {report.DuplicateBars:N0}{warmup}.";
    }

    public static string FormatInstrument(ReplayInstrumentCoverage coverage) =>
        $"{coverage.StatusLabel} · {coverage.Detail} · " +
        $"trades {coverage.TradePrints:N0} · quotes {coverage.QuoteEvents:N0}";

    /// <summary>
    /// Zero counts are skipped, so the joined summary names only statuses that occur, in the order
    /// of the calls above.
    /// </summary>
    static void AddStatus(ICollection<string> statuses, int count, string label)
    {
        if (count > 0)
        {
            statuses.Add($"{label} {count:N0}");
        }
    }
}
