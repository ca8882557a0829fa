using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Media;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Persistence;

namespace DorneRa.Desktop.Controls;

public partial class AccountDashboardView : UserControl
{
    private void RenderSummary(AccountDashboardExport report)
    {
        var selected = (SummaryTabs.SelectedItem as TabItem)?.Header as string;
        var tabs = AccountDashboardSummaryProjection.Build(report, _signal).Select(section =>
        {
            var panel = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            foreach (var metric in section.Metrics)
            {
                var card = new Border { Width = 154, MinHeight = 70, Padding = new Thickness(7), Margin = new Thickness(0, 0, 4, 4), Child = new StackPanel
                {
                    Spacing = 3,
                    Children =
                    {
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => metric.Label, "Trade_"),
                            FontSize = 11,
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => metric.Value, "Trade_"),
                            FontSize = 17,
                            FontWeight = FontWeight.SemiBold,
                            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                        },
                    },
                } };
                card.Classes.Add("dashboard-summary-card");
                if (metric.Tone == AccountDashboardSummaryTone.Positive) card.Classes.Add("dashboard-summary-positive");
                if (metric.Tone == AccountDashboardSummaryTone.Negative) card.Classes.Add("dashboard-summary-negative");
                ToolTip.SetTip(card, metric.Detail);
                panel.Children.Add(card);
            }
            return new TabItem { Header = section.Title, Content = panel };
        }).ToArray();
        SummaryTabs.ItemsSource = tabs;
        SummaryTabs.SelectedItem = tabs.FirstOrDefault(tab => (tab.Header as string) == selected)
            ?? tabs.FirstOrDefault();
        SummaryTabs.IsVisible = tabs.Length != 0;
    }

    private async void Export(object? sender, RoutedEventArgs e)
    {
        var report = Report;
        if (report is null || TopLevel.GetTopLevel(this) is not { } top) return;
        try
        {
            var destination = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_captured_account_dashboard_c491c6"),
                SuggestedFileName = "dornera-account-dashboard.json",
                DefaultExtension = "json",
            });
            if (destination is null) return;
            await PublishAsync(destination.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8")), report);
        }
        catch (Exception ex)
        {
            StatusLabel.Text = ex.Message;
        }
    }

    public Task PublishAsync(string path, AccountDashboardExport report, CancellationToken token = default)
    {
        if (!Path.GetExtension(path).Equals(".json", StringComparison.OrdinalIgnoreCase))
            throw new IOException(Loc.Text("Trade_CS_Choose_a_json_destination_3d2cc8"));
        return ExportPublisher is { } publish
            ? publish(path, (destination, cancellation) => AccountDashboardExportFile.WriteAsync(destination, report, cancellation), token)
            : AtomicFileExport.PublishAsync(
                path,
                (temporaryPath, cancellation) => AccountDashboardExportFile.WriteAsync(temporaryPath, report, cancellation),
                Array.Empty<string>(),
                true,
                token);
    }

    private static string F(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? Loc.Text("Trade_CS_unknown_50d8b4");
    private static string T(DateTimeOffset? value) => value?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture) ?? Loc.Text("Trade_CS_unavailable_1d5ee3");

    public event Action? RealizedResultsRequested;
    private void ClearStrategyOverview(bool resetPage)
    {
        if (resetPage) _strategyPage = 0;
        _strategyCards = Array.Empty<AccountStrategyCard>();
        StrategyCards.ItemsSource = null;
        Loc.Bind(StrategyScopeLabel, TextBlock.TextProperty, "Trade_CS_Waiting_for_an_applied_account_observation_6530a4");
        StrategyEmptyLabel.IsVisible = false;
        StrategyPageLabel.Text = "";
        StrategyPreviousButton.IsEnabled = StrategyNextButton.IsEnabled = false;
        StrategyOverviewButton.IsEnabled = StrategyDetailsButton.IsEnabled = RealizedResultsButton.IsEnabled = false;
    }

    private void RenderStrategyOverview(AccountDashboardExport report)
    {
        var snapshot = report.Result;
        _strategyCards = snapshot.Strategies
            .OrderBy(strategy => strategy.Strategy switch
            {
                "Future Trend Following" => 0,
                "AutoTrade" => 1,
                _ => 2,
            })
            .ThenBy(strategy => strategy.Strategy, StringComparer.Ordinal)
            .Select(strategy =>
            {
                var title = string.IsNullOrEmpty(strategy.Strategy)
                    ? Loc.Text("Trade_Readout_Unnamed_strategy_9808b0c7")
                    : strategy.Strategy;
                return new AccountStrategyCard(
                    title,
                    $"{strategy.NominalStopRisk?.ToString("0.############################", CultureInfo.InvariantCulture) ?? "unknown"} {report.Configuration.Currency}",
                    Loc.Format("Trade_Readout_Open_protected_0_awaiting_entry_1_0f78c991", strategy.Open, strategy.AwaitingEntry),
                    Loc.Format("Trade_Readout_Prepared_0_closed_1_unverified_2_1af1094f", strategy.Prepared, strategy.Closed, strategy.Unverified),
                    Loc.Format("Trade_Readout_0_identified_intention_s_38e07bc0", strategy.IntentIds.Count));
            })
            .ToArray();
        Loc.BindExpression(StrategyScopeLabel, TextBlock.TextProperty, () =>
            Loc.Format(
                "Trade_CS_0_1_identified_strategy_group_s_2_yyyy_MM_dd_H_789a2e",
                snapshot.Account,
                snapshot.Strategies.Count,
                snapshot.PositionUtc.UtcDateTime) + (snapshot.CompleteSnapshots
                    ? Loc.Text("Trade_CS_complete_observations_5992d2")
                    : Loc.Text("Trade_CS_incomplete_observations_current_strategy_risk__b17b37")), "Trade_");
        StrategyOverviewButton.IsEnabled = StrategyDetailsButton.IsEnabled = true;
        RealizedResultsButton.IsEnabled = RealizedResultsRequested is not null && !string.IsNullOrWhiteSpace(snapshot.Account);
        StrategyEmptyLabel.IsVisible = _strategyCards.Count == 0;
        RenderStrategyPage();
    }

    private void RenderStrategyPage()
    {
        _strategyPage = Math.Min(_strategyPage, Math.Max(0, (_strategyCards.Count - 1) / StrategyCardPageSize));
        var start = _strategyPage * StrategyCardPageSize;
        var count = Math.Min(StrategyCardPageSize, _strategyCards.Count - start);
        StrategyCards.ItemsSource = _strategyCards.Skip(start).Take(count).ToArray();
        Loc.BindExpression(StrategyPageLabel, TextBlock.TextProperty, () =>
            _strategyCards.Count == 0
                ? Loc.Text("Trade_CS_0_strategies_6b0b1e")
                : Loc.Format("Trade_CS_0_1_2_page_3_4_a1d6ed", start + 1, start + count, _strategyCards.Count, _strategyPage + 1, (_strategyCards.Count + StrategyCardPageSize - 1) / StrategyCardPageSize), "Trade_");
        StrategyPreviousButton.IsEnabled = _strategyPage > 0;
        StrategyNextButton.IsEnabled = start + count < _strategyCards.Count;
    }

    private void StrategyPrevious(object? sender, RoutedEventArgs e)
    {
        if (_strategyPage <= 0) return;
        _strategyPage--;
        RenderStrategyPage();
    }

    private void StrategyNext(object? sender, RoutedEventArgs e)
    {
        if ((_strategyPage + 1) * StrategyCardPageSize >= _strategyCards.Count) return;
        _strategyPage++;
        RenderStrategyPage();
    }

    private void OpenStrategies(object? sender, RoutedEventArgs e) => DashboardTabs.SelectedItem = StrategyOverviewTab;

    private void OpenStrategyDetails(object? sender, RoutedEventArgs e)
    {
        DashboardTabs.SelectedIndex = 3;
        AnalysisTabs.SelectedIndex = 0;
    }

    private void OpenResults(object? sender, RoutedEventArgs e) => RealizedResultsRequested?.Invoke();

    internal ScrollViewer DashboardScroll;
    internal TextBlock StatusLabel;
    internal TextBlock SourceLabel;
    internal ComboBox PortfolioInput;
    internal TextBlock GlobalHeading;
    internal Button StrategyOverviewButton;
    internal Button RealizedResultsButton;
    internal TextBlock NetValueLabel;
    internal TextBlock AvailableFundsLabel;
    internal TextBlock UnrealizedLabel;
    internal TextBlock RealizedLabel;
    internal TextBlock SlotsLabel;
    internal TextBlock RiskLabel;
    internal TabControl SummaryTabs;
    internal TabControl DashboardTabs;
    internal TextBlock PositionsStatusLabel;
    internal AccountingRows PositionsRows;
    internal TextBlock OrdersStatusLabel;
    internal AccountingRows OrdersRows;
    internal AccountingRows ValuesRows;
    internal TabControl AnalysisTabs;
    internal AccountingRows StrategiesRows;
    internal AccountingRows ComponentsRows;
    internal AccountingRows BracketsRows;
    internal AccountingRows IssuesRows;
    internal TabItem StrategyOverviewTab;
    internal TextBlock StrategyScopeLabel;
    internal TextBlock StrategyEmptyLabel;
    internal ItemsControl StrategyCards;
    internal Button StrategyPreviousButton;
    internal TextBlock StrategyPageLabel;
    internal Button StrategyNextButton;
    internal Button StrategyDetailsButton;
    internal Expander SettingsExpander;
    internal TextBox CurrencyInput;
    internal NumericUpDown SlotsInput;
    internal NumericUpDown BudgetInput;
    internal NumericUpDown FeeInput;
    internal NumericUpDown AgeInput;
    internal Button ApplyButton;
    internal Expander SourcesExpander;
    internal TextBlock EvidenceLabel;
    internal Button ExportButton;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var codeBehindNameScope = this.FindNameScope();
        DashboardScroll = codeBehindNameScope?.Find<ScrollViewer>("DashboardScroll");
        StatusLabel = codeBehindNameScope?.Find<TextBlock>("StatusLabel");
        SourceLabel = codeBehindNameScope?.Find<TextBlock>("SourceLabel");
        PortfolioInput = codeBehindNameScope?.Find<ComboBox>("PortfolioInput");
        GlobalHeading = codeBehindNameScope?.Find<TextBlock>("GlobalHeading");
        StrategyOverviewButton = codeBehindNameScope?.Find<Button>("StrategyOverviewButton");
        RealizedResultsButton = codeBehindNameScope?.Find<Button>("RealizedResultsButton");
        NetValueLabel = codeBehindNameScope?.Find<TextBlock>("NetValueLabel");
        AvailableFundsLabel = codeBehindNameScope?.Find<TextBlock>("AvailableFundsLabel");
        UnrealizedLabel = codeBehindNameScope?.Find<TextBlock>("UnrealizedLabel");
        RealizedLabel = codeBehindNameScope?.Find<TextBlock>("RealizedLabel");
        SlotsLabel = codeBehindNameScope?.Find<TextBlock>("SlotsLabel");
        RiskLabel = codeBehindNameScope?.Find<TextBlock>("RiskLabel");
        SummaryTabs = codeBehindNameScope?.Find<TabControl>("SummaryTabs");
        DashboardTabs = codeBehindNameScope?.Find<TabControl>("DashboardTabs");
        PositionsStatusLabel = codeBehindNameScope?.Find<TextBlock>("PositionsStatusLabel");
        PositionsRows = codeBehindNameScope?.Find<AccountingRows>("PositionsRows");
        OrdersStatusLabel = codeBehindNameScope?.Find<TextBlock>("OrdersStatusLabel");
        OrdersRows = codeBehindNameScope?.Find<AccountingRows>("OrdersRows");
        ValuesRows = codeBehindNameScope?.Find<AccountingRows>("ValuesRows");
        AnalysisTabs = codeBehindNameScope?.Find<TabControl>("AnalysisTabs");
        StrategiesRows = codeBehindNameScope?.Find<AccountingRows>("StrategiesRows");
        ComponentsRows = codeBehindNameScope?.Find<AccountingRows>("ComponentsRows");
        BracketsRows = codeBehindNameScope?.Find<AccountingRows>("BracketsRows");
        IssuesRows = codeBehindNameScope?.Find<AccountingRows>("IssuesRows");
        StrategyOverviewTab = codeBehindNameScope?.Find<TabItem>("StrategyOverviewTab");
        StrategyScopeLabel = codeBehindNameScope?.Find<TextBlock>("StrategyScopeLabel");
        StrategyEmptyLabel = codeBehindNameScope?.Find<TextBlock>("StrategyEmptyLabel");
        StrategyCards = codeBehindNameScope?.Find<ItemsControl>("StrategyCards");
        StrategyPreviousButton = codeBehindNameScope?.Find<Button>("StrategyPreviousButton");
        StrategyPageLabel = codeBehindNameScope?.Find<TextBlock>("StrategyPageLabel");
        StrategyNextButton = codeBehindNameScope?.Find<Button>("StrategyNextButton");
        StrategyDetailsButton = codeBehindNameScope?.Find<Button>("StrategyDetailsButton");
        SettingsExpander = codeBehindNameScope?.Find<Expander>("SettingsExpander");
        CurrencyInput = codeBehindNameScope?.Find<TextBox>("CurrencyInput");
        SlotsInput = codeBehindNameScope?.Find<NumericUpDown>("SlotsInput");
        BudgetInput = codeBehindNameScope?.Find<NumericUpDown>("BudgetInput");
        FeeInput = codeBehindNameScope?.Find<NumericUpDown>("FeeInput");
        AgeInput = codeBehindNameScope?.Find<NumericUpDown>("AgeInput");
        ApplyButton = codeBehindNameScope?.Find<Button>("ApplyButton");
        SourcesExpander = codeBehindNameScope?.Find<Expander>("SourcesExpander");
        EvidenceLabel = codeBehindNameScope?.Find<TextBlock>("EvidenceLabel");
        ExportButton = codeBehindNameScope?.Find<Button>("ExportButton");
    }

    private string PendingRecalculationText()
        => _dirty
            ? Loc.Text("Trade_CS_Apply_the_edited_analysis_limits_to_recalculat_37fce7")
            : Loc.Text("Trade_CS_Recalculating_at_the_latest_observation_4f70ee");

}
