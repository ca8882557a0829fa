/*
 * Formats account stop-risk evidence as desktop text: a one-line suffix and a multi-line
 * breakdown, both empty when evidence is null. Missing amounts show as "unknown", and present ones
 * use two-decimal formatting.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

internal static class AccountStopRiskDisplay
{
    /// <summary>
    /// The leading " · " separator lets this summary be appended to an existing status line.
    /// </summary>
    public static string Summary(AccountStopRiskEvidence? evidence)
    {
        return evidence is null
            ? string.Empty
            : $" · account stop risk {evidence.TotalRisk?.ToString("N2") ?? "unknown"} / {evidence.Limit:N2} {evidence.Currency}";
    }

    public static string Describe(AccountStopRiskEvidence? evidence)
    {
        if (evidence is null) return string.Empty;
        var lines = new List<string>
        {
            $"Account nominal stop risk: {Value(evidence.TotalRisk)} / {Value(evidence.Limit)} {evidence.Currency}",
            $"Existing brackets {Value(evidence.ExistingRisk)} · Earlier proposals {Value(evidence.ReservedRisk)} · This entry {Value(evidence.ProposedRisk)}"
        };
        // Only the first 50 components are listed. For example, 73 components yield 50 lines plus
        // the note below.
        lines.AddRange(evidence.Components.Take(50).Select(c => $"{c.InstrumentKey} · {c.IntentId} · open {c.OpenQuantity}, pending {c.PendingQuantity} · entry basis {Value(c.EntryPriceBasis)}, observed stop {Value(c.StopPrice)} · risk + fees {Value(c.Risk)}"));
        if (evidence.Components.Count > 50) lines.Add("Showing 50 brackets. Recorded evidence retains every component.");
        lines.AddRange(evidence.Reasons);
        lines.Add("Conservative entry-price basis; protected gains are not credited. Gaps and slippage can exceed nominal stop loss.");
        // The leading newline starts the breakdown on its own line after any preceding text.
        return "\n" + string.Join("\n", lines);
    }

    internal static string Value(decimal? value) => value?.ToString("N2") ?? "unknown";
}
