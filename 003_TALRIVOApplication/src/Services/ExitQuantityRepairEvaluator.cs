/*
 * Plans how to resize the target and stop of a partly filled bracket so that they again cover
 * exactly the open position, and prices the risk left afterwards. Evaluate first requires a
 * reconciled whole-number exposure and a fixed state for the three legs. It then computes, for
 * each active exit, the quantity that leaves a remaining amount equal to the open quantity. It
 * applies those quantities to a copy of the ledger and re-runs the bracket evaluator to prove the
 * result is ValidActive. Finally it estimates the loss to the stop and orders the amendment steps.
 * Any failed precondition throws InvalidOperationException, and no steps are returned.
 */
using System.Globalization;
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
public static class ExitQuantityRepairEvaluator {
    public static ExitQuantityRepairReview Evaluate(OrderIntent parent,OrderRiskContext context) {
        var assessment=BracketProtectionEvaluator.EvaluateLive(parent,context);
        if(assessment.OpenQuantity is not > 0||assessment.State is BracketProtectionState.Unknown or BracketProtectionState.Unreconciled) throw new InvalidOperationException("A reconciled positive bracket exposure is required. Missing execution history is not zero exposure.");
        var open=assessment.OpenQuantity.Value; if(open!=decimal.Truncate(open)) throw new InvalidOperationException("Fractional exit routing is not configured.");
        // Legs are matched by parent ID and account and sorted by OrderId. Exactly three are
        // required, and the messages below treat them as entry, target and stop in that order.
        var legs=context.Ledger.Orders.Where(item=>item.Order.OrderReference==parent.Id&&item.Order.Account==parent.Plan.Draft.Account).OrderBy(item=>item.Order.OrderId).ToArray();
        // The entry must be in a final state, because a working entry could still fill and change
        // the open quantity.
        if(legs.Length!=3||Status(legs[0]) is not ("Filled" or "Cancelled" or "ApiCancelled")) throw new InvalidOperationException("First cancel and reconcile any working entry remainder. Its fills could still increase exposure.");
        if(!Active(legs[2])||!string.IsNullOrEmpty(legs[2].LastStatus!.WhyHeld)) throw new InvalidOperationException("Quantity amendment requires an accepted, unheld stop. A missing or inactive stop needs a separate replacement operation.");
        // The target may be working or already final. Any other state blocks the repair.
        if(!Active(legs[1])&&Status(legs[1]) is not ("Filled" or "Cancelled" or "ApiCancelled")) throw new InvalidOperationException("Reconcile the target status before adjusting quantities.");
        var projected=legs.ToArray();var steps=new List<ExitQuantityRepairStep>();
        for(var offset=1;offset<=2;offset++) {
            var leg=legs[offset]; if(!Active(leg)) continue;
            // A leg is only amended if its latest status is from the current snapshot and its
            // numbers agree. Remaining must equal quantity minus filled, and filled must be a
            // whole number that matches the recorded executions.
            var status=leg.LastStatus!; if(!leg.ObservedInCurrentSnapshot||leg.Order.Quantity is not > 0||status.Filled is null||status.Filled<0||status.Remaining is not > 0||status.Remaining!=leg.Order.Quantity-status.Filled||status.Filled!=leg.ExecutionQuantity||status.Filled!=decimal.Truncate(status.Filled.Value)) throw new InvalidOperationException("Each active exit needs consistent positive remaining and cumulative/effective execution quantities.");
            // The new total keeps what has already filled and leaves the open exposure as the
            // remainder. With 2 filled and 5 open, the quantity becomes 7.
            var desired=status.Filled.Value+open;
            if(desired!=leg.Order.Quantity) {
                // A step is only produced when a leg's quantity actually changes, and that leg
                // needs valid native fingerprints and no recorded parameter issue.
                if(!OrderAmendmentContract.Fingerprint(leg.Order.NativeParametersFingerprint)||!OrderAmendmentContract.Fingerprint(leg.Order.NativeQuantityIndependentFingerprint)||!string.IsNullOrEmpty(leg.Order.NativeParametersIssue)) throw new InvalidOperationException("Refresh the complete native parameters of each exit needing adjustment.");
                steps.Add(new(offset,leg.Order.OrderId,leg.Order.PermanentId,status.Filled.Value,status.Remaining!.Value,open,desired));
            }
            // Every active exit is projected, changed or not, so the check below sees the complete
            // adjusted bracket.
            projected[offset]=leg with{Order=leg.Order with{Quantity=desired},LastStatus=status with{Remaining=open}};
        }
        // Builds a hypothetical ledger in which the three legs are replaced by their projected
        // versions and every other order is unchanged. The bracket is then evaluated again on it.
        var adjacent=context with{Ledger=context.Ledger with{Orders=context.Ledger.Orders.Select(item=>{var offset=Array.IndexOf(legs,item);return offset<0?item:projected[offset];}).ToArray()}};var after=BracketProtectionEvaluator.EvaluateLive(parent,adjacent);
        if(after.State!=BracketProtectionState.ValidActive) throw new InvalidOperationException("Quantity changes alone do not restore valid protection: "+string.Join(" ",after.Reasons));
        var instrument=parent.Plan.Draft.Instrument;if(instrument.SecurityType is not ("STK" or "FUT")) throw new InvalidOperationException("Exit repair supports resolved stocks and futures.");
        // A stock with no multiplier uses 1. Any other multiplier must parse with the invariant
        // culture and be positive.
        decimal multiplier;if(instrument.SecurityType=="STK"&&string.IsNullOrEmpty(instrument.Multiplier)) multiplier=1m;else if(!decimal.TryParse(instrument.Multiplier,NumberStyles.Float,CultureInfo.InvariantCulture,out multiplier)||multiplier<=0) throw new InvalidOperationException("Unknown contract multiplier.");
        var stop=legs[2].Order.StopPrice;var average=legs[0].ExecutionAveragePrice;if(stop is not > 0||average is not > 0||parent.Policy.Currency!=instrument.Currency||parent.Policy.EstimatedFeePerUnitPerSide<0) throw new InvalidOperationException("Known stop, effective entry average, risk currency and fee estimate are required.");
        // This is the per-unit loss from the average entry price to the stop, in the trade's
        // adverse direction, floored at zero. A trailing amount replaces it when larger.
        var adverse=Math.Max(0,parent.Plan.Draft.Direction==OrderDirection.Buy?average.Value-stop.Value:stop.Value-average.Value);
        if(legs[2].Order.TrailingAmount is {} trail) adverse=Math.Max(adverse,trail);
        // Fees are counted on both sides. For 10 open, a buy at 100 with its stop at 95,
        // multiplier 1 and a fee of 0.01: 10*(5+0.02)=50.2.
        var total=open*(adverse*multiplier+2*parent.Policy.EstimatedFeePerUnitPerSide);
        // Steps that reduce a leg's remaining quantity come before steps that increase it. Within
        // each group, the stop leg comes before the target.
        var ordered=steps.OrderBy(step=>step.CurrentRemaining<=open?1:0).ThenBy(step=>step.LegOffset==2?0:1).ToArray();
        return new(assessment,after,open,total,ordered);
    }
    /// <summary>
    /// A completed order reports its own status. Otherwise the latest observed status is used,
    /// falling back to the order's status.
    /// </summary>
    static string? Status(ObservedOrder leg)=>leg.Order.Completed?leg.Order.Status:leg.LastStatus?.Status??leg.Order.Status;
    /// <summary>
    /// Only Submitted or PreSubmitted, uncompleted orders with an observed status count as working,
    /// which lets callers use LastStatus without a null check.
    /// </summary>
    static bool Active(ObservedOrder leg)=>Status(leg) is "Submitted" or "PreSubmitted"&&!leg.Order.Completed&&leg.LastStatus!=null;
}
