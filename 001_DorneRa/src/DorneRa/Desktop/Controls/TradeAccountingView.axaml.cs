/*
 * Builds the trade accounting view's whole control tree in code: a reconstruct row with currency
 * and strategy filters, a left-docked tab control holding the dashboard, the setup and export form
 * and the table tabs, then a diagnostics expander, all inside one vertical scroll viewer. Each
 * named control is registered in a fresh name scope, which is attached to the view and completed
 * only after the tree becomes Content. Visible text comes from Translate, which resolves a key
 * through TrExtension. Buttons are wired to handler methods of this partial class.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using System;

namespace DorneRa.Desktop.Controls;

public partial class TradeAccountingView : UserControl
{
    internal ScrollViewer AccountingScroll;
    internal TextBlock DashboardObservationLabel;
    internal Button ReconstructButton;
    internal StackPanel ReportFilters;
    internal ComboBox CurrencyInput;
    internal ComboBox StrategyInput;
    internal Button ApplyFiltersButton;
    internal Button ClearFiltersButton;
    internal TextBlock DashboardOperationLabel;
    internal TextBlock DashboardScopeLabel;
    internal TabControl AnalysisTabs;
    internal TabItem ResultsDashboardTab;
    internal TextBlock DashboardEmptyLabel;
    internal ItemsControl DashboardGlobalCards;
    internal Button GlobalPreviousButton;
    internal TextBlock GlobalPageLabel;
    internal Button GlobalNextButton;
    internal TextBlock DashboardStrategyHeading;
    internal ItemsControl DashboardStrategyCards;
    internal Button StrategyPreviousButton;
    internal TextBlock StrategyPageLabel;
    internal Button StrategyNextButton;
    internal TabItem ReconstructionSetupTab;
    internal Expander AssumptionsExpander;
    internal CheckBox FlatInput;
    internal TextBox BrokerZoneInput;
    internal TextBox ReportingZoneInput;
    internal TextBox OpeningLotsInput;
    internal TextBlock FilterZoneLabel;
    internal DatePicker FromDayInput;
    internal DatePicker ThroughDayInput;
    internal Button JsonExportButton;
    internal Button CsvExportButton;
    internal Button SelectedCsvExportButton;
    internal AccountingRows TotalsRows;
    internal TextBlock CurveLabel;
    internal RealizedTradeChart RealizedChart;
    internal AccountingRows CurveRows;
    internal AccountingRows DailyRows;
    internal AccountingRows StrategiesRows;
    internal AccountingRows LotsRows;
    internal AccountingRows OpenLotsRows;
    internal AccountingRows IssuesRows;
    internal TextBlock ReportStatus;
    internal TextBlock AnalysisStatus;

    /// <summary>
    /// Filters, export buttons and paging buttons start disabled. The closing-dates expander binds
    /// its IsEnabled to ReportFilters, so enabling the filters also enables the date pickers.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        DataTemplates.Add(new FuncDataTemplate<TradeDashboardCard>((_, _) => BuildSummaryCard(new TranslationTarget(this, DataContextProperty))));

        var title = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        Translate(title, TextBlock.TextProperty, "Trade_Results_dashboard_fbe3eb");

        DashboardObservationLabel = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "DashboardObservationLabel");
        Translate(DashboardObservationLabel, TextBlock.TextProperty, "Trade_Choose_the_opening_inventory_and_time_zone_assumpt_f9e2b1");

        ReconstructButton = Named(new Button(), "ReconstructButton");
        Translate(ReconstructButton, ContentControl.ContentProperty, "Trade_Reconstruct_trades_6b587d");
        ReconstructButton.Click += (_, _) => BuildReportAsync();

        CurrencyInput = Named(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch }, "CurrencyInput");

        StrategyInput = Named(new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch }, "StrategyInput");
        Grid.SetColumn(StrategyInput, 1);

        ApplyFiltersButton = Named(new Button(), "ApplyFiltersButton");
        Translate(ApplyFiltersButton, ContentControl.ContentProperty, "Trade_Apply_filters_926161");
        ApplyFiltersButton.Click += ApplyFilters;

        ClearFiltersButton = Named(new Button(), "ClearFiltersButton");
        Translate(ClearFiltersButton, ContentControl.ContentProperty, "Trade_Clear_filters_412226");
        ClearFiltersButton.Click += ResetFilters;

        var filterButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { ApplyFiltersButton, ClearFiltersButton }
        };
        Grid.SetColumn(filterButtons, 2);

        ReportFilters = Named(new StackPanel
        {
            Spacing = 8,
            IsEnabled = false,
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*,Auto"),
                    ColumnSpacing = 10,
                    Children = { CurrencyInput, StrategyInput, filterButtons }
                }
            }
        }, "ReportFilters");
        Grid.SetColumn(ReportFilters, 1);

        var reconstructRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 10,
            Children = { ReconstructButton, ReportFilters }
        };

        DashboardOperationLabel = Named(new TextBlock { TextWrapping = TextWrapping.Wrap, IsVisible = false }, "DashboardOperationLabel");

        DashboardScopeLabel = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "DashboardScopeLabel");
        Translate(DashboardScopeLabel, TextBlock.TextProperty, "Trade_Apply_a_reconstruction_and_its_filters_to_display__894321");

        // Dashboard tab
        DashboardEmptyLabel = Named(new TextBlock { IsVisible = false, TextWrapping = TextWrapping.Wrap }, "DashboardEmptyLabel");
        Translate(DashboardEmptyLabel, TextBlock.TextProperty, "Trade_No_matched_closes_or_remaining_FIFO_inventory_in_t_32be80");

        var globalHeading = new TextBlock { FontSize = 18, FontWeight = FontWeight.SemiBold };
        Translate(globalHeading, TextBlock.TextProperty, "Trade_Global_by_currency_b10eb8");

        DashboardGlobalCards = Named(new ItemsControl { ItemsPanel = new FuncTemplate<Panel>(BuildCardsPanel) }, "DashboardGlobalCards");

        GlobalPreviousButton = Named(new Button { IsEnabled = false }, "GlobalPreviousButton");
        Translate(GlobalPreviousButton, ContentControl.ContentProperty, "Trade_Previous_50f942");
        GlobalPreviousButton.Click += GlobalPrevious;

        GlobalPageLabel = Named(new TextBlock { VerticalAlignment = VerticalAlignment.Center }, "GlobalPageLabel");

        GlobalNextButton = Named(new Button { IsEnabled = false }, "GlobalNextButton");
        Translate(GlobalNextButton, ContentControl.ContentProperty, "Trade_Next_bc9819");
        GlobalNextButton.Click += GlobalNext;

        DashboardStrategyHeading = Named(new TextBlock { FontSize = 18, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap }, "DashboardStrategyHeading");
        Translate(DashboardStrategyHeading, TextBlock.TextProperty, "Trade_Strategies_attributed_to_the_opening_lot_36ea3b");

        DashboardStrategyCards = Named(new ItemsControl { ItemsPanel = new FuncTemplate<Panel>(BuildGroupCardsPanel) }, "DashboardStrategyCards");

        StrategyPreviousButton = Named(new Button { IsEnabled = false }, "StrategyPreviousButton");
        Translate(StrategyPreviousButton, ContentControl.ContentProperty, "Trade_Previous_50f942");
        StrategyPreviousButton.Click += StrategyPrevious;

        StrategyPageLabel = Named(new TextBlock { VerticalAlignment = VerticalAlignment.Center }, "StrategyPageLabel");

        StrategyNextButton = Named(new Button { IsEnabled = false }, "StrategyNextButton");
        Translate(StrategyNextButton, ContentControl.ContentProperty, "Trade_Next_bc9819");
        StrategyNextButton.Click += StrategyNext;

        var fifoNote = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.7 };
        Translate(fifoNote, TextBlock.TextProperty, "Trade_FIFO_matches_the_oldest_lot_of_each_contract_acros_b606d1");

        ResultsDashboardTab = Named(new TabItem
        {
            Content = new StackPanel
            {
                Spacing = 10,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    DashboardEmptyLabel,
                    globalHeading,
                    DashboardGlobalCards,
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 10,
                        Children = { GlobalPreviousButton, GlobalPageLabel, GlobalNextButton }
                    },
                    DashboardStrategyHeading,
                    DashboardStrategyCards,
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 10,
                        Children = { StrategyPreviousButton, StrategyPageLabel, StrategyNextButton }
                    },
                    fifoNote
                }
            }
        }, "ResultsDashboardTab");
        Translate(ResultsDashboardTab, HeaderedContentControl.HeaderProperty, "Trade_Dashboard_d87f47");

        // Setup and export tab
        var setupIntro = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Translate(setupIntro, TextBlock.TextProperty, "Trade_Choose_opening_inventory_and_time_zones_then_use_R_cb5735");

        FlatInput = Named(new CheckBox(), "FlatInput");
        Translate(FlatInput, ContentControl.ContentProperty, "Trade_Assume_each_contract_was_flat_before_its_first_rec_88dff1");

        var brokerZoneLabel = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Translate(brokerZoneLabel, TextBlock.TextProperty, "Trade_Broker_time_zone_when_a_timestamp_has_no_zone_7276cd");

        BrokerZoneInput = Named(new TextBox(), "BrokerZoneInput");
        Translate(BrokerZoneInput, TextBox.PlaceholderTextProperty, "Trade_e_g_Europe_Paris_leave_blank_to_reject_unzoned_tim_58efd9");

        var reportingZoneLabel = new TextBlock();
        Translate(reportingZoneLabel, TextBlock.TextProperty, "Trade_Calendar_day_reporting_time_zone_eae8eb");

        ReportingZoneInput = Named(new TextBox { Text = "UTC" }, "ReportingZoneInput");

        var reportingZonePanel = new StackPanel { Spacing = 4, Children = { reportingZoneLabel, ReportingZoneInput } };
        Grid.SetColumn(reportingZonePanel, 1);

        var openingLotsHelp = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Translate(openingLotsHelp, TextBlock.TextProperty, "Trade_Enter_an_array_of_opening_lots_with_Id_Instrument__5ba85d");

        OpeningLotsInput = Named(new TextBox
        {
            Text = "[]",
            AcceptsReturn = true,
            MinHeight = 90,
            TextWrapping = TextWrapping.Wrap
        }, "OpeningLotsInput");

        var openingLotsExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = new StackPanel { Spacing = 8, Children = { openingLotsHelp, OpeningLotsInput } }
        };
        Translate(openingLotsExpander, HeaderedContentControl.HeaderProperty, "Trade_Opening_inventory_optional_JSON_8f563f");

        AssumptionsExpander = Named(new Expander
        {
            IsExpanded = true,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    FlatInput,
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,*"),
                        ColumnSpacing = 16,
                        Children =
                        {
                            new StackPanel { Spacing = 4, Children = { brokerZoneLabel, BrokerZoneInput } },
                            reportingZonePanel
                        }
                    },
                    openingLotsExpander
                }
            }
        }, "AssumptionsExpander");
        Translate(AssumptionsExpander, HeaderedContentControl.HeaderProperty, "Trade_Opening_inventory_and_time_assumptions_0c5b56");

        FilterZoneLabel = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "FilterZoneLabel");

        FromDayInput = Named(new DatePicker { Margin = new Thickness(0, 0, 12, 0) }, "FromDayInput");
        Translate(FromDayInput, AutomationProperties.NameProperty, "Trade_First_closing_date_ff7c51");

        var throughLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
        Translate(throughLabel, TextBlock.TextProperty, "Trade_through_be6a56");

        ThroughDayInput = Named(new DatePicker { Margin = new Thickness(0, 0, 12, 0) }, "ThroughDayInput");
        Translate(ThroughDayInput, AutomationProperties.NameProperty, "Trade_Last_closing_date_inclusive_f7d3aa");

        var closingDatesExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    FilterZoneLabel,
                    new WrapPanel { Children = { FromDayInput, throughLabel, ThroughDayInput } }
                }
            }
        };
        Translate(closingDatesExpander, HeaderedContentControl.HeaderProperty, "Trade_Closing_dates_242cf9");
        closingDatesExpander.Bind(InputElement.IsEnabledProperty, new ReflectionBinding(nameof(IsEnabled)) { Source = ReportFilters });

        JsonExportButton = Named(new Button { IsEnabled = false, Margin = new Thickness(0, 0, 10, 6) }, "JsonExportButton");
        Translate(JsonExportButton, ContentControl.ContentProperty, "Trade_Export_complete_JSON_ec9e36");
        JsonExportButton.Click += ExportJson;

        CsvExportButton = Named(new Button { IsEnabled = false, Margin = new Thickness(0, 0, 10, 6) }, "CsvExportButton");
        Translate(CsvExportButton, ContentControl.ContentProperty, "Trade_Export_all_matched_lots_CSV_160254");
        CsvExportButton.Click += ExportCsv;

        SelectedCsvExportButton = Named(new Button { IsEnabled = false, Margin = new Thickness(0, 0, 10, 6) }, "SelectedCsvExportButton");
        Translate(SelectedCsvExportButton, ContentControl.ContentProperty, "Trade_Export_selected_lots_CSV_82a068");
        SelectedCsvExportButton.Click += ExportSelectedCsv;

        var brokerNote = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Translate(brokerNote, TextBlock.TextProperty, "Trade_Broker_P_L_current_positions_slots_and_stop_risk_r_465f32");

        ReconstructionSetupTab = Named(new TabItem
        {
            Content = new StackPanel
            {
                Spacing = 10,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    setupIntro,
                    AssumptionsExpander,
                    closingDatesExpander,
                    new WrapPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Children = { JsonExportButton, CsvExportButton, SelectedCsvExportButton }
                    },
                    brokerNote
                }
            }
        }, "ReconstructionSetupTab");
        Translate(ReconstructionSetupTab, HeaderedContentControl.HeaderProperty, "Trade_Setup_export_6efaba");

        // Table tabs
        TotalsRows = Named(new AccountingRows { Margin = new Thickness(0, 8, 0, 0) }, "TotalsRows");
        var totalsTab = new TabItem { Content = TotalsRows };
        Translate(totalsTab, HeaderedContentControl.HeaderProperty, "Trade_Totals_65222d");

        CurveLabel = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "CurveLabel");
        RealizedChart = Named(new RealizedTradeChart { Height = 200 }, "RealizedChart");
        CurveRows = Named(new AccountingRows(), "CurveRows");
        var curveTab = new TabItem
        {
            Content = new StackPanel { Spacing = 8, Children = { CurveLabel, RealizedChart, CurveRows } }
        };
        Translate(curveTab, HeaderedContentControl.HeaderProperty, "Trade_Realized_curve_7af693");

        DailyRows = Named(new AccountingRows { Margin = new Thickness(0, 8, 0, 0) }, "DailyRows");
        var dailyTab = new TabItem { Content = DailyRows };
        Translate(dailyTab, HeaderedContentControl.HeaderProperty, "Trade_Daily_728298");

        StrategiesRows = Named(new AccountingRows { Margin = new Thickness(0, 8, 0, 0) }, "StrategiesRows");
        var strategiesTab = new TabItem { Content = StrategiesRows };
        Translate(strategiesTab, HeaderedContentControl.HeaderProperty, "Trade_Strategies_876f3e");

        LotsRows = Named(new AccountingRows { Margin = new Thickness(0, 8, 0, 0) }, "LotsRows");
        var lotsTab = new TabItem { Content = LotsRows };
        Translate(lotsTab, HeaderedContentControl.HeaderProperty, "Trade_Matched_lots_3e2d99");

        var openLotsNote = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Translate(openLotsNote, TextBlock.TextProperty, "Trade_Remaining_FIFO_inventory_at_the_report_observation_bfc756");
        OpenLotsRows = Named(new AccountingRows(), "OpenLotsRows");
        var openLotsTab = new TabItem
        {
            Content = new StackPanel { Spacing = 8, Children = { openLotsNote, OpenLotsRows } }
        };
        Translate(openLotsTab, HeaderedContentControl.HeaderProperty, "Trade_Remaining_inventory_3e13e5");

        IssuesRows = Named(new AccountingRows { Margin = new Thickness(0, 8, 0, 0) }, "IssuesRows");
        var issuesTab = new TabItem { Content = IssuesRows };
        Translate(issuesTab, HeaderedContentControl.HeaderProperty, "Trade_All_issues_aa2af3");

        AnalysisTabs = Named(new TabControl { FontSize = 14, TabStripPlacement = Dock.Left }, "AnalysisTabs");
        AnalysisTabs.Items.Add(ResultsDashboardTab);
        AnalysisTabs.Items.Add(ReconstructionSetupTab);
        AnalysisTabs.Items.Add(totalsTab);
        AnalysisTabs.Items.Add(curveTab);
        AnalysisTabs.Items.Add(dailyTab);
        AnalysisTabs.Items.Add(strategiesTab);
        AnalysisTabs.Items.Add(lotsTab);
        AnalysisTabs.Items.Add(openLotsTab);
        AnalysisTabs.Items.Add(issuesTab);

        // Diagnostics
        ReportStatus = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "ReportStatus");
        AnalysisStatus = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "AnalysisStatus");

        var diagnosticsExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = new StackPanel { Spacing = 8, Children = { ReportStatus, AnalysisStatus } }
        };
        Translate(diagnosticsExpander, HeaderedContentControl.HeaderProperty, "Trade_Reconstruction_sources_and_diagnostics_4be2e4");

        var pagingNote = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.7 };
        Translate(pagingNote, TextBlock.TextProperty, "Trade_Every_row_is_reachable_in_pages_of_50_Full_JSON_in_172d64");

        AccountingScroll = Named(new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Spacing = 8,
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    title,
                    DashboardObservationLabel,
                    reconstructRow,
                    DashboardOperationLabel,
                    DashboardScopeLabel,
                    AnalysisTabs,
                    diagnosticsExpander,
                    pagingNote
                }
            }
        }, "AccountingScroll");

        Content = AccountingScroll;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Handles both kinds of result TrExtension can return: a binding is attached so the property
    /// follows its source, and any other value is set once.
    /// </summary>
    private static void Translate(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        object value = new TrExtension(key).ProvideValue(new TranslationTarget(target, property));
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Lets TrExtension run outside XAML parsing. Any request for a type this object implements,
    /// such as IProvideValueTarget, gets the object itself, and other service requests get null.
    /// </summary>
    private sealed class TranslationTarget(object targetObject, object targetProperty) : IServiceProvider, IProvideValueTarget
    {
        public object TargetObject => targetObject;

        public object TargetProperty => targetProperty;

        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
