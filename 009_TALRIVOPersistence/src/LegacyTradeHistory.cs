/*
 * Checks an exported completed-trades table row by row, then totals a filtered slice of the trades
 * it kept. Review turns each row into a LegacyCompletedTrade and records issues. An issue flagged
 * true comes from a failed field or a conflicting duplicate, and that row is dropped. An issue
 * flagged false only annotates the row. Rows sharing an account and local id are merged. Analyze
 * requires a review whose CanAnalyze is true, filters its trades by a LegacyTradeSelection, and
 * builds per-currency, per-strategy, per-instrument and per-entry-date totals through one Totals
 * helper that shares a single issue list.
 */
using System.Globalization;

namespace TALRIVO.Persistence;

/// <summary>Review and pure display projection for exported completed trades.</summary>
public static class LegacyTradeHistory
{
    /// <summary>
    /// Integer and date parsing and formatting use this culture, so results do not depend on the
    /// machine's locale.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>Review a completed-trades source without side effects.</summary>
    public static LegacyTradeReview Review(
        LegacyExchangeDataset source, CancellationToken token = default)
    {
        // Only a Trades source is reviewed; any other family throws before any row is read.
        if (source.Format.Family != LegacyExchangeFamily.Trades)
            throw new ArgumentException("Choose a Trades source.", nameof(source));
        var issues = new List<LegacyTradeIssue>();
        var trades = new List<LegacyCompletedTrade>();
        // seen maps an account and local id to the first trade kept for that key. identity holds
        // that row's canonical content, so later rows with the same key can be compared in full.
        var seen = new Dictionary<(string Account, int LocalId), LegacyCompletedTrade>();
        var identity = new Dictionary<(string Account, int LocalId), string>();
        for (var i = 0; i < source.Rows.Count; i++)
        {
            token.ThrowIfCancellationRequested();
            // Row numbers are 1-based, and every issue raised in this iteration carries this same
            // number.
            var row = i + 1;
            var fields = source.Rows[i];
            var invalid = false;
            // Fail is the only reader path that sets invalid, and a row marked invalid is later
            // skipped. The readers' other checks add issues flagged false and return null.
            void Fail(string message)
            {
                invalid = true;
                issues.Add(new LegacyTradeIssue(row, true, message));
            }
            // Null, empty and whitespace-only values all count as unknown and return null. A value
            // with leading or trailing spaces is returned untrimmed, so " ES" and "ES" stay
            // distinct labels.
            string? Text(string name)
            {
                var value = fields.GetValueOrDefault(name);
                if (string.IsNullOrWhiteSpace(value))
                {
                    issues.Add(new LegacyTradeIssue(
                        row, false, name + " absent/blank: label unknown."));
                    return null;
                }
                if (value != value.Trim())
                {
                    issues.Add(new LegacyTradeIssue(
                        row, false, name + " contains surrounding spaces; its identity is kept exactly."));
                }
                return value;
            }
            decimal? Value(string name)
            {
                // Only an absent column is treated as unknown. A present value is trimmed before
                // LegacyDecimal.TryParse, and any value that call rejects makes the row invalid.
                var value = fields.GetValueOrDefault(name);
                if (value is null)
                {
                    issues.Add(new LegacyTradeIssue(
                        row, false, name + " absent: amount unknown."));
                    return null;
                }
                if (LegacyDecimal.TryParse(
                    value.Trim(), out var parsed))
                {
                    return parsed;
                }
                Fail(name + ": finite decimal value required.");
                return null;
            }
            int? Count(string name, bool positive)
            {
                var value = fields.GetValueOrDefault(name);
                if (value is null)
                {
                    issues.Add(new LegacyTradeIssue(
                        row, false, name + " absent: value unknown."));
                    return null;
                }
                // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 5"
                // parses. With positive set, the minimum is 1; otherwise 0 passes. For example,
                // "-3" fails both ways, while "0" passes only when positive is false.
                if (int.TryParse(value, NumberStyles.Integer,
                    Invariant, out var parsed) &&
                    (positive ? parsed > 0 : parsed >= 0))
                    return parsed;
                Fail(name + (positive
                    ? ": positive integer required."
                    : ": nonnegative integer required."));
                return null;
            }
            DateOnly When(string name)
            {
                // Used only to identify the regulatory/account date; the
                // exported clock correction is unknown and is never invented.
                var raw = fields.GetValueOrDefault(name);
                // The hh specifier only accepts hours 01 to 12, so an hour of 13 fails. The
                // round-trip comparison also rejects text that parses but does not format back to
                // exactly the same string. A missing column gives null, which does not parse.
                if (DateTime.TryParseExact(
                    raw, "yyyy-MM-dd hh:mm:ss",
                    Invariant, DateTimeStyles.None, out var value) &&
                    value.ToString("yyyy-MM-dd hh:mm:ss", Invariant) == raw)
                {
                    // An exported 12-hour value has no AM/PM designator. Keep
                    // its calendar date, but never infer a down-conversion.
                    return DateOnly.FromDateTime(value);
                }
                Fail(name + ": expected exported yyyy-MM-dd hh:mm:ss (12-hour " +
                     "clock without AM/PM).");
                // The row is already invalid at this point, so this default date is never compared
                // or kept.
                return default;
            }
            var id = fields.GetValueOrDefault("id_trade");
            // For example, "ACC_45" gives account "ACC" and local 45. "ACC_4_5" splits into three
            // parts and "_45" has a blank account, so both fail.
            var separator = id?.Split('_');
            int local = 0;
            if (separator is not { Length: 2 } ||
                string.IsNullOrWhiteSpace(separator[0]) ||
                !int.TryParse(separator[1], NumberStyles.Integer,
                    Invariant, out local))
            {
                Fail("id_trade: expected an unambiguous source account_localId; " +
                     "it is not an IB execution ID.");
            }
            // When the id did not split into two parts, the account is empty, so the trade still
            // gets a non-null value; that row is invalid anyway.
            var account = separator is { Length: 2 } ? separator[0] : "";
            if (account != account.Trim())
            {
                issues.Add(new LegacyTradeIssue(
                    row, false,
                    "Source account contains surrounding spaces; kept exactly."));
            }
            // Both dates are read before anything is compared, so each bad date gets its own
            // issue.
            var entryDate = When("datetime_entry");
            var exitDate = When("datetime_exit");
            // The order is compared only when nothing has failed yet, because a failed date comes
            // back as the default value.
            if (!invalid && exitDate < entryDate)
                Fail("Exit calendar date precedes entry; no clock correction is inferred.");
            id ??= "";
            // The trade is built even for an invalid row, so every field reader still runs and
            // reports its issues for that row before the row is skipped.
            var trade = new LegacyCompletedTrade(
                id, account, local,
                Text("type"), Text("symbol"), Text("currency"), Text("order_action"),
                fields.GetValueOrDefault("datetime_entry") ?? "",
                fields.GetValueOrDefault("datetime_exit") ?? "",
                entryDate, exitDate,
                Value("price_entry"), Value("price_exit"),
                Count("quantity", true), Count("timeintrade", false),
                Value("pl_brute"), Value("pl_nette"), Value("commission"),
                Text("strategy"), new List<int> { row });
            if (invalid) continue;
            if (trade.Side is not ("BUY" or "SELL"))
                issues.Add(new LegacyTradeIssue(
                    row, false, "Unrecognized source side; kept without deriving an execution."));
            if (trade.Gross is { } gross &&
                trade.Commission is { } commission &&
                trade.Net is { } net)
            {
                // Decimal subtraction throws OverflowException rather than wrapping, and either
                // outcome is only advisory. For example, gross 10 and commission 1.5 match a net
                // of 8.5, while a net of 8 adds the warning.
                try { if (gross - commission != net) issues.Add(new LegacyTradeIssue(row, false,
                    "Source net differs from gross minus commission; exported amounts retained.")); }
                catch (OverflowException) { issues.Add(new LegacyTradeIssue(row, false,
                    "Gross minus commission exceeds decimal capacity; source amounts retained.")); }
            }
            // Canonical fields are sorted by name; this canonical form is
            // complete row content, not GUI-table projection content.
            var content = string.Join("", fields.OrderBy(
                f => f.Key, StringComparer.Ordinal).Select(
                f => $"{f.Key.Length}:{f.Key}" +
                     (f.Value is null ? "-1:" : f.Value.Length + ":" + f.Value)));
            var key = (trade.Account, trade.LocalId);
            // A repeated key with identical content only appends its row number to the first
            // trade's SourceRows. Different content adds an issue flagged true and drops the later
            // row, leaving the first row's trade in the result.
            if (seen.TryGetValue(key, out var kept))
            {
                // The canonical form writes each name and value with a length prefix and writes a
                // null value as -1:. For example, fields b="x" and a=null give "1:a-1:1:b1:x", so
                // equal strings mean equal rows.
                if (identity[key] != content)
                    issues.Add(new LegacyTradeIssue(
                        row, true,
                        $"Conflicting source identity {trade.Id}; no correction " +
                        $"order is known (first row {kept.SourceRows[0]})."));
                else { ((List<int>)kept.SourceRows).Add(row); issues.Add(new LegacyTradeIssue(
                    row, false, "Identical duplicate grouped with all source row numbers.")); }
            }
            else { seen.Add(key, trade); identity.Add(key, content); trades.Add(trade); }
        }
        // Each record is copied with its row list wrapped read-only, so callers of the review
        // cannot append rows.
        return new LegacyTradeReview(
            source.Sha256, source.Rows.Count,
            trades.Select(t => t with
            { 
              SourceRows = ((List<int>)t.SourceRows).AsReadOnly()
            }).ToArray(), issues);
    }

