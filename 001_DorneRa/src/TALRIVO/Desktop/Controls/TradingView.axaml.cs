/*
 * An Avalonia control for a trading workspace: a history picker that shows one of ten sections,
 * pass-throughs to the accounting and account dashboard child controls, and a paged viewer for
 * recorded order-amendment risk checks. RenderAmendmentRisk stores a reversed copy of the
 * snapshot's checks and keeps the page in range. ShowAmendmentRiskPage fills the list with up to
 * one page and then calls ShowAmendmentRiskDetail to describe the selected check. The
 * _renderingAmendmentRisk flag stops the list's selection handler from running while the list is
 * rebuilt, so the detail text is written once per rebuild.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.Controls;

public partial class TradingView : UserControl
{
    /// <summary>
    /// Zero-based page index into _amendmentRiskChecks, kept in range by the clamp in
    /// RenderAmendmentRisk and the guards in the Previous and Next handlers.
    /// </summary>
    private int _amendmentRiskPage;
    /// <summary>
    /// True only while ShowAmendmentRiskPage replaces the list items and selection, so
    /// AmendmentRiskSelected skips those changes.
    /// </summary>
    private bool _renderingAmendmentRisk;
    /// <summary>
    /// Also caps the current-component rows in the detail text, whose notice states the number 50
    /// literally.
    /// </summary>
    private const int AmendmentRiskPageSize = 50;

    public TradingView()
    {
        InitializeComponent();
        // Switching to tab index 4 depends on the order of tabs in the markup.
        AccountDashboard.RealizedResultsRequested += () => TradingTabs.SelectedIndex = 4;
        // The order of these ten labels matches HistorySection0 to HistorySection9 by index.
        HistoryInput.ItemsSource = new[]
        {
            "Recorded intentions", "Cancellations", "Amendments", "Amendment risk", "Risk refusals",
            "Liquidations", "Replacement protections", "Scheduled closes", "Journal", "Strategy paper"
        };
        HistoryInput.SelectionChanged += (_, _) =>
        {
            // Only the section whose index equals SelectedIndex stays visible, so a SelectedIndex
            // of -1 hides all ten.
            var sections = new Control[]
            {
                HistorySection0, HistorySection1, HistorySection2, HistorySection3, HistorySection4,
                HistorySection5, HistorySection6, HistorySection7, HistorySection8, HistorySection9
            };
            for (var i = 0; i < sections.Length; i++)
            {
                sections[i].IsVisible = i == HistoryInput.SelectedIndex;
            }
        };
        // This is set after the handler is attached so the handler runs and shows only the first
        // section at startup.
        HistoryInput.SelectedIndex = 0;
    }

    /// <summary>
    /// The accounting control gets the snapshot first, so the report returned is built from that
    /// snapshot.
    /// </summary>
    public TradeAccountingReport CaptureAccountingReport(TradingLedgerSnapshot snapshot)
    {
        TradeAccounting.SetLedger(snapshot);
        return TradeAccounting.CurrentReport;
    }

    /// <summary>
    /// The property is write-only and gives the same publisher to both child controls.
    /// </summary>
    public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken, Task>? AccountingExportPublisher
    {
        set
        {
            TradeAccounting.ExportPublisher = value;
            AccountDashboard.ExportPublisher = value;
        }
    }

    public void UpdateAccountDashboard(
        AccountDashboardSource source,
        DateTimeOffset now,
        string? ledgerSource,
        TradingLedgerSnapshot ledger,
        IReadOnlyList<RecordedPortfolioSnapshot> portfolios,
        BrokerSessionSnapshot? session = null,
        AutoTradeLegacySignalProjection.DashboardObservation? signal = null)
        => AccountDashboard.SetObservation(source, now, ledgerSource, ledger, portfolios, session, signal);

    private IReadOnlyList<OrderAmendmentRiskCheck> _amendmentRiskChecks = Array.Empty<OrderAmendmentRiskCheck>();
    private string _amendmentRiskSource = "";
    private string _renderedConnection = "";

    private void RenderAmendmentRisk(TradingLedgerSnapshot snapshot, string source)
    {
        // Serializing the parts as a JSON array keeps keys apart, so ("a|b","c") and ("a","b|c")
        // never match.
        var sourceKey = JsonSerializer.Serialize(new[] { source, snapshot.Account, snapshot.Connection });
        // A new source, account or connection resets paging and selection, while a refresh of the
        // same source keeps the current page.
        if (sourceKey != _amendmentRiskSource)
        {
            _amendmentRiskSource = sourceKey;
            _amendmentRiskPage = 0;
            AmendmentRiskList.SelectedItem = null;
        }
        // A null list is treated as empty, and the reversed copy is stored as an array.
        _amendmentRiskChecks = (snapshot.AmendmentRiskChecks ?? Array.Empty<OrderAmendmentRiskCheck>()).Reverse().ToArray();
        // The last valid page is (count-1)/50, so with 120 checks a stored page of 5 becomes 2.
        // With 0 checks, (-1)/50 truncates to 0.
        _amendmentRiskPage = Math.Min(_amendmentRiskPage, Math.Max(0, (_amendmentRiskChecks.Count - 1) / AmendmentRiskPageSize));
        ShowAmendmentRiskPage();
    }

    private void ShowAmendmentRiskPage()
    {
        // The selected check's id is kept so the same check is selected again after the rebuild,
        // with the first item as the fallback.
        var selectedId = (AmendmentRiskList.SelectedItem as AmendmentRiskChoice)?.Check.Id;
        var choices = _amendmentRiskChecks.Skip(_amendmentRiskPage * AmendmentRiskPageSize).Take(AmendmentRiskPageSize)
            .Select(c => new AmendmentRiskChoice(c)).ToArray();
        _renderingAmendmentRisk = true;
        try
        {
            AmendmentRiskList.ItemsSource = choices;
            AmendmentRiskList.SelectedItem = choices.FirstOrDefault(c => c.Check.Id == selectedId) ?? choices.FirstOrDefault();
        }
        finally { _renderingAmendmentRisk = false; }
        AmendRiskPrevious.IsEnabled = _amendmentRiskPage > 0;
        // Next is enabled only when checks lie past this page; on page 1 with 120 checks, 100 <
        // 120 holds.
        AmendRiskNext.IsEnabled = (_amendmentRiskPage + 1) * AmendmentRiskPageSize < _amendmentRiskChecks.Count;
        // The range is shown one-based, so page 2 of 120 checks reads "101–120 / 120".
        AmendRiskPage.Text = choices.Length == 0 ? "No checks"
            : $"{_amendmentRiskPage * AmendmentRiskPageSize + 1}–{_amendmentRiskPage * AmendmentRiskPageSize + choices.Length} / {_amendmentRiskChecks.Count}";
        ShowAmendmentRiskDetail();
    }

    private void PreviousAmendmentRisk(object? sender, RoutedEventArgs e)
    {
        // These guards repeat the button enable rules, so extra calls never move past either end.
        if (_amendmentRiskPage <= 0) return;
        _amendmentRiskPage--;
        ShowAmendmentRiskPage();
    }

    private void NextAmendmentRisk(object? sender, RoutedEventArgs e)
    {
        if ((_amendmentRiskPage + 1) * AmendmentRiskPageSize >= _amendmentRiskChecks.Count) return;
        _amendmentRiskPage++;
        ShowAmendmentRiskPage();
    }

    private void AmendmentRiskSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Selections made by the user refresh the detail, and those made during a rebuild are left
        // to ShowAmendmentRiskPage.
        if (!_renderingAmendmentRisk) ShowAmendmentRiskDetail();
    }

    private void ShowAmendmentRiskDetail()
    {
        // With at least one item a selection is always made, so this branch only runs when the
        // page is empty.
        if (AmendmentRiskList.SelectedItem is not AmendmentRiskChoice choice)
        {
            AmendmentRiskDetail.Text = "No recorded amendment risk checks.";
            return;
        }
        var check = choice.Check;
        var draft = check.Parent.Plan.Draft;
        var report = check.Report;
        var lines = new List<string>
        {
            $"{check.Context.NowUtc:yyyy-MM-dd HH:mm:ss.fffffff} UTC · {check.Stage} · {(report.Allowed ? "Passed" : "Refused")}",
            $"Amendment attempt {check.AmendmentId} · bracket {check.Parent.Id} · check {check.Id}",
            $"Account {draft.Account} · {check.Context.Ledger.Connection} · product {check.ProductVersion}",
            $"{draft.Instrument.DisplaySymbol} · {draft.Direction} · proposed limit {AmendmentNumber(check.Change.LimitPrice)}, stop {AmendmentNumber(check.Change.StopPrice)}, trailing {AmendmentNumber(check.Change.TrailingAmount)}, total quantity {AmendmentNumber(check.Change.TotalQuantity)}",
            $"Bracket nominal stop risk {AmendmentNumber(report.NominalStopRisk)} {check.Parent.Policy.Currency}",
            $"Portfolio {check.Context.Portfolio.Generation} · orders {check.Context.Ledger.Generation} · captured {check.Context.Ledger.Executions.Count} executions / {check.Context.Ledger.Orders.Count} orders"
        };
        // The account-wide lines appear only when the report carries working account risk.
        if (report.WorkingAccountRisk is { } account)
        {
            lines.Add(
                $"Account stop risk {DisplayNumber(account.Current.TotalRisk)} → {DisplayNumber(account.ProjectedTotal)} / limit {AmendmentNumber(account.Current.Limit)} {account.Current.Currency}");
            if (account.ProjectedComponent is { } projected)
            {
                lines.Add(
                    $"Projected bracket: {AmendmentNumber(projected.OpenQuantity)} open · entry basis {AmendmentNumber(projected.EntryPriceBasis)} · stop {AmendmentNumber(projected.StopPrice)} · risk with fees {AmendmentNumber(projected.Risk)}");
            }
            // Only the first 50 components are listed, and the notice below says when more exist.
            lines.AddRange(account.Current.Components.Take(AmendmentRiskPageSize).Select(row =>
                $"Current {row.InstrumentKey} · open {AmendmentNumber(row.OpenQuantity)}, pending {AmendmentNumber(row.PendingQuantity)} · entry basis {AmendmentNumber(row.EntryPriceBasis)} · observed stop {AmendmentNumber(row.StopPrice)} · multiplier {AmendmentNumber(row.Multiplier)} · fee/unit/side {AmendmentNumber(row.FeePerUnitPerSide)} · risk {AmendmentNumber(row.Risk)}"));
            if (account.Current.Components.Count > AmendmentRiskPageSize)
            {
                lines.Add("Showing 50 current brackets; the recorded check retains every component.");
            }
        }
        if (report.EntryRisk is { } entry)
        {
            lines.Add(AccountStopRiskDisplay.Describe(entry.AccountStopRisk));
        }
        // The report's reasons follow the computed figures in the order they were recorded.
        lines.AddRange(report.Reasons);
        lines.Add("Recorded calculation only. A passed check does not establish an order was created, sent, accepted or filled. The ledger export retains the full captured inputs.");
        AmendmentRiskDetail.Text = string.Join("\n", lines);
    }

    /// <summary>
    /// The entry-ticket button is shown only while an opener is set.
    /// </summary>
    private System.Action<ObservedOrder, string>? _openEntryTicket;
    public void SetEntryTicketOpener(System.Action<ObservedOrder, string>? opener)
    {
        _openEntryTicket = opener;
        OpenEntryTicketButton.IsVisible = opener is not null;
        // The button is enabled only when an opener is set and an OrderRow is selected in the
        // orders list.
        OpenEntryTicketButton.IsEnabled = opener is not null && OrdersList.SelectedItem is OrderRow;
    }

}
