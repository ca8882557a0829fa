/*
 * Turns one captured portfolio and trading ledger into account dashboard data, and can verify a
 * saved export by rebuilding it. Build checks that the snapshots are complete and, for live
 * sources, that they match the connected session. It gathers human-readable reasons, blanks
 * stop-risk and value figures when the data is incomplete, groups intents by strategy, counts slot
 * occupancy and stamps a SHA-256 hash of the serialized configuration and input. ReadVerifiedAsync
 * deserializes an export, rebuilds it from its own captured input and rejects any difference.
 * Build does not call ProjectPositions or ProjectOrders; they are separate row projections.
 */
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Builds an auditable account dashboard from one captured, verified observation set.</summary>
public static class AccountDashboard
{
    /// <summary>
    /// Drops zero-quantity positions and sorts the rest by display name with ordinal comparison, so
    /// row order does not depend on culture. Each row's status text comes from PositionStatus.
    /// </summary>
    public static IReadOnlyList<AccountDashboardPositionObservation> ProjectPositions(PortfolioSnapshot portfolio, DateTimeOffset now, TimeSpan maxAge) =>
        [.. portfolio.Positions.Where(position => position.Quantity != 0).OrderBy(position => Display(position.Instrument), StringComparer.Ordinal).Select(position =>
            new AccountDashboardPositionObservation(position.Instrument.StableKey, Display(position.Instrument), position.Instrument.SecurityType,
                position.Instrument.Currency, position.Quantity, position.AverageCost, position.ReceivedAtUtc, PositionStatus(portfolio, position, now, maxAge)))];

    public static IReadOnlyList<AccountDashboardOrderObservation> ProjectOrders(TradingLedgerSnapshot ledger, DateTimeOffset now, TimeSpan maxAge)
    {
        // Entry orders are keyed with the same Key helper as the rows below, so the relation
        // lookup depends on both using the "ClientId:OrderId" form.
        var entryKeys = AccountEntryOccupancy.EntryOrders(ledger, ledger.Account).Select(Key).ToHashSet();
        // Computed once for the whole ledger; each observed row reuses the same issue text.
        var snapshotIssue = OrderSnapshotIssue(ledger, now, maxAge);
        // Descending on a boolean puts active orders first, then sorts by display name and order
        // id.
        return [.. ledger.Orders.OrderByDescending(item => !item.Order.Completed && !TradingLedger.Terminal(item.LastStatus?.Status ?? item.Order.Status))
            .ThenBy(item => Display(item.Order.Instrument), StringComparer.Ordinal).ThenBy(item => item.Order.OrderId)
            .Select(item => {
                var order = item.Order;
                var key = Key(item);
                // A completed order keeps its own status; otherwise the latest status update, if
                // any, overrides it.
                var current = order.Completed ? order.Status : item.LastStatus?.Status ?? order.Status;
                var active = !order.Completed && !TradingLedger.Terminal(current);
                // The first matching case wins. An entry order with a nonzero ParentId is still
                // reported as "Entry reservation"; an active order with ParentId 0 that is not an
                // entry becomes "Root / external".
                var relation = entryKeys.Contains(key) ? "Entry reservation"
                    : order.ParentId != 0 ? "Child / protection candidate"
                    : active ? "Root / external"
                    : "Completed or historical";
                // Rows absent from the current snapshot are called unverified whatever the ledger
                // state is. Observed rows get the ledger-wide issue appended after "Observed row,
                // but ".
                var status = !item.ObservedInCurrentSnapshot
                    ? "Historical / unverified; capacity and risk remain unknown."
                    : snapshotIssue is null ? "Observed in the current complete order snapshot."
                    : "Observed row, but " + snapshotIssue;
                return new AccountDashboardOrderObservation(order.OrderId, order.PermanentId, order.ParentId, order.Instrument.StableKey, Display(order.Instrument),
                    relation, order.Side, order.OrderType, order.Quantity, item.ExecutionQuantity, item.LastStatus?.Remaining, current, order.Completed,
                    item.ObservedInCurrentSnapshot, ledger.LastReceivedAtUtc, status, item.Reconciliation);
            })];
    }