    /// <summary>
    /// Select, precisely total, and group a reviewed snapshot. The result
    /// contains no file path and never recomputes an external total.
    /// </summary>
    public static LegacyTradeProjection Analyze(
        LegacyTradeReview review, LegacyTradeSelection selection,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        if (!review.CanAnalyze)
            throw new InvalidOperationException(
                "Resolve all Trades source errors before analysis.");
        // Either bound may be null, and the order of the bounds is checked only when both are set.
        if (selection.FromEntryDate is { } from &&
            selection.ThroughEntryDate is { } through && from > through)
            throw new ArgumentException("First entry date must not follow the last entry date.");
        // The account must match exactly. An UnknownCurrencyOnly or UnknownStrategyOnly flag keeps
        // only trades whose label is null and overrides the matching value. Otherwise a null
        // selection value accepts every label. Both date bounds are inclusive. The result runs
        // newest entry date first, with ties broken by first source row.
        var trades = review.Trades.Where(t =>
            t.Account == selection.Account &&
            (selection.UnknownCurrencyOnly
                ? t.Currency is null
                : selection.Currency is null || t.Currency == selection.Currency) &&
            (selection.UnknownStrategyOnly
                ? t.Strategy is null
                : selection.Strategy is null || t.Strategy == selection.Strategy) &&
            (selection.FromEntryDate is not { } first ||
                t.EntryDate >= first) &&
            (selection.ThroughEntryDate is not { } last ||
                t.EntryDate <= last))
            .OrderByDescending(t => t.EntryDate)
            .ThenBy(t => t.SourceRows[0]).ToArray();
        // All Totals calls add to this one list, so overflow notes from all four groupings arrive
        // in evaluation order.
        var issues = new List<string>();
        LegacyTradeTotals Totals(
            IEnumerable<LegacyCompletedTrade> input, string? currency, string scope)
        {
            token.ThrowIfCancellationRequested();
            var group = input.ToArray();
            // Win, loss and flat counts, the extremes and the rate use only trades with a known
            // net. The unknown count is the remainder of the group.
            var decisive = group.Where(t => t.Net is not null).ToArray();
            decimal? Sum(Func<LegacyCompletedTrade, decimal?> field, string name)
            {
                // Without a currency, only holding minutes are summed. A single missing value
                // anywhere in the group makes that total null rather than a partial sum.
                if (currency is null && name != "holding minutes") return null;
                if (group.Any(t => field(t) is null)) return null;
                try
                {
                    // Decimal addition throws on overflow. That is caught here, recorded under the
                    // scope and field name, and the total becomes null.
                    decimal total = 0;
                    foreach (var t in group)
                    {
                        token.ThrowIfCancellationRequested();
                        total += field(t)!.Value;
                    }
                    return total;
                }
                catch (OverflowException)
                {
                    issues.Add(scope +
                        ": " + name + " exceeds decimal capacity; total unknown, source amounts retained.");
                    return null;
                }
            }
            var net = Sum(t => t.Net, "net");
            var minutes = Sum(t => t.HoldingMinutes, "holding minutes");
            // Largest and smallest net are reported only when at least one net is known and the
            // currency is known.
            var extremes = decisive.Length != 0 && currency is not null;
            // Averages divide by every trade in the group, not only those with a known net, and
            // stay null when the sum is null. The group is never empty because it comes from a
            // grouping. The rate counts zero nets as winners, so nets 5, 0 and -2 give 2 * 100 /
            // 3, about 66.67.
            return new LegacyTradeTotals(
                currency, group.Length,
                decisive.Count(t => t.Net > 0), decisive.Count(t => t.Net == 0),
                decisive.Count(t => t.Net < 0), group.Length - decisive.Length,
                Sum(t => t.Gross, "gross"), Sum(t => t.Commission, "commissions"),
                net,
                net / group.Length,
                extremes ? decisive.Max(t => t.Net) : null,
                extremes ? decisive.Min(t => t.Net) : null,
                decisive.Length == 0 ? null
                    : (decimal)decisive.Count(t => t.Net >= 0) * 100 / decisive.Length,
                minutes / group.Length);
        }
        // Ordinal ordering puts null labels before any text. Per-day totals run oldest date first,
        // although the trade list runs newest first. Tuple scopes print like "(USD, Alpha)".
        // issues is the last argument, so the Totals calls in the preceding arguments have already
        // filled it.
        return new LegacyTradeProjection(selection, trades,
            trades.GroupBy(t => t.Currency, StringComparer.Ordinal)
                .OrderBy(g => g.Key, StringComparer.Ordinal)
                .Select(g => Totals(g, g.Key, "Currency " + g.Key)).ToArray(),
            trades.GroupBy(t => (t.Currency, t.Strategy))
                .OrderBy(g => g.Key.Currency, StringComparer.Ordinal)
                .ThenBy(g => g.Key.Strategy, StringComparer.Ordinal)
                .Select(g => new LegacyTradeGroup(g.Key.Currency, g.Key.Strategy,
                    null, null, Totals(g, g.Key.Currency,
                        "Strategy " + g.Key.ToString()))).ToArray(),
            trades.GroupBy(t => (t.Currency, t.Type, t.Symbol))
                .OrderBy(g => g.Key.Currency, StringComparer.Ordinal)
                .ThenBy(g => g.Key.Type, StringComparer.Ordinal)
                .ThenBy(g => g.Key.Symbol, StringComparer.Ordinal)
                .Select(g => new LegacyTradeGroup(g.Key.Currency, null,
                    g.Key.Type, g.Key.Symbol, Totals(g, g.Key.Currency,
                        "Instrument " + g.Key.ToString()))).ToArray(),
            trades.GroupBy(t => (t.EntryDate, t.Currency))
                .OrderBy(g => g.Key.EntryDate)
                .ThenBy(g => g.Key.Currency, StringComparer.Ordinal)
                .Select(g => new LegacyTradeDay(g.Key.EntryDate, g.Key.Currency,
                    Totals(g, g.Key.Currency,
                        "Entry date " + g.Key.ToString()))).ToArray(), issues);
    }
}
