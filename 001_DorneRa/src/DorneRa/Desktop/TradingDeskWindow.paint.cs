/*
 * Builds the whole trading desk window in code and then exposes its named controls as fields.
 * BuildLayout sets the window size, a dark theme and type-wide styles. It then assembles a header,
 * a four-tab TabControl and a status bar, and subscribes the window's handler methods to button,
 * filter and selection events. Three local helpers run through every element: Named records it in
 * a NameScope, Tr applies a value resolved from a translation key, and Resource binds a property
 * to a theme resource. InitializeComponent runs BuildLayout on the window, then reads each named
 * control back out of the attached scope into its field.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using System;

namespace DorneRa.Desktop;

public partial class TradingDeskWindow : Window
{
    /// <summary>
    /// Every section is built into locals, and the window only receives them at the end: Content is
    /// assigned once header, tabs and status bar all exist, and the name scope is attached last.
    /// Handlers such as FilterChanged, ApplyScan and StockSelected are subscribed here by method
    /// group, so renaming a handler or changing its signature has to be matched here. Only Tr uses
    /// serviceProvider.
    /// </summary>
    private static void BuildLayout(IServiceProvider serviceProvider, TradingDeskWindow window)
    {
        // Holds every control passed through Named. It becomes the window's name scope at the end,
        // which is how InitializeComponent finds the controls.
        var nameScope = new NameScope();

        // Returns its argument so that registration can wrap a constructor inline. The object
        // initializer finishes before Named runs, so Name has to be set inside that initializer.
        T Named<T>(T element) where T : StyledElement
        {
            nameScope.Register(element.Name!, element);
            return element;
        }

        // Resolves the key through TrExtension and returns the target so that calls can nest. A
        // BindingBase result is attached with Bind, so the property keeps following the binding's
        // source. Any other result is written once with SetValue and stays fixed afterwards.
        T Tr<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
        {
            var value = new TrExtension(key).ProvideValue(serviceProvider);
            if (value is BindingBase binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
            return target;
        }

        // Static, so it captures neither the name scope nor the service provider. The property
        // follows the observable of the resource lookup from the target's place in the tree. The
        // value therefore appears once the element can see the key, for example after it is added
        // under the window, and changes whenever that resource changes.
        static T Resource<T>(T target, AvaloniaProperty property, string key) where T : StyledElement
        {
            target.Bind(property, target.GetResourceObservable(key));
            return target;
        }

        Tr(window, Window.TitleProperty, "Trade_IB_Desk_Trading_8e7ed6");
        // Opens at 1440 by 860; the user can shrink it no further than 1100 by 700.
        window.Width = 1440;
        window.Height = 860;
        window.MinWidth = 1100;
        window.MinHeight = 700;
        // Because the dark variant is requested on the window, theme brushes bound by Resource
        // below resolve for dark unless a descendant requests another variant.
        window.RequestedThemeVariant = ThemeVariant.Dark;
        // Foreground is an inherited property, so descendants that set no Foreground of their own
        // pick up this themed text brush.
        Resource(window, TemplatedControl.BackgroundProperty, "ThemeCanvasBrush");
        Resource(window, TemplatedControl.ForegroundProperty, "ThemeTextPrimaryBrush");

        window.Styles.Add(new Style(x => x.OfType<TabItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.FontSizeProperty, 16.0),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(16, 10, 16, 10)),
            },
        });
        // The horizontal padding of 8 matches TableHeader's left and right margin of 8 set further
        // down, so header cells and row content start at the same x offset. Stretching lets the
        // row content span the full item width.
        window.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 6, 8, 6)),
            },
        });
        // Applies only to TextBlocks that add the section class: the two futures card titles,
        // BlockProgressLabel, and the section headings in the Positions and Strategies tabs.
        window.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("section"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 17.0),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            },
        });

        // Header: purpose on the left, account badge and authority on the right.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 16,
            Children =
            {
                new StackPanel
                {
                    // This stack has no column set, so it sits in the star column 0. The
                    // right-hand stack is in the Auto column 1, so the title and purpose text take
                    // whatever width the badge and authority line leave.
                    Spacing = 4,
                    Children =
                    {
                        Tr(new TextBlock { FontSize = 26, FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Trade_Trading_493521"),
                        Resource(
                            Tr(Named(new TextBlock { Name = "TradingPurposeLabel" }), TextBlock.TextProperty, "Trade_Opportunities_first_market_signals_stay_separate_f_daf419"),
                            TextBlock.ForegroundProperty, "ThemeTextSecondaryBrush"),
                    },
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Spacing = 4,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Children =
                    {
                        Named(new Border
                        {
                            Name = "AccountBadge",
                            CornerRadius = new CornerRadius(4),
                            Padding = new Thickness(10, 4, 10, 4),
                            Child = Named(new TextBlock { Name = "AccountLabel", FontWeight = FontWeight.SemiBold }),
                        }),
                        Resource(
                            Tr(Named(new TextBlock { Name = "AuthorityLabel", HorizontalAlignment = HorizontalAlignment.Right }), TextBlock.TextProperty, "Trade_Automatic_entries_off_43f1e1"),
                            TextBlock.ForegroundProperty, "ThemeTextMutedBrush"),
                    },
                },
            },
        };

        // Opportunities tab.
        var searchInput = Tr(Named(new TextBox { Name = "SearchInput" }), TextBox.PlaceholderTextProperty, "Trade_Find_a_stock_4d1dcc");
        // The search box and both filter combos share FilterChanged. A single method group can
        // subscribe to both TextChanged and SelectionChanged only if its args parameter accepts
        // both event-args types, for example through a shared base such as RoutedEventArgs.
        searchInput.TextChanged += window.FilterChanged;
        // Columns index into the filter row's "*,Auto,Auto,Auto" grid. The search box in column 0
        // takes the spare width, the combos keep their fixed 130 and 180 widths, and the Columns
        // button comes last.
        var marketFilter = Named(new ComboBox { Name = "MarketFilter", [Grid.ColumnProperty] = 1, Width = 130 });
        marketFilter.SelectionChanged += window.FilterChanged;
        var stateFilter = Named(new ComboBox { Name = "StateFilter", [Grid.ColumnProperty] = 2, Width = 180 });
        stateFilter.SelectionChanged += window.FilterChanged;
        // Unnamed, so it exists only through this local; its click goes to
        // ConfigureTradingColumns.
        var columnsButton = Tr(new Button { [Grid.ColumnProperty] = 3 }, ContentControl.ContentProperty, "Trade_Columns_66e934");
        columnsButton.Click += window.ConfigureTradingColumns;

        // Bottom alignment lines the button up with the input boxes of the neighbouring
        // label-over-input stacks rather than with their labels.
        var applyScanButton = Tr(new Button { VerticalAlignment = VerticalAlignment.Bottom }, ContentControl.ContentProperty, "Trade_Apply_scan_settings_023ad2");
        applyScanButton.Click += window.ApplyScan;

        // Collapsed by default. The WrapPanel lets the two contract pickers, the liquidity spinner
        // and the apply button flow onto another line on narrow windows. None of the inputs has a
        // handler here, so only the apply button's click raises ApplyScan. The spinner starts at
        // 1000 and is limited to the range 1 to 100,000,000.
        var scanSettings = Tr(new Expander
        {
            [Grid.RowProperty] = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = new WrapPanel
            {
                Margin = new Thickness(0, 8, 0, 0),
                Children =
                {
                    new StackPanel
                    {
                        Margin = new Thickness(0, 0, 12, 0),
                        Children =
                        {
                            Tr(new TextBlock(), TextBlock.TextProperty, "Trade_FCE_CAC40_780b7b"),
                            Named(new ComboBox { Name = "SourceInput", Width = 245 }),
                        },
                    },
                    new StackPanel
                    {
                        Margin = new Thickness(0, 0, 12, 0),
                        Children =
                        {
                            Tr(new TextBlock(), TextBlock.TextProperty, "Trade_YM_7a3ccc"),
                            Named(new ComboBox { Name = "BenchmarkInput", Width = 245 }),
                        },
                    },
                    new StackPanel
                    {
                        Margin = new Thickness(0, 0, 12, 0),
                        Children =
                        {
                            Tr(new TextBlock(), TextBlock.TextProperty, "Trade_Liquidity_comparison_budget_b09bba"),
                            Named(new NumericUpDown
                            {
                                Name = "LiquidityInput",
                                Value = 1000m,
                                Minimum = 1m,
                                Maximum = 100000000m,
                                Width = 190,
                            }),
                        },
                    },
                    applyScanButton,
                },
            },
        }, HeaderedContentControl.HeaderProperty, "Trade_Market_scan_settings_d28a90");

        // Sits in row 1 of TableSurface, under TableHeader in row 0; a change of selection calls
        // StockSelected.
        var opportunityList = Named(new ListBox { Name = "OpportunityList", [Grid.RowProperty] = 1 });
        opportunityList.SelectionChanged += window.StockSelected;

        // The count label, the scrolling table and the empty message occupy rows 0 to 2. Only the
        // middle row is star-sized, so it gets whatever height the two labels leave. The
        // ScrollViewer scrolls sideways only. With vertical scrolling disabled, its content is
        // held to the viewport height, so long lists scroll inside the ListBox while the header
        // stays in place above them, and header and list still move together horizontally.
        // EmptyLabel starts hidden.
        var table = new Grid
        {
            [Grid.RowProperty] = 2,
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 4,
            Children =
            {
                Resource(Named(new TextBlock { Name = "CountLabel" }), TextBlock.ForegroundProperty, "ThemeTextSecondaryBrush"),
                new ScrollViewer
                {
                    [Grid.RowProperty] = 1,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    Content = Named(new Grid
                    {
                        Name = "TableSurface",
                        RowDefinitions = new RowDefinitions("Auto,*"),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Children =
                        {
                            Named(new Grid { Name = "TableHeader", Margin = new Thickness(8, 0, 8, 5) }),
                            opportunityList,
                        },
                    }),
                },
                Tr(Named(new TextBlock { Name = "EmptyLabel", [Grid.RowProperty] = 2, IsVisible = false }),
                    TextBlock.TextProperty, "Trade_No_stocks_match_these_filters_The_scan_continues_w_8e3cc7"),
            },
        };

        // Both selection actions start disabled, and nothing in this method enables them.
        var openStockButton = Tr(Named(new Button { Name = "OpenStockButton", IsEnabled = false }), ContentControl.ContentProperty, "Trade_Quote_chart_6eea78");
        openStockButton.Click += window.OpenStock;
        var fillTicketButton = Tr(Named(new Button { Name = "FillTicketButton", IsEnabled = false }), ContentControl.ContentProperty, "Trade_Fill_ticket_0448c0");
        fillTicketButton.Click += window.FillTicket;

        // A collapsed details expander fills column 0, and the two action buttons sit top-aligned
        // in the Auto column 1. The MaxHeight of 150 on SelectedDetails stops long wrapped text
        // from squeezing the star-sized table row.
        var selection = new Grid
        {
            [Grid.RowProperty] = 3,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            Children =
            {
                Tr(new Expander
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Content = Named(new TextBlock
                    {
                        Name = "SelectedDetails",
                        TextWrapping = TextWrapping.Wrap,
                        MaxHeight = 150,
                    }),
                }, HeaderedContentControl.HeaderProperty, "Trade_Selected_stock_criteria_and_captured_evidence_14d8c7"),
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    VerticalAlignment = VerticalAlignment.Top,
                    Children = { openStockButton, fillTicketButton },
                },
            },
        };

        // The tab's rows are filter bar, scan settings, table and selection bar. Only the table
        // row is star-sized, so it absorbs window resizes and the opening or closing of both
        // expanders.
        var opportunitiesTab = Tr(Named(new TabItem
        {
            Name = "OpportunitiesTab",
            Content = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                RowSpacing = 10,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
                        ColumnSpacing = 10,
                        Children = { searchInput, marketFilter, stateFilter, columnsButton },
                    },
                    scanSettings,
                    table,
                    selection,
                },
            },
        }), HeaderedContentControl.HeaderProperty, "Trade_Opportunities_51b7a8");

        // Futures tab.
        var openSourceButton = Tr(new Button { HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Trade_Quote_chart_6eea78");
        // This button, openBenchmarkButton and OpenStockButton share one translation key and so
        // show the same text, but each routes to its own handler.
        openSourceButton.Click += window.OpenSource;
        var openBenchmarkButton = Tr(new Button { HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Trade_Quote_chart_6eea78");
        openBenchmarkButton.Click += window.OpenBenchmark;
        // Unlike the two quote buttons it is named, so it is reachable as a field. It starts
        // disabled, and its click calls FillFuturesTicket.
        var ftfTicketButton = Tr(Named(new Button
        {
            Name = "FtfTicketButton",
            HorizontalAlignment = HorizontalAlignment.Left,
            IsEnabled = false,
        }), ContentControl.ContentProperty, "Trade_Fill_candidate_ticket_eed481");
        ftfTicketButton.Click += window.FillFuturesTicket;

        // The tab's content sits in a ScrollViewer, so on a short window the stacked cards scroll
        // instead of being squeezed.
        var futuresTab = Tr(Named(new TabItem
        {
            Name = "FuturesTab",
            Content = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Spacing = 16,
                    Margin = new Thickness(0, 14, 12, 0),
                    Children =
                    {
                        new Grid
                        {
                            // Two star columns split the width evenly between the source and
                            // benchmark cards. Their titles reuse the keys of the SourceInput and
                            // BenchmarkInput labels in the scan settings, so each pair reads the
                            // same. BlockProgress below spans 0 to 13, so a value of 13 fills the
                            // bar and 6.5 fills half of it.
                            ColumnDefinitions = new ColumnDefinitions("*,*"),
                            ColumnSpacing = 16,
                            Children =
                            {
                                Resource(new Border
                                {
                                    BorderThickness = new Thickness(1),
                                    Padding = new Thickness(16),
                                    CornerRadius = new CornerRadius(6),
                                    Child = new StackPanel
                                    {
                                        Spacing = 8,
                                        Children =
                                        {
                                            Tr(new TextBlock { Classes = { "section" } }, TextBlock.TextProperty, "Trade_FCE_CAC40_780b7b"),
                                            Named(new TextBlock { Name = "SourceContract", TextWrapping = TextWrapping.Wrap }),
                                            Named(new TextBlock { Name = "SourceQuote", FontSize = 30 }),
                                            openSourceButton,
                                        },
                                    },
                                }, Border.BorderBrushProperty, "ThemeBorderSubtleBrush"),
                                Resource(new Border
                                {
                                    [Grid.ColumnProperty] = 1,
                                    BorderThickness = new Thickness(1),
                                    Padding = new Thickness(16),
                                    CornerRadius = new CornerRadius(6),
                                    Child = new StackPanel
                                    {
                                        Spacing = 8,
                                        Children =
                                        {
                                            Tr(new TextBlock { Classes = { "section" } }, TextBlock.TextProperty, "Trade_YM_7a3ccc"),
                                            Named(new TextBlock { Name = "BenchmarkContract", TextWrapping = TextWrapping.Wrap }),
                                            Named(new TextBlock { Name = "BenchmarkQuote", FontSize = 30 }),
                                            openBenchmarkButton,
                                        },
                                    },
                                }, Border.BorderBrushProperty, "ThemeBorderSubtleBrush"),
                            },
                        },
                        Named(new TextBlock { Name = "BlockProgressLabel", Classes = { "section" } }),
                        Named(new ProgressBar { Name = "BlockProgress", Minimum = 0, Maximum = 13, Height = 7 }),
                        Resource(new Border
                        {
                            BorderThickness = new Thickness(1),
                            Padding = new Thickness(18),
                            CornerRadius = new CornerRadius(6),
                            Child = new StackPanel
                            {
                                Spacing = 10,
                                Children =
                                {
                                    Named(new TextBlock { Name = "FtfStateLabel", FontSize = 23, FontWeight = FontWeight.SemiBold }),
                                    Named(new TextBlock { Name = "FtfSignalLabel", FontSize = 19 }),
                                    Named(new TextBlock { Name = "FtfEvidenceLabel", TextWrapping = TextWrapping.Wrap }),
                                    Resource(
                                        Tr(new TextBlock(), TextBlock.TextProperty, "Trade_Market_signal_only_Quantity_account_risk_and_execu_60d35f"),
                                        TextBlock.ForegroundProperty, "ThemeTextSecondaryBrush"),
                                    ftfTicketButton,
                                },
                            },
                        }, Border.BorderBrushProperty, "ThemeBorderSubtleBrush"),
                    },
                },
            },
        }), HeaderedContentControl.HeaderProperty, "Trade_FCE_YM_317951");

        // Positions tab.
        var managementButton = Tr(new Button { [Grid.ColumnProperty] = 1 }, ContentControl.ContentProperty, "Trade_Open_order_management_d1bb57");
        // In this tab only this button has a handler attached here; the account label and both
        // lists are exposed as fields with no events.
        managementButton.Click += window.OpenManagement;

        // Rows alternate between label (Auto) and list (*), so the two star rows split the
        // remaining height evenly between PositionList and OrderList.
        var positionsTab = Tr(Named(new TabItem
        {
            Name = "PositionsTab",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto,*"),
                RowSpacing = 10,
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            Named(new TextBlock { Name = "AccountObservationLabel", TextWrapping = TextWrapping.Wrap }),
                            managementButton,
                        },
                    },
                    Tr(new TextBlock { [Grid.RowProperty] = 1, Classes = { "section" } }, TextBlock.TextProperty, "Trade_Observed_positions_4bdb00"),
                    Named(new ListBox { Name = "PositionList", [Grid.RowProperty] = 2 }),
                    Tr(new TextBlock { [Grid.RowProperty] = 3, Classes = { "section" } }, TextBlock.TextProperty, "Trade_Observed_orders_requested_filled_and_remaining_99eb5c"),
                    Named(new ListBox { Name = "OrderList", [Grid.RowProperty] = 4 }),
                },
            },
        }), HeaderedContentControl.HeaderProperty, "Trade_Positions_orders_200f53");

        // Strategies tab.
        var strategiesTab = Tr(Named(new TabItem
        {
            Name = "StrategiesTab",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*"),
                RowSpacing = 10,
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    Tr(new TextBlock { Classes = { "section" } }, TextBlock.TextProperty, "Trade_Strategy_catalogue_implementation_and_qualificatio_3c5427"),
                    Tr(new Expander
                    {
                        [Grid.RowProperty] = 1,
                        IsExpanded = true,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Content = new ScrollViewer
                        {
                            MaxHeight = 260,
                            Content = Named(new StackPanel
                            {
                                Name = "StrategyCatalog",
                                Spacing = 8,
                                Margin = new Thickness(0, 8, 12, 0),
                            }),
                        },
                    }, HeaderedContentControl.HeaderProperty, "Trade_Legacy_families_and_rule_versions_fb2ff5"),
                    Named(new TradeAccountingView { Name = "Results", [Grid.RowProperty] = 2 }),
                },
            },
        }), HeaderedContentControl.HeaderProperty, "Trade_Strategies_results_e74f0e");

        // The strategies tab above opens its catalogue expanded but caps it at 260 high with
        // scrolling, and gives the star row to the TradeAccountingView. Tabs appear in the order
        // of the Add calls below, opportunities at index 0 through strategies at 3, and switching
        // tabs raises ViewChanged.
        var deskTabs = Named(new TabControl { Name = "DeskTabs", [Grid.RowProperty] = 1 });
        deskTabs.SelectionChanged += window.ViewChanged;
        deskTabs.Items.Add(opportunitiesTab);
        deskTabs.Items.Add(futuresTab);
        deskTabs.Items.Add(positionsTab);
        deskTabs.Items.Add(strategiesTab);

        // Status bar.
        var statusBar = Resource(new Border
        {
            [Grid.RowProperty] = 2,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 10, 0, 0),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*"),
                ColumnSpacing = 22,
                Children =
                {
                    Named(new TextBlock { Name = "MarketLabel", FontWeight = FontWeight.SemiBold }),
                    Named(new TextBlock { Name = "TrendLabel", [Grid.ColumnProperty] = 1, FontWeight = FontWeight.SemiBold }),
                    Resource(
                        Tr(new TextBlock { [Grid.ColumnProperty] = 2 }, TextBlock.TextProperty, "Trade_Slots_risk_not_assessed_70e87d"),
                        TextBlock.ForegroundProperty, "ThemeTextMutedBrush"),
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 3,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Spacing = 3,
                        Children =
                        {
                            Named(new TextBlock
                            {
                                Name = "NotificationLabel",
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Foreground = new ImmutableSolidColorBrush(0xFF29CE9B),
                            }),
                            Resource(Named(new TextBlock
                            {
                                Name = "StatusLabel",
                                TextWrapping = TextWrapping.Wrap,
                                FontSize = 12,
                            }), TextBlock.ForegroundProperty, "ThemeTextMutedBrush"),
                        },
                    },
                },
            },
        }, Border.BorderBrushProperty, "ThemeBorderSubtleBrush");

        // Root rows are header (Auto), tabs (*) and status bar (Auto), so only the tab area
        // resizes. The status bar draws a top rule only. Its star column pushes the notification
        // and status stack to the right edge. The notification text uses a fixed brush, so unlike
        // its neighbours it does not follow theme resources.
        window.Content = new Grid
        {
            Margin = new Thickness(18),
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 12,
            Children = { header, deskTabs, statusBar },
        };

        // Attaching the scope has to come after every Named call. Complete then marks registration
        // as finished, and InitializeComponent reads the scope back through GetNameScope.
        NameScope.SetNameScope(window, nameScope);
        nameScope.Complete();
    }

    // No .axaml stands for this window: BuildLayout above is its view, and this binds the named
    // controls the way the name generator would.
    internal TextBlock TradingPurposeLabel = null!;
    internal Border AccountBadge = null!;
    internal TextBlock AccountLabel = null!;
    internal TextBlock AuthorityLabel = null!;
    internal TextBox SearchInput = null!;
    internal ComboBox MarketFilter = null!;
    internal ComboBox StateFilter = null!;
    internal ComboBox SourceInput = null!;
    internal ComboBox BenchmarkInput = null!;
    internal NumericUpDown LiquidityInput = null!;
    internal ListBox OpportunityList = null!;
    internal TextBlock CountLabel = null!;
    internal Grid TableSurface = null!;
    internal Grid TableHeader = null!;
    internal TextBlock EmptyLabel = null!;
    internal Button OpenStockButton = null!;
    internal Button FillTicketButton = null!;
    internal TextBlock SelectedDetails = null!;
    internal TabItem OpportunitiesTab = null!;
    internal Button FtfTicketButton = null!;
    internal TabItem FuturesTab = null!;
    internal TextBlock SourceContract = null!;
    internal TextBlock SourceQuote = null!;
    internal TextBlock BenchmarkContract = null!;
    internal TextBlock BenchmarkQuote = null!;
    internal TextBlock BlockProgressLabel = null!;
    internal ProgressBar BlockProgress = null!;
    internal TextBlock FtfStateLabel = null!;
    internal TextBlock FtfSignalLabel = null!;
    internal TextBlock FtfEvidenceLabel = null!;
    internal TabItem PositionsTab = null!;
    internal TextBlock AccountObservationLabel = null!;
    internal ListBox PositionList = null!;
    internal ListBox OrderList = null!;
    internal TabItem StrategiesTab = null!;
    internal StackPanel StrategyCatalog = null!;
    internal TradeAccountingView Results = null!;
    internal TabControl DeskTabs = null!;
    internal TextBlock MarketLabel = null!;
    internal TextBlock TrendLabel = null!;
    internal TextBlock NotificationLabel = null!;
    internal TextBlock StatusLabel = null!;

    /// <summary>
    /// Runs BuildLayout on this instance with a null service provider, which Tr passes unchanged to
    /// every translation lookup, then copies each named control into its field. Each Find string
    /// must equal the Name given in BuildLayout. Find returns null for a name that was never
    /// registered, and the ! silences only the compiler, so a mismatch leaves that field null at
    /// runtime. Every field reads null until this method has run.
    /// </summary>
    private void InitializeComponent()
    {
        BuildLayout(null!, this);
        var scope = NameScope.GetNameScope(this)!;
        TradingPurposeLabel = scope.Find<TextBlock>("TradingPurposeLabel")!;
        AccountBadge = scope.Find<Border>("AccountBadge")!;
        AccountLabel = scope.Find<TextBlock>("AccountLabel")!;
        AuthorityLabel = scope.Find<TextBlock>("AuthorityLabel")!;
        SearchInput = scope.Find<TextBox>("SearchInput")!;
        MarketFilter = scope.Find<ComboBox>("MarketFilter")!;
        StateFilter = scope.Find<ComboBox>("StateFilter")!;
        SourceInput = scope.Find<ComboBox>("SourceInput")!;
        BenchmarkInput = scope.Find<ComboBox>("BenchmarkInput")!;
        LiquidityInput = scope.Find<NumericUpDown>("LiquidityInput")!;
        OpportunityList = scope.Find<ListBox>("OpportunityList")!;
        CountLabel = scope.Find<TextBlock>("CountLabel")!;
        TableSurface = scope.Find<Grid>("TableSurface")!;
        TableHeader = scope.Find<Grid>("TableHeader")!;
        EmptyLabel = scope.Find<TextBlock>("EmptyLabel")!;
        OpenStockButton = scope.Find<Button>("OpenStockButton")!;
        FillTicketButton = scope.Find<Button>("FillTicketButton")!;
        SelectedDetails = scope.Find<TextBlock>("SelectedDetails")!;
        OpportunitiesTab = scope.Find<TabItem>("OpportunitiesTab")!;
        FtfTicketButton = scope.Find<Button>("FtfTicketButton")!;
        FuturesTab = scope.Find<TabItem>("FuturesTab")!;
        SourceContract = scope.Find<TextBlock>("SourceContract")!;
        SourceQuote = scope.Find<TextBlock>("SourceQuote")!;
        BenchmarkContract = scope.Find<TextBlock>("BenchmarkContract")!;
        BenchmarkQuote = scope.Find<TextBlock>("BenchmarkQuote")!;
        BlockProgressLabel = scope.Find<TextBlock>("BlockProgressLabel")!;
        BlockProgress = scope.Find<ProgressBar>("BlockProgress")!;
        FtfStateLabel = scope.Find<TextBlock>("FtfStateLabel")!;
        FtfSignalLabel = scope.Find<TextBlock>("FtfSignalLabel")!;
        FtfEvidenceLabel = scope.Find<TextBlock>("FtfEvidenceLabel")!;
        PositionsTab = scope.Find<TabItem>("PositionsTab")!;
        AccountObservationLabel = scope.Find<TextBlock>("AccountObservationLabel")!;
        PositionList = scope.Find<ListBox>("PositionList")!;
        OrderList = scope.Find<ListBox>("OrderList")!;
        StrategiesTab = scope.Find<TabItem>("StrategiesTab")!;
        StrategyCatalog = scope.Find<StackPanel>("StrategyCatalog")!;
        Results = scope.Find<TradeAccountingView>("Results")!;
        DeskTabs = scope.Find<TabControl>("DeskTabs")!;
        MarketLabel = scope.Find<TextBlock>("MarketLabel")!;
        TrendLabel = scope.Find<TextBlock>("TrendLabel")!;
        NotificationLabel = scope.Find<TextBlock>("NotificationLabel")!;
        StatusLabel = scope.Find<TextBlock>("StatusLabel")!;
    }
}
