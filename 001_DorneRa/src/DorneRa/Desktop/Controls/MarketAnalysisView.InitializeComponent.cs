/*
 * Builds the whole market-analysis screen in code: a table filter bar, a collapsible
 * screening-filter panel, projection status labels, a seven-tab control and a footer status line,
 * all inside a dark theme scope. Each control kept in a field is also registered by name in one
 * NameScope, which is attached to the view once the tree is built. Every table and screening
 * filter input raises FiltersChanged. The instrument pickers on the daily, WeekView and Base100
 * tabs share DailyInstrumentSelected.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Outer scroller. The layout grid binds its width and height to this viewport, so horizontal
    /// scrolling starts only when the viewport is narrower than the grid's 970-pixel minimum.
    /// </summary>
    private ScrollViewer AnalysisScroll = null!;
    private Grid AnalysisLayout = null!;
    private WrapPanel MarketTableFilters = null!;
    private ComboBox MarketInput = null!;
    private TextBox SearchInput = null!;
    private ComboBox SortInput = null!;
    private CheckBox DescendingInput = null!;
    private Button TableExportButton = null!;
    private Expander CandidateSettings = null!;
    private WrapPanel MarketCandidateFilters = null!;
    private ComboBox DirectionInput = null!;
    /// <summary>
    /// Maximum spread percentage: starts at 0.1, steps by 0.01 and stays within 0 to 100.
    /// </summary>
    private NumericUpDown SpreadInput = null!;
    private NumericUpDown VolumeInput = null!;
    /// <summary>
    /// Maximum quote age in seconds: defaults to 30 and is limited to 1 through 3600.
    /// </summary>
    private NumericUpDown AgeInput = null!;
    private CheckBox EligibleInput = null!;
    /// <summary>
    /// Hidden when built; its Click runs ClearSector.
    /// </summary>
    private Button ClearSectorButton = null!;
    private TextBlock ProjectionStatusLabel = null!;
    private TextBlock CoverageLabel = null!;
    private TabControl AnalysisTabs = null!;
    private TabItem MarketsTab = null!;
    private Grid MarketsTableHeader = null!;
    private ListBox RowsList = null!;
    private TextBlock SelectedMarketMetricsLabel = null!;
    private TextBlock IntradayBenchmarkLabel = null!;
    private WrapPanel IntradayBenchmarkEditor = null!;
    private ComboBox IntradayBenchmarkInput = null!;
    private Button IntradayBenchmarkSave = null!;
    private Button OpenInstrumentButton = null!;
    private Button ShowWeekButton = null!;
    private Button ShowDailyButton = null!;
    private TextBlock SelectionLabel = null!;
    private TabItem DailyTab = null!;
    private ComboBox DailyInstrumentInput = null!;
    private ComboBox DailyBenchmarkInput = null!;
    private Button DailyBenchmarkSave = null!;
    private Button DailyExportButton = null!;
    private TextBlock DailySelectionLabel = null!;
    private TextBlock GapSummaryLabel = null!;
    private TextBlock OpeningGapSummaryLabel = null!;
    private TextBlock GapLabel = null!;
    private TextBlock OpeningGapLabel = null!;
    private Button FetchButton = null!;
    private ItemsControl DailyList = null!;
    private TextBlock ClassificationInstrumentLabel = null!;
    private TextBlock ClassificationLabel = null!;
    private TextBox IndustryInput = null!;
    private TextBox ActivityInput = null!;
    private TextBox SubactivityInput = null!;
    private StackPanel ClassificationActions = null!;
    private WrapPanel IndustryTiles = null!;
    private WrapPanel ActivityTiles = null!;
    private TabItem DashboardTab = null!;
    private Button DashboardEditButton = null!;
    private Button DashboardLoadButton = null!;
    private Button DashboardSaveButton = null!;
    private Button DashboardExportButton = null!;
    private TextBlock DashboardTemplateLabel = null!;
    private TextBlock DashboardTimeLabel = null!;
    private TextBlock DashboardEmptyLabel = null!;
    private ScrollViewer DashboardScroll = null!;
    private Grid DashboardGrid = null!;
    private TabItem WeekTab = null!;
    private ComboBox WeekInstrumentInput = null!;
    private Button WeekDailyButton = null!;
    private TextBlock WeekSourceLabel = null!;
    private TextBlock WeekPeriodLabel = null!;
    private ScrollViewer WeekScroll = null!;
    private Grid WeekGrid = null!;
    private TabItem Base100Tab = null!;
    private ComboBox Base100InstrumentInput = null!;
    private Button Base100ExportButton = null!;
    private TextBlock Base100SourceLabel = null!;
    private TextBlock Base100CurrentLabel = null!;
    private TextBlock Base100SourceLegend = null!;
    private TextBlock Base100BenchmarkLegend = null!;
    private TextBlock Base100ChannelLegend = null!;
    /// <summary>
    /// Toggling this box calls RefreshDashboard, not FiltersChanged. Its caption comes from a
    /// localization binding.
    /// </summary>
    private CheckBox Base100FiltersInput = null!;
    private TabControl Base100DetailTabs = null!;
    private Base100SeriesChart Base100PriceChart = null!;
    /// <summary>
    /// Same chart type as the price chart, with ShowDelta set; it sits on the Trend sub-tab.
    /// </summary>
    private Base100SeriesChart Base100DeltaChart = null!;
    private ItemsControl Base100Rows = null!;
    private Button Base100PreviousButton = null!;
    private TextBlock Base100PageLabel = null!;
    private Button Base100NextButton = null!;
    private TextBlock Base100ScopeLabel = null!;
    private TextBlock StatusLabel = null!;

    /// <summary>
    /// Creates each control, wires its events and assembles the tree, then attaches the name scope
    /// and calls Complete. The local Named helper registers an element under its Name, so every
    /// element passed to it needs Name set in its initializer. The fields keep their null-forgiven
    /// defaults until this method runs.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();

        T Named<T>(T element) where T : StyledElement
        {
            scope.Register(element.Name!, element);
            return element;
        }

        StackPanel Field(string label, Control input) => new StackPanel
        {
            Margin = new Thickness(0, 0, 12, 6),
            Children = { new TextBlock { Text = label }, input }
        };

        Grid WithTitles(Grid header, params string[] titles)
        {
            for (var column = 0; column < titles.Length; column++)
            {
                var title = new TextBlock { Text = titles[column] };
                Grid.SetColumn(title, column);
                header.Children.Add(title);
            }
            return header;
        }

        Bind(ForegroundProperty, this.GetResourceObservable("ThemeTextPrimaryBrush"));

        AnalysisScroll = Named(new ScrollViewer
        {
            Name = "AnalysisScroll",
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
        });
        AnalysisLayout = Named(new Grid
        {
            Name = "AnalysisLayout",
            MinWidth = 970,
            MinHeight = 650,
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto"),
            RowSpacing = 10
        });
        AnalysisLayout.Bind(WidthProperty, new ReflectionBinding("Viewport.Width") { Source = AnalysisScroll });
        AnalysisLayout.Bind(HeightProperty, new ReflectionBinding("Viewport.Height") { Source = AnalysisScroll });

        // Table filters
        MarketInput = Named(new ComboBox { Name = "MarketInput", Width = 150 });
        MarketInput.SelectionChanged += FiltersChanged;
        SearchInput = Named(new TextBox { Name = "SearchInput", Width = 190, PlaceholderText = "Symbol, company, sector" });
        SearchInput.TextChanged += FiltersChanged;
        SortInput = Named(new ComboBox { Name = "SortInput", Width = 155 });
        SortInput.SelectionChanged += FiltersChanged;
        DescendingInput = Named(new CheckBox
        {
            Name = "DescendingInput",
            Content = "Descending",
            IsChecked = true,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 12, 6)
        });
        DescendingInput.IsCheckedChanged += FiltersChanged;
        TableExportButton = Named(new Button
        {
            Name = "TableExportButton",
            Content = "Export table…",
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 12, 6)
        });
        TableExportButton.Click += ExportTable;
        MarketTableFilters = Named(new WrapPanel
        {
            Name = "MarketTableFilters",
            Orientation = Orientation.Horizontal,
            Children =
            {
                Field("Universe", MarketInput),
                Field("Search", SearchInput),
                Field("Sort by", SortInput),
                DescendingInput,
                TableExportButton
            }
        });

        // Screening filters
        DirectionInput = Named(new ComboBox { Name = "DirectionInput", Width = 105 });
        DirectionInput.SelectionChanged += FiltersChanged;
        SpreadInput = Named(new NumericUpDown
        {
            Name = "SpreadInput",
            Value = 0.1m,
            Minimum = 0m,
            Maximum = 100m,
            Increment = 0.01m,
            Width = 125
        });
        SpreadInput.ValueChanged += FiltersChanged;
        VolumeInput = Named(new NumericUpDown
        {
            Name = "VolumeInput",
            Value = 0m,
            Minimum = 0m,
            Maximum = 1000000000m,
            Width = 170
        });
        VolumeInput.ValueChanged += FiltersChanged;
        AgeInput = Named(new NumericUpDown
        {
            Name = "AgeInput",
            Value = 30m,
            Minimum = 1m,
            Maximum = 3600m,
            Width = 135
        });
        AgeInput.ValueChanged += FiltersChanged;
        EligibleInput = Named(new CheckBox
        {
            Name = "EligibleInput",
            Content = "Candidates only",
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 12, 6)
        });
        EligibleInput.IsCheckedChanged += FiltersChanged;
        ClearSectorButton = Named(new Button
        {
            Name = "ClearSectorButton",
            Content = "Clear sector filter",
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 6),
            IsVisible = false
        });
        ClearSectorButton.Click += ClearSector;
        MarketCandidateFilters = Named(new WrapPanel
        {
            Name = "MarketCandidateFilters",
            Orientation = Orientation.Horizontal,
            Children =
            {
                Field("Candidates", DirectionInput),
                Field("Max spread %", SpreadInput),
                Field("Min observed volume/min", VolumeInput),
                Field("Max quote age (s)", AgeInput),
                EligibleInput,
                ClearSectorButton
            }
        });
        CandidateSettings = Named(new Expander
        {
            Name = "CandidateSettings",
            [Grid.RowProperty] = 1,
            Header = "Screening filters",
            IsExpanded = false,
            Content = MarketCandidateFilters
        });

        // Projection status
        ProjectionStatusLabel = Named(new TextBlock
        {
            Name = "ProjectionStatusLabel",
            Text = "Waiting for market observations…",
            TextWrapping = TextWrapping.Wrap
        });
        CoverageLabel = Named(new TextBlock { Name = "CoverageLabel", TextWrapping = TextWrapping.Wrap });

        // Markets tab
        MarketsTableHeader = Named(WithTitles(new Grid
        {
            Name = "MarketsTableHeader",
            ColumnDefinitions = new ColumnDefinitions("110,55,*,95,85,100,110,70,100"),
            ColumnSpacing = 6,
            Margin = new Thickness(12, 0, 12, 0)
        }, "Symbol", "Type", "Name", "Last", "Change %", "Prev. close", "Volume", "Currency", "Data"));
        RowsList = Named(new ListBox
        {
            [Grid.RowProperty] = 1,
            Name = "RowsList",
            MinHeight = 100
        });
        RowsList.SelectionChanged += SelectionChanged;
        RowsList.DoubleTapped += OpenMarketInstrument;
        RowsList.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters = { new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch) }
        });
        RowsList.ItemTemplate = CreateMarketRowTemplate();
        SelectedMarketMetricsLabel = Named(new TextBlock { Name = "SelectedMarketMetricsLabel", TextWrapping = TextWrapping.Wrap });
        IntradayBenchmarkLabel = Named(new TextBlock
        {
            Name = "IntradayBenchmarkLabel",
            Text = "Select an instrument to inspect its intraday benchmark.",
            TextWrapping = TextWrapping.Wrap
        });
        IntradayBenchmarkInput = Named(new ComboBox
        {
            Name = "IntradayBenchmarkInput",
            Width = 280,
            PlaceholderText = "Choose another instrument",
            Margin = new Thickness(0, 0, 10, 0)
        });
        IntradayBenchmarkSave = Named(new Button { Name = "IntradayBenchmarkSave", Content = "Save intraday benchmark" });
        IntradayBenchmarkSave.Click += SaveIntradayBenchmark;
        IntradayBenchmarkEditor = Named(new WrapPanel
        {
            Orientation = Orientation.Horizontal,
            Name = "IntradayBenchmarkEditor",
            IsVisible = false,
            Children = { IntradayBenchmarkInput, IntradayBenchmarkSave }
        });
        OpenInstrumentButton = Named(new Button { Name = "OpenInstrumentButton", Content = "Open instrument", IsVisible = false });
        OpenInstrumentButton.Click += OpenMarketInstrument;
        ShowWeekButton = Named(new Button { Name = "ShowWeekButton", Content = "WeekView →" });
        ShowWeekButton.Click += ShowWeek;
        ShowDailyButton = Named(new Button { Name = "ShowDailyButton", Content = "Daily sessions →" });
        ShowDailyButton.Click += ShowDaily;
        SelectionLabel = Named(new TextBlock
        {
            Name = "SelectionLabel",
            Text = "Select an instrument to inspect the session and candidate filters.",
            TextWrapping = TextWrapping.Wrap
        });
        MarketsTab = Named(new TabItem
        {
            Name = "MarketsTab",
            Header = "Markets",
            Content = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto"),
                RowSpacing = 8,
                Children =
                {
                    MarketsTableHeader,
                    RowsList,
                    new StackPanel
                    {
                        [Grid.RowProperty] = 2,
                        Spacing = 6,
                        Children = { SelectedMarketMetricsLabel, IntradayBenchmarkLabel, IntradayBenchmarkEditor }
                    },
                    new DockPanel
                    {
                        [Grid.RowProperty] = 3,
                        Children =
                        {
                            new StackPanel
                            {
                                [DockPanel.DockProperty] = Dock.Right,
                                Orientation = Orientation.Horizontal,
                                Spacing = 8,
                                Children = { OpenInstrumentButton, ShowWeekButton, ShowDailyButton }
                            },
                            SelectionLabel
                        }
                    }
                }
            }
        });

        // Daily sessions tab
        DailyInstrumentInput = Named(new ComboBox { Name = "DailyInstrumentInput", HorizontalAlignment = HorizontalAlignment.Stretch });
        DailyInstrumentInput.SelectionChanged += DailyInstrumentSelected;
        var dailyWeekButton = new Button { [Grid.ColumnProperty] = 1, Content = "WeekView →" };
        dailyWeekButton.Click += ShowWeek;
        DailyBenchmarkInput = Named(new ComboBox
        {
            Name = "DailyBenchmarkInput",
            Width = 240,
            Margin = new Thickness(0, 0, 10, 6)
        });
        DailyBenchmarkSave = Named(new Button
        {
            Name = "DailyBenchmarkSave",
            Content = "Save benchmark",
            IsVisible = false,
            Margin = new Thickness(0, 0, 10, 6)
        });
        DailyBenchmarkSave.Click += SaveDailyBenchmark;
        DailyExportButton = Named(new Button
        {
            Name = "DailyExportButton",
            Content = "Export daily sessions…",
            Margin = new Thickness(0, 0, 0, 6)
        });
        DailyExportButton.Click += ExportDaily;
        DailySelectionLabel = Named(new TextBlock
        {
            Name = "DailySelectionLabel",
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        });
        GapSummaryLabel = Named(new TextBlock { Name = "GapSummaryLabel", TextWrapping = TextWrapping.Wrap });
        OpeningGapSummaryLabel = Named(new TextBlock { Name = "OpeningGapSummaryLabel", TextWrapping = TextWrapping.Wrap });
        GapLabel = Named(new TextBlock { Name = "GapLabel", TextWrapping = TextWrapping.Wrap });
        OpeningGapLabel = Named(new TextBlock { Name = "OpeningGapLabel", TextWrapping = TextWrapping.Wrap });
        FetchButton = Named(new Button
        {
            [Grid.ColumnProperty] = 1,
            Name = "FetchButton",
            Content = "Load 90 days",
            IsVisible = false,
            VerticalAlignment = VerticalAlignment.Top
        });
        FetchButton.Click += FetchDaily;
        DailyList = Named(new ItemsControl { Name = "DailyList" });
        DailyList.ItemTemplate = CreateDailyRowTemplate();
        DailyTab = Named(new TabItem
        {
            Name = "DailyTab",
            Header = "Daily sessions",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*"),
                RowSpacing = 8,
                Margin = new Thickness(0, 8, 0, 0),
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        ColumnSpacing = 12,
                        Children = { DailyInstrumentInput, dailyWeekButton }
                    },
                    new WrapPanel
                    {
                        [Grid.RowProperty] = 1,
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "Daily benchmark",
                                VerticalAlignment = VerticalAlignment.Center,
                                Margin = new Thickness(0, 0, 10, 6)
                            },
                            DailyBenchmarkInput,
                            DailyBenchmarkSave,
                            DailyExportButton
                        }
                    },
                    new Grid
                    {
                        [Grid.RowProperty] = 2,
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        ColumnSpacing = 12,
                        Children =
                        {
                            new StackPanel
                            {
                                Spacing = 6,
                                Children =
                                {
                                    DailySelectionLabel,
                                    GapSummaryLabel,
                                    OpeningGapSummaryLabel,
                                    new Expander
                                    {
                                        Header = "Gap details & sources",
                                        Content = new StackPanel
                                        {
                                            Spacing = 8,
                                            Children = { GapLabel, OpeningGapLabel }
                                        }
                                    }
                                }
                            },
                            FetchButton
                        }
                    },
                    WithTitles(new Grid
                    {
                        [Grid.RowProperty] = 3,
                        ColumnDefinitions = new ColumnDefinitions("140,90,90,90,90,110,100,90,*"),
                        Margin = new Thickness(12, 0, 12, 0)
                    }, "Market date", "Open", "High", "Low", "Close / last", "Volume", "Change %", "Trend", "Relative pp"),
                    new ScrollViewer
                    {
                        [Grid.RowProperty] = 4,
                        Content = DailyList
                    }
                }
            }
        });

        // Classification tab
        ClassificationInstrumentLabel = Named(new TextBlock
        {
            Name = "ClassificationInstrumentLabel",
            FontSize = 18,
            FontWeight = FontWeight.SemiBold
        });
        ClassificationLabel = Named(new TextBlock
        {
            Name = "ClassificationLabel",
            Text = "Broker classification is used unless an override is saved.",
            TextWrapping = TextWrapping.Wrap
        });
        IndustryInput = Named(new TextBox { Name = "IndustryInput", MaxLength = 120 });
        ActivityInput = Named(new TextBox { Name = "ActivityInput", MaxLength = 120 });
        SubactivityInput = Named(new TextBox { Name = "SubactivityInput", MaxLength = 120 });
        var saveClassificationButton = new Button { Content = "Save override" };
        saveClassificationButton.Click += SaveClassification;
        var resetClassificationButton = new Button { Content = "Use broker classification" };
        resetClassificationButton.Click += ResetClassification;
        ClassificationActions = Named(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Name = "ClassificationActions",
            IsVisible = false,
            Children = { saveClassificationButton, resetClassificationButton }
        });
        var classificationTab = new TabItem
        {
            Header = "Classification",
            Content = new StackPanel
            {
                Spacing = 8,
                Margin = new Thickness(0, 8, 0, 0),
                Children =
                {
                    ClassificationInstrumentLabel,
                    ClassificationLabel,
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                        ColumnSpacing = 12,
                        Children =
                        {
                            new StackPanel
                            {
                                Children = { new TextBlock { Text = "Industry" }, IndustryInput }
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 1,
                                Children = { new TextBlock { Text = "Activity" }, ActivityInput }
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 2,
                                Children = { new TextBlock { Text = "Subactivity" }, SubactivityInput }
                            }
                        }
                    },
                    ClassificationActions
                }
            }
        };

        // Sector heatmaps tab
        IndustryTiles = Named(new WrapPanel { Name = "IndustryTiles" });
        ActivityTiles = Named(new WrapPanel { Name = "ActivityTiles" });
        var heatmapTab = new TabItem
        {
            Header = "Sector heatmaps",
            Content = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Spacing = 12,
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "Stocks only · equal weight per observed stock · zero changes included · missing or stale quotes excluded. Select a tile to inspect its instruments.",
                            TextWrapping = TextWrapping.Wrap,
                            Opacity = 0.75
                        },
                        new TextBlock { Text = "Industries", FontWeight = FontWeight.SemiBold, FontSize = 18 },
                        IndustryTiles,
                        new TextBlock { Text = "Activities", FontWeight = FontWeight.SemiBold, FontSize = 18 },
                        ActivityTiles
                    }
                }
            }
        };

        // Dashboard tab
        DashboardEditButton = Named(new Button
        {
            Name = "DashboardEditButton",
            Content = "Edit model…",
            Margin = new Thickness(0, 0, 8, 0)
        });
        DashboardEditButton.Click += EditDashboard;
        DashboardLoadButton = Named(new Button
        {
            Name = "DashboardLoadButton",
            Content = "Load model…",
            Margin = new Thickness(0, 0, 8, 0)
        });
        DashboardLoadButton.Click += LoadDashboardModel;
        DashboardSaveButton = Named(new Button
        {
            Name = "DashboardSaveButton",
            Content = "Save model…",
            Margin = new Thickness(0, 0, 8, 0)
        });
        DashboardSaveButton.Click += SaveDashboardModel;
        DashboardExportButton = Named(new Button { Name = "DashboardExportButton", Content = "Export dashboard…" });
        DashboardExportButton.Click += ExportDashboard;
        DashboardTemplateLabel = Named(new TextBlock
        {
            Name = "DashboardTemplateLabel",
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        });
        DashboardTimeLabel = Named(new TextBlock
        {
            [Grid.RowProperty] = 1,
            Name = "DashboardTimeLabel",
            TextWrapping = TextWrapping.Wrap
        });
        DashboardEmptyLabel = Named(new TextBlock
        {
            [Grid.RowProperty] = 2,
            Name = "DashboardEmptyLabel",
            Text = "No visible indicators. Edit the model to add or show a card.",
            IsVisible = false,
            TextWrapping = TextWrapping.Wrap
        });
        DashboardGrid = Named(new Grid { Name = "DashboardGrid" });
        DashboardScroll = Named(new ScrollViewer
        {
            Name = "DashboardScroll",
            [Grid.RowProperty] = 3,
            Content = DashboardGrid
        });
        DashboardTab = Named(new TabItem
        {
            Header = "Dashboard",
            Name = "DashboardTab",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
                RowSpacing = 10,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    new WrapPanel
                    {
                        Children =
                        {
                            DashboardEditButton,
                            DashboardLoadButton,
                            DashboardSaveButton,
                            DashboardExportButton,
                            DashboardTemplateLabel
                        }
                    },
                    DashboardTimeLabel,
                    DashboardEmptyLabel,
                    DashboardScroll
                }
            }
        });

        // WeekView tab
        WeekInstrumentInput = Named(new ComboBox { Name = "WeekInstrumentInput", HorizontalAlignment = HorizontalAlignment.Stretch });
        WeekInstrumentInput.SelectionChanged += DailyInstrumentSelected;
        WeekDailyButton = Named(new Button
        {
            Name = "WeekDailyButton",
            [Grid.ColumnProperty] = 1,
            Content = "Daily sessions & gaps →"
        });
        WeekDailyButton.Click += ShowDaily;
        WeekSourceLabel = Named(new TextBlock
        {
            Name = "WeekSourceLabel",
            Text = "Select an instrument in Markets.",
            TextWrapping = TextWrapping.Wrap
        });
        WeekPeriodLabel = Named(new TextBlock
        {
            Name = "WeekPeriodLabel",
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeight.SemiBold
        });
        WeekGrid = Named(new Grid { Name = "WeekGrid" });
        WeekScroll = Named(new ScrollViewer
        {
            [Grid.RowProperty] = 2,
            Name = "WeekScroll",
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = WeekGrid
        });
        WeekTab = Named(new TabItem
        {
            Name = "WeekTab",
            Header = "WeekView",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                RowSpacing = 12,
                Margin = new Thickness(0, 12, 0, 0),
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        ColumnSpacing = 12,
                        Children = { WeekInstrumentInput, WeekDailyButton }
                    },
                    new StackPanel
                    {
                        [Grid.RowProperty] = 1,
                        Spacing = 6,
                        Children = { WeekSourceLabel, WeekPeriodLabel }
                    },
                    WeekScroll,
                    new TextBlock
                    {
                        [Grid.RowProperty] = 3,
                        Text = "Current values are observed quotes, historical values are recorded daily bars. Missing values stay unknown. See Daily sessions for reference dates and comparison availability.",
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 12,
                        Opacity = 0.75
                    }
                }
            }
        });

        // Base100 / Trend tab
        Base100InstrumentInput = Named(new ComboBox { Name = "Base100InstrumentInput", HorizontalAlignment = HorizontalAlignment.Stretch });
        Base100InstrumentInput.SelectionChanged += DailyInstrumentSelected;
        Base100ExportButton = Named(new Button
        {
            Name = "Base100ExportButton",
            [Grid.ColumnProperty] = 1,
            Content = "Export observed series…"
        });
        Base100ExportButton.Click += ExportBase100;
        Base100SourceLabel = Named(new TextBlock
        {
            Name = "Base100SourceLabel",
            Text = "Select an instrument in Markets.",
            TextWrapping = TextWrapping.Wrap
        });
        Base100CurrentLabel = Named(new TextBlock
        {
            Name = "Base100CurrentLabel",
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeight.SemiBold
        });
        // Series legends and the market-filters switch of the Base100 tab (named by the DorneRa code).
        Base100SourceLegend = Named(new TextBlock { Name = "Base100SourceLegend" });
        Base100BenchmarkLegend = Named(new TextBlock { Name = "Base100BenchmarkLegend" });
        Base100ChannelLegend = Named(new TextBlock { Name = "Base100ChannelLegend" });
        Base100FiltersInput = Named(new CheckBox
        {
            Name = "Base100FiltersInput",
            [Grid.ColumnProperty] = 2,
            [!ContentProperty] = DorneRa.Desktop.Localization.Loc.Binding("Trade_Base100MarketFilters")
        });
        Base100FiltersInput.IsCheckedChanged += (_, _) => RefreshDashboard();
        Base100PriceChart = Named(new Base100SeriesChart
        {
            Name = "Base100PriceChart",
            [Grid.RowProperty] = 1,
            MinHeight = 200
        });
        Base100DeltaChart = Named(new Base100SeriesChart
        {
            Name = "Base100DeltaChart",
            [Grid.RowProperty] = 1,
            MinHeight = 200,
            ShowDelta = true
        });
        Base100Rows = Named(new ItemsControl { Name = "Base100Rows" });
        Base100Rows.ItemTemplate = CreateBase100RowTemplate();
        Base100PreviousButton = Named(new Button { Name = "Base100PreviousButton", Content = "Previous" });
        Base100PreviousButton.Click += Base100Previous;
        Base100PageLabel = Named(new TextBlock
        {
            [Grid.ColumnProperty] = 1,
            Name = "Base100PageLabel",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });
        Base100NextButton = Named(new Button
        {
            Name = "Base100NextButton",
            [Grid.ColumnProperty] = 2,
            Content = "Next"
        });
        Base100NextButton.Click += Base100Next;
        Base100DetailTabs = Named(new TabControl
        {
            Name = "Base100DetailTabs",
            [Grid.RowProperty] = 2,
            Items =
            {
                new TabItem
                {
                    Header = "Base100",
                    Content = new Grid
                    {
                        RowDefinitions = new RowDefinitions("Auto,*"),
                        RowSpacing = 8,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "Source (blue) · benchmark (amber) · native prices normalized to the recorded anchor. Hover a point for exact time and values.",
                                TextWrapping = TextWrapping.Wrap
                            },
                            Base100PriceChart
                        }
                    }
                },
                new TabItem
                {
                    Header = "Trend",
                    Content = new Grid
                    {
                        RowDefinitions = new RowDefinitions("Auto,*"),
                        RowSpacing = 8,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "Recorded source − benchmark Base100 (percentage points). Missing common minutes are not connected. Hover to inspect.",
                                TextWrapping = TextWrapping.Wrap
                            },
                            Base100DeltaChart
                        }
                    }
                },
                new TabItem
                {
                    Header = "Observed minutes",
                    Content = new Grid
                    {
                        RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                        RowSpacing = 8,
                        Children =
                        {
                            WithTitles(new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("180,180,130,130,*"),
                                Margin = new Thickness(8, 0, 8, 0)
                            }, "UTC time", "Paris time", "Source Base100", "Benchmark", "Trend pp"),
                            new ScrollViewer
                            {
                                [Grid.RowProperty] = 1,
                                Content = Base100Rows
                            },
                            new Grid
                            {
                                [Grid.RowProperty] = 2,
                                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                                ColumnSpacing = 12,
                                Children = { Base100PreviousButton, Base100PageLabel, Base100NextButton }
                            }
                        }
                    }
                }
            }
        });
        Base100ScopeLabel = Named(new TextBlock
        {
            Name = "Base100ScopeLabel",
            [Grid.RowProperty] = 3,
            Text = "Only the series captured at this live/replay position is shown. Current Trend needs fresh source and benchmark quotes (30 s) and a common minute no older than 90 s. Historical WeekView Trend uses close/open.",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Opacity = 0.75
        });
        Base100Tab = Named(new TabItem
        {
            Name = "Base100Tab",
            Header = "Base100 / Trend",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                RowSpacing = 10,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                        ColumnSpacing = 12,
                        Children = { Base100InstrumentInput, Base100ExportButton, Base100FiltersInput }
                    },
                    new StackPanel
                    {
                        [Grid.RowProperty] = 1,
                        Spacing = 6,
                        Children =
                        {
                            Base100SourceLabel, Base100CurrentLabel,
                            new WrapPanel { Children = { Base100SourceLegend, Base100BenchmarkLegend, Base100ChannelLegend } }
                        }
                    },
                    Base100DetailTabs,
                    Base100ScopeLabel
                }
            }
        });

        AnalysisTabs = Named(new TabControl
        {
            [Grid.RowProperty] = 3,
            Name = "AnalysisTabs",
            Items = { MarketsTab, DailyTab, classificationTab, heatmapTab, DashboardTab, WeekTab, Base100Tab }
        });
        AnalysisTabs.SelectionChanged += DashboardTabChanged;

        StatusLabel = Named(new TextBlock
        {
            [Grid.RowProperty] = 4,
            Name = "StatusLabel",
            Text = "Candidates are a screening result; no orders are created.",
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.75
        });

        AnalysisLayout.Children.Add(MarketTableFilters);
        AnalysisLayout.Children.Add(CandidateSettings);
        AnalysisLayout.Children.Add(new StackPanel
        {
            [Grid.RowProperty] = 2,
            Spacing = 4,
            Children = { ProjectionStatusLabel, CoverageLabel }
        });
        AnalysisLayout.Children.Add(AnalysisTabs);
        AnalysisLayout.Children.Add(StatusLabel);
        AnalysisScroll.Content = AnalysisLayout;

        Content = new ThemeVariantScope
        {
            RequestedThemeVariant = ThemeVariant.Dark,
            Child = AnalysisScroll
        };

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }
}
