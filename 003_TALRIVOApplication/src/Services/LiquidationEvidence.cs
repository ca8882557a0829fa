/*
 * Collects the broker-observed orders behind each liquidation of a parent intent that may have
 * been transmitted, and refuses to answer when that evidence is missing, ambiguous or
 * contradictory. For each claimed liquidation it finds exactly one observed order and checks its
 * identity, side, type, quantity and latest status against the liquidation plan and the parent
 * draft. It then checks every non-superseded execution tied to that order. Any failed check throws
 * InvalidOperationException, so a caller gets either a fully consistent list or an exception,
 * never a partial list.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class LiquidationEvidence
{
    public static IReadOnlyList<ObservedOrder> Orders(OrderIntent parent, TradingLedgerSnapshot ledger)
    {
        // Liquidations with MayHaveTransmitted false are skipped and need no evidence.
        var claimed = ledger.Liquidations.Where(item => item.Plan.Parent.Id == parent.Id && item.MayHaveTransmitted);
        var orders = new List<ObservedOrder>();
        foreach(var intent in claimed)
        {
            // An order can be found by its order reference or by the client id plus the reserved
            // first order id; zero matches or more than one match both throw.
            var observed = ledger.Orders.Where(item => item.Order.OrderReference == intent.Id ||
                (item.Order.ClientId == intent.Plan.Connection.ClientId && item.Order.OrderId == intent.Plan.Reservation.FirstOrderId)).ToArray();
            if(observed.Length != 1)throw new InvalidOperationException("A previously claimed liquidation is absent or ambiguous; absence never proves non-transmission.");
            var order = observed[0].Order; var status = observed[0].LastStatus;
            var draft = parent.Plan.Draft;
            // The liquidation must be a standalone MKT order opposite the parent draft (a Buy
            // draft needs SELL). Its cumulative fill must equal the effective execution quantity,
            // and must equal the full quantity once the status is Filled.
            if(order.OrderReference != intent.Id || order.OrderId != intent.Plan.Reservation.FirstOrderId ||
                order.ClientId != intent.Plan.Connection.ClientId || order.Account != draft.Account ||
                order.Instrument.ConId != draft.Instrument.ConId ||
                order.PermanentId <= 0 || order.ParentId != 0 ||
                order.Side != (draft.Direction == OrderDirection.Buy ? "SELL" : "BUY") ||
                order.OrderType != "MKT" || order.Quantity != intent.Plan.Quantity ||
                status is null || status.OrderId != order.OrderId || status.PermanentId != order.PermanentId ||
                status.ClientId != order.ClientId || status.ParentId != 0 || status.Filled is null || status.Filled < 0 ||
                status.Filled > order.Quantity || status.Filled != observed[0].ExecutionQuantity ||
                (OrderLiquidationContract.Status(observed[0]) == "Filled" && status.Filled != order.Quantity))
                throw new InvalidOperationException("Liquidation identity, requested quantity, cumulative fills or effective executions disagree.");
            var executions = ledger.Executions.Where(item => !item.Superseded &&
                (item.Execution.PermanentId == order.PermanentId || item.Execution.OrderReference == intent.Id)).Select(item => item.Execution).ToArray();
            foreach(var execution in executions)
            {
                // Executions may report BOT and SLD, which are mapped to the order's BUY and SELL;
                // an execution with an empty reference still passes if its other fields match.
                var side = execution.Side == "BOT" ? "BUY" : execution.Side == "SLD" ? "SELL" : execution.Side;
                if(execution.PermanentId != order.PermanentId || execution.Account != draft.Account || execution.Instrument.ConId != draft.Instrument.ConId ||
                    side != order.Side || (!string.IsNullOrEmpty(execution.OrderReference) && execution.OrderReference != intent.Id))
                    throw new InvalidOperationException("Liquidation execution has conflicting permanent identity, account, contract or side.");
            }
            orders.Add(observed[0]);
        }
        return orders;
    }
}
