/*
 * Builds the whole records window in code: a root grid with a header, a three-card workspace
 * (recordings, playback, quote and chart) and a status bar, plus a hidden host that carries the
 * recording-tools panel. Each Build method creates its controls, stores the ones the window needs
 * later in fields, registers them by name in one NameScope that InitializeComponent creates, and
 * wires their events to the window's handlers. Most action buttons start disabled or hidden, so
 * the window's other code must enable or reveal them as a recording, instrument or operation
 * becomes available. All visible text comes from a localization key passed through Localize, which
 * either binds the property or sets a fixed value.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using System;
using Avalonia.Markup.Xaml.Styling;

namespace DorneRa.Desktop;

public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// Shared, immutable brushes built from uint colour values in ARGB order; being static and
    /// immutable, the same instances are reused by every control and window instance.
    /// </summary>
    private static readonly IBrush PageBrush = new ImmutableSolidColorBrush(0xFFF2F2F2);
    private static readonly IBrush InkBrush = new ImmutableSolidColorBrush(0xFF202020);
    private static readonly IBrush MutedBrush = new ImmutableSolidColorBrush(0xFF505050);
    private static readonly IBrush SubtleBrush = new ImmutableSolidColorBrush(0xFF606060);
    private static readonly IBrush StatusBrush = new ImmutableSolidColorBrush(0xFF303030);
    private static readonly IBrush CardBrush = new ImmutableSolidColorBrush(0xFFFFFFFF);
    private static readonly IBrush CardBorderBrush = new ImmutableSolidColorBrush(0xFFA9A9A9);
    private static readonly IBrush NoticeBrush = new ImmutableSolidColorBrush(0xFFF1F5F9);
    private static readonly IBrush SlateBrush = new ImmutableSolidColorBrush(0xFF475569);
    private static readonly IBrush WarningBrush = new ImmutableSolidColorBrush(0xFF8A4B08);
    private static readonly IBrush DividerBrush = new ImmutableSolidColorBrush(0xFFD7DCE2);

    /// <summary>
    /// Each field is assigned by exactly one Build method during InitializeComponent; null! only
    /// silences the nullable check, so reading a field before InitializeComponent has run yields
    /// null.
    /// </summary>
    private Button BacktestButton = null!;
    private Button HeatMapButton = null!;
    private Button RefreshRecordingsButton = null!;
    private Button OpenRecordingButton = null!;
    private StackPanel RecordingSourcePanel = null!;
    private ComboBox RecordingSourceInput = null!;
    private StackPanel CloudDatePanel = null!;
    private CalendarDatePicker CloudFromInput = null!;
    private CalendarDatePicker CloudToInput = null!;
    private Button MoreCloudRecordingsButton = null!;
    private TextBlock RecordingDirectoryLabel = null!;
    private ListBox RecordingInput = null!;
    private Button LoadRecordingButton = null!;
    private Button RecordingToolsButton = null!;
    private TextBlock RecordingToolsHint = null!;
    private TextBlock FileLabel = null!;
    private TextBlock ConfiguredStatusLabel = null!;
    private TextBlock ArchiveQualityLabel = null!;
    private TextBlock CoverageSummaryLabel = null!;
    private ListBox InstrumentInput = null!;
    private Button PlayButton = null!;
    private Button PauseButton = null!;
    private Button StepButton = null!;
    private Button StopButton = null!;
    private NumericUpDown SpeedInput = null!;
    private Slider SeekSlider = null!;
    private Button SeekButton = null!;
    private TextBlock SeekTargetLabel = null!;
    private Button FollowPlaybackButton = null!;
    private TextBlock SelectedInstrumentLabel = null!;
    private TextBlock QuoteSummaryLabel = null!;
    private MiniPriceChartControl PriceChart = null!;
    private ListBox TapeInput = null!;
    private TextBlock DetailStatusLabel = null!;
    private TextBlock StatusLabel = null!;
    private TextBlock PositionLabel = null!;
    private Button CancelOperationButton = null!;
    private TextBlock OperationMessageLabel = null!;
    private Button DismissMessageButton = null!;
    /// <summary>
    /// MaintenanceParkingHost is an invisible Border whose only child is MaintenancePanel, so the
    /// tools panel and all its tab controls exist from construction on even while nothing shows
    /// them.
    /// </summary>
    private Border MaintenanceParkingHost = null!;
    private Grid MaintenancePanel = null!;
    private TextBlock MaintenanceFileLabel = null!;
    private TextBlock RecoveryStatusLabel = null!;
    private TabControl MaintenanceTabs = null!;
    private ComboBox SessionDateInput = null!;
    private Button OpenSessionPlanButton = null!;
    private Button ClearSessionPlanButton = null!;
    private TextBlock SessionPlanLabel = null!;
    private Button RecoverMissingButton = null!;
    private TextBlock SelectedRepairLabel = null!;
    private Button RepairSelectedButton = null!;
    private TextBlock AddTargetLabel = null!;
    private TextBox ManualSearchInput = null!;
    private Button SearchInstrumentsButton = null!;
    private ListBox ManualSearchResultsInput = null!;
    private Button AddSelectedInstrumentButton = null!;
    private TextBlock ManualSearchStatusLabel = null!;
    private TextBlock CompactionStatusLabel = null!;
    private Button CompactRecordingButton = null!;
    private TextBlock MaintenanceProgressLabel = null!;
    private Button MaintenanceCancelButton = null!;

    /// <summary>
    /// Builds the window in a fixed order: window properties and styles first, then the four
    /// top-level parts, then the name scope is attached and completed.
    /// </summary>
    private void InitializeComponent()
    {
        var names = new NameScope();
        BeginInit();

        Localize(this, TitleProperty, "Replay_IB_Desk_Records_6b1410a");
        Width = 1180;
        Height = 760;
        MinWidth = 980;
        MinHeight = 620;
        Background = PageBrush;
        Foreground = InkBrush;
        RequestedThemeVariant = ThemeVariant.Light;
        Styles.Add(CreateWindowStyles());

        var root = new Grid
        {
            Margin = new Thickness(12),
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 10
        };
        Content = root;

        root.Children.Add(BuildHeader(names));
        root.Children.Add(BuildWorkspace(names));
        root.Children.Add(BuildStatusBar(names));
        root.Children.Add(BuildMaintenanceHost(names));

        EndInit();
        NameScope.SetNameScope(this, names);
        names.Complete();
    }

    /// <summary>
    /// A two-column grid: the title block takes the star width on the left and the action buttons
    /// take only their own width on the right.
    /// </summary>
    private Control BuildHeader(NameScope names)
    {
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 12 };

        var titles = new StackPanel { Spacing = 3 };
        titles.Children.Add(LocalizedText(new TextBlock { FontSize = 22, FontWeight = FontWeight.SemiBold, Foreground = InkBrush }, "Replay_Records_e51c552"));
        titles.Children.Add(LocalizedText(new TextBlock { Foreground = MutedBrush }, "Replay_Choose_a_recording_load_inspect_quotes_c81789d"));
        header.Children.Add(titles);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(actions, 1);

        // Backtest and Heatmap start disabled; nothing in the header turns them on, so the window
        // must enable them once a recording is loaded.
        BacktestButton = CreateButton(names, "BacktestButton", "Replay_Backtest_FTF_AutoTrade_1be3c8b", OpenBacktest);
        BacktestButton.IsEnabled = false;
        Localize(BacktestButton, ToolTip.TipProperty, "Replay_Open_the_currently_loaded_recording_with_the__a9b771d");
        actions.Children.Add(BacktestButton);

        HeatMapButton = CreateButton(names, "HeatMapButton", "Replay_Heatmap_ee8162d", OpenHeatMap);
        HeatMapButton.IsEnabled = false;
        actions.Children.Add(HeatMapButton);

        RefreshRecordingsButton = CreateButton(names, "RefreshRecordingsButton", "Replay_Refresh_recordings_9440d2f", RefreshRecordings);
        actions.Children.Add(RefreshRecordingsButton);

        OpenRecordingButton = CreateButton(names, "OpenRecordingButton", "Replay_Open_v4_recording_636e92c", OpenRecording);
        actions.Children.Add(OpenRecordingButton);

        header.Children.Add(actions);
        return header;
    }

    /// <summary>
    /// Fixed outer columns of 240 and 325 px; the middle card gets the rest. At the minimum width
    /// of 980, minus the root margin of 24, both fixed columns and two 10 px gaps, the playback
    /// card gets 371 px; at the default 1180 it gets 571 px.
    /// </summary>
    private Control BuildWorkspace(NameScope names)
    {
        var workspace = new Grid { ColumnDefinitions = new ColumnDefinitions("240,*,325"), ColumnSpacing = 10 };
        Grid.SetRow(workspace, 1);

        // CreateCard sets the column on the card border, so each panel builder only lays out its
        // own contents.
        workspace.Children.Add(CreateCard(0, BuildRecordingsPanel(names)));
        workspace.Children.Add(CreateCard(1, BuildPlaybackPanel(names)));
        workspace.Children.Add(CreateCard(2, BuildQuotePanel(names)));
        return workspace;
    }

    /// <summary>
    /// Rows: 0 title, 1 source selector, 2 folder label, 3 playback note, 4 recordings list (takes
    /// all spare height), 5 load button, 6 tools block.
    /// </summary>
    private Control BuildRecordingsPanel(NameScope names)
    {
        var panel = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*,Auto,Auto"), RowSpacing = 8 };

        panel.Children.Add(LocalizedText(new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold, Foreground = InkBrush }, "Replay_Recordings_38adb0a"));

        RecordingSourcePanel = Register(names, "RecordingSourcePanel", new StackPanel { Spacing = 6 });
        Grid.SetRow(RecordingSourcePanel, 1);

        // Between BeginInit and EndInit a selecting control defers its selection, so SelectedIndex
        // 0 is applied at EndInit, after both items exist, instead of against an empty list.
        RecordingSourceInput = Register(names, "RecordingSourceInput", new ComboBox());
        RecordingSourceInput.BeginInit();
        RecordingSourceInput.SelectedIndex = 0;
        RecordingSourceInput.HorizontalAlignment = HorizontalAlignment.Stretch;
        Localize(RecordingSourceInput, AutomationProperties.NameProperty, "Replay_Recording_source_24a8b22");
        // The handler is attached before the items are added and before EndInit, so it is already
        // in place when the deferred selection is applied.
        RecordingSourceInput.SelectionChanged += RecordingSourceChanged;
        // Item order sets the meaning of the selected index: 0 is the local source and 1 is the
        // cloud source, so any code that reads SelectedIndex depends on this order.
        RecordingSourceInput.Items.Add(Localized(new ComboBoxItem(), ContentControl.ContentProperty, "Replay_Local_this_Mac_988bce8"));
        RecordingSourceInput.Items.Add(Localized(new ComboBoxItem(), ContentControl.ContentProperty, "Replay_Cloud_DorneRa_1ba9459"));
        RecordingSourceInput.EndInit();
        RecordingSourcePanel.Children.Add(RecordingSourceInput);

        // The date panel starts hidden, matching the default selection of the local source at
        // index 0.
        CloudDatePanel = Register(names, "CloudDatePanel", new StackPanel { IsVisible = false, Spacing = 5 });
        CloudDatePanel.Children.Add(LocalizedText(new TextBlock { Foreground = MutedBrush, FontSize = 11 }, "Replay_From_UTC_c973b79"));
        CloudFromInput = Register(names, "CloudFromInput", new CalendarDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch });
        CloudDatePanel.Children.Add(CloudFromInput);
        CloudDatePanel.Children.Add(LocalizedText(new TextBlock { Foreground = MutedBrush, FontSize = 11 }, "Replay_Through_UTC_up_to_31_days_16a2374"));
        CloudToInput = Register(names, "CloudToInput", new CalendarDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch });
        CloudDatePanel.Children.Add(CloudToInput);
        MoreCloudRecordingsButton = CreateButton(names, "MoreCloudRecordingsButton", "Replay_More_recordings_b0793a3", MoreCloudRecordings);
        // The button is hidden on its own as well as inside the hidden date panel, so showing the
        // cloud dates still leaves it hidden until it is made visible separately.
        MoreCloudRecordingsButton.IsVisible = false;
        CloudDatePanel.Children.Add(MoreCloudRecordingsButton);
        RecordingSourcePanel.Children.Add(CloudDatePanel);

        panel.Children.Add(RecordingSourcePanel);

        // No text is set here; the window fills in the folder path, and long paths are cut with an
        // ellipsis rather than wrapped.
        RecordingDirectoryLabel = Register(names, "RecordingDirectoryLabel", new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontSize = 11,
            Foreground = SubtleBrush
        });
        Grid.SetRow(RecordingDirectoryLabel, 2);
        Localize(RecordingDirectoryLabel, ToolTip.TipProperty, "Replay_Recordings_folder_ec146c8");
        panel.Children.Add(RecordingDirectoryLabel);

        var playbackNote = LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11, Foreground = SubtleBrush }, "Replay_Playback_reads_the_full_selected_recording_e7d5dac");
        Grid.SetRow(playbackNote, 3);
        panel.Children.Add(playbackNote);

        // Selecting an entry goes through OnRecordingInputSelectionChanged; the list itself holds
        // whatever item objects the window assigns to it.
        RecordingInput = Register(names, "RecordingInput", new ListBox());
        Grid.SetRow(RecordingInput, 4);
        RecordingInput.SelectionChanged += OnRecordingInputSelectionChanged;
        // FuncDataTemplate<object> accepts any item type; the row templates bind their item by
        // path through reflection. The same applies to the instrument, tape and search-result
        // lists.
        RecordingInput.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildRecordingChoiceItem(TemplateServices));
        panel.Children.Add(RecordingInput);

        LoadRecordingButton = CreateButton(names, "LoadRecordingButton", "Replay_Load_selected_recording_ac50a0d", LoadRecording);
        // Load starts disabled; OnRecordingInputSelectionChanged is the handler attached to the list's selection.
        Grid.SetRow(LoadRecordingButton, 5);
        LoadRecordingButton.IsEnabled = false;
        panel.Children.Add(LoadRecordingButton);

        var tools = new StackPanel { Spacing = 4 };
        Grid.SetRow(tools, 6);
        // Stretched to the full card width with its label centred, unlike the other buttons, which
        // size to their content.
        RecordingToolsButton = CreateButton(names, "RecordingToolsButton", "Replay_Recording_tools_0a287f4", OnRecordingToolsClick);
        RecordingToolsButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        RecordingToolsButton.HorizontalContentAlignment = HorizontalAlignment.Center;
        tools.Children.Add(RecordingToolsButton);
        RecordingToolsHint = Register(names, "RecordingToolsHint", LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11, Foreground = SubtleBrush }, "Replay_Repair_add_instruments_or_remove_duplicates_7d11e23"));
        tools.Children.Add(RecordingToolsHint);
        panel.Children.Add(tools);

        return panel;
    }

    /// <summary>
    /// Rows: 0 title, 1 recording summary, 2 column headings, 3 instrument list (takes all spare
    /// height), 4 transport controls, 5 seek controls.
    /// </summary>
    private Control BuildPlaybackPanel(NameScope names)
    {
        var panel = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto,Auto"), RowSpacing = 8 };

        panel.Children.Add(LocalizedText(new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold, Foreground = InkBrush }, "Replay_Recorded_instruments_b92c6d0"));

        var summary = new StackPanel { Spacing = 2 };
        Grid.SetRow(summary, 1);
        // Starts with the same key as StatusLabel, so both show the no-recording text until the
        // window replaces them.
        FileLabel = Register(names, "FileLabel", LocalizedText(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, Foreground = MutedBrush }, "Replay_No_recording_loaded_c43861b"));
        summary.Children.Add(FileLabel);
        // Empty text is set explicitly so the label starts blank.
        ConfiguredStatusLabel = Register(names, "ConfiguredStatusLabel", new TextBlock
        {
            Text = "",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = SubtleBrush
        });
        summary.Children.Add(ConfiguredStatusLabel);
        // Wraps to at most two lines and ends with an ellipsis when the text would need more, so a
        // long quality note cannot push down the list.
        ArchiveQualityLabel = Register(names, "ArchiveQualityLabel", new TextBlock
        {
            Text = "",
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontSize = 11,
            Foreground = SubtleBrush
        });
        summary.Children.Add(ArchiveQualityLabel);
        CoverageSummaryLabel = Register(names, "CoverageSummaryLabel", new TextBlock
        {
            Text = "",
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Foreground = MutedBrush
        });
        summary.Children.Add(CoverageSummaryLabel);
        panel.Children.Add(summary);

        // Five proportional columns for the instrument list headings; with widths 1.35, 1, 1.2,
        // 1.2 and 1.2 (5.95 parts), the first column gets about 23 percent of the width. The 8 px
        // side margins inset the headings from the card edge.
        var columns = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.35*,*,1.2*,1.2*,1.2*"),
            ColumnSpacing = 6,
            Margin = new Thickness(8, 0, 8, 0)
        };
        Grid.SetRow(columns, 2);
        // The first heading is created directly, so it keeps the default left alignment and has no
        // tooltip, unlike the right-aligned numeric headings.
        columns.Children.Add(LocalizedText(new TextBlock { FontSize = 11 }, "Replay_Instrument_f05f363"));
        columns.Children.Add(CreateColumnHeader(1, "Replay_Trades_597b109", "Replay_Trade_prints_in_the_recording_partial_while_c_4c8e9e7"));
        columns.Children.Add(CreateColumnHeader(2, "Replay_Low_a124947", "Replay_Lowest_observed_price_in_the_recording_partia_1e4a5e7"));
        columns.Children.Add(CreateColumnHeader(3, "Replay_High_b1a5954", "Replay_Highest_observed_price_in_the_recording_parti_03ea123"));
        // A null tip key makes CreateColumnHeader skip the tooltip, so only the Quality heading
        // has none.
        columns.Children.Add(CreateColumnHeader(4, "Replay_Quality_a60f2c7", null));
        panel.Children.Add(columns);

        InstrumentInput = Register(names, "InstrumentInput", new ListBox());
        Grid.SetRow(InstrumentInput, 3);
        InstrumentInput.SelectionChanged += InstrumentChanged;
        // The template lambda ignores both of its arguments, so each realized row gets a fresh
        // control tree from RowTemplates, and the item reaches that tree through its data context.
        InstrumentInput.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)RowTemplates.BuildInstrumentRow(TemplateServices));
        panel.Children.Add(InstrumentInput);

        // A WrapPanel lets the transport buttons and the speed box move onto a second line when
        // the middle card is narrow.
        var transport = new WrapPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetRow(transport, 4);
        // CreateTransportButton creates each transport button disabled, so playback stays
        // unavailable until the window enables these buttons.
        PlayButton = CreateTransportButton(names, "PlayButton", "Replay_Play_5d12bd5", Play);
        transport.Children.Add(PlayButton);
        PauseButton = CreateTransportButton(names, "PauseButton", "Replay_Pause_781961b", Pause);
        transport.Children.Add(PauseButton);
        StepButton = CreateTransportButton(names, "StepButton", "Replay_Step_dc416e1", Step);
        transport.Children.Add(StepButton);
        StopButton = CreateTransportButton(names, "StopButton", "Replay_Stop_reset_626d9ed", Stop);
        transport.Children.Add(StopButton);

        var speed = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Margin = new Thickness(8, 0, 0, 4) };
        speed.Children.Add(LocalizedText(new TextBlock { VerticalAlignment = VerticalAlignment.Center }, "Replay_Speed_2d2cb02"));
        // Speed ranges from 0.1 to 1000 in steps of 1 and starts at 1. Stepping down from 1 gives
        // 0, which the control coerces to the 0.1 minimum; stepping up from 0.1 gives 1.1.
        SpeedInput = Register(names, "SpeedInput", new NumericUpDown
        {
            Minimum = 0.1m,
            Maximum = 1000m,
            Increment = 1m,
            Value = 1m,
            Width = 135
        });
        // The handler is attached after the initial Value is set, so building the control does not
        // raise SpeedChanged.
        SpeedInput.ValueChanged += SpeedChanged;
        speed.Children.Add(SpeedInput);
        transport.Children.Add(speed);
        panel.Children.Add(transport);

        var seek = new StackPanel { Spacing = 3 };
        Grid.SetRow(seek, 5);

        var seekRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        // A 0 to 100 range that starts disabled; SeekButton also starts disabled, so a position
        // can only be chosen and applied once the window enables both.
        SeekSlider = Register(names, "SeekSlider", new Slider { Minimum = 0, Maximum = 100, IsEnabled = false });
        seekRow.Children.Add(SeekSlider);
        SeekButton = CreateButton(names, "SeekButton", "Replay_Go_to_position_9dc071b", Seek);
        Grid.SetColumn(SeekButton, 1);
        SeekButton.IsEnabled = false;
        seekRow.Children.Add(SeekButton);
        seek.Children.Add(seekRow);

        var followRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        // No initial text; the label wraps beside the Follow button, which stays hidden until the
        // window shows it.
        SeekTargetLabel = Register(names, "SeekTargetLabel", new TextBlock
        {
            FontSize = 11,
            Foreground = MutedBrush,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        });
        followRow.Children.Add(SeekTargetLabel);
        FollowPlaybackButton = CreateButton(names, "FollowPlaybackButton", "Replay_Follow_playback_130a321", FollowPlayback);
        Grid.SetColumn(FollowPlaybackButton, 1);
        FollowPlaybackButton.IsVisible = false;
        followRow.Children.Add(FollowPlaybackButton);
        seek.Children.Add(followRow);

        panel.Children.Add(seek);
        return panel;
    }

    /// <summary>
    /// Rows: title, instrument, summary, chart (2*), tape heading, tape (*), status. Spare height
    /// is split two to one between chart and tape, so with 300 px spare the chart gets 200 and the
    /// tape 100, subject to their minimum heights of 150 and 90.
    /// </summary>
    private Control BuildQuotePanel(NameScope names)
    {
        var panel = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,2*,Auto,*,Auto"), RowSpacing = 8 };

        panel.Children.Add(LocalizedText(new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold, Foreground = InkBrush }, "Replay_Quote_and_chart_606f7a5"));

        SelectedInstrumentLabel = Register(names, "SelectedInstrumentLabel", LocalizedText(new TextBlock { FontWeight = FontWeight.SemiBold }, "Replay_No_instrument_selected_fdcb841"));
        Grid.SetRow(SelectedInstrumentLabel, 1);
        panel.Children.Add(SelectedInstrumentLabel);

        QuoteSummaryLabel = Register(names, "QuoteSummaryLabel", LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = MutedBrush }, "Replay_Load_a_recording_to_inspect_its_values_499b18a"));
        Grid.SetRow(QuoteSummaryLabel, 2);
        panel.Children.Add(QuoteSummaryLabel);

        // Chart colours are passed as strings; the grid and label colours use the same RGB values
        // as DividerBrush and MutedBrush.
        PriceChart = Register(names, "PriceChart", new MiniPriceChartControl
        {
            MinHeight = 150,
            ShowVolume = true,
            UseUtcTimeLabels = true,
            PositiveBrush = "#1F9D55",
            NegativeBrush = "#D64545",
            GridBrush = "#D7DCE2",
            LabelBrush = "#505050"
        });
        Grid.SetRow(PriceChart, 3);
        panel.Children.Add(PriceChart);

        // Three columns: the tape title takes the star width, and price and size take only their
        // own width on the right.
        var tapeHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 8,
            Margin = new Thickness(8, 0, 8, 0)
        };
        Grid.SetRow(tapeHeader, 4);
        tapeHeader.Children.Add(LocalizedText(new TextBlock { FontWeight = FontWeight.SemiBold, Foreground = MutedBrush }, "Replay_Tape_latest_trades_19a28ba"));
        var priceHeader = LocalizedText(new TextBlock { FontSize = 11, Foreground = SubtleBrush }, "Replay_Price_3e8248e");
        Grid.SetColumn(priceHeader, 1);
        tapeHeader.Children.Add(priceHeader);
        var sizeHeader = LocalizedText(new TextBlock { FontSize = 11, Foreground = SubtleBrush }, "Replay_Size_b715234");
        Grid.SetColumn(sizeHeader, 2);
        tapeHeader.Children.Add(sizeHeader);
        panel.Children.Add(tapeHeader);

        // MinHeight keeps at least 90 px for the tape when the star row would leave it less.
        TapeInput = Register(names, "TapeInput", new ListBox { MinHeight = 90 });
        Grid.SetRow(TapeInput, 5);
        TapeInput.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)RowTemplates.BuildTapeRow(TemplateServices));
        panel.Children.Add(TapeInput);

        // No initial text; this wrapping line at the bottom of the card is filled in by the
        // window.
        DetailStatusLabel = Register(names, "DetailStatusLabel", new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = SubtleBrush
        });
        Grid.SetRow(DetailStatusLabel, 6);
        panel.Children.Add(DetailStatusLabel);

        return panel;
    }

    /// <summary>
    /// Two rows by three columns: row 0 holds status, position and Cancel; row 1 holds the
    /// operation message and Dismiss. Hidden controls in the Auto columns are measured as zero, so
    /// those columns collapse while the buttons are hidden.
    /// </summary>
    private Control BuildStatusBar(NameScope names)
    {
        var status = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 12,
            RowSpacing = 4
        };
        Grid.SetRow(status, 2);

        // Wrapping lets a long status push the row taller rather than overlap the position label.
        StatusLabel = Register(names, "StatusLabel", LocalizedText(new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Foreground = StatusBrush
        }, "Replay_No_recording_loaded_c43861b"));
        status.Children.Add(StatusLabel);

        PositionLabel = Register(names, "PositionLabel", new TextBlock
        {
            Text = "",
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = MutedBrush
        });
        Grid.SetColumn(PositionLabel, 1);
        status.Children.Add(PositionLabel);

        // Hidden by default; this button and MaintenanceCancelButton share the Cancel handler and
        // the same text key.
        CancelOperationButton = CreateButton(names, "CancelOperationButton", "Replay_Cancel_operation_37aa44a", Cancel);
        Grid.SetColumn(CancelOperationButton, 2);
        CancelOperationButton.IsVisible = false;
        status.Children.Add(CancelOperationButton);

        // The message spans columns 0 and 1, so it can use the width that status and position take
        // in the row above, leaving column 2 for Dismiss.
        OperationMessageLabel = Register(names, "OperationMessageLabel", new TextBlock
        {
            IsVisible = false,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Foreground = StatusBrush
        });
        Grid.SetRow(OperationMessageLabel, 1);
        Grid.SetColumnSpan(OperationMessageLabel, 2);
        status.Children.Add(OperationMessageLabel);

        // Hidden by default; it sits under Cancel in column 2 and is wired to DismissMessage.
        DismissMessageButton = CreateButton(names, "DismissMessageButton", "Replay_Dismiss_70afe9e", DismissMessage);
        Grid.SetRow(DismissMessageButton, 1);
        Grid.SetColumn(DismissMessageButton, 2);
        DismissMessageButton.IsVisible = false;
        status.Children.Add(DismissMessageButton);

        return status;
    }

    /// <summary>
    /// Builds the recording-tools panel inside the invisible host and returns the host, not the
    /// panel, for the root grid.
    /// </summary>
    private Control BuildMaintenanceHost(NameScope names)
    {
        MaintenanceParkingHost = Register(names, "MaintenanceParkingHost", new Border { IsVisible = false });

        MaintenancePanel = Register(names, "MaintenancePanel", new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 18,
            Margin = new Thickness(22)
        });
        // The panel is the host's only child; rows are intro, tabs (star) and footer.
        MaintenanceParkingHost.Child = MaintenancePanel;

        var intro = new StackPanel { Spacing = 6 };
        intro.Children.Add(LocalizedText(new TextBlock { FontSize = 22, FontWeight = FontWeight.SemiBold }, "Replay_Recording_tools_803286d"));
        MaintenanceFileLabel = Register(names, "MaintenanceFileLabel", new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        intro.Children.Add(MaintenanceFileLabel);
        RecoveryStatusLabel = Register(names, "RecoveryStatusLabel", new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = SlateBrush
        });
        // The recovery status sits on a rounded, padded notice background so it stands apart from
        // the file label above.
        intro.Children.Add(new Border
        {
            Background = NoticeBrush,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12),
            Child = RecoveryStatusLabel
        });
        MaintenancePanel.Children.Add(intro);

        // Tab order is fixed as repair, add instrument, remove duplicates, so any code that
        // selects a tab by index depends on this order.
        MaintenanceTabs = Register(names, "MaintenanceTabs", new TabControl());
        Grid.SetRow(MaintenanceTabs, 1);
        MaintenanceTabs.Items.Add(CreateTab("Replay_Repair_complete_5e99f93", BuildRepairTab(names)));
        MaintenanceTabs.Items.Add(CreateTab("Replay_Add_an_instrument_209ed43", BuildAddInstrumentTab(names)));
        MaintenanceTabs.Items.Add(CreateTab("Replay_Remove_duplicates_d95481d", BuildCompactionTab(names)));
        MaintenancePanel.Children.Add(MaintenanceTabs);

        // The footer stacks a progress line above a row with an explanatory note, Cancel and Done.
        var footer = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto"), RowSpacing = 12 };
        Grid.SetRow(footer, 2);
        MaintenanceProgressLabel = Register(names, "MaintenanceProgressLabel", new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = SlateBrush
        });
        footer.Children.Add(MaintenanceProgressLabel);

        var footerActions = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), ColumnSpacing = 8 };
        Grid.SetRow(footerActions, 1);
        footerActions.Children.Add(LocalizedText(new TextBlock
        {
            FontSize = 11,
            Foreground = SubtleBrush,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        }, "Replay_Changes_are_saved_to_this_local_recording_0b6b8b4"));
        // Uses the same handler and text key as the status bar's Cancel button, and starts hidden
        // in the same way.
        MaintenanceCancelButton = CreateButton(names, "MaintenanceCancelButton", "Replay_Cancel_operation_37aa44a", Cancel);
        Grid.SetColumn(MaintenanceCancelButton, 1);
        MaintenanceCancelButton.IsVisible = false;
        footerActions.Children.Add(MaintenanceCancelButton);
        // Done is neither registered nor stored in a field; it is reached only through its Click
        // handler, CloseRecordingTools.
        var doneButton = Localized(new Button(), ContentControl.ContentProperty, "Replay_Done_e9b450d");
        Grid.SetColumn(doneButton, 2);
        doneButton.Click += CloseRecordingTools;
        footerActions.Children.Add(doneButton);
        footer.Children.Add(footerActions);
        MaintenancePanel.Children.Add(footer);

        return MaintenanceParkingHost;
    }

    /// <summary>
    /// Builds the repair tab top to bottom: trading day, session plan, a divider, then
    /// whole-recording recovery and single-instrument repair.
    /// </summary>
    private StackPanel BuildRepairTab(NameScope names)
    {
        var content = new StackPanel { Spacing = 12, Margin = new Thickness(0, 14, 10, 10) };

        content.Children.Add(LocalizedText(new TextBlock { FontWeight = FontWeight.SemiBold }, "Replay_Trading_day_664e6e5"));

        // The combo box starts empty and shows its placeholder until the window gives it trading
        // days; SessionDateChanged handles each selection change.
        SessionDateInput = Register(names, "SessionDateInput", new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch });
        Localize(SessionDateInput, ComboBox.PlaceholderTextProperty, "Replay_Load_a_local_recording_first_1b7ae86");
        SessionDateInput.SelectionChanged += SessionDateChanged;
        content.Children.Add(SessionDateInput);

        content.Children.Add(LocalizedText(new TextBlock { FontWeight = FontWeight.SemiBold }, "Replay_Session_plan_required_for_FCE_YM_2db6268"));
        content.Children.Add(LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = SubtleBrush }, "Replay_Import_a_checked_plan_to_identify_the_overnig_3f8e8c4"));

        // In a WrapPanel the spacing comes from the buttons' own margins: 8 px to the right of
        // Import, and 6 px below both for when they wrap.
        var planActions = new WrapPanel();
        OpenSessionPlanButton = CreateButton(names, "OpenSessionPlanButton", "Replay_Import_session_plan_2ea1447", OpenSessionPlan);
        OpenSessionPlanButton.Margin = new Thickness(0, 0, 8, 6);
        planActions.Children.Add(OpenSessionPlanButton);
        ClearSessionPlanButton = CreateButton(names, "ClearSessionPlanButton", "Replay_Remove_plan_1c2e822", ClearSessionPlan);
        ClearSessionPlanButton.Margin = new Thickness(0, 0, 0, 6);
        planActions.Children.Add(ClearSessionPlanButton);
        content.Children.Add(planActions);

        // WarningBrush marks the no-plan state; the label keeps that colour unless the window
        // changes it.
        SessionPlanLabel = Register(names, "SessionPlanLabel", LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = WarningBrush }, "Replay_No_session_plan_imported_9ffb0c3"));
        content.Children.Add(SessionPlanLabel);

        // A 1 px high Border drawn as a horizontal divider between the plan section and the repair
        // section.
        content.Children.Add(new Border { Height = 1, Background = DividerBrush, Margin = new Thickness(0, 3, 0, 3) });

        content.Children.Add(LocalizedText(new TextBlock { FontWeight = FontWeight.SemiBold }, "Replay_Complete_the_recording_1d6b78b"));
        content.Children.Add(LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = SubtleBrush }, "Replay_Download_history_from_IB_for_configured_instr_72dcf4e"));

        // Both repair buttons start disabled; nothing in this tab enables them, so the window must
        // do so once recovery or repair is possible.
        RecoverMissingButton = CreateButton(names, "RecoverMissingButton", "Replay_Download_missing_instruments_ec72823", RecoverMissing);
        RecoverMissingButton.IsEnabled = false;
        content.Children.Add(RecoverMissingButton);

        content.Children.Add(LocalizedText(new TextBlock { FontWeight = FontWeight.SemiBold, Margin = new Thickness(0, 8, 0, 0) }, "Replay_Repair_one_instrument_9b95bae"));

        SelectedRepairLabel = Register(names, "SelectedRepairLabel", LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = SubtleBrush }, "Replay_Select_an_instrument_in_Records_before_openin_b00f25a"));
        content.Children.Add(SelectedRepairLabel);

        RepairSelectedButton = CreateButton(names, "RepairSelectedButton", "Replay_Repair_selected_instrument_5ff4cc5", RepairSelected);
        RepairSelectedButton.IsEnabled = false;
        content.Children.Add(RepairSelectedButton);

        return content;
    }

    /// <summary>
    /// Builds the add-instrument tab: a search row, a fixed-height results list, the add button and
    /// a status line.
    /// </summary>
    private StackPanel BuildAddInstrumentTab(NameScope names)
    {
        var content = new StackPanel { Spacing = 12, Margin = new Thickness(0, 14, 10, 10) };

        AddTargetLabel = Register(names, "AddTargetLabel", LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = SubtleBrush }, "Replay_Find_an_IB_instrument_and_download_its_histor_2981ee5"));
        content.Children.Add(AddTargetLabel);

        var search = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        ManualSearchInput = Register(names, "ManualSearchInput", new TextBox());
        Localize(ManualSearchInput, TextBox.PlaceholderTextProperty, "Replay_Symbol_name_or_ISIN_12cef1e");
        search.Children.Add(ManualSearchInput);
        // Search starts disabled, and this tab adds no text-change handler to the search box, so
        // the window decides when searching is allowed.
        SearchInstrumentsButton = CreateButton(names, "SearchInstrumentsButton", "Replay_Search_IB_eb86541", SearchInstruments);
        Grid.SetColumn(SearchInstrumentsButton, 1);
        SearchInstrumentsButton.IsEnabled = false;
        search.Children.Add(SearchInstrumentsButton);
        content.Children.Add(search);

        // A fixed 180 px height keeps the results list the same size whatever the number of
        // results; it scrolls when the results are longer.
        ManualSearchResultsInput = Register(names, "ManualSearchResultsInput", new ListBox
        {
            Height = 180,
            BorderThickness = new Thickness(1)
        });
        ManualSearchResultsInput.SelectionChanged += ManualSearchSelectionChanged;
        ManualSearchResultsInput.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)RowTemplates.BuildSearchResultRow(TemplateServices));
        content.Children.Add(ManualSearchResultsInput);

        // Add starts disabled; ManualSearchSelectionChanged handles result selection.
        AddSelectedInstrumentButton = CreateButton(names, "AddSelectedInstrumentButton", "Replay_Add_to_recording_2319861", AddSelectedInstrument);
        AddSelectedInstrumentButton.IsEnabled = false;
        content.Children.Add(AddSelectedInstrumentButton);

        ManualSearchStatusLabel = Register(names, "ManualSearchStatusLabel", new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = SubtleBrush
        });
        content.Children.Add(ManualSearchStatusLabel);

        return content;
    }

    /// <summary>
    /// Builds the remove-duplicates tab: heading, explanation, a status line with no initial text,
    /// and the compaction button, which starts disabled.
    /// </summary>
    private StackPanel BuildCompactionTab(NameScope names)
    {
        var content = new StackPanel { Spacing = 14, Margin = new Thickness(0, 14, 10, 10) };

        content.Children.Add(LocalizedText(new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 16 }, "Replay_Remove_identical_duplicate_bars_1305d5c"));
        content.Children.Add(LocalizedText(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = SubtleBrush }, "Replay_Keep_one_copy_of_each_identical_bar_Conflicti_317f905"));

        CompactionStatusLabel = Register(names, "CompactionStatusLabel", new TextBlock { TextWrapping = TextWrapping.Wrap });
        content.Children.Add(CompactionStatusLabel);

        CompactRecordingButton = CreateButton(names, "CompactRecordingButton", "Replay_Remove_duplicate_bars_bb32588", CompactRecording);
        CompactRecordingButton.IsEnabled = false;
        content.Children.Add(CompactRecordingButton);

        return content;
    }

    /// <summary>
    /// Wraps a panel in a white bordered card and places the card in the given workspace column.
    /// </summary>
    private static Border CreateCard(int column, Control child)
    {
        var card = new Border
        {
            Background = CardBrush,
            BorderBrush = CardBorderBrush,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(8),
            Child = child
        };
        Grid.SetColumn(card, column);
        return card;
    }

    /// <summary>
    /// Builds a right-aligned small heading for a numeric column; the tooltip is localized only
    /// when tipKey is not null.
    /// </summary>
    private static TextBlock CreateColumnHeader(int column, string key, string? tipKey)
    {
        var header = LocalizedText(new TextBlock { TextAlignment = TextAlignment.Right, FontSize = 11 }, key);
        Grid.SetColumn(header, column);
        if (tipKey != null)
        {
            Localize(header, ToolTip.TipProperty, tipKey);
        }
        return header;
    }

    /// <summary>
    /// Wraps tab content in a vertical-only ScrollViewer: with horizontal scrolling disabled, the
    /// content is measured to the tab's width, so its text wraps instead of running off the side.
    /// </summary>
    private static TabItem CreateTab(string key, StackPanel content)
    {
        var tab = new TabItem
        {
            FontSize = 14,
            Content = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = content
            }
        };
        Localize(tab, HeaderedContentControl.HeaderProperty, key);
        return tab;
    }

    /// <summary>
    /// Same as CreateButton, but the button starts disabled and has 4 px right and bottom margins
    /// for spacing inside the transport WrapPanel.
    /// </summary>
    private static Button CreateTransportButton(NameScope names, string name, string key, EventHandler<RoutedEventArgs> click)
    {
        var button = CreateButton(names, name, key, click);
        button.IsEnabled = false;
        button.Margin = new Thickness(0, 0, 4, 4);
        return button;
    }

    /// <summary>
    /// Creates a named, localized button and attaches its click handler, so every button built this
    /// way can be found by name in the window's scope.
    /// </summary>
    private static Button CreateButton(NameScope names, string name, string key, EventHandler<RoutedEventArgs> click)
    {
        var button = Register(names, name, new Button());
        Localize(button, ContentControl.ContentProperty, key);
        button.Click += click;
        return button;
    }

    /// <summary>
    /// Sets Name and registers under the same string, so the control's Name and its scope key
    /// always match; NameScope rejects a second, different element under a name already used.
    /// </summary>
    private static T Register<T>(NameScope names, string name, T element) where T : StyledElement
    {
        element.Name = name;
        names.Register(name, element);
        return element;
    }

    /// <summary>
    /// The service provider the row templates are built with: they ask it for nothing the XAML
    /// loader would supply, so the empty value-target provider serves.
    /// </summary>
    private static readonly IServiceProvider TemplateServices = new ValueTargetProvider(new object(), new object());

    /// <summary>
    /// The light control styles the records window and its tools window share.
    /// </summary>
    private static StyleInclude CreateWindowStyles() => new(new Uri("avares://TALRIVO.Desktop/"))
    {
        Source = new Uri("avares://TALRIVO.Desktop/Styles/RecordsLightControls.axaml")
    };

    /// <summary>
    /// Shortcut for the most common case: localize a TextBlock's Text and return the block so it
    /// can be added inline.
    /// </summary>
    private static TextBlock LocalizedText(TextBlock textBlock, string key) =>
        Localized(textBlock, TextBlock.TextProperty, key);

    /// <summary>
    /// Localizes one property and returns the same object, so a control can be built, localized and
    /// added in one expression.
    /// </summary>
    private static T Localized<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        Localize(target, property, key);
        return target;
    }

    /// <summary>
    /// Runs the Tr markup extension by hand, as the XAML loader would, giving it a provider that
    /// names this target object and property.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new TrExtension(key).ProvideValue(new ValueTargetProvider(target, property));
        // A binding result is attached, so the property keeps following its source; any other
        // result is stored once as a plain local value.
        if (value is BindingBase binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    /// <summary>
    /// A minimal service provider that answers only IProvideValueTarget, exposing the object and
    /// property a markup extension is writing to.
    /// </summary>
    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Any service type other than IProvideValueTarget gets null, so an extension that asks for
        /// other services receives nothing from this provider.
        /// </summary>
        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
