using System.Collections.Generic;
namespace TALRIVO.Domain;
/// <summary>
/// One exact order repair. The calculated remaining quantity includes fills,
/// but applying an absolute TotalQuantity also preserves the observed filled
/// component if IBKR has already advanced when the mutation is sent.
/// </summary>
public sealed record ExitQuantityRepairStep(
    int LegOffset, int OrderId, long PermanentId,
    decimal Filled, decimal CurrentRemaining,
    decimal DesiredRemaining, decimal DesiredTotal);
/// <summary>
/// Pairs the observed and calculated bracket protection with the per-leg steps, so the whole repair
/// can be reviewed before any step is applied.
/// </summary>
public sealed record ExitQuantityRepairReview(
    BracketProtectionAssessment ObservedProtection,
    BracketProtectionAssessment CalculatedProtection,
    decimal OpenQuantity, decimal NominalStopRisk,
    IReadOnlyList<ExitQuantityRepairStep> Steps);
