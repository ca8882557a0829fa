/*
 * Builds a seed for a new manual order ticket from a broker order seen in the ledger, copying
 * account, instrument, side, quantity and limit price plus a readable source line.
 * FromCurrentRootLimit first proves that the ledger belongs to the live session and account and is
 * complete and recent. It then finds the selected order again in that ledger by its full identity
 * and rejects recorded replacement targets. Finally it hands the ledger's copy to FromRootLimit
 * and swaps in the workspace's runtime instrument. FromRootLimit on its own checks only the
 * order's shape.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// A side effect-free copy source for a new manual ticket. It is deliberately
/// catalogued as source information only: a changed account, direction, quantity
/// or price still requires normal Direct-order review and fresh acceptance.
/// </summary>
public sealed record ObservedOrderTicketSeed(
    string Account,
    ResolvedInstrument Instrument,
    OrderDirection Direction,
    decimal Quantity,
    decimal EntryLimit,
    string SourceDescription);

public static class ObservedOrderTicketProjection
{
    /// <summary>
    /// Copies the trading identity from a current observation without reporting
    /// protection, fill, cancel or receiver capabilities.
    /// </summary>
    public static ObservedOrderTicketSeed FromCurrentRootLimit(
        ObservedOrder selected,
        string connection,
        OrderRiskContext context)
    {
        TradingLedgerSnapshot ledger = context.Ledger;
        BrokerSessionSnapshot session = context.Session;
        TimeSpan maxAge = new TradingRiskPolicy().MaxAccountAge;
        // Every guard must hold: a connected session whose connect time is not in the future; a
        // ledger on both the requested connection and the session's identity key; the order's
        // account listed among the comma-separated managed accounts, with entries trimmed; and a
        // Ready, fully complete ledger that started no earlier than the connection, last received
        // no earlier than its start, and is no later than now and within the policy's
        // MaxAccountAge.
        if (session.State != BrokerConnectionState.Connected || session.ConnectedAtUtc is not { } connectedAtUtc || connectedAtUtc > context.NowUtc
            || ledger.Connection != connection || ledger.Connection != BrokerConnectionIdentity.From(session).Key
            || ledger.Account != selected.Order.Account
            || !session.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(ledger.Account)
            || ledger.State != TradingLedgerState.Ready || !ledger.OpenOrdersComplete
            || !ledger.CompletedOrdersComplete || !ledger.ExecutionsComplete
            || ledger.StartedAtUtc is not { } orderStartedAtUtc || orderStartedAtUtc < connectedAtUtc
            || ledger.LastReceivedAtUtc is not { } orderReceivedAtUtc || orderReceivedAtUtc < orderStartedAtUtc
            || orderReceivedAtUtc > context.NowUtc || context.NowUtc - orderReceivedAtUtc > maxAge)
            throw new InvalidOperationException(
                "Refresh complete orders for the current connected account before copying an entry to the ticket.");

        // The selected order is matched again against the current ledger on account, client id,
        // order id, permanent id and both instrument keys, so a stale or ambiguous selection
        // cannot seed a ticket.
        ObservedOrder[] matches = [.. ledger.Orders.Where(item => item.Order.Account == selected.Order.Account
            && item.Order.ClientId == selected.Order.ClientId && item.Order.OrderId == selected.Order.OrderId
            && item.Order.PermanentId == selected.Order.PermanentId && item.Order.Instrument.ConId == selected.Order.Instrument.ConId
            && item.Order.Instrument.StableKey == selected.Order.Instrument.StableKey)];
        if (matches.Length != 1 || matches[0].Order.PermanentId <= 0 || matches[0].Order.Instrument.ConId <= 0)
            throw new InvalidOperationException(
                "The selected order no longer has a unique current broker identity. Refresh and select it again.");

        BrokerOrder current = matches[0].Order;
        // A root parent may itself be a child of the OCA record; only block
        // descendants that the registry proves are replacement targets.
        bool replacementTarget = ledger.Protections.Any(item =>
        {
            OrderProtectionTarget? target = item.Plan.OcaTarget;
            return target is not null && item.Id == current.OrderReference
                && item.Plan.Exposure.Connection.ClientId == current.ClientId
                && target.Reservation.FirstOrderId == current.OrderId
                && item.Plan.Exposure.Parent.Plan.Draft.Account == current.Account
                && item.Plan.Exposure.Parent.Plan.Draft.Instrument.ConId == current.Instrument.ConId;
        });
        if (replacementTarget)
            throw new InvalidOperationException(
                "The selected order is a recorded replacement target, not a root entry. Select an entry order.");

        // The ledger's own row is used, not the caller's, so status and prices come from the
        // current snapshot.
        ObservedOrderTicketSeed seed = FromRootLimit(matches[0]);
        // Prefer a current unique runtime row. The read-only ledger supplies the
        // account and price, but still must never become quote/protection truth.
        ResolvedInstrument[] runtime = [.. context.Market.Where(item => !item.IsSystemInstrument
            && item.Instrument.ConId == seed.Instrument.ConId
            && item.Instrument.StableKey == seed.Instrument.StableKey).Select(item => item.Instrument)];
        // Zero or several non-system runtime rows with this contract id and stable key both fail.
        if (runtime.Length != 1)
            throw new InvalidOperationException(
                "The observed order instrument is not uniquely resolved in the current workspace.");
        return seed with { Instrument = runtime[0] };
    }

    public static ObservedOrderTicketSeed FromRootLimit(ObservedOrder observed)
    {
        BrokerOrder order = observed.Order;
        if (!observed.ObservedInCurrentSnapshot)
            throw new InvalidOperationException(
                "Only a root order observed in the current order snapshot can seed a new ticket.");
        if (order.ParentId != 0)
            throw new InvalidOperationException(
                "Select the root entry order; a child/protection order is not enough to seed a new ticket.");
        if (!order.Side.Equals("BUY", StringComparison.OrdinalIgnoreCase)
            && !order.Side.Equals("SELL", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("The observed order side is not a supported BUY/SELL entry.");

        bool limit = order.OrderType.Equals("LMT", StringComparison.OrdinalIgnoreCase);
        if (!limit || order.LimitPrice is not { } price || price <= 0)
            throw new InvalidOperationException(
                "Only a root limit order with a positive observed limit can seed the manual ticket.");
        // Quantity must be a positive whole number; 2.5 fails because truncation gives 2.
        if (string.IsNullOrWhiteSpace(order.Account) || order.Quantity is not { } quantity || quantity <= 0
            || quantity != decimal.Truncate(quantity))
            throw new InvalidOperationException("The observed root order has no usable account or quantity.");

        string symbol = string.IsNullOrWhiteSpace(order.Instrument.DisplaySymbol)
            ? order.Instrument.Symbol : order.Instrument.DisplaySymbol;
        // Keep the recorded facts separate from the future decision. There are
        // no quote, risk approval or stop snapshots available to copy here.
        string description = $"Observed order {order.OrderId} / permanent {order.PermanentId} · {symbol} · {(order.Completed ? order.Status : observed.LastStatus?.Status ?? order.Status)}. This only seeds a new review draft; stop and target are not copied.";
        // BUY maps to Buy and anything else to Sell, which is safe only because the side was
        // limited to BUY or SELL above. The description shows the order's own status once it is
        // completed, and otherwise the latest status update when one is present.
        return new ObservedOrderTicketSeed(
            order.Account, order.Instrument,
            order.Side.Equals("BUY", StringComparison.OrdinalIgnoreCase) ? OrderDirection.Buy : OrderDirection.Sell,
            quantity, price, description);
    }
}
