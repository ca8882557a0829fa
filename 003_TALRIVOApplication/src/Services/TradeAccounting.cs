/*
 * Builds a first-in-first-out trade accounting report from a trading ledger snapshot. It first
 * checks the opening lots and the execution correction flags, then drops superseded revisions and
 * groups the remaining executions by contract key. Within each contract, executions in time order
 * are matched against a queue of open lots, which produces closed lots with gross and fee-adjusted
 * profit plus the open lots left over. A contract with unusable economics, unknown opening
 * inventory or an execution that cannot be placed is skipped with an issue instead of failing the
 * report. The closed lots then feed currency, daily and strategy totals, a realized curve and an
 * input hash.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class TradeAccounting
{
    /// <summary>
    /// Throws on a faulted ledger, on invalid opening lots, and on duplicate or inconsistent
    /// execution IDs. Problems confined to one contract only add issues and skip that contract.
    /// </summary>
    public static TradeAccountingReport Build(
        TradingLedgerSnapshot snapshot,
        TradeAccountingConfiguration configuration,
        string productVersion)
    {
        if (snapshot.State == TradingLedgerState.Faulted)
            throw new InvalidOperationException(
                "A faulted ledger cannot publish an accounting reconstruction. Reload or reconcile its recorded input first.");
        // The reporting zone is resolved before any other work, so an unknown zone ID fails the
        // whole build.
        var zone = TimeZoneInfo.FindSystemTimeZoneById(configuration.ReportingTimeZoneId);
        // Copies the opening lots into an array, so the validation, the grouping and the
        // configuration stored in the report all see the same sequence.
        configuration = configuration with
        {
            OpeningLots = (configuration.OpeningLots
                ?? throw new ArgumentException("Opening lots cannot be null.")).ToArray()
        };
        if (configuration.OpeningLots.Any(lot => lot is null ||
                lot.Instrument is null || string.IsNullOrWhiteSpace(lot.Id) ||
                lot.SignedQuantity == 0 || lot.Price <= 0 || lot.OpenedAtUtc == default) ||
            configuration.OpeningLots.GroupBy(lot => lot.Id, StringComparer.Ordinal)
                .Any(group => group.Count() != 1))
        {
            throw new ArgumentException("Opening lots require unique IDs, non-zero signed quantities and positive prices.");
        }
        // Sorting by execution ID makes the report's execution list and the hash basis independent
        // of the order in the snapshot.
        var observed = snapshot.Executions.OrderBy(row => row.Execution.ExecutionId, StringComparer.Ordinal).ToArray();
        if (observed.GroupBy(row => row.Execution.ExecutionId, StringComparer.Ordinal)
            .Any(group => group.Count() != 1))
        {
            throw new InvalidDataException("Duplicate execution IDs in the accounting input.");
        }
        // Maps each correction family to the execution ID with the greatest suffix in that family,
        // which is taken as the latest revision.
        var latest = observed
            .GroupBy(row => TradingLedger.CorrectionFamily(row.Execution.ExecutionId).Family)
            .ToDictionary(group => group.Key,
                group => group.MaxBy(row =>
                    TradingLedger.CorrectionFamily(row.Execution.ExecutionId).Suffix)!.Execution.ExecutionId);
        // A row must be flagged superseded exactly when it is not its family's latest revision.
        // With two revisions, the lower-suffix row must be superseded and the higher one must not.
        if (observed.Any(row => row.Superseded !=
            (latest[TradingLedger.CorrectionFamily(row.Execution.ExecutionId).Family] !=
             row.Execution.ExecutionId)))
        {
            throw new InvalidDataException(
                "Execution correction flags do not match the latest received revisions.");
        }
        // Each family's earliest first-observation ordinal is used later to break equal
        // timestamps, so a corrected execution keeps the place its first revision had.
        var familyOrder = observed
            .GroupBy(row => TradingLedger.CorrectionFamily(row.Execution.ExecutionId).Family)
            .ToDictionary(group => group.Key,
                group => group.Min(row => row.FirstObservationOrdinal));
        var effective = observed.Where(row => !row.Superseded).ToArray();
        var strategies = StrategyLookup(snapshot);
        var closed = new List<AccountedTradeLot>();
        var open = new List<AccountedOpenLot>();
        var issues = new List<TradeAccountingIssue>();
        var openingsByInstrument = configuration.OpeningLots
            .GroupBy(lot => Key(lot.Instrument))
            .ToDictionary(group => group.Key, group => group.ToArray());
        var rowsByInstrument = effective
            .GroupBy(row => Key(row.Execution.Instrument))
            .ToDictionary(group => group.Key, group => group.ToArray());
        // The union of both key sets lets a contract with opening lots but no executions still
        // report those lots as open.
        foreach (var key in rowsByInstrument.Keys.Concat(openingsByInstrument.Keys)
            .Distinct().Order(StringComparer.Ordinal))
        {
            var rows = rowsByInstrument.GetValueOrDefault(key, Array.Empty<ObservedExecution>());
            var openings = openingsByInstrument.GetValueOrDefault(key, Array.Empty<TradeOpeningLot>());
            var instruments = rows.Select(row => row.Execution.Instrument)
                .Concat(openings.Select(lot => lot.Instrument)).ToArray();
            // The array is never empty, because the key came from at least one of the two
            // dictionaries. Its first element is the reference every other instrument is compared
            // against.
            var instrument = instruments[0];
            // If the reference instrument itself is unsupported, its own Economics call fails, so
            // that case also lands here.
            if (instruments.Any(item => !Economics(item, out var itemsMultiplier) ||
                itemsMultiplier != EconomicsValue(instrument) || item.Currency != instrument.Currency ||
                item.SecurityType != instrument.SecurityType))
            {
                issues.Add(new(key, "", "Missing, conflicting or unsupported contract economics; this contract was not matched."));
                continue;
            }
            if (!configuration.AssumeFlatBeforeFirstExecution && openings.Length == 0)
            {
                issues.Add(new(key, "",
                    "Opening inventory is unknown. Supply opening lots or explicitly assume flat before the first execution."));
                continue;
            }
            // Opposing opening lots throw and abort the whole build, rather than being recorded as
            // an issue.
            if (openings.Select(lot => Math.Sign(lot.SignedQuantity)).Distinct().Count() > 1)
                throw new ArgumentException("Opening FIFO inventory cannot contain opposing lots for the same contract.");
            var multiplier = EconomicsValue(instrument);
            var timed = new List<Timed>();
            var brokenIdentity = false;
            foreach (var row in rows)
            {
                var execution = row.Execution;
                var shapeValid = row.Execution.Account == snapshot.Account &&
                    row.Execution.Quantity > 0 && row.Execution.Price > 0 &&
                    Direction(row.Execution.Side) != 0;
                var parsedTime = TradeExecutionTime.TryParse(
                    execution.BrokerTime, configuration.UnzonedBrokerTimeZoneId,
                    out var timestamp, out var timeIssue);
                // An execution time later than its first receipt counts as a future time. When no
                // receipt time exists, the snapshot's last receipt time is used instead.
                if (!shapeValid || !parsedTime ||
                    timestamp > (row.FirstReceivedAtUtc ?? snapshot.LastReceivedAtUtc))
                {
                    // The loop continues after a broken row, so every bad execution in the
                    // contract gets its own issue before the contract is dropped.
                    brokenIdentity = true;
                    issues.Add(new(key, execution.ExecutionId, parsedTime
                        ? "Invalid execution identity, side, quantity, price or future execution time."
                        : timeIssue));
                    continue;
                }
                // Missing receipt evidence only adds an issue, and the execution is still
                // accounted.
                if (row.FirstObservationOrdinal <= 0 || row.FirstReceivedAtUtc is null)
                {
                    issues.Add(new(key, execution.ExecutionId,
                        "Original receipt evidence is missing; equal-time ordering cannot be proven."));
                }
                // Strategy may add its own issue when the attribution is missing or ambiguous.
                timed.Add(new(row, timestamp, familyOrder[TradingLedger.CorrectionFamily(execution.ExecutionId).Family],
                    Strategy(strategies, execution, issues)));
            }
            if (brokenIdentity)
            {
                issues.Add(new(key, "",
                    "The entire contract is excluded because an execution cannot be placed reliably in its inventory history."));
                continue;
            }
            // Every opening lot must be no later than the earliest effective execution of its
            // contract.
            if (timed.Count > 0 && openings.Any(lot => lot.OpenedAtUtc > timed.Min(item => item.Time)))
                throw new ArgumentException("Opening inventory must predate the first received effective execution for its contract.");
            if (timed.GroupBy(item => item.Time).Any(group => group.Count() > 1))
            {
                issues.Add(new(key, "",
                    "Equal broker timestamps use the first observation order of each correction family, then execution ID; exchange sequencing is not proven."));
            }
            // Opening lots enter the queue oldest first, with the sign of the quantity as the
            // direction and its absolute value as the quantity. Their IDs get an "opening:"
            // prefix.
            var queue = new Queue<Lot>(openings
                .OrderBy(lot => lot.OpenedAtUtc)
                .ThenBy(lot => lot.Id, StringComparer.Ordinal)
                .Select(lot => new Lot("opening:" + lot.Id, lot.OpenedAtUtc, Math.Sign(lot.SignedQuantity),
                    Math.Abs(lot.SignedQuantity), lot.Price, lot.NativeFees, lot.Strategy)));
            // Executions are ordered by time, then by family first-observation order, then by
            // execution ID, which matches the rule stated in the equal-timestamp issue.
            foreach (var item in timed.OrderBy(it => it.Time).ThenBy(it => it.Order)
                .ThenBy(it => it.Row.Execution.ExecutionId, StringComparer.Ordinal))
            {
                var row = item.Row;
                var execution = row.Execution;
                var direction = Direction(execution.Side);
                var remaining = execution.Quantity;
                decimal? remainingFee = NativeFee(row, issues, key);
                // The queue always holds lots of one direction. The opening lots share one sign,
                // and a remainder is enqueued only once the queue is empty or its head has the
                // same direction. An execution therefore either closes lots from the head or
                // extends the queue.
                while (remaining > 0 && queue.Count > 0 && queue.Peek().Direction != direction)
                {
                    var lot = queue.Peek();
                    var matched = Math.Min(remaining, lot.Quantity);
                    // Fees are split in proportion to the matched quantity. A long lot of 10 with
                    // a fee of 2, partly closed by selling 4, takes 0.8 here and keeps 1.2.
                    var entryFee = Allocate(lot.Fee, matched, lot.Quantity);
                    var exitFee = Allocate(remainingFee, matched, remaining);
                    // Multiplying by the lot direction makes profit positive for a winning trade
                    // on either side. A short at 100 bought back at 95 for 2 units with multiplier
                    // 1 gives (95-100)*2*-1*1 = 10.
                    var gross = (execution.Price - lot.Price) * matched * lot.Direction * multiplier;
                    // The signed quantity is positive for a closed long lot and negative for a
                    // closed short lot.
                    closed.Add(new(key, instrument.DisplaySymbol, instrument.Currency, multiplier, lot.Id,
                        execution.ExecutionId, lot.Time, item.Time, matched * lot.Direction, lot.Price, execution.Price, gross,
                        entryFee, exitFee, entryFee is null || exitFee is null ? null : gross - entryFee.Value - exitFee.Value,
                        lot.Strategy, item.Strategy));
                    lot.Quantity -= matched;
                    // Nullable arithmetic keeps an unknown fee unknown for the rest of the lot's
                    // life.
                    lot.Fee -= entryFee;
                    remaining -= matched;
                    remainingFee -= exitFee;
                    if (lot.Quantity == 0)
                        queue.Dequeue();
                }
                // Any unmatched remainder becomes a new lot at the execution's price and carries
                // the execution's unallocated fee.
                if (remaining > 0)
                    queue.Enqueue(new(execution.ExecutionId, item.Time, direction, remaining, execution.Price, remainingFee, item.Strategy));
            }
            // Whatever remains in the queue after the last execution is reported as open
            // inventory, with its direction folded back into the quantity sign.
            open.AddRange(queue.Select(lot => new AccountedOpenLot(key, instrument.DisplaySymbol,
                instrument.Currency, lot.Id, lot.Time, lot.Quantity * lot.Direction, lot.Price,
                lot.Fee, lot.Strategy)));
        }
        // Closed lots are ordered by close time, then closing ID, then opening ID, so the report
        // order does not depend on the order in which contracts were processed.
        closed = closed.OrderBy(lot => lot.ClosedAtUtc)
            .ThenBy(lot => lot.ClosingExecutionId, StringComparer.Ordinal)
            .ThenBy(lot => lot.OpeningExecutionId, StringComparer.Ordinal).ToList();
        var totals = closed.GroupBy(lot => lot.Currency).OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => Aggregate(group, group.Key, null, null)).ToArray();
        // Days are taken in the reporting time zone, so a close near midnight UTC can fall on the
        // previous or the next local day.
        var daily = closed.GroupBy(lot => (Currency: lot.Currency,
                Day: DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(lot.ClosedAtUtc, zone).DateTime)))
            .OrderBy(group => group.Key.Day).ThenBy(group => group.Key.Currency, StringComparer.Ordinal)
            .Select(group => Aggregate(group, group.Key.Currency, group.Key.Day, null)).ToArray();
        // Strategy totals use the strategy of the opening side, not the closing side.
        var strategyTotals = closed.GroupBy(lot => (lot.Currency, lot.OpeningStrategy))
            .OrderBy(group => group.Key.Currency, StringComparer.Ordinal)
            .ThenBy(group => group.Key.OpeningStrategy, StringComparer.Ordinal)
            .Select(group => Aggregate(group, group.Key.Currency, null, group.Key.OpeningStrategy)).ToArray();
        var curve = RealizedCurve(closed);
        // The hash basis sorts the plan lists by ID. The opening lots keep the order in which they
        // were supplied.
        var basis = new
        {
            snapshot.Account, snapshot.Connection, snapshot.State, snapshot.LastReceivedAtUtc,
            Executions = observed,
            Intentions = snapshot.Intents.OrderBy(item => item.Id, StringComparer.Ordinal),
            Liquidations = snapshot.Liquidations.OrderBy(item => item.Id, StringComparer.Ordinal),
            Protections = snapshot.Protections.OrderBy(item => item.Id, StringComparer.Ordinal),
            configuration
        };
        return new()
        {
            Account = snapshot.Account,
            Connection = snapshot.Connection,
            SourceState = snapshot.State,
            ProductVersion = productVersion,
            Configuration = configuration,
            ObservedThroughUtc = snapshot.LastReceivedAtUtc,
            InputSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(basis))),
            EffectiveExecutions = effective.Length,
            SupersededExecutions = observed.Length - effective.Length,
            Executions = observed,
            Intentions = snapshot.Intents.OrderBy(item => item.Id, StringComparer.Ordinal).ToArray(),
            Liquidations = snapshot.Liquidations.OrderBy(item => item.Id, StringComparer.Ordinal).ToArray(),
            Protections = snapshot.Protections.OrderBy(item => item.Id, StringComparer.Ordinal).ToArray(),
            ClosedLots = closed,
            OpenLots = open,
            Totals = totals,
            Daily = daily,
            Strategies = strategyTotals,
            RealizedCurve = curve,
            Issues = issues
        };
    }

    /// <summary>
    /// Produces one point for each distinct close time within each currency, carrying the
    /// cumulative net profit and its drawdown from the running peak. Nets of 10 and then 4 give a
    /// peak of 10 and a drawdown of 6. Because the peak starts at 0, a first net of -5 gives a
    /// drawdown of 5.
    /// </summary>
    internal static IReadOnlyList<RealizedTradePoint> RealizedCurve(IEnumerable<AccountedTradeLot> closed)
    {
        var result = new List<RealizedTradePoint>();
        foreach (var currency in closed.OrderBy(lot => lot.ClosedAtUtc)
            .GroupBy(lot => lot.Currency).OrderBy(group => group.Key, StringComparer.Ordinal))
        {
            decimal cumulative = 0;
            decimal? fees = 0, exits = 0, peak = 0;
            // Ordering by close time before grouping keeps these groups in chronological order.
            foreach (var exit in currency.GroupBy(lot => lot.ClosedAtUtc))
            {
                cumulative += exit.Sum(lot => lot.GrossProfit);
                // Once any fee is unknown, the running sum stays null, so the net and the peak
                // remain null for every later point in that currency.
                fees += SumKnown(exit.Select(lot => lot.EntryFees));
                exits += SumKnown(exit.Select(lot => lot.ExitFees));
                var afterEntry = cumulative - fees;
                var net = afterEntry is null || exits is null ? null : afterEntry - exits;
                // The null-forgiving access is reached only while the net is known, and in that
                // case every earlier peak was known too.
                peak = net is null ? null : Math.Max(peak!.Value, net.Value);
                result.Add(new(currency.Key, exit.Key, net,
                    net is null || peak is null ? null : peak.Value - net.Value));
            }
        }
        return result;
    }

    /// <summary>
    /// Holds the order-ID range [First, First + Count) reserved under a reference, for one client,
    /// account and instrument.
    /// </summary>
    private sealed record Attribution(string Reference, string Account, string InstrumentKey,
        int Client, int First, int Count, string? Strategy);

    private sealed record Timed(ObservedExecution Row, DateTimeOffset Time, long Order, string? Strategy);

    /// <summary>
    /// Indexes the strategy of recorded intents, liquidations and protections by reference. Intents
    /// must reserve exactly 3 order IDs and the others exactly 1, and only plans on the snapshot's
    /// connection are kept.
    /// </summary>
    private static ILookup<string, Attribution> StrategyLookup(TradingLedgerSnapshot snapshot)
    {
        List<Attribution> result = [];

        void Add(string reference, string connection, BracketDraft draft, OrderIdReservation ids, int count)
        {
            if (connection == snapshot.Connection && ids.Count == count)
                result.Add(new(reference, draft.Account, Key(draft.Instrument), ids.ClientId, ids.FirstOrderId, count, draft.Strategy));
        }

        foreach (var intention in snapshot.Intents)
            Add(intention.Plan.Reference, intention.Plan.Connection.Key, intention.Plan.Draft,
                intention.Plan.Reservation, 3);
        foreach (var liquidation in snapshot.Liquidations)
            Add(liquidation.Id, liquidation.Plan.Connection.Key, liquidation.Plan.Parent.Plan.Draft,
                liquidation.Plan.Reservation, 1);
        foreach (var protection in snapshot.Protections)
        {
            var parent = protection.Plan.Exposure.Parent.Plan.Draft;
            Add(protection.Id, protection.Plan.Exposure.Connection.Key, parent,
                protection.Plan.Exposure.Reservation, 1);
            // A protection with a one-cancels-all target also registers that target's reservation
            // under the protection's ID.
            if (protection.Plan.OcaTarget is { } target)
                Add(protection.Id, protection.Plan.Exposure.Connection.Key, parent, target.Reservation, 1);
        }
        return result.ToLookup(item => item.Reference, StringComparer.Ordinal);
    }

    private static string Strategy(ILookup<string, Attribution> attribution,
        BrokerExecution execution, List<TradeAccountingIssue> issues)
    {
        // The cast to long keeps First + Count from overflowing int when the range ends near
        // int.MaxValue.
        var matches = attribution[execution.OrderReference]
            .Where(item => item.Account == execution.Account && item.InstrumentKey == Key(execution.Instrument) &&
                item.Client == execution.ClientId && execution.OrderId >= item.First &&
                execution.OrderId < (long)item.First + item.Count)
            .Select(item => item.Strategy)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        // Blank strategies were removed, so one remaining value means every matching reservation
        // agrees on it.
        if (matches.Length == 1)
            return matches[0]!;
        issues.Add(new(Key(execution.Instrument), execution.ExecutionId,
            matches.Length > 1
                ? "Conflicting strategy attribution; execution remains unassigned."
                : "No matching recorded local intention; execution remains unassigned."));
        return "Unassigned";
    }

    /// <summary>
    /// Nets that are null fail all three comparisons and are counted as unevaluated. Three wins,
    /// one loss and one unknown give 4 evaluated lots and a win rate of 75. Holding time is
    /// averaged by quantity: 2 units held 60s and 1 unit held 30s give (120 + 30) / 3 = 50s.
    /// </summary>
    internal static TradeAccountingAggregate Aggregate(IEnumerable<AccountedTradeLot> source,
        string currency, DateOnly? day, string? strategy)
    {
        var lots = source.ToArray();
        var wins = lots.Count(lot => lot.NetProfit > 0);
        var losses = lots.Count(lot => lot.NetProfit < 0);
        var neutral = lots.Count(lot => lot.NetProfit == 0);
        var evaluated = wins + losses + neutral;
        var totalQuantity = lots.Sum(lot => Math.Abs(lot.SignedQuantity));
        var gross = lots.Sum(lot => lot.GrossProfit);
        var entry = SumKnown(lots.Select(lot => lot.EntryFees));
        var exit = SumKnown(lots.Select(lot => lot.ExitFees));
        var fees = entry is null || exit is null ? (decimal?)null : entry.Value + exit.Value;
        return new(currency, day, strategy, lots.Length,
            totalQuantity,
            gross, fees, fees is null ? null : gross - fees.Value, wins, losses, neutral,
            lots.Length - evaluated,
            evaluated == 0 ? null : 100m * wins / evaluated,
            totalQuantity == 0 ? null : lots.Sum(lot => lot.HoldingTime.TotalSeconds *
                (double)Math.Abs(lot.SignedQuantity)) / (double)totalQuantity);
    }

    private static decimal? NativeFee(ObservedExecution row, List<TradeAccountingIssue> issues, string key)
    {
        var com = row.Commission;
        // A commission is used only when it has an amount, belongs to this execution ID and is in
        // the instrument's currency.
        if (com is { Amount: { } amount } && com.ExecutionId == row.Execution.ExecutionId &&
            com.Currency == row.Execution.Instrument.Currency)
        {
            return amount;
        }
        issues.Add(new(key, row.Execution.ExecutionId,
            "Commission missing, invalid or in another currency; net profit stays unknown, with no inferred FX."));
        return null;
    }

    private static decimal? Allocate(decimal? amount, decimal quantity, decimal remaining) =>
        quantity == remaining ? amount : amount is null ? null : amount.Value * quantity / remaining;

    /// <summary>
    /// Returns null as soon as any value is unknown, and 0 for an empty sequence.
    /// </summary>
    private static decimal? SumKnown(IEnumerable<decimal?> values)
    {
        decimal total = 0;
        foreach (var value in values)
        {
            if (value is null) return null;
            total += value.Value;
        }
        return total;
    }

    /// <summary>
    /// An unrecognized side maps to 0, which makes the execution fail the shape check.
    /// </summary>
    private static int Direction(string side) => side switch { "BUY" or "BOT" => 1, "SELL" or "SLD" => -1, _ => 0 };
    /// <summary>
    /// A positive contract ID takes precedence. Otherwise the stable key is upper-cased, so keys
    /// that differ only in case share one contract.
    /// </summary>
    private static string Key(ResolvedInstrument instrument) =>
        instrument.ConId > 0 ? $"IB:{instrument.ConId}" : "KEY:" + instrument.StableKey.ToUpperInvariant();

    private static decimal EconomicsValue(ResolvedInstrument instrument) =>
        Economics(instrument, out var multiplier) ? multiplier : 0;

    /// <summary>
    /// Only STK and FUT are supported. A stock with a blank multiplier gets 1. In every other case
    /// the multiplier must parse in the invariant culture and be positive, and a failed parse
    /// leaves 0 in the out value.
    /// </summary>
    private static bool Economics(ResolvedInstrument instrument, out decimal multiplier)
    {
        multiplier = 1;
        return instrument.SecurityType is "STK" or "FUT" &&
            !string.IsNullOrWhiteSpace(instrument.Currency) &&
            !string.IsNullOrWhiteSpace(instrument.StableKey) &&
            (instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier) ||
             decimal.TryParse(instrument.Multiplier, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out multiplier) && multiplier > 0);
    }

    /// <summary>
    /// The class is mutable, so the matching loop can reduce a lot's quantity and fee in place
    /// while the lot is still at the head of the queue.
    /// </summary>
    private sealed class Lot(string id, DateTimeOffset time, int direction, decimal quantity,
        decimal price, decimal? fee, string? strategy)
    { public string Id = id; public string? Strategy = strategy; public DateTimeOffset Time = time;
      public int Direction = direction; public decimal Quantity = quantity; public decimal Price = price;
      public decimal? Fee = fee; }
}
