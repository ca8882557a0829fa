/*
 * Builds a trade accounting report from the current ledger snapshot and then filters it into the
 * dashboard and readout lists. BuildReportAsync reads the reconstruction settings from the inputs
 * and runs TradeAccounting.Build off the UI thread. It keeps the result only if the ledger
 * revision, identity and settings revision did not change while the build ran.
 * RefreshAnalysisAsync starts from the stored report, applies the currency, strategy and day
 * filters in the background, and drops its result if the analysis revision or the report changed
 * meanwhile.
 */
using Avalonia.Controls;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DorneRa.Desktop.Controls;

public partial class TradeAccountingView : UserControl
{
    /// <summary>
    /// Combo box item whose Value goes into the filter and whose Label is shown to the user; with
    /// no FilterChoice selected, the filter gets null for that field.
    /// </summary>
    private sealed record FilterChoice(string Value, string Label);

    private sealed class ExplicitOffsetDateTimeConverter : JsonConverter<DateTimeOffset>
    {
        public override DateTimeOffset Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            string text = reader.GetString() ?? "";
            // The pattern rejects any date without Z or a ±hh:mm suffix, so an unzoned time is
            // never read in the machine's local zone; a JSON null becomes an empty string and
            // fails here too.
            if (!Regex.IsMatch(text, @"^\d{4}-\d{2}-\d{2}T.*(?:Z|[+-]\d{2}:\d{2})$")
                || !DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                throw new JsonException(Loc.Text("Trade_CS_Opening_dates_need_an_explicit_UTC_offset_446cda"));
            // A value at 09:30 with +02:00 comes back as 07:30 with a zero offset, so every
            // opening lot carries UTC.
            return value.ToUniversalTime();
        }

        /// <summary>
        /// Writes the UTC form, so a value this converter writes can be read back by Read.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToUniversalTime());
    }

    private async void BuildReportAsync()
    {
        // Ignores a new request while a build is running, so two builds never race to set _report.
        if (_busy) return;
        _busy = true;
        try
        {
            // Clears before building, so a failed or stale build leaves no earlier report on
            // screen.
            ClearReport();
            // A blank broker zone becomes null. Missing lot text defaults to an empty array, but a
            // literal JSON null throws; the catch below shows that error.
            var configuration = new TradeAccountingConfiguration
            {
                AssumeFlatBeforeFirstExecution = FlatInput.IsChecked == true,
                UnzonedBrokerTimeZoneId = string.IsNullOrWhiteSpace(BrokerZoneInput.Text) ? null : BrokerZoneInput.Text.Trim(),
                ReportingTimeZoneId = ReportingZoneInput.Text?.Trim() ?? "",
                OpeningLots = JsonSerializer.Deserialize<TradeOpeningLot[]>(OpeningLotsInput.Text ?? "[]", OpeningJson) ?? throw new ArgumentException(Loc.Text("Trade_CS_Opening_inventory_cannot_be_null_c4f8a5"))
            };
            // Copies these fields before the await so they can be compared with the live fields
            // once the background build returns.
            var snapshot = _snapshot;
            var revision = _revision;
            var identity = _identity;
            var settingsRevision = _settingsRevision;
            var report = await Task.Run(() => TradeAccounting.Build(snapshot, configuration, BuildIdentity.Version));
            // If the ledger or settings moved during the build, the result is dropped instead of
            // showing a report for data that no longer matches.
            if (revision != _revision || identity != _identity || settingsRevision != _settingsRevision)
            {
                Loc.Bind(ReportStatus, TextBlock.TextProperty, "Trade_CS_Ledger_changed_during_reconstruction_Reconstru_f4e332");
                return;
            }
            _report = report;
            JsonExportButton.IsEnabled = CsvExportButton.IsEnabled = true;
            // A report without an observation time shows "unknown" instead of a timestamp.
            var observedTime = report.ObservedThroughUtc is { } observedThrough ? observedThrough.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC" : "unknown";
            Loc.BindExpression(DashboardObservationLabel, TextBlock.TextProperty, () =>
                (string.IsNullOrWhiteSpace(report.Account) ? Loc.Text("Trade_CS_Account_unknown_7c2f60") : report.Account) + " · " +
                Loc.Format("Trade_CS_0_1_observed_through_2_21a20f", string.IsNullOrWhiteSpace(report.Connection) ? Loc.Text("Trade_CS_Connection_unknown_973b04") : report.Connection, report.SourceState, observedTime) +
                Loc.Format("Trade_CS_0_executions_1_superseded_revisions_2_issues_d_095862", report.EffectiveExecutions, report.SupersededExecutions, report.Issues.Count, report.Configuration.ReportingTimeZoneId) +
                (report.Configuration.AssumeFlatBeforeFirstExecution ? Loc.Text("Trade_CS_assumed_flat_except_supplied_lots_718851") : Loc.Text("Trade_CS_supplied_lots_only_other_opening_inventory_unk_b80a25")), "Trade_");
            DashboardOperationLabel.Text = "";
            Loc.BindExpression(ReportStatus, TextBlock.TextProperty, () =>
                Loc.Format("Trade_CS_0_source_1_2_effective_executions_3_superseded_c01939", report.Method, report.SourceState, report.EffectiveExecutions, report.SupersededExecutions) +
                Loc.Format("Trade_CS_0_matched_lots_1_remaining_lots_2_issues_Obser_ffe620", report.ClosedLots.Count, report.OpenLots.Count, report.Issues.Count, report.ObservedThroughUtc, report.InputSha256), "Trade_");
            AssumptionsExpander.IsExpanded = false;
            await RenderAsync(report);
            // Switches to the dashboard only if this report is still current, a selection exists
            // and the user is still on the setup tab.
            if (_report == report && _selection is not null && AnalysisTabs.SelectedItem == ReconstructionSetupTab) AnalysisTabs.SelectedItem = ResultsDashboardTab;
        }
        catch (Exception exception)
        {
            // Any failure, including bad opening-lot JSON or a bad offset, clears the report and
            // shows the exception message as the status.
            ClearReport();
            Loc.BindDisplay(ReportStatus, TextBlock.TextProperty, exception.Message, "Trade_");
        }
        finally { _busy = false; }
    }

