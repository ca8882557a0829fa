/*
 * Builds the localized sentence that explains a daily row's relative comparison. The comparison
 * status picks a message, then the instrument's reference and session dates are added, and
 * benchmark dates only when a benchmark key exists. A last-observed UTC time is added only for the
 * current session.
 */
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using System;

namespace DorneRa.Desktop.Controls;

public static class DailyComparisonPresentation
{
    public static string Describe(DailyAnalysisRow row)
    {
        DailyRelativeComparison comparison = row.Comparison;
        // Each status gets its own message; any status not listed falls to the generic "comparison
        // unavailable" text.
        string status = comparison.Status switch
        {
            DailyRelativeStatus.Valid => Loc.Text("Trade_CS_Comparable_recorded_dates_5d77b7"),
            DailyRelativeStatus.NoBenchmark => Loc.Text("Trade_CS_No_daily_benchmark_d31bab"),
            DailyRelativeStatus.InstrumentPriceUnavailable => Loc.Text("Trade_CS_Instrument_last_price_unavailable_or_not_fresh_7c1758"),
            DailyRelativeStatus.BenchmarkPriceUnavailable => Loc.Text("Trade_CS_Benchmark_last_price_unavailable_or_not_fresh_c640d4"),
            DailyRelativeStatus.DateMismatch => Loc.Text("Trade_CS_Different_or_missing_end_dates_bccccf"),
            DailyRelativeStatus.InstrumentCloseUnavailable => Loc.Text("Trade_CS_Instrument_close_unavailable_391588"),
            DailyRelativeStatus.BenchmarkCloseUnavailable => Loc.Text("Trade_CS_Benchmark_close_unavailable_f7964d"),
            DailyRelativeStatus.InstrumentReferenceUnavailable => Loc.Text("Trade_CS_Instrument_dated_reference_close_unavailable_480635"),
            DailyRelativeStatus.BenchmarkReferenceUnavailable => Loc.Text("Trade_CS_Benchmark_dated_reference_close_unavailable_95032e"),
            DailyRelativeStatus.ReferenceDateMismatch => Loc.Text("Trade_CS_Different_reference_dates_7508b0"),
            _ => Loc.Text("Trade_CS_Comparison_unavailable_892f67")
        };
        // The date fields go through Day, so a missing date shows the localized "unknown" text
        // rather than an empty string.
        string dates = Loc.Format("Trade_CS_0_instrument_1_2_yyyy_MM_dd_a51eda",
            status,
            Day(row.ReferenceDate),
            row.Date) +
            (comparison.BenchmarkKey is null ? "" : Loc.Format("Trade_CS_benchmark_0_1_7b2b72", Day(comparison.BenchmarkReferenceDate), Day(comparison.BenchmarkDate)));
        // Needs both a current session and a known observation time; past sessions never show an
        // observed time.
        string observed = row.IsCurrentSession && row.PriceObservedAtUtc is { } observedAt
            ? Loc.Format("Trade_CS_last_observed_0_HH_mm_ss_UTC_30df09", observedAt.UtcDateTime)
            : "";
        return dates + observed;
    }

    /// <summary>
    /// Formats a day as year-month-day, or returns the localized "unknown" text when the day is
    /// null.
    /// </summary>
    internal static string Day(DateOnly? day) => day?.ToString("yyyy-MM-dd") ?? Loc.Text("Trade_CS_unknown_50d8b4");
}
