/*
 * Hosts the trading panes, keeps two of them in step, pages through recorded amendment risk checks
 * and switches the history sections. Price formatting and export publishing are set once and
 * passed to both the accounting pane and the dashboard pane. RenderAmendmentRisk takes a ledger
 * snapshot and keeps its check list. ShowAmendmentRiskPage then slices that list into pages of
 * fifty, restores the selection and updates the paging controls, and finally calls
 * ShowAmendmentRiskDetail to write the selected check's readout. The constructor connects the
 * history dropdown so that only the section at the same index is visible.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Win32;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

public partial class TradingView : UserControl
{
    /// <summary>
    /// The setter gives the same delegate to both panes, but the getter reads only from
    /// TradeAccounting.
    /// </summary>
    public Func<string, DeskPriceFormat>? PriceFormat { get => TradeAccounting.PriceFormat; set { TradeAccounting.PriceFormat = value; AccountDashboard.PriceFormat = value; } }
    /// <summary>
    /// Looks up the format by the instrument's StableKey and uses a default DeskPriceFormat when no
    /// PriceFormat is set or it returns nothing.
    /// </summary>
    string Price(ResolvedInstrument instrument, decimal? value) => (PriceFormat?.Invoke(instrument.StableKey) ?? default).Format(value, "—");
    Action<ObservedOrder, string>? _openEntryTicket;
    public void SetEntryTicketOpener(Action<ObservedOrder, string>? opener)
    {
        _openEntryTicket = opener;
        // The button shows only when an opener exists, and it is enabled only when an OrderRow is
        // also selected.
        OpenEntryTicketButton.IsVisible = opener != null;
        OpenEntryTicketButton.IsEnabled = opener != null && OrdersList.SelectedItem is OrderRow;
    }
    /// <summary>
    /// Holds the snapshot's checks in reverse order, so the last one recorded comes first. The page
    /// index counts from zero.
    /// </summary>
    IReadOnlyList<OrderAmendmentRiskCheck> _amendmentRiskChecks = [];
    int _amendmentRiskPage;
    /// <summary>
    /// Set while a page is rebuilt, so the selection changes caused by replacing the items do not
    /// redraw the detail a second time.
    /// </summary>
    bool _renderingAmendmentRisk;
    const int AmendmentRiskPageSize = 50;
    /// <summary>
    /// Starts empty, so the first render always resets the page and the selection.
    /// </summary>
    string _amendmentRiskSource = "";
    void RenderAmendmentRisk(
        TradingLedgerSnapshot snapshot,
        string source)
    {
        // Joins source, account and connection into a JSON array, which keeps the three parts
        // apart even if one of them contains a separator character.
        string key = JsonSerializer.Serialize(
            new[] { source, snapshot.Account, snapshot.Connection });
        if (key != _amendmentRiskSource)
        {
            _amendmentRiskSource = key;
            // A different source, account or connection goes back to the first page. A refresh
            // with the same key keeps the current page.
            _amendmentRiskPage = 0;
            AmendmentRiskList.SelectedItem = null;
        }
        // A null list counts as empty.
        _amendmentRiskChecks = (snapshot.AmendmentRiskChecks
            ?? Array.Empty<OrderAmendmentRiskCheck>()).Reverse().ToArray();
        // Keeps the page in range when the list shrinks. With 30 checks, (30 - 1) / 50 is 0, so
        // page 2 drops to page 0. With no checks, -1 / 50 truncates to 0.
        _amendmentRiskPage = Math.Min(
            _amendmentRiskPage,
            Math.Max(
                0,
                (_amendmentRiskChecks.Count - 1) / AmendmentRiskPageSize));
        ShowAmendmentRiskPage();
    }

    void ShowAmendmentRiskPage()
    {
        // Reads the selected check's id before the items are replaced. The same check stays
        // selected if it is still on the page; otherwise the first item is selected.
        string? selectedId = (AmendmentRiskList.SelectedItem
                as AmendmentRiskChoice)?.Check.Id;
        AmendmentRiskChoice[] choices = _amendmentRiskChecks
            .Skip(_amendmentRiskPage * AmendmentRiskPageSize)
            .Take(AmendmentRiskPageSize)
            .Select(c => new AmendmentRiskChoice(c))
            .ToArray();
        _renderingAmendmentRisk = true;
        try
        {
            AmendmentRiskList.ItemsSource = choices;
            AmendmentRiskList.SelectedItem = choices.FirstOrDefault(
                    c => c.Check.Id == selectedId) ??
                choices.FirstOrDefault();
        }
        finally
        {
            _renderingAmendmentRisk = false;
        }
        AmendRiskPrevious.IsEnabled = _amendmentRiskPage > 0;
        // Next is enabled only when checks remain beyond this page. On page 1 with 120 checks, 2 ×
        // 50 = 100 is less than 120, so it is enabled.
        AmendRiskNext.IsEnabled = (_amendmentRiskPage + 1) *
            AmendmentRiskPageSize < _amendmentRiskChecks.Count;
        // On page 2 of 120 checks the label reads "101–120 / 120".
        Loc.BindExpression(
            AmendRiskPage, TextBlock.TextProperty,
            () => choices.Length == 0
                ? Loc.Text("Trade_CS_No_checks_014812")
                : $"{_amendmentRiskPage *
                    AmendmentRiskPageSize + 1}–{
                    _amendmentRiskPage * AmendmentRiskPageSize +
                    choices.Length} / {_amendmentRiskChecks.Count}");
        // Called directly because the selection events raised during the rebuild were ignored.
        ShowAmendmentRiskDetail();
    }

    void PreviousAmendmentRisk(
        object? sender, RoutedEventArgs e)
    {
        // Repeats the button-enable rule, so a click on a button whose state is out of date cannot
        // move the page out of range.
        if (_amendmentRiskPage <= 0) return;
        _amendmentRiskPage--;
        ShowAmendmentRiskPage();
    }

    void NextAmendmentRisk(
        object? sender, RoutedEventArgs e)
    {
        // Same test as the Next button's enable rule.
        if ((_amendmentRiskPage + 1) * AmendmentRiskPageSize >=
            _amendmentRiskChecks.Count) return;
        _amendmentRiskPage++;
        ShowAmendmentRiskPage();
    }

    void AmendmentRiskSelected(
        object? sender, SelectionChangedEventArgs e)
    {
        if (!_renderingAmendmentRisk) ShowAmendmentRiskDetail();
    }

    void ShowAmendmentRiskDetail()
    {
        // An empty page leaves nothing selected and shows the placeholder text instead.
        if (AmendmentRiskList.SelectedItem is not AmendmentRiskChoice choice)
        {
            Loc.Bind(AmendmentRiskDetail, TextBlock.TextProperty,
                "Trade_CS_No_recorded_amendment_risk_checks_5195eb");
            return;
        }
        var check = choice.Check;
        var draft = check.Parent.Plan.Draft;
        var report = check.Report;
        var lines = new List<string>
        {
            Loc.Format(
                "Trade_Readout_0_yyyy_MM_dd_HH_mm_ss_fffffff_UTC_1_2_571768bc",
                check.Context.NowUtc, check.Stage,
                report.Allowed ? "Passed" : "Refused"),
            Loc.Format(
                "Trade_Readout_Amendment_attempt_0_bracket_1_check_2_60350b57",
                check.AmendmentId, check.Parent.Id, check.Id),
            Loc.Format(
                "Trade_Readout_Account_0_1_product_2_545cc7ac",
                draft.Account, check.Context.Ledger.Connection,
                check.ProductVersion),
            Loc.Format(
                "Trade_Readout_0_1_proposed_limit_2_stop_3_trailing_4_total__46b83ae4",
                draft.Instrument.DisplaySymbol, draft.Direction,
                AmendmentNumber(check.Change.LimitPrice),
                AmendmentNumber(check.Change.StopPrice),
                AmendmentNumber(check.Change.TrailingAmount),
                AmendmentNumber(check.Change.TotalQuantity)),
            Loc.Format(
                "Trade_Readout_Bracket_nominal_stop_risk_0_1_15bc3f90",
                AmendmentNumber(report.NominalStopRisk),
                check.Parent.Policy.Currency),
            Loc.Format(
                "Trade_Readout_Portfolio_0_orders_1_captured_2_executions_3__557769a7",
                check.Context.Portfolio.Generation,
                check.Context.Ledger.Generation,
                check.Context.Ledger.Executions.Count,
                check.Context.Ledger.Orders.Count)
        };
        // The account stop-risk lines are added only when the report carries a working account
        // risk projection.
        AccountStopRiskAmendmentAssessment? projection =
            report.WorkingAccountRisk;
        if (projection != null)
        {
            lines.Add(Loc.Format(
                "Trade_Readout_Account_stop_risk_0_1_limit_2_3_f7d446f4",
                AmendmentNumberOrUnknown(projection.Current.TotalRisk),
                AmendmentNumberOrUnknown(projection.ProjectedTotal),
                AmendmentNumber(
                    projection.Current.Limit),
                projection.Current.Currency));
            AccountStopRiskComponent? selected =
                projection.ProjectedComponent;
            if (selected != null)
            {
                lines.Add(Loc.Format(
                    "Trade_Readout_Projected_bracket_0_open_entry_basis_1_stop_2_ec100ab9",
                    AmendmentNumber(selected.OpenQuantity),
                    AmendmentNumber(selected.EntryPriceBasis),
                    AmendmentNumber(selected.StopPrice),
                    AmendmentNumber(selected.Risk)));
            }
            // Lists at most one page's worth of current components, and the note below marks when
            // more exist.
            lines.AddRange(
                projection.Current.Components.Take(AmendmentRiskPageSize)
                    .Select(row => Loc.Format(
                        "Trade_Readout_Current_0_open_1_pending_2_entry_basis_3_obse_4d454f02",
                        row.InstrumentKey,
                        AmendmentNumber(row.OpenQuantity),
                        AmendmentNumber(row.PendingQuantity),
                        AmendmentNumber(row.EntryPriceBasis),
                        AmendmentNumber(row.StopPrice),
                        AmendmentNumber(row.Multiplier),
                        AmendmentNumber(row.FeePerUnitPerSide),
                        AmendmentNumber(row.Risk))));
            // The note's text names the 50 of AmendmentRiskPageSize, so the two have to change
            // together.
            if (projection.Current.Components.Count > AmendmentRiskPageSize)
            {
                lines.Add(Loc.Text(
                    "Trade_Readout_Showing_50_current_brackets_the_recorded_chec_2c1e1ceb"));
            }
        }
        // The entry risk line is added only when the report has entry risk.
        OrderRiskReport? entryRisk = report.EntryRisk;
        if (entryRisk != null)
        {
            lines.Add(AccountStopRiskDisplay.Describe(entryRisk.AccountStopRisk));
        }
        // The report's reasons are appended as they are, followed by the fixed closing note.
        lines.AddRange(report.Reasons);
        lines.Add(Loc.Text(
            "Trade_Readout_Recorded_calculation_only_A_passed_check_does_072359e3"));
        AmendmentRiskDetail.Text = string.Join(
            "\n", lines);
    }

    /// <summary>
    /// Invariant culture with up to eight optional decimals, so 1.50000000m prints as 1.5 and 2m as
    /// 2. Null prints as an em dash.
    /// </summary>
    static string AmendmentNumber(decimal? value) =>
        value?.ToString("0.########", CultureInfo.InvariantCulture) ?? "—";

    public TradingView()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        // Index 4 depends on the order of the tabs in the markup.
        AccountDashboard.RealizedResultsRequested +=
            () => TradingTabs.SelectedIndex = 4;
        HistoryInput.ItemsSource = new[]
        {
            "Recorded intentions",
            "Cancellations",
            "Amendments",
            "Amendment risk",
            "Risk refusals",
            "Liquidations",
            "Replacement protections",
            "Scheduled closes",
            "Journal",
            "Strategy paper"
        };
        // Sections and dropdown entries match by index. A selected index of -1 hides every
        // section.
        HistoryInput.SelectionChanged += (_, _) =>
        {
            Control[] sections = new Control[]
            {
                HistorySection0, HistorySection1, HistorySection2, HistorySection3,
                HistorySection4, HistorySection5, HistorySection6, HistorySection7,
                HistorySection8, HistorySection9
            };
            for (int i = 0; i < sections.Length; i++)
                sections[i].IsVisible = i == HistoryInput.SelectedIndex;
        };
        // Setting the index after the handler is attached runs it once, so only the first section
        // starts visible.
        HistoryInput.SelectedIndex = 0;
    }
    string _renderedConnection = "";

    public TradeAccountingReport CaptureAccountingReport(
        TradingLedgerSnapshot snapshot)
    {
        // Loads the snapshot into the visible accounting pane and reads the report back, so the
        // pane now shows this snapshot.
        TradeAccounting.SetLedger(snapshot, null);
        return TradeAccounting.CurrentReport;
    }

    // Wires both account panes to the same export publisher.
    public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken,
            Task>? AccountingExportPublisher
    {
        set
        {
            TradeAccounting.ExportPublisher = value;
            AccountDashboard.ExportPublisher = value;
        }
    }

    /// <summary>
    /// Passes the observation on to the dashboard unchanged. The session and signal are optional
    /// and default to null.
    /// </summary>
    public void UpdateAccountDashboard(
        AccountDashboardSource source,
        DateTimeOffset now,
        string ledgerSource,
        TradingLedgerSnapshot? ledger,
        IReadOnlyList<RecordedPortfolioSnapshot> portfolios,
        BrokerSessionSnapshot? session = null,
        TALRIVO.Application.Services.AutoTradeLegacySignalProjection.DashboardObservation? signal = null) =>
        AccountDashboard.SetObservation(
            source, now, ledgerSource, ledger, portfolios, session, signal);
}
