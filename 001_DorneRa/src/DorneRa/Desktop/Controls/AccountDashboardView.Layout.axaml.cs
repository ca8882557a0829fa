/*
 * Builds the account dashboard's whole visual tree in code. BuildLayout first adds the shared
 * styles and the strategy card template, then stacks the status labels, portfolio picker, header
 * buttons, value cards, tabbed row views, the analysis-limit form and the export section inside a
 * vertical scroll viewer. Controls that other members of the class look up are registered in one
 * NameScope through Named, and that scope is attached to the control and completed only once the
 * tree is finished. Every caption and header comes from a localization key through Localize: a
 * binding it returns stays attached, and any other value is set once.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace DorneRa.Desktop.Controls;

public partial class AccountDashboardView : UserControl
{
    /// <summary>
    /// Meant to run once per instance. A second run would register every name again, and a
    /// NameScope does not take one name for two elements. It would also replace Content and add the
    /// styles and template a second time.
    /// </summary>
    private void BuildLayout()
    {
        // Names are collected in a local scope and attached to the control only at the end, once
        // every control has been registered.
        var names = new NameScope();

        // Any AccountStrategyCard shown as content inside this control, such as an item of
        // StrategyCards, is turned into a bordered card by BuildStrategyCard instead of showing as
        // plain text.
        DataTemplates.Add(new FuncDataTemplate<AccountStrategyCard>((card, _) => BuildStrategyCard(card)));

        // Applies to the borders built by CreateValueCard. The right and bottom margins of 8 leave
        // gaps between cards as the WrapPanel lays them out in rows.
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("account-value"),
            new Setter(Layoutable.WidthProperty, 218d),
            new Setter(Decorator.PaddingProperty, new Thickness(12)),
            new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 8)),
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ThemeSurface2Brush")),
            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("ThemeBorderSubtleBrush")),
            new Setter(Border.BorderThicknessProperty, new Thickness(1))));
        // The Child() selector limits the fixed 180 width to tab items directly under a TabControl
        // with the "analysis" class. That keeps the left-docked strip of AnalysisTabs aligned
        // without changing DashboardTabs.
        Styles.Add(CreateStyle(x => x.OfType<TabControl>().Class("analysis").Child().OfType<TabItem>(),
            new Setter(Layoutable.WidthProperty, 180d),
            new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left)));
        // The positive and negative styles come after this one. An element carrying both classes
        // therefore takes its background from the later style, so the muted tint replaces the
        // neutral surface.
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("dashboard-summary-card"),
            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("ThemeBorderSubtleBrush")),
            new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ThemeSurface2Brush"))));
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("dashboard-summary-positive"),
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ThemePositiveMutedBrush"))));
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("dashboard-summary-negative"),
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ThemeNegativeMutedBrush"))));

        var root = new StackPanel { Spacing = 8, Margin = new Thickness(0, 8, 0, 0) };
        // Turning off horizontal scrolling limits content to the viewport width. Because of that,
        // the WrapPanels below wrap their cards onto new rows instead of growing sideways.
        Content = Named(names, "DashboardScroll", new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = root
        });

        // Both labels start empty. Their text is set later through the registered names.
        root.Children.Add(Named(names, "StatusLabel", new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap }));
        root.Children.Add(Named(names, "SourceLabel", new TextBlock { TextWrapping = TextWrapping.Wrap }));

        var portfolioInput = Named(names, "PortfolioInput", new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch });
        Localize(portfolioInput, ComboBox.PlaceholderTextProperty, "Trade_Choose_the_matching_portfolio_recording_c1ae2d");
        Localize(portfolioInput, AutomationProperties.NameProperty, "Trade_Portfolio_observation_4700ea");
        root.Children.Add(portfolioInput);

        // The star column takes all the width left over, which pushes the two Auto-sized buttons
        // to the right edge next to the heading.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), ColumnSpacing = 8 };
        header.Children.Add(Named(names, "GlobalHeading", Localized(new TextBlock
        {
            FontSize = 20,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        }, "Trade_Global_5f1184")));
        // Both header buttons start disabled. Something has to enable them before OpenStrategies
        // or OpenResults can run.
        var strategyOverviewButton = CreateButton(names, "StrategyOverviewButton", "Trade_View_strategies_297e4d", OpenStrategies, false);
        Grid.SetColumn(strategyOverviewButton, 1);
        header.Children.Add(strategyOverviewButton);
        var realizedResultsButton = CreateButton(names, "RealizedResultsButton", "Trade_Realized_results_ef0631", OpenResults, false);
        Grid.SetColumn(realizedResultsButton, 2);
        header.Children.Add(realizedResultsButton);
        root.Children.Add(header);

        var values = new WrapPanel();
        // Each card shows its localized caption over a value block that starts with the "unknown"
        // text. The name given here, for example NetValueLabel, is the value block and not the
        // card.
        values.Children.Add(CreateValueCard(names, "Trade_Net_value_402ede", "NetValueLabel"));
        values.Children.Add(CreateValueCard(names, "Trade_Available_funds_534fad", "AvailableFundsLabel"));
        values.Children.Add(CreateValueCard(names, "Trade_Unrealized_P_L_73c67e", "UnrealizedLabel"));
        values.Children.Add(CreateValueCard(names, "Trade_Realized_P_L_2a8946", "RealizedLabel"));
        root.Children.Add(values);

        // Two equal columns put the slot text on the left and the larger risk text on the right.
        var slotsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 12 };
        slotsGrid.Children.Add(Named(names, "SlotsLabel", new TextBlock { FontSize = 14, TextWrapping = TextWrapping.Wrap }));
        var riskLabel = Named(names, "RiskLabel", new TextBlock { FontSize = 16, TextWrapping = TextWrapping.Wrap });
        Grid.SetColumn(riskLabel, 1);
        slotsGrid.Children.Add(riskLabel);
        var slotsBorder = new Border { Padding = new Thickness(10), BorderThickness = new Thickness(1), Child = slotsGrid };
        // Binding to the resource observable makes the border brush follow the resource whenever
        // it changes, for example on a theme switch, instead of copying it once.
        slotsBorder.Bind(Border.BorderBrushProperty, slotsBorder.GetResourceObservable("ThemeBorderSubtleBrush"));
        root.Children.Add(slotsBorder);

        // SummaryTabs starts hidden inside the expander, so opening the expander shows nothing
        // until the tab control is made visible.
        var legacyExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = Named(names, "SummaryTabs", new TabControl { IsVisible = false })
        };
        Localize(legacyExpander, HeaderedContentControl.HeaderProperty, "Trade_Legacy_Global_and_strategy_summaries_7c9200");
        root.Children.Add(legacyExpander);

        // The tabs are added in this order: Positions, Observed orders, Account values, Risk
        // details and Strategy overview.
        var dashboardTabs = Named(names, "DashboardTabs", new TabControl());

        var positionsPanel = new StackPanel { Spacing = 8 };
        positionsPanel.Children.Add(Named(names, "PositionsStatusLabel", new TextBlock { TextWrapping = TextWrapping.Wrap }));
        positionsPanel.Children.Add(Named(names, "PositionsRows", new AccountingRows()));
        dashboardTabs.Items.Add(CreateTab("Trade_Positions_cd4683", positionsPanel));

        var ordersPanel = new StackPanel { Spacing = 8 };
        ordersPanel.Children.Add(Named(names, "OrdersStatusLabel", new TextBlock { TextWrapping = TextWrapping.Wrap }));
        ordersPanel.Children.Add(CreateNote("Trade_Order_IDs_statuses_fills_and_receipt_time_are_kept_fc0b27"));
        ordersPanel.Children.Add(Named(names, "OrdersRows", new AccountingRows()));
        dashboardTabs.Items.Add(CreateTab("Trade_Observed_orders_a312cc", ordersPanel));

        dashboardTabs.Items.Add(CreateTab("Trade_Account_values_230ba6", Named(names, "ValuesRows", new AccountingRows())));

        // The tab strip is docked on the left. The "analysis" class applies the 180-wide tab item
        // style defined above.
        var analysisTabs = Named(names, "AnalysisTabs", new TabControl { TabStripPlacement = Dock.Left });
        analysisTabs.Classes.Add("analysis");
        var strategiesPanel = new StackPanel { Spacing = 8 };
        strategiesPanel.Children.Add(Localized(new TextBlock { TextWrapping = TextWrapping.Wrap }, "Trade_Counts_are_identified_brackets_not_completed_FIFO__ac4a6b"));
        strategiesPanel.Children.Add(Named(names, "StrategiesRows", new AccountingRows()));
        analysisTabs.Items.Add(CreateTab("Trade_Strategies_876f3e", strategiesPanel));
        analysisTabs.Items.Add(CreateTab("Trade_Stop_components_cea199", Named(names, "ComponentsRows", new AccountingRows())));
        analysisTabs.Items.Add(CreateTab("Trade_Bracket_evidence_7af4f4", Named(names, "BracketsRows", new AccountingRows())));
        analysisTabs.Items.Add(CreateTab("Trade_Issues_30ce4c", Named(names, "IssuesRows", new AccountingRows())));
        dashboardTabs.Items.Add(CreateTab("Trade_Risk_details_573782", analysisTabs));

        var overviewPanel = new StackPanel { Spacing = 8, Margin = new Thickness(0, 10, 0, 0) };
        // This reuses the "Trade_Strategies_876f3e" key that also heads the Strategies tab under
        // Risk details.
        overviewPanel.Children.Add(Localized(new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold }, "Trade_Strategies_876f3e"));
        overviewPanel.Children.Add(Named(names, "StrategyScopeLabel", new TextBlock { TextWrapping = TextWrapping.Wrap }));
        // The empty-state label starts hidden, so no empty message shows before any data has been
        // applied.
        overviewPanel.Children.Add(Named(names, "StrategyEmptyLabel", Localized(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            IsVisible = false
        }, "Trade_No_strategy_intentions_are_identified_in_this_acco_57b84a")));
        // The items panel is given as a template, so each time it is used it creates a fresh
        // WrapPanel through CreateStrategyCardsPanel.
        overviewPanel.Children.Add(Named(names, "StrategyCards", new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel>(CreateStrategyCardsPanel)
        }));
        // Previous and Next start disabled. StrategyPageLabel sits between them and has no text
        // yet.
        var pager = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        pager.Children.Add(CreateButton(names, "StrategyPreviousButton", "Trade_Previous_50f942", StrategyPrevious, false));
        pager.Children.Add(Named(names, "StrategyPageLabel", new TextBlock { VerticalAlignment = VerticalAlignment.Center }));
        pager.Children.Add(CreateButton(names, "StrategyNextButton", "Trade_Next_bc9819", StrategyNext, false));
        overviewPanel.Children.Add(pager);
        overviewPanel.Children.Add(CreateNote("Trade_Counts_describe_identified_brackets_open_means_obs_33a766"));
        var strategyDetailsButton = CreateButton(names, "StrategyDetailsButton", "Trade_Inspect_strategy_and_bracket_evidence_ce1745", OpenStrategyDetails, false);
        strategyDetailsButton.HorizontalAlignment = HorizontalAlignment.Left;
        overviewPanel.Children.Add(strategyDetailsButton);
        // Named is applied to the TabItem that CreateTab returns, so the tab itself can be found
        // as StrategyOverviewTab.
        dashboardTabs.Items.Add(Named(names, "StrategyOverviewTab", CreateTab("Trade_Strategy_overview_a93941", overviewPanel)));
        root.Children.Add(dashboardTabs);

        var limits = new WrapPanel();
        // Currency starts as "USD" in a plain TextBox, so any text can be entered here.
        limits.Children.Add(CreateField("Trade_Currency_e070de", 130,
            Named(names, "CurrencyInput", new TextBox { Text = "USD" })));
        // Slots run from 1 to 1000 and the budget has a lower limit of 0.01. Neither can be zero,
        // and the default budget is 500.
        limits.Children.Add(CreateField("Trade_Maximum_slots_086d44", 130,
            Named(names, "SlotsInput", new NumericUpDown { Value = 5m, Minimum = 1m, Maximum = 1000m })));
        limits.Children.Add(CreateField("Trade_Nominal_stop_budget_fcbbe8", 170,
            Named(names, "BudgetInput", new NumericUpDown { Value = 500m, Minimum = 0.01m, Maximum = 1000000000000m })));
        // FormatString "0.####" shows at most four decimals with no trailing zeros. The value 1
        // displays as "1" and 1.25 as "1.25".
        limits.Children.Add(CreateField("Trade_Fee_unit_side_3743ae", 170,
            Named(names, "FeeInput", new NumericUpDown { Value = 1m, Minimum = 0m, Maximum = 1000000m, FormatString = "0.####" })));
        // Age is in seconds, from 1 up to 86400 (one day), and starts at 300.
        limits.Children.Add(CreateField("Trade_Max_age_seconds_7f7d24", 150,
            Named(names, "AgeInput", new NumericUpDown { Value = 300m, Minimum = 1m, Maximum = 86400m })));

        var settingsPanel = new StackPanel { Spacing = 8 };
        settingsPanel.Children.Add(limits);
        // ApplyButton is the only button built already enabled, so the limits can be applied
        // before anything else has run.
        settingsPanel.Children.Add(CreateButton(names, "ApplyButton", "Trade_Apply_analysis_limits_1b6ea0", Apply, true));
        settingsPanel.Children.Add(CreateNote("Trade_The_slot_definition_matches_entry_admission_nonzer_97ead8"));
        var settingsExpander = Named(names, "SettingsExpander", new Expander { HorizontalAlignment = HorizontalAlignment.Stretch, Content = settingsPanel });
        Localize(settingsExpander, HeaderedContentControl.HeaderProperty, "Trade_Currency_analysis_limits_and_freshness_bb6674");
        root.Children.Add(settingsExpander);

        var sourcesPanel = new StackPanel { Spacing = 8 };
        sourcesPanel.Children.Add(Localized(new TextBlock { TextWrapping = TextWrapping.Wrap }, "Trade_Broker_observations_and_analysis_limits_remain_rea_daa0f8"));
        sourcesPanel.Children.Add(Named(names, "EvidenceLabel", new TextBlock { TextWrapping = TextWrapping.Wrap }));
        sourcesPanel.Children.Add(CreateButton(names, "ExportButton", "Trade_Export_complete_dashboard_JSON_206b30", Export, false));
        var sourcesExpander = Named(names, "SourcesExpander", new Expander { HorizontalAlignment = HorizontalAlignment.Stretch, Content = sourcesPanel });
        Localize(sourcesExpander, HeaderedContentControl.HeaderProperty, "Trade_Observation_sources_and_export_87e88e");
        root.Children.Add(sourcesExpander);

        root.Children.Add(CreateNote("Trade_Broker_account_values_retain_their_native_reported_c832f6"));

        // The scope is attached and completed only after every Named call has run. Completing it
        // marks the registration as finished for any lookup that waits for that.
        NameScope.SetNameScope(this, names);
        names.Complete();
    }

    /// <summary>
    /// The selector function builds a selector by chaining from the starting selector Style passes
    /// in. The setters are then added to the style in the order given.
    /// </summary>
    private static Style CreateStyle(Func<Selector?, Selector> selector, params SetterBase[] setters)
    {
        var style = new Style(selector);
        foreach (var setter in setters)
            style.Add(setter);
        return style;
    }

    /// <summary>
    /// Sets the element's Name and registers it under that name in the scope. It returns the same
    /// element, so it can wrap a constructor call inside a Children or Content initializer.
    /// </summary>
    private static T Named<T>(NameScope names, string name, T element) where T : StyledElement
    {
        element.Name = name;
        names.Register(name, element);
        return element;
    }

    /// <summary>
    /// Only the inner value block is registered under valueName, so callers update the value
    /// without touching the caption.
    /// </summary>
    private static Border CreateValueCard(NameScope names, string captionKey, string valueName)
    {
        var card = new Border
        {
            Child = new StackPanel
            {
                Spacing = 4,
                Children =
                {
                    Localized(new TextBlock { Opacity = 0.7 }, captionKey),
                    Named(names, valueName, Localized(new TextBlock { FontSize = 21, FontWeight = FontWeight.SemiBold }, "Trade_unknown_50d8b4"))
                }
            }
        };
        card.Classes.Add("account-value");
        return card;
    }

    /// <summary>
    /// A fixed width with a right margin of 12 lets the limit fields line up and wrap evenly inside
    /// the limits WrapPanel.
    /// </summary>
    private static StackPanel CreateField(string captionKey, double width, Control input)
    {
        return new StackPanel
        {
            Width = width,
            Margin = new Thickness(0, 0, 12, 8),
            Children = { Localized(new TextBlock(), captionKey), input }
        };
    }

    /// <summary>
    /// The click handler is attached for Direct and Bubble routing. Events already marked handled
    /// are not passed on, because handledEventsToo is left at false.
    /// </summary>
    private static Button CreateButton(NameScope names, string name, string contentKey, EventHandler<RoutedEventArgs> click, bool isEnabled)
    {
        var button = Named(names, name, new Button { IsEnabled = isEnabled });
        Localize(button, ContentControl.ContentProperty, contentKey);
        button.AddHandler(Button.ClickEvent, click, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        return button;
    }

    /// <summary>
    /// Only the header is localized here. The content is used exactly as it is passed in.
    /// </summary>
    private static TabItem CreateTab(string headerKey, Control content)
    {
        var tab = new TabItem { Content = content };
        Localize(tab, HeaderedContentControl.HeaderProperty, headerKey);
        return tab;
    }

    /// <summary>
    /// One strategy card, as the card template of AccountDashboardView.axaml lays it out.
    /// </summary>
    private static Control BuildStrategyCard(AccountStrategyCard card) => new Border
    {
        Width = 310,
        Padding = new Thickness(14),
        Margin = new Thickness(0, 0, 10, 10),
        [!Border.BackgroundProperty] = new DynamicResourceExtension("ThemeSurface2Brush"),
        [!Border.BorderBrushProperty] = new DynamicResourceExtension("ThemeBorderSubtleBrush"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(7),
        Child = new StackPanel
        {
            Spacing = 6,
            Children =
            {
                new TextBlock { Text = card.Strategy, FontSize = 18, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap },
                Localized(new TextBlock { Opacity = 0.7 }, "Trade_Nominal_stop_risk_0f3d46"),
                new TextBlock { Text = card.Risk, FontSize = 24, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap },
                new TextBlock { Text = card.Active, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap },
                new TextBlock { Text = card.Other, TextWrapping = TextWrapping.Wrap },
                new TextBlock { Text = card.Evidence, TextWrapping = TextWrapping.Wrap, Opacity = 0.7 }
            }
        }
    };

    /// <summary>
    /// Each call returns a new WrapPanel, because one panel instance cannot host the items of more
    /// than one presenter.
    /// </summary>
    private static Panel CreateStrategyCardsPanel() => new WrapPanel();

    /// <summary>
    /// Notes are wrapped, dimmed text. They use the same 0.7 opacity as the captions on the value
    /// cards.
    /// </summary>
    private static TextBlock CreateNote(string key) =>
        Localized(new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.7 }, key);

    /// <summary>
    /// Sets the block's Text from the key and returns the same block so it can be used inline.
    /// </summary>
    private static TextBlock Localized(TextBlock block, string key)
    {
        Localize(block, TextBlock.TextProperty, key);
        return block;
    }

    /// <summary>
    /// Resolves a key by running TrExtension against a LocalizationTarget that names this object
    /// and property. If the result is a binding, it stays attached and updates the property as its
    /// source changes. Any other value is written once with SetValue.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new TrExtension(key).ProvideValue(new LocalizationTarget(target, property));
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// A minimal service provider that tells the markup extension which object and property it is
    /// providing a value for. It is needed because Localize runs outside any XAML loader.
    /// </summary>
    private sealed class LocalizationTarget(AvaloniaObject target, AvaloniaProperty property) : IServiceProvider, IProvideValueTarget
    {
        public object TargetObject => target;

        public object TargetProperty => property;

        /// <summary>
        /// Returns itself for any type it is an instance of, such as IProvideValueTarget or
        /// IServiceProvider. Any other service request gets null.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