    public static AccountDashboardExport Build(AccountDashboardInput input, AccountDashboardConfiguration configuration, string productVersion)
    {
        // Validation runs before Policy() so the policy is only derived from a validated
        // configuration.
        configuration.Validate();
        // Enum.IsDefined rejects numeric values that name no member, such as an unknown number
        // read from JSON.
        if (!Enum.IsDefined(input.Source)) throw new ArgumentException("Unknown dashboard observation source.");
        var policy = configuration.Policy();
        var portfolio = input.Portfolio; var ledger = input.Ledger; var now = input.PositionUtc;
        List<string> reasons = [];
        if (!ObservedAccountSnapshots.Complete(ledger.Account, portfolio, ledger, now, policy.MaxAccountAge)) reasons.Add("Complete matching account and order snapshots are required at the analysis clock; missing, stale or future observations stay unknown.");
        // Live data needs a Connected session with a connect time no later than now and a
        // connection key equal to the ledger's. The ledger account must appear in the
        // comma-separated managed accounts; " A1, B2" splits to "A1" and "B2". Both snapshots must
        // start at or after the connection time.
        if (input.Source is AccountDashboardSource.LiveObservation && (input.Session is not { State: BrokerConnectionState.Connected, ConnectedAtUtc: { } connected } session ||
            BrokerConnectionIdentity.From(session).Key != ledger.Connection ||
            connected > now || !session.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(ledger.Account) ||
            portfolio.StartedAtUtc is null || ledger.StartedAtUtc is null || portfolio.StartedAtUtc < connected || ledger.StartedAtUtc < connected))
            reasons.Add("Live observations require the current connected broker account and snapshots from that connection epoch.");
        // Only the reasons gathered so far decide completeness; stop-risk reasons added later do
        // not change it.
        var complete = reasons.Count == 0;
        var activePositions = portfolio.Positions.Count(position => position.Quantity != 0);
        var entryOrders = AccountEntryOccupancy.EntryOrders(ledger, ledger.Account);
        // Any active order not seen in the current snapshot makes the whole dashboard incomplete.
        if (AccountEntryOccupancy.ActiveOrders(ledger).Any(order => !order.ObservedInCurrentSnapshot))
        { complete = false; reasons.Add("Previously recorded working orders remain unverified in this snapshot."); }
        var stop = AccountStopRiskCalculator.Observe(ledger.Account, policy, portfolio, ledger, now);
        // When incomplete, all risk totals become null and the completeness reasons are merged,
        // without duplicates, into the stop result.
        if (!complete) stop = stop with { ExistingRisk = null, ReservedRisk = null, TotalRisk = null, Reasons = [.. stop.Reasons.Concat(reasons).Distinct()] };
        reasons.AddRange(stop.Reasons);
        // Intents are filtered to this account and sorted by id with ordinal comparison, so the
        // output is deterministic and a rebuild in ReadVerifiedAsync can serialize identically.
        var intents = ledger.Intents.Where(intent => intent.Plan.Draft.Account == ledger.Account).OrderBy(intent => intent.Id, StringComparer.Ordinal).ToArray();
        var assessments = intents.Select(intent => BracketProtectionEvaluator.EvaluateObserved(intent, portfolio, ledger, now, policy.MaxAccountAge)).ToArray();
        // ToDictionary throws on a duplicate intent id, as does the component dictionary below.
        var byId = assessments.ToDictionary(item => item.IntentId, StringComparer.Ordinal);
        var components = stop.Components.ToDictionary(item => item.IntentId, StringComparer.Ordinal);
        var strategies = intents.GroupBy(intent => intent.Plan.Draft.Strategy).OrderBy(group => group.Key, StringComparer.Ordinal).Select(group => {
            var rows = group.Select(intent => byId[intent.Id]).ToArray();
            // Only intents whose protection state is actually known take part in the risk and
            // protection counts.
            var known = rows.Where(item => item.State is not (BracketProtectionState.Unknown or BracketProtectionState.NoProtectionRequired)).ToArray();
            decimal? risk = null;
            // Risk is reported only when every known intent has a stop component; with no known
            // intents the sum is 0. On decimal overflow the risk stays null and a reason is added.
            if (complete && known.All(item => components.ContainsKey(item.IntentId)))
                try { risk = known.Sum(item => components[item.IntentId].Risk); } catch (OverflowException) { reasons.Add($"Strategy {group.Key} stop risk exceeds the supported numeric range."); }
            // The counts are reconciled intents, intents needing no protection, protected open
            // intents, over-protected intents, and intents that block entries or have an unknown
            // open quantity.
            return new AccountDashboardStrategy(group.Key, group.Count(intent => intent.State == OrderIntentState.Reconciled),
                rows.Count(item => item.State == BracketProtectionState.NoProtectionRequired), known.Count(item => item.OpenQuantity is > 0 && !item.BlocksNewEntries),
                known.Count(item => item.State == BracketProtectionState.OverProtected), known.Count(item => item.BlocksNewEntries || item.OpenQuantity is null),
                risk, [.. group.Select(item => item.Id)]);
        }).ToArray();
        // The four keys are processed in a fixed order, so the values array has a stable layout.
        var values = Array.ConvertAll(["NetLiquidation", "AvailableFunds", "RealizedPnL", "UnrealizedPnL"], key => {
            var matches = portfolio.Values.Where(value => value.Key == key && value.Currency == configuration.Currency).ToArray();
            // Exactly one match is required; two rows for the same key and currency count as
            // ambiguous.
            var value = matches.Length == 1 ? matches[0] : null;
            // The value must fall between the portfolio start and now and be no older than
            // MaxAccountAge. If StartedAtUtc is null, the lifted comparison is false, so the value
            // is withheld.
            var ok = complete && value?.Number is not null && value.ReceivedAtUtc <= now && value.ReceivedAtUtc >= portfolio.StartedAtUtc && now - value.ReceivedAtUtc <= policy.MaxAccountAge;
            return new AccountDashboardValue(key, ok ? value!.Number : null, value?.ReceivedAtUtc,
                ok ? "Reported account value; broker reset/valuation time is not inferred."
                : matches.Length == 0 ? "No value in the selected currency." : matches.Length > 1 ? "Ambiguous account value."
                : "Unavailable amount or incomplete/stale/future observation.");
        });
        // The checked addition throws OverflowException instead of wrapping.
        int? observedOccupancy = complete ? checked(activePositions + entryOrders.Count) : null;
        // Clamped at zero: with MaximumSlots 5 and 7 observed, remaining is 0, not -2.
        int? remainingSlots = observedOccupancy is { } observed ? Math.Max(0, configuration.MaximumSlots - observed) : null;
        var summary = new AccountDashboardSnapshot(now, ledger.Account, ledger.Connection, complete, activePositions, entryOrders.Count, observedOccupancy,
            remainingSlots, stop, values, strategies, assessments, [.. reasons.Distinct()]);
        // The hash covers only configuration and input; productVersion is stored but not hashed.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(new { configuration, input });
        // The schema number and method string must match what ReadVerifiedAsync accepts.
        return new AccountDashboardExport(1, "observed-account-dashboard-v1", productVersion, Convert.ToHexString(SHA256.HashData(bytes)), configuration, input, summary);
    }