    private async Task RefreshAnalysisAsync()
    {
        // Clears the old selection first, so stale rows never stay next to a new report.
        ClearSelection();
        var selectionReport = _report;
        if (selectionReport is null) return;
        // Stored to detect a newer refresh that starts while this one is still awaiting.
        long revision = _analysisRevision;
        try
        {
            var filter = new TradeAccountingFilter(
                (CurrencyInput.SelectedItem as FilterChoice)?.Value,
                (StrategyInput.SelectedItem as FilterChoice)?.Value,
                FromDayInput.SelectedDate is { } fromDay ? DateOnly.FromDateTime(fromDay.DateTime) : null,
                ThroughDayInput.SelectedDate is { } throughDay ? DateOnly.FromDateTime(throughDay.DateTime) : null);
            // Builds the selection and its dashboard projection in one background step, so the UI
            // thread only renders.
            var prepared = await Task.Run(() =>
            {
                var built = TradeAccountingSelection.Build(selectionReport, filter);
                return (built, TradeDashboardReadout.Project(built));
            });
            // Quits without touching the UI if a newer refresh began or the report was replaced.
            if (revision != _analysisRevision || !ReferenceEquals(_report, selectionReport)) return;
            var selected = prepared.built;
            _selection = selected;
            SelectedCsvExportButton.IsEnabled = true;
            DashboardOperationLabel.Text = "";
            RenderDashboard(prepared.Item2);
            // The third value counts selected lots whose net profit is null.
            Loc.Bind(AnalysisStatus, TextBlock.TextProperty, "Trade_CS_0_1_matched_lots_selected_2_unknown_net_result_c8371a", selected.ClosedLots.Count, selectionReport.ClosedLots.Count, selected.ClosedLots.Count(lot => lot.NetProfit is null), selectionReport.InputSha256);
            TotalsRows.SetRows(selected.Totals.Count, i => Aggregate(selected.Totals[i]), false);
            DailyRows.SetRows(selected.Daily.Count, i => $"{selected.Daily[i].Day:yyyy-MM-dd} · {Aggregate(selected.Daily[i])}", false);
            StrategiesRows.SetRows(selected.Strategies.Count, i => selected.Strategies[i].Strategy + " · " + Aggregate(selected.Strategies[i]), false);
            LotsRows.SetRows(selected.ClosedLots.Count, i => FormatLot(selected.ClosedLots[i]), false);
            OpenLotsRows.SetRows(selected.RemainingLots.Count, i =>
            {
                var lot = selected.RemainingLots[i];
                return Loc.Format("Trade_Readout_0_1_2_3_unallocated_fees_4_5_6_2ff8bb49", lot.Symbol, lot.SignedQuantity, Price(lot.InstrumentKey, lot.Price), lot.Currency, F(lot.RemainingFees), lot.Strategy, lot.ExecutionId);
            }, false);
            CurveRows.SetRows(selected.Curve.Count, i =>
            {
                var point = selected.Curve[i];
                return Loc.Format("Trade_Readout_0_yyyy_MM_dd_HH_mm_ss_fffffff_UTC_cumulative__55c10731", point.TimeUtc, F(point.CumulativeNet), F(point.Drawdown), point.Currency);
            }, false);
            // The curve is drawn only when one currency is chosen, so amounts in different
            // currencies are not added into one line.
            IReadOnlyList<RealizedTradePoint> points = filter.Currency is null ? Array.Empty<RealizedTradePoint>() : selected.Curve;
            RealizedChart.SetPoints(points);
            // Maximum drawdown shows as unknown if any point lacks a drawdown, instead of taking
            // the maximum over only the known points.
            Loc.BindExpression(CurveLabel, TextBlock.TextProperty, () => filter.Currency is null
                ? Loc.Text("Trade_CS_Choose_one_currency_to_draw_its_realized_only__900896")
                : points.Count == 0
                    ? Loc.Text("Trade_CS_No_matched_closes_in_this_selection_91a75d")
                    : Loc.Format("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_mm_ss_UT_663024", points[0].TimeUtc, points[^1].TimeUtc, filter.Currency) + Loc.Format("Trade_CS_Final_cumulative_net_0_maximum_drawdown_1_2_cl_df6467", F(points[^1].CumulativeNet), points.Any(point => point.Drawdown is null) ? Loc.Text("Trade_CS_unknown_50d8b4") : F(points.Max(point => point.Drawdown)), points.Count) + Loc.Text("Trade_CS_Starts_from_zero_for_the_selected_closes_Pixel_4114be"), "Trade_");
        }
        catch (Exception exception) { if (revision == _analysisRevision) AnalysisStatus.Text = exception.Message; }
    }
}
