/*
 * Turns account stop-risk evidence into localized text. Summary gives one line, and Describe
 * builds a block of totals, per-bracket components, reasons and a closing note. Null evidence
 * yields an empty string from both.
 */
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

internal static class AccountStopRiskDisplay
{
    public static string Summary(AccountStopRiskEvidence? evidence)
        => evidence is null
            ? string.Empty
            : Loc.Format(
                "Core_AccountStopRiskN_3e6eb4",
                evidence.TotalRisk?.ToString("N2") ?? Loc.Text("Core_Unknown_b23a6a"),
                evidence.Limit,
                evidence.Currency);

    public static string Describe(AccountStopRiskEvidence? evidence)
    {
        if (evidence is null)
            return string.Empty;
        var lines = new List<string>
        {
            Loc.Format(
                "Core_AccountNominalStopRisk_7054e0",
                Decimal(evidence.TotalRisk),
                Decimal(evidence.Limit),
                evidence.Currency),
            Loc.Format(
                "Core_ExistingBracketsEarlierProposalsThis_506985",
                Decimal(evidence.ExistingRisk),
                Decimal(evidence.ReservedRisk),
                Decimal(evidence.ProposedRisk)),
        };
        // Only the first 50 components are listed, and a notice line follows when there are more.
        // With 73 components, 50 component lines plus the notice appear.
        lines.AddRange(evidence.Components.Take(50).Select(c
            => Loc.Format(
                "Core_OpenPendingEntryBasisObserved_71ad51",
                c.InstrumentKey, c.IntentId, c.OpenQuantity, c.PendingQuantity,
                Decimal(c.EntryPriceBasis), Decimal(c.StopPrice), Decimal(c.Risk))));
        if (evidence.Components.Count > 50)
            lines.Add(Loc.Text("Core_ShowingBracketsRecordedEvidenceRetains_3b8c02"));
        lines.AddRange(evidence.Reasons.Select(reason => PresentationText.Translate(reason, "Trade_", "Core_")));
        lines.Add(Loc.Text("Core_ConservativeEntryPriceBasisProtected_a40193"));
        // The leading newline makes the block start on its own line when it is appended to other
        // text.
        return "\n" + string.Join("\n", lines);
    }

    /// <summary>
    /// Null shows the localized unknown text. Other values use grouped two-decimal format, so
    /// 1234.5 becomes 1,234.50 under comma-grouping cultures.
    /// </summary>
    private static string Decimal(decimal? value)
        => value?.ToString("N2") ?? Loc.Text("Core_Unknown_b23a6a");
}