    /// <summary>
    /// Falls back from display symbol to symbol to stable key, skipping blank or whitespace-only
    /// values.
    /// </summary>
    private static string Display(ResolvedInstrument instrument) => !string.IsNullOrWhiteSpace(instrument.DisplaySymbol) ? instrument.DisplaySymbol
        : !string.IsNullOrWhiteSpace(instrument.Symbol) ? instrument.Symbol : instrument.StableKey;
    private static string Key(ObservedOrder item) => $"{item.Order.ClientId}:{item.Order.OrderId}";
    /// <summary>
    /// The checks run in order and the first failure sets the text. A non-positive maxAge always
    /// marks the position as too old.
    /// </summary>
    private static string PositionStatus(PortfolioSnapshot portfolio, AccountPosition position, DateTimeOffset now, TimeSpan maxAge) => portfolio.State != PortfolioState.Ready
        ? $"Portfolio {portfolio.State}: {portfolio.Message}" : !portfolio.AccountReady ? "IB account is not ready; position evidence is unavailable."
        : !portfolio.PositionsComplete ? "Position snapshot is incomplete; this quantity is provisional."
        : portfolio.StartedAtUtc is not { } started || position.ReceivedAtUtc < started ? "Position receipt predates the current portfolio snapshot epoch."
        : position.ReceivedAtUtc > now ? "Position receipt is ahead of the analysis clock."
        : maxAge <= TimeSpan.Zero || now - position.ReceivedAtUtc > maxAge ? "Position observation is older than " + Age(maxAge) + "."
        : "Observed in the current complete position snapshot.";

