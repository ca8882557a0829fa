/*
 * Collects the nominal stop risk, entry risk and working account risk; Report packages them with
 * the given reasons.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

internal sealed class OrderAmendmentRiskTrace
{
    public decimal? NominalStopRisk;
    public OrderRiskReport? EntryRisk;
    public AccountStopRiskAmendmentAssessment? WorkingAccountRisk;

    public OrderAmendmentRiskReport Report(params string[] reasons) =>
        new(NominalStopRisk, EntryRisk, WorkingAccountRisk, reasons);
}
