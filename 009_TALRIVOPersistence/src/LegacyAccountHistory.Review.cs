/*
 * Checks each row of an Accounts export and turns the valid ones into observations. Rows keep
 * their 1-based source number in every issue. A row with a bad account label, date or decimal
 * field is recorded as an error and skipped. Rows whose fields match exactly are merged into one
 * observation. Review must produce a LegacyAccountReview whose CanAnalyze holds before Analyze
 * will accept it. Analyze groups one account's observations by date and keeps only the values that
 * all observations of that date share.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Linq;
namespace TALRIVO.Persistence;
/// <summary>
/// Reviews and projects Accounts exports. Source rows retain their original number for every issue.
/// </summary>
public static class LegacyAccountHistory
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// Issues built with true come only from Invalid and block the row; those built with false are
    /// notes and the row is still used.
    /// </summary>
    public static LegacyAccountReview Review(LegacyExchangeDataset source, CancellationToken token = default)
    {
        if (source.Format.Family != LegacyExchangeFamily.Accounts) throw new ArgumentException("Choose an Accounts source.", nameof(source));
        var issues = new List<LegacyAccountIssue>();
        var observations = new List<LegacyAccountObservation>();
        // Keyed by the field signature built below, so a second row with identical fields can find
        // the observation it repeats.
        var identical = new Dictionary<string, LegacyAccountObservation>(StringComparer.Ordinal);
        // Sets the row's Invalid flag instead of returning early, so every later check still runs
        // and one row can report several problems.
        static void Invalid(string message, ref List<LegacyAccountIssue> issues, ref Row row) { row.Invalid = true; issues.Add(new(row.Number, true, message)); }
        static string? Field(string name, ref Row row) => row.Fields.GetValueOrDefault(name)?.Trim();
        // An absent field gives a null value with a note only, while a present value that does not
        // parse makes the row invalid.
        static decimal? Number(string name, ref List<LegacyAccountIssue> issues, ref Row row)
        {
            var value = Field(name, ref row);
            if (value is null) { issues.Add(new(row.Number, false, name + " absent: value unknown.")); return null; }
            if (LegacyDecimal.TryParse(value, out var parsed)) return parsed;
            Invalid(name + ": finite decimal value required.", ref issues, ref row); return null;
        }
        for (var i = 0; i < source.Rows.Count; i++)
        {
            token.ThrowIfCancellationRequested();
            // Row numbers are 1-based, so the first data row is number 1.
            var row = new Row { Number = i + 1, Fields = source.Rows[i] };
            var account = row.Fields.GetValueOrDefault("account");
            // A label with outer spaces is kept untrimmed, so "A1" and " A1" remain different
            // accounts.
            if (string.IsNullOrWhiteSpace(account)) Invalid("Missing source account label.", ref issues, ref row);
            else if (account != account.Trim()) issues.Add(new(row.Number, false, "Account label has surrounding spaces; its identity is kept exactly as exported."));
            // A missing datetime field yields null, and the exact parse then fails, so the row
            // becomes invalid.
            if (!DateOnly.TryParseExact(row.Fields.GetValueOrDefault("datetime"), "yyyyMMdd", Invariant, DateTimeStyles.None, out var date))
                Invalid("Invalid date; expected yyyyMMdd.", ref issues, ref row);
            var values = new LegacyAccountValues(
                Number("netvalue", ref issues, ref row), Number("freecash", ref issues, ref row), Number("buyingpower", ref issues, ref row),
                Number("leverage", ref issues, ref row), Number("realised", ref issues, ref row), Number("unrealised", ref issues, ref row));
            // All six numeric fields were read before this point, so an invalid row has already
            // reported every bad value.
            if (row.Invalid) continue;
            // Each field is written as length-prefixed key and value, for example account=A1 gives
            // "7:account2:A1", and a null value gives "-1:". Sorting keys ordinally makes equal
            // rows give equal text whatever the field order.
            var signature = string.Join("", row.Fields.OrderBy(f => f.Key, StringComparer.Ordinal)
                .Select(f => $"{f.Key.Length}:{f.Key}{(f.Value is null ? "-1:" : f.Value.Length + ":" + f.Value)}"));
            // The cast holds because each observation is created with a List<int> just below, and
            // the later row number is added to that first observation.
            if (identical.TryGetValue(signature, out var first)) { ((List<int>)first.SourceRows).Add(row.Number); issues.Add(new(row.Number, false, "Identical duplicate grouped; original row numbers retained.")); continue; }
            var observation = new LegacyAccountObservation(account!, date, values, new List<int> { row.Number });
            observations.Add(observation); identical.Add(signature, observation);
        }
        // Marks every observation that shares an account and date with another one, reporting it
        // at its first source row.
        foreach (var group in observations.GroupBy(o => (o.Account, o.Date)).Where(g => g.Count() > 1))
            foreach (var o in group) issues.Add(new(o.SourceRows[0], false,
                "Several observations on this date; their intraday order is unknown. Only values shared by all observations are certain."));
        // Each observation's row list is wrapped read-only, so no more rows can be added through
        // the result.
        return new(source.Sha256, source.Rows.Count, observations.Select(o => o with { SourceRows = ((List<int>)o.SourceRows).AsReadOnly() }).ToArray(), issues);
    }

    /// <summary>
    /// Only observations of the given account on or before throughDate are used, one
    /// LegacyAccountDate per date in ascending order.
    /// </summary>
    public static LegacyAccountHistoryProjection Analyze(LegacyAccountReview review, string account, DateOnly throughDate, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        if (!review.CanAnalyze) throw new InvalidOperationException("Resolve all Accounts source errors before analysis.");
        var dates = new List<LegacyAccountDate>();
        foreach (var group in review.Observations.Where(o => o.Account == account && o.Date <= throughDate).GroupBy(o => o.Date).OrderBy(g => g.Key))
        {
            token.ThrowIfCancellationRequested();
            // Observations of one date are ordered by their first source row.
            var observations = group.OrderBy(o => o.SourceRows[0]).ToArray();
            decimal? Common(Func<LegacyAccountValues, decimal?> field)
            {
                // Taking two distinct values is enough to tell agreement: netvalue 100 and 100
                // gives 100, while 100 and 101 gives null. A value absent in every observation
                // stays null.
                var shared = observations.Select(o => field(o.Values)).Distinct().Take(2).ToArray();
                return shared.Length == 1 ? shared[0] : null;
            }
            var values = new LegacyAccountValues(Common(v => v.NetValue), Common(v => v.FreeCash),
                Common(v => v.BuyingPower), Common(v => v.Leverage), Common(v => v.Realised), Common(v => v.Unrealised));
            dates.Add(new(group.Key, values, observations));
        }
        return new(account, throughDate, dates);
    }
    /// <summary>
    /// A struct passed by ref, so the Invalid flag the local helpers set stays visible to the loop.
    /// </summary>
    private struct Row { public bool Invalid; public int Number; public IReadOnlyDictionary<string, string?> Fields; }
}