    /// <summary>
    /// Returns a lowercase fragment meant to follow "Observed row, but ", or null when the ledger
    /// is ready, complete and fresh.
    /// </summary>
    private static string? OrderSnapshotIssue(TradingLedgerSnapshot ledger, DateTimeOffset now, TimeSpan maxAge)
    {
        if (ledger.State != TradingLedgerState.Ready) return $"the order ledger is {ledger.State}: {ledger.Message}";
        if (!ledger.OpenOrdersComplete || !ledger.CompletedOrdersComplete || !ledger.ExecutionsComplete)
            return "the order/execution snapshot is incomplete";
        // A receipt earlier than the snapshot start is treated the same as a missing timestamp.
        if (ledger.StartedAtUtc is not { } started || ledger.LastReceivedAtUtc is not { } received || received < started)
            return "the order snapshot has no coherent receipt epoch";
        if (received > now) return "the order snapshot receipt is ahead of the analysis clock";
        if (maxAge <= TimeSpan.Zero || now - received > maxAge) return "the order snapshot is older than " + Age(maxAge);
        return null;
    }

    /// <summary>
    /// A whole number of seconds prints as "90 seconds"; 1.5 seconds falls back to
    /// TimeSpan.ToString.
    /// </summary>
    private static string Age(TimeSpan value) => value.TotalSeconds == Math.Truncate(value.TotalSeconds)
        ? $"{value.TotalSeconds:0} seconds" : value.ToString();

    /// <summary>Read and verify every captured dashboard input and the derived result under culture-independent semantics.</summary>
    public static async Task<AccountDashboardExport> ReadVerifiedAsync(Stream stream, CancellationToken token = default)
    {
        // A JSON null literal deserializes to null and is rejected here.
        var export = await JsonSerializer.DeserializeAsync<AccountDashboardExport>(stream, cancellationToken: token)
            ?? throw new InvalidDataException("Missing dashboard export.");
        if (export.SchemaVersion != 1 || export.Method != "observed-account-dashboard-v1")
            throw new InvalidDataException("Unsupported account dashboard export.");
        // Rebuilding reruns every validation in Build, so an invalid stored configuration or
        // source throws rather than returning.
        var recalculated = Build(export.Input, export.Configuration, export.ProductVersion);
        // Comparing the full serializations means any difference in figures, reasons, ordering or
        // hash fails verification.
        if (JsonSerializer.Serialize(export) != JsonSerializer.Serialize(recalculated))
            throw new InvalidDataException("Account dashboard differs from its captured inputs.");
        return export;
    }
}

/// <summary>
/// A labelled value and detail for display, with a tone that defaults to Neutral.
/// </summary>
public sealed record AccountDashboardSummaryMetric(
    string Label,
    string Value,
    string Detail,
    AccountDashboardSummaryTone Tone = AccountDashboardSummaryTone.Neutral);
