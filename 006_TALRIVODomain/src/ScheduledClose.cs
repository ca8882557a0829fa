/*
 * Defines the records that describe a scheduled close of a bracket order, and the checks that
 * guard them. A close target names the parent intent, account, connection and instrument. Progress
 * pairs a task definition and occurrence with a phase, an optional command reference and optional
 * exposure evidence. ValidateTarget checks the definition on its own; Validate runs it first, then
 * checks a trading event's identity, phase, occurrence ID, command reference and evidence against
 * that target, throwing InvalidDataException on the first failure.
 */
namespace TALRIVO.Domain;

/// <summary>
/// ValidateTarget rejects a target unless the risk is acknowledged and InstrumentKey equals the
/// definition's own InstrumentKey.
/// </summary>
public sealed record ScheduledCloseTarget(
    string ParentIntentId,
    string Account,
    string Connection,
    string InstrumentKey,
    bool CancellationAndMarketRiskAcknowledged);

public sealed record ScheduledCloseEvidence(
    string TradingGeneration,
    string PortfolioGeneration,
    DateTimeOffset ObservedAtUtc,
    decimal OpenQuantity,
    decimal AccountPosition,
    IReadOnlyList<ObservedOrder> Orders);

public sealed record ScheduledCloseProgress(
    SessionTaskDefinition Definition,
    SessionOccurrence Occurrence,
    ScheduledClosePhase Phase,
    DateTimeOffset UpdatedAtUtc,
    string Message)
{
    /// <summary>
    /// Set exactly when the phase is CancellationPrepared, CancellationObserved, LiquidationPrepared or
    /// LiquidationObserved, at most 100 characters.
    /// </summary>
    public string? CommandId { get; init; }

    public ScheduledCloseEvidence? Evidence { get; init; }
}

public static class ScheduledCloseContract
{
    /// <summary>
    /// A null definition, or any failing field, throws InvalidDataException. Weekdays must lie in 1
    /// to 127, OffsetMinutes within plus or minus 1440, and MaximumLatenessMinutes in 1 to 1440.
    /// </summary>
    public static void ValidateTarget(SessionTaskDefinition definition)
    {
        if (definition is null)
            throw new InvalidDataException("Missing scheduled close definition.");
        var target = definition.CloseTarget;
        if (definition.Action != SessionTaskAction.CloseBracket || definition.RequiresReview ||
            target is null || string.IsNullOrWhiteSpace(definition.Id) || definition.Id.Length > 100 ||
            string.IsNullOrWhiteSpace(definition.Name) || definition.Name.Length > 120 ||
            !Enum.IsDefined(definition.Trigger) || definition.Weekdays is < 1 or > 127 ||
            definition.OffsetMinutes is < -1440 or > 1440 ||
            definition.MaximumLatenessMinutes is < 1 or > 1440 ||
            string.IsNullOrWhiteSpace(target.ParentIntentId) || target.ParentIntentId.Length > 100 ||
            string.IsNullOrWhiteSpace(target.Account) || target.Account.Length > 100 ||
            string.IsNullOrWhiteSpace(target.Connection) || target.Connection.Length > 500 ||
            string.IsNullOrWhiteSpace(target.InstrumentKey) || target.InstrumentKey != definition.InstrumentKey ||
            !target.CancellationAndMarketRiskAcknowledged)
            throw new InvalidDataException("Select the exact bracket, account and connection, and acknowledge cancellation and market-execution risk.");
    }

