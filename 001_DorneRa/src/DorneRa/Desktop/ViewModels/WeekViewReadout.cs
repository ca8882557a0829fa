/*
 * Builds the read-only week view for one instrument from its recorded daily sessions: up to five
 * past sessions, then the current session if one exists for the market date. From the oldest kept
 * session's reference close to the newest session's close it derives a window change percent. It
 * also composes a period/source line and a detail line with the market time zone. The static
 * formatters turn nullable values into display strings with invariant culture and show "—" for
 * missing values, so the rows read the same under any locale.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record WeekViewReadout(
    IReadOnlyList<DailyAnalysisRow> Columns,
    decimal? RecordedWindowChangePercent,
    string PeriodText,
    string SourceText)
{
    public static WeekViewReadout Create(InstrumentDailyAnalysis daily, ResolvedInstrument instrument)
    {
        // Keeps only past, non-current sessions before the market date, keeps the last entry in
        // source order when a date repeats, sorts by date and keeps the five most recent.
        var historicalDays = daily.Sessions
            .Where(day => !day.IsCurrentSession && day.Date < daily.MarketDate)
            .GroupBy(day => day.Date)
            .Select(group => group.Last())
            .OrderBy(day => day.Date)
            .TakeLast(5)
            .ToArray();
        // The current session must match the market date exactly; it is added after the history as
        // the final column.
        var currentDay = daily.Sessions.LastOrDefault(day =>
            day.IsCurrentSession && day.Date == daily.MarketDate);
        var first = historicalDays.FirstOrDefault();
        var last = historicalDays.LastOrDefault();

        // The change needs a positive reference close dated strictly before the first kept day and
        // a positive last close, otherwise it is null. Example: reference close 100 and last close
        // 110 give (110/100 − 1)·100 = 10, shown as "+10".
        decimal? recordedWindowChange = first is not null
            && first.ReferenceClose is > 0m
            && first.ReferenceDate is { } referenceDate
            && referenceDate < first.Date
            && last?.Close is > 0m
            ? (last.Close.Value / first.ReferenceClose.Value - 1m) * 100m
            : null;

        var period = first is null
            ? "No recorded historical sessions"
            : $"{historicalDays.Length} recorded historical sessions · reference {first.ReferenceDate?.ToString("yyyy-MM-dd") ?? "unknown"} → {last!.Date:yyyy-MM-dd}";
        var source = $"{period} · window change {Signed(recordedWindowChange)}% · current observation excluded";

        var zone = MarketSessionResolver.ResolveTimeZone(instrument.TimeZoneId);
        var timeZoneFact = zone is null
            ? "unknown market zone (UTC fallback)"
            : instrument.TimeZoneId;
        var detail = $"{instrument.DisplaySymbol} · {instrument.StableKey} · {instrument.Currency} · market date {daily.MarketDate:yyyy-MM-dd} · {timeZoneFact}. "
            + "Recorded daily sessions; absent dates are not filled. Historical Trend uses rounded close/open; current Trend uses the recorded intraday Base100 difference. "
            + "Relative pp uses dated daily benchmark returns.";

        // The window change above is computed from history alone, even when the current day is
        // included as a column.
        return new WeekViewReadout(
            currentDay is null ? historicalDays : [.. historicalDays, currentDay],
            recordedWindowChange,
            source,
            detail);
    }

    /// <summary>
    /// The pattern drops trailing zeros, so 12.50 prints as "12.5".
    /// </summary>
    public static string Number(decimal? value)
        => value?.ToString("0.############################", CultureInfo.InvariantCulture) ?? "—";

    /// <summary>
    /// Only strictly positive values get a plus sign; zero prints "0" and negatives keep their own
    /// minus.
    /// </summary>
    public static string Signed(decimal? value)
        => value is > 0m ? "+" + Number(value) : Number(value);

    public static string Volume(long? value)
        => value?.ToString("N0", CultureInfo.InvariantCulture) ?? "—";

    public static string[] Metrics(DailyAnalysisRow day, DeskPriceFormat? display = null)
        =>
        [
            Price(day.Close, display), Signed(day.ChangePercent), Volume(day.Volume),
            Price(day.Open, display), Price(day.High, display), Price(day.Low, display),
            Signed(day.Trend.Value), Signed(day.RelativeChangePercent)
        ];

    /// <summary>
    /// Without a price format, prices fall back to plain number formatting.
    /// </summary>
    private static string Price(decimal? value, DeskPriceFormat? display)
        => display?.Format(value, "—") ?? Number(value);
}
