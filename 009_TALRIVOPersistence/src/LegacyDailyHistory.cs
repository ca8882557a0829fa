/*
 * Turns raw Daily legacy rows into validated sessions, then into day-by-day comparisons against an
 * optional benchmark. Review checks each row, records errors and notes by one-based row number,
 * and groups identical duplicates under one label-and-date key. Analyze accepts only a review
 * whose CanAnalyze holds, and pairs each session with the previous recorded session of the same
 * label. Ratios, percentages and differences go through small helpers that return null instead of
 * throwing on overflow or non-positive prices.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Globalization;

namespace TALRIVO.Persistence;

public static class LegacyDailyHistory
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    public static LegacyDailyReview Review(LegacyExchangeDataset source, CancellationToken token = default)
    {
        if (source.Format.Family != LegacyExchangeFamily.Daily)
            throw new ArgumentException("Choose a Daily source.", nameof(source));
        List<LegacyDailyIssue> issues = [];
        Dictionary<(string Series, DateOnly Date), LegacyDailySession> sessions = [];
        for (int i = 0; i < source.Rows.Count; i++)
        {
            token.ThrowIfCancellationRequested();
            int row = i + 1;
            IReadOnlyDictionary<string, string> fields = source.Rows[i];
            bool invalid = false;
            // Bad marks the row invalid so no session is built from it, while Note only records a
            // non-blocking remark.
            void Bad(string message) { invalid = true; issues.Add(new(row, true, message)); }
            void Note(string message) => issues.Add(new(row, false, message));
            // Values are trimmed, and an absent field yields null, which the numeric checks treat
            // as unknown rather than invalid.
            string? Get(string name) => fields.GetValueOrDefault(name)?.Trim();
            decimal? Number(string name)
            {
                string? text = Get(name);
                if (text is null) return null;
                if (LegacyDecimal.TryParse(text, out decimal value)) return value;
                Bad(name + ": finite decimal value required.");
                return null;
            }
            string? series = Get("stock");
            if (string.IsNullOrWhiteSpace(series)) Bad("Missing source instrument label (stock).");
            string? dateText = Get("date");
            if (!DateOnly.TryParseExact(dateText, "yyyyMMdd", Invariant, DateTimeStyles.None, out DateOnly date))
                Bad("Invalid date; expected yyyyMMdd.");
            else if (dateText == "00010101") Bad("00010101 is the invalid-date sentinel cleaned by the legacy application.");
            decimal? open = Number("ouverture"), high = Number("haut"), low = Number("bas"), close = Number("cloture");
            decimal? reportedChange = Number("perf"), volumeDecimal = Number("volume");
            int? volume = null;
            if (volumeDecimal is { } vd)
            {
                // Rejects values such as 12.5, -3 or anything above Int32.MaxValue before the
                // cast, so the cast neither truncates nor overflows.
                if (vd < 0m || vd > int.MaxValue || decimal.Truncate(vd) != vd) Bad("volume: non-negative Int32 required.");
                else volume = (int)vd;
            }
            // Zero prices count as unknown placeholders, so the range checks and ratios below skip
            // them.
            open = Known(open); high = Known(high); low = Known(low); close = Known(close);
            if (open is null || high is null || low is null || close is null)
                Note("Incomplete OHLC: absent or zero prices remain unknown.");
            if (volume is null or 0) Note("Volume unknown: absent or zero may be a legacy placeholder.");
            // Lifted comparisons with a null price are false, so a missing open or close never
            // makes the range inconsistent.
            if (high is { } h && low is { } l && h < l || high is { } h2 && (open > h2 || close > h2) ||
                low is { } l2 && (open < l2 || close < l2)) Bad("Inconsistent OHLC range; no session is inferred from this row.");
            // Perf is compared with close/open × 100 rounded to four places: open 50 and close 51
            // give 102, and a perf within 0.0001 of that matches. A zero perf is not checked.
            if (reportedChange is { } reported && reported != 0 && Ratio(open, close) is { } implied &&
                !MatchesIndex(reported, implied)) Note("Source perf differs from the rounded close/open base-100 index; calculations use prices.");
            if (!invalid)
            {
                var candidate = new LegacyDailySession(series!, date, open, high, low, close, volume, reportedChange, new List<int> { row });
                if (sessions.TryGetValue((series!, date), out LegacyDailySession? existing))
                {
                    // The duplicate is compared with the untrimmed raw fields of the first row
                    // grouped under the key. Any difference in the key set or in exact text counts
                    // as a conflict, and the earlier session stays.
                    var first = source.Rows[existing.SourceRows[0] - 1];
                    if (first.Count != fields.Count || first.Any(pair => !fields.TryGetValue(pair.Key, out string? value) || value != pair.Value))
                        Bad("Conflicting rows for the same source label and date; no automatic correction is chosen.");
                    else { ((List<int>)existing.SourceRows).Add(row); Note("Identical duplicate grouped; all original row numbers are retained."); }
                }
                else sessions.Add((series!, date), candidate);
            }
        }
        // SourceRows is built as a List so that duplicates can append to it, and is wrapped
        // read-only here. Ordering by ordinal label and then by date makes the result independent
        // of row order.
        return new(source.Sha256, source.Rows.Count, sessions.Values.Select(s => s with { SourceRows = ((List<int>)s.SourceRows).AsReadOnly() })
            .OrderBy(s => s.Series, StringComparer.Ordinal).ThenBy(s => s.Date).ToArray(), issues);
    }
    public static IReadOnlyList<LegacyDailyAnalysisRow> Analyze(LegacyDailyReview review, string series, DateOnly throughDate,
        string? benchmark = null, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        if (!review.CanAnalyze) throw new InvalidOperationException("Resolve all Daily source errors before analysis.");
        var primary = review.Sessions.Where(session => session.Series == series && session.Date <= throughDate).OrderBy(session => session.Date).ToArray();
        // With no benchmark this set is empty, because every session has a non-blank label.
        // ToDictionary relies on Review keeping one session per label and date.
        var benchmarkSessions = review.Sessions.Where(session => session.Series == benchmark && session.Date <= throughDate)
            .ToDictionary(session => session.Date);
        DateOnly[] dates = benchmarkSessions.Keys.Order().ToArray();
        var benchmarkPrevious = new Dictionary<DateOnly, LegacyDailySession>();
        // Maps each benchmark date to the benchmark session recorded just before it, so sessions
        // on the 3rd and the 6th give 6th → 3rd, bridging gaps by recorded rather than calendar
        // dates.
        for (int i = 1; i < dates.Length; i++) benchmarkPrevious[dates[i]] = benchmarkSessions[dates[i - 1]];
        var rows = new List<LegacyDailyAnalysisRow>();
        for (int i = 0; i < primary.Length; i++)
        {
            token.ThrowIfCancellationRequested();
            // On the first session previous is null, so every value based on the previous session
            // stays null.
            LegacyDailySession session = primary[i], previous = i == 0 ? null! : primary[i - 1];
            decimal? dayPercent = Percent(previous?.Close, session.Close), excess = null;
            // Status is narrowed step by step, and the last assignment reached names the first
            // condition that failed.
            string? status = benchmark is null ? "No benchmark selected" : "Benchmark session missing";
            if (benchmark is not null && benchmarkSessions.TryGetValue(session.Date, out LegacyDailySession? bench))
            {
                status = "Previous recorded session missing";
                if (previous is not null && benchmarkPrevious.TryGetValue(session.Date, out LegacyDailySession? priorBench))
                {
                    status = "Reference dates differ";
                    // Excess is computed only when both series step from the same earlier date, so
                    // both percentages cover the same interval.
                    if (previous.Date == priorBench.Date)
                    {
                        decimal? benchPercent = Percent(priorBench.Close, bench.Close);
                        status = "Positive reference and close required";
                        if (dayPercent is not null && benchPercent is not null)
                        {
                            // For example, day +2 (50 → 51) and benchmark −1 (200 → 198) give an
                            // excess of 3 percentage points.
                            excess = Difference(dayPercent, benchPercent);
                            status = excess is null ? "Difference exceeds decimal range" : "Same recorded dates · difference in percentage points";
                        }
                    }
                }
            }
            decimal? variation = null;
            // The gap in price points between the previous close and today's open; overflow leaves
            // it null.
            try { if (session.Open is { } open && previous?.Close is { } prior) variation = open - prior; }
            catch (OverflowException) { }
            // The three percentages are close-to-close, open-to-close and previous-close-to-open.
            rows.Add(new(session, previous?.Date, previous?.Close, dayPercent, Percent(session.Open, session.Close),
                variation, Percent(previous?.Close, session.Open), excess, status));
        }
        return rows;
    }
    private static decimal? Known(decimal? value) => value == 0m ? null : value;
    private static bool MatchesIndex(decimal source, decimal ratio)
    { try { return Math.Abs(source - decimal.Round(ratio, 4, MidpointRounding.ToEven)) <= 0.0001m; } catch (OverflowException) { return false; } }
    private static decimal? Difference(decimal? left, decimal? right)
    { try { return left is { } l && right is { } r ? l - r : null; } catch (OverflowException) { return null; } }
    private static decimal? Ratio(decimal? from, decimal? to)
    { try { const decimal Base = 100m; return from is > 0 && to is > 0 ? to / from * Base : null; } catch (OverflowException) { return null; } }
    private static decimal? Percent(decimal? from, decimal? to)
    { decimal? ratio = Ratio(from, to); return ratio is null ? null : ratio.Value - 100m; }
}