    public static void Validate(TradingEvent item)
    {
        // A null ScheduledClose throws before anything else. ValidateTarget then guarantees
        // CloseTarget is non-null, so the null-forgiving access below holds.
        var progress = item.ScheduledClose ?? throw new InvalidDataException("Missing scheduled close progress.");
        ValidateTarget(progress.Definition);
        var target = progress.Definition.CloseTarget!;
        var occurrence = progress.Occurrence;
        if (occurrence is null || progress.Message is null)
            throw new InvalidDataException("Missing scheduled close occurrence or message.");
        // The event's Generation must be "scheduled-close:" plus the occurrence ID, and its
        // ReceivedAtUtc must equal progress.UpdatedAtUtc. Every phase other than Occurrence and
        // Closed needs a Running occurrence, and Closed needs a Completed one.
        if (item.Kind != TradingEventKind.ScheduledCloseChanged || item.Account != target.Account ||
            item.Connection != target.Connection || item.Generation != "scheduled-close:" + occurrence.Id ||
            progress.UpdatedAtUtc != item.ReceivedAtUtc || !Enum.IsDefined(progress.Phase) ||
            !Enum.IsDefined(occurrence.State) || occurrence.TaskId != progress.Definition.Id ||
            occurrence.Name != progress.Definition.Name || string.IsNullOrWhiteSpace(occurrence.Id) ||
            occurrence.Id.Length > 250 || occurrence.PlannedUtc > progress.UpdatedAtUtc ||
            occurrence.UpdatedUtc > progress.UpdatedAtUtc || occurrence.PlannedUtc == DateTimeOffset.MinValue ||
            progress.Message.Length > 8000 ||
            progress.Phase is not (ScheduledClosePhase.Occurrence or ScheduledClosePhase.Closed) && occurrence.State != SessionRunState.Running ||
            progress.Phase == ScheduledClosePhase.Closed && occurrence.State != SessionRunState.Completed)
            throw new InvalidDataException("Invalid scheduled close identity, phase or occurrence.");
        // Two ID forms pass. One is the task ID, a colon and the session date as yyyy-MM-dd. The
        // other is "manual:" followed by text that parses as a GUID in "N" format, which is 32 hex
        // digits with no hyphens.
        if (occurrence.Id != $"{progress.Definition.Id}:{occurrence.SessionDate:yyyy-MM-dd}" && (!occurrence.Id.StartsWith("manual:", StringComparison.Ordinal) || !Guid.TryParseExact(occurrence.Id[7..], "N", out _)))
            throw new InvalidDataException("Invalid scheduled or manual occurrence ID.");
        var commandPhase = progress.Phase is ScheduledClosePhase.CancellationPrepared or ScheduledClosePhase.CancellationObserved or ScheduledClosePhase.LiquidationPrepared or ScheduledClosePhase.LiquidationObserved;
        // The four command phases require a non-blank CommandId, and every other phase forbids
        // one. A present ID longer than 100 characters fails either way.
        if (commandPhase != !string.IsNullOrWhiteSpace(progress.CommandId) || progress.CommandId?.Length > 100)
            throw new InvalidDataException("Scheduled close command reference does not match its phase.");
        if (progress.Evidence is { } value)
        {
            // Needs at least three orders, each seen in the current snapshot and on the target
            // account and instrument, with distinct positive permanent IDs. Each execution
            // quantity must equal its last status's Filled value and not exceed a positive order
            // quantity. A Filled order must be fully executed.
            if (string.IsNullOrWhiteSpace(value.TradingGeneration) || string.IsNullOrWhiteSpace(value.PortfolioGeneration) ||
                value.ObservedAtUtc > progress.UpdatedAtUtc || value.OpenQuantity < 0 || value.Orders is null || value.Orders.Count < 3 ||
                value.Orders.Any(order => !order.ObservedInCurrentSnapshot || order.Order.Account != target.Account || order.Order.Instrument.StableKey != target.InstrumentKey || order.Order.PermanentId <= 0 || order.ExecutionQuantity < 0 || order.ExecutionQuantity != order.LastStatus?.Filled || order.Order.Quantity is not > 0 || order.Order.Quantity < order.ExecutionQuantity || OrderLiquidationContract.Status(order) == "Filled" && order.ExecutionQuantity != order.Order.Quantity) || value.Orders.Select(order => order.Order.PermanentId).Distinct().Count() != value.Orders.Count)
                throw new InvalidDataException("Invalid scheduled close exposure evidence.");
            // The entry is the one order whose reference matches the parent intent and whose
            // ParentId is 0; none or several is rejected below.
            var entries = value.Orders.Where(order => order.Order.OrderReference == target.ParentIntentId && order.Order.ParentId == 0).ToArray();
            // Every other order must trade the opposite side of the entry. Open quantity is entry
            // fills minus all other fills: a BUY entry filled 5 with exits filled 3 leaves 2, so
            // the account position must be +2, or −2 for a SELL entry.
            if (entries.Length != 1 || entries[0].Order.Side is not ("BUY" or "SELL") ||
                value.Orders.Where(order => order != entries[0]).Any(order => order.Order.Side != (entries[0].Order.Side == "BUY" ? "SELL" : "BUY")) ||
                entries[0].ExecutionQuantity - value.Orders.Where(order => order != entries[0]).Sum(order => order.ExecutionQuantity) != value.OpenQuantity ||
                value.AccountPosition != (entries[0].Order.Side == "BUY" ? value.OpenQuantity : -value.OpenQuantity))
                throw new InvalidDataException("Scheduled close fills and position do not explain the recorded exposure.");
        }
        // Closed additionally requires evidence showing zero open quantity, zero account position
        // and every order terminal.
        if (progress.Phase == ScheduledClosePhase.Closed && (progress.Evidence is not { } final || final.OpenQuantity != 0 || final.AccountPosition != 0 || final.Orders.Any(order => !OrderLiquidationContract.Terminal(order))))
            throw new InvalidDataException("Closing a scheduled run requires flat position and terminal-order evidence.");
    }
}
