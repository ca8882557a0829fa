using System.Runtime.InteropServices;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    internal global::Avalonia.Controls.Window RootWindow;
    internal global::Avalonia.Controls.Grid RootLayoutGrid;
    internal global::Avalonia.Controls.Border WorkspaceHeaderBand;
    internal global::DorneRa.Desktop.Controls.WorkspaceHeaderControl HeaderBlocks;
    internal global::Avalonia.Controls.Border UpdateStatusCard;
    internal global::Avalonia.Controls.Button UpdateActionButton;
    internal global::Avalonia.Controls.TextBlock UpdateVersionText;
    internal global::Avalonia.Controls.Border UpdateStatusBadge;
    internal global::Avalonia.Controls.TextBlock UpdateStatusText;
    internal global::Avalonia.Controls.Border DisplayProfileCard;
    internal global::Avalonia.Controls.Button DisplayProfileSelector;
    internal global::Avalonia.Controls.TextBlock StartupTwsStatus;
    internal global::Avalonia.Controls.ScrollViewer WorkspaceScrollViewer;
    internal global::Avalonia.Controls.Border WorkspaceSurfaceHost;
    internal global::DorneRa.Desktop.Controls.EventsCardControl EventsCardView;
    internal global::Avalonia.Controls.Border ChartPaneHost;
    internal global::Avalonia.Controls.ContentControl ChartWebViewHost;
    internal global::Avalonia.Controls.GridSplitter ToolPaneSplitter;
    internal global::Avalonia.Controls.Border ToolPaneHost;
    internal global::Avalonia.Controls.Border ToolPaneTabStrip;
    internal global::Avalonia.Controls.Menu DeskWindowsMenu;
    internal global::Avalonia.Controls.MenuItem OpenDeskWindowsMenuItem;
    internal global::Avalonia.Controls.MenuItem OpenMarketsButton;
    internal global::Avalonia.Controls.MenuItem OpenSessionDeskButton;
    internal global::Avalonia.Controls.MenuItem OpenStorageMenuItem;
    internal global::Avalonia.Controls.MenuItem OpenEventsButton;
    internal global::Avalonia.Controls.MenuItem ToggleEventsCardMenuItem;
    internal global::Avalonia.Controls.MenuItem OpenDebugButton;
    internal global::Avalonia.Controls.MenuItem OpenAudioButton;
    internal global::Avalonia.Controls.MenuItem CustomizeHeaderMenuItem;
    internal global::Avalonia.Controls.Button OpenParametersButton;
    internal global::Avalonia.Controls.Button DrawerCycleButton;
    internal global::Avalonia.Controls.Border ToolPaneContentHost;
    internal global::Avalonia.Controls.Border InstrumentSelectionPanel;
    internal global::Avalonia.Controls.Border InstrumentSelectionHeader;
    internal global::Avalonia.Controls.StackPanel InstrumentSessionHeading;
    internal global::Avalonia.Controls.Grid InstrumentQuickControls;
    internal global::Avalonia.Controls.Primitives.ToggleButton QuickDepthInput;
    internal global::Avalonia.Controls.Primitives.ToggleButton QuickTapeInput;
    internal global::Avalonia.Controls.Primitives.ToggleButton QuickTrendInput;
    internal global::Avalonia.Controls.Primitives.ToggleButton QuickChartInput;
    internal global::Avalonia.Controls.Grid InstrumentSettingsTabs;
    internal global::Avalonia.Controls.Button InstrumentGeneralTab;
    internal global::Avalonia.Controls.Button InstrumentChartTab;
    internal global::Avalonia.Controls.Button InstrumentAudioTab;
    internal global::Avalonia.Controls.ScrollViewer InstrumentGeneralScroll;
    internal global::Avalonia.Controls.StackPanel InstrumentAcquisitionHoursPanel;
    internal global::Avalonia.Controls.ComboBox InstrumentAcquisitionHoursInput;
    internal global::Avalonia.Controls.TextBlock LiquidHoursReadout;
    internal global::Avalonia.Controls.TextBlock TradingHoursReadout;
    internal global::Avalonia.Controls.ComboBox InstrumentPriceDisplayInput;
    internal global::Avalonia.Controls.ComboBox InstrumentPriceDecimalsInput;
    internal global::Avalonia.Controls.TextBlock InstrumentPricePreview;
    internal global::Avalonia.Controls.ScrollViewer InstrumentChartScroll;
    internal global::Avalonia.Controls.ToggleSwitch InstrumentTrendChannelInput;
    internal global::Avalonia.Controls.ToggleSwitch InstrumentPriceChannelInput;
    internal global::Avalonia.Controls.ComboBox InstrumentChartModeInput;
    internal global::Avalonia.Controls.ComboBox InstrumentChartBarIntervalInput;
    internal global::Avalonia.Controls.ToggleSwitch ChartHighInput;
    internal global::Avalonia.Controls.ToggleSwitch ChartLowInput;
    internal global::Avalonia.Controls.ToggleSwitch ChartPreviousCloseInput;
    internal global::Avalonia.Controls.ToggleSwitch ChartCurrentPriceInput;
    internal global::Avalonia.Controls.ScrollViewer InstrumentAudioScroll;
    internal global::DorneRa.Desktop.Controls.WorkspaceSettingsView DeskSettings;
    internal global::Avalonia.Controls.Button FloatingDrawerHandle;
    internal global::DorneRa.Desktop.Controls.LifecycleProgressOverlay LifecycleOverlay;

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        var nameScope = this.FindNameScope();
        RootWindow = nameScope?.Find<global::Avalonia.Controls.Window>("RootWindow");
        RootLayoutGrid = nameScope?.Find<global::Avalonia.Controls.Grid>("RootLayoutGrid");
        WorkspaceHeaderBand = nameScope?.Find<global::Avalonia.Controls.Border>("WorkspaceHeaderBand");
        HeaderBlocks = nameScope?.Find<global::DorneRa.Desktop.Controls.WorkspaceHeaderControl>("HeaderBlocks");
        UpdateStatusCard = nameScope?.Find<global::Avalonia.Controls.Border>("UpdateStatusCard");
        UpdateActionButton = nameScope?.Find<global::Avalonia.Controls.Button>("UpdateActionButton");
        UpdateVersionText = nameScope?.Find<global::Avalonia.Controls.TextBlock>("UpdateVersionText");
        UpdateStatusBadge = nameScope?.Find<global::Avalonia.Controls.Border>("UpdateStatusBadge");
        UpdateStatusText = nameScope?.Find<global::Avalonia.Controls.TextBlock>("UpdateStatusText");
        DisplayProfileCard = nameScope?.Find<global::Avalonia.Controls.Border>("DisplayProfileCard");
        DisplayProfileSelector = nameScope?.Find<global::Avalonia.Controls.Button>("DisplayProfileSelector");
        StartupTwsStatus = nameScope?.Find<global::Avalonia.Controls.TextBlock>("StartupTwsStatus");
        WorkspaceScrollViewer = nameScope?.Find<global::Avalonia.Controls.ScrollViewer>("WorkspaceScrollViewer");
        WorkspaceSurfaceHost = nameScope?.Find<global::Avalonia.Controls.Border>("WorkspaceSurfaceHost");
        EventsCardView = nameScope?.Find<global::DorneRa.Desktop.Controls.EventsCardControl>("EventsCardView");
        ChartPaneHost = nameScope?.Find<global::Avalonia.Controls.Border>("ChartPaneHost");
        ChartWebViewHost = nameScope?.Find<global::Avalonia.Controls.ContentControl>("ChartWebViewHost");
        ToolPaneSplitter = nameScope?.Find<global::Avalonia.Controls.GridSplitter>("ToolPaneSplitter");
        ToolPaneHost = nameScope?.Find<global::Avalonia.Controls.Border>("ToolPaneHost");
        ToolPaneTabStrip = nameScope?.Find<global::Avalonia.Controls.Border>("ToolPaneTabStrip");
        DeskWindowsMenu = nameScope?.Find<global::Avalonia.Controls.Menu>("DeskWindowsMenu");
        OpenDeskWindowsMenuItem = nameScope?.Find<global::Avalonia.Controls.MenuItem>("OpenDeskWindowsMenuItem");
        OpenMarketsButton = nameScope?.Find<global::Avalonia.Controls.MenuItem>("OpenMarketsButton");
        OpenSessionDeskButton = nameScope?.Find<global::Avalonia.Controls.MenuItem>("OpenSessionDeskButton");
        OpenStorageMenuItem = nameScope?.Find<global::Avalonia.Controls.MenuItem>("OpenStorageMenuItem");
        OpenEventsButton = nameScope?.Find<global::Avalonia.Controls.MenuItem>("OpenEventsButton");
        ToggleEventsCardMenuItem = nameScope?.Find<global::Avalonia.Controls.MenuItem>("ToggleEventsCardMenuItem");
        OpenDebugButton = nameScope?.Find<global::Avalonia.Controls.MenuItem>("OpenDebugButton");
        OpenAudioButton = nameScope?.Find<global::Avalonia.Controls.MenuItem>("OpenAudioButton");
        CustomizeHeaderMenuItem = nameScope?.Find<global::Avalonia.Controls.MenuItem>("CustomizeHeaderMenuItem");
        OpenParametersButton = nameScope?.Find<global::Avalonia.Controls.Button>("OpenParametersButton");
        DrawerCycleButton = nameScope?.Find<global::Avalonia.Controls.Button>("DrawerCycleButton");
        ToolPaneContentHost = nameScope?.Find<global::Avalonia.Controls.Border>("ToolPaneContentHost");
        InstrumentSelectionPanel = nameScope?.Find<global::Avalonia.Controls.Border>("InstrumentSelectionPanel");
        InstrumentSelectionHeader = nameScope?.Find<global::Avalonia.Controls.Border>("InstrumentSelectionHeader");
        InstrumentSessionHeading = nameScope?.Find<global::Avalonia.Controls.StackPanel>("InstrumentSessionHeading");
        InstrumentQuickControls = nameScope?.Find<global::Avalonia.Controls.Grid>("InstrumentQuickControls");
        QuickDepthInput = nameScope?.Find<global::Avalonia.Controls.Primitives.ToggleButton>("QuickDepthInput");
        QuickTapeInput = nameScope?.Find<global::Avalonia.Controls.Primitives.ToggleButton>("QuickTapeInput");
        QuickTrendInput = nameScope?.Find<global::Avalonia.Controls.Primitives.ToggleButton>("QuickTrendInput");
        QuickChartInput = nameScope?.Find<global::Avalonia.Controls.Primitives.ToggleButton>("QuickChartInput");
        InstrumentSettingsTabs = nameScope?.Find<global::Avalonia.Controls.Grid>("InstrumentSettingsTabs");
        InstrumentGeneralTab = nameScope?.Find<global::Avalonia.Controls.Button>("InstrumentGeneralTab");
        InstrumentChartTab = nameScope?.Find<global::Avalonia.Controls.Button>("InstrumentChartTab");
        InstrumentAudioTab = nameScope?.Find<global::Avalonia.Controls.Button>("InstrumentAudioTab");
        InstrumentGeneralScroll = nameScope?.Find<global::Avalonia.Controls.ScrollViewer>("InstrumentGeneralScroll");
        InstrumentAcquisitionHoursPanel = nameScope?.Find<global::Avalonia.Controls.StackPanel>("InstrumentAcquisitionHoursPanel");
        InstrumentAcquisitionHoursInput = nameScope?.Find<global::Avalonia.Controls.ComboBox>("InstrumentAcquisitionHoursInput");
        LiquidHoursReadout = nameScope?.Find<global::Avalonia.Controls.TextBlock>("LiquidHoursReadout");
        TradingHoursReadout = nameScope?.Find<global::Avalonia.Controls.TextBlock>("TradingHoursReadout");
        InstrumentPriceDisplayInput = nameScope?.Find<global::Avalonia.Controls.ComboBox>("InstrumentPriceDisplayInput");
        InstrumentPriceDecimalsInput = nameScope?.Find<global::Avalonia.Controls.ComboBox>("InstrumentPriceDecimalsInput");
        InstrumentPricePreview = nameScope?.Find<global::Avalonia.Controls.TextBlock>("InstrumentPricePreview");
        InstrumentChartScroll = nameScope?.Find<global::Avalonia.Controls.ScrollViewer>("InstrumentChartScroll");
        InstrumentTrendChannelInput = nameScope?.Find<global::Avalonia.Controls.ToggleSwitch>("InstrumentTrendChannelInput");
        InstrumentPriceChannelInput = nameScope?.Find<global::Avalonia.Controls.ToggleSwitch>("InstrumentPriceChannelInput");
        InstrumentChartModeInput = nameScope?.Find<global::Avalonia.Controls.ComboBox>("InstrumentChartModeInput");
        InstrumentChartBarIntervalInput = nameScope?.Find<global::Avalonia.Controls.ComboBox>("InstrumentChartBarIntervalInput");
        ChartHighInput = nameScope?.Find<global::Avalonia.Controls.ToggleSwitch>("ChartHighInput");
        ChartLowInput = nameScope?.Find<global::Avalonia.Controls.ToggleSwitch>("ChartLowInput");
        ChartPreviousCloseInput = nameScope?.Find<global::Avalonia.Controls.ToggleSwitch>("ChartPreviousCloseInput");
        ChartCurrentPriceInput = nameScope?.Find<global::Avalonia.Controls.ToggleSwitch>("ChartCurrentPriceInput");
        InstrumentAudioScroll = nameScope?.Find<global::Avalonia.Controls.ScrollViewer>("InstrumentAudioScroll");
        DeskSettings = nameScope?.Find<global::DorneRa.Desktop.Controls.WorkspaceSettingsView>("DeskSettings");
        FloatingDrawerHandle = nameScope?.Find<global::Avalonia.Controls.Button>("FloatingDrawerHandle");
        LifecycleOverlay = nameScope?.Find<global::DorneRa.Desktop.Controls.LifecycleProgressOverlay>("LifecycleOverlay");
    }

    private void OnUpdateDownloadProgressChanged(int percent) =>
        PresentDownloadProgress(percent);

    private async Task OnCoreShutdownRequestedAsync()
    {
        var stopped = await PrepareShutdownAsync();
        if (!stopped)
            throw new InvalidOperationException((DataContext as MainWindowViewModel)?.StatusMessage ??
                Loc.Text("Core_ActiveWorkHasNotStopped_f6962c"));

        await ShowShutdownStepAsync(4, null);
    }

    private FloatingTradeWindowPosition UpdateManualTradeWindowPosition(
        FloatingTradeWindowPosition position)
    {
        Window? manualWindow = _manualTradeWindows.GetValueOrDefault(position.InstrumentKey);
        var target = manualWindow ?? this;
        var placement = new WorkspaceWindowPlacementWorkflow().Apply(
            new WindowLayoutDocument
            {
                X = position.X,
                Y = position.Y,
                Width = 393,
                Height = 471
            },
            target.Screens.All.Select(screen => new WorkspaceScreenArea(
                    screen.WorkingArea.X,
                    screen.WorkingArea.Y,
                    screen.WorkingArea.Width,
                    screen.WorkingArea.Height,
                    screen.Scaling,
                    screen.IsPrimary))
                .ToArray(),
            393,
            471);
        return position with
        {
            X = placement.Position?.X ?? position.X,
            Y = placement.Position?.Y ?? position.Y
        };
    }

    private FloatingWindowPosition UpdateDeskWindowPosition(FloatingWindowPosition position)
    {
        Window? target = position.Window switch
        {
            "Clock" => _clockWindow,
            "Dashboard" => _dashboardWindow,
            "WeekView" => _weekViewWindow,
            _ => null
        };
        var fallback = position.Window switch
        {
            "Clock" => new Avalonia.Size(708, 104),
            "Dashboard" => new Avalonia.Size(720, 154),
            _ => new Avalonia.Size(723, 261)
        };
        var placement = new WorkspaceWindowPlacementWorkflow().Apply(
            new WindowLayoutDocument
            {
                X = position.X,
                Y = position.Y,
                Width = target?.Width ?? fallback.Width,
                Height = target?.Height ?? fallback.Height
            },
            (target ?? this).Screens.All.Select(screen => new WorkspaceScreenArea(
                    screen.WorkingArea.X,
                    screen.WorkingArea.Y,
                    screen.WorkingArea.Width,
                    screen.WorkingArea.Height,
                    screen.Scaling,
                    screen.IsPrimary))
                .ToArray(),
            fallback.Width,
            fallback.Height);
        return position with { X = placement.Position?.X ?? position.X, Y = placement.Position?.Y ?? position.Y };
    }

    private bool OpenDeskWindow(string key)
    {
        var args = new RoutedEventArgs();
        switch (key)
        {
            case "OtherOperations":
                OnOpenOtherOperations(this, args);
                return _otherOperationsWindow is not null;
            case "Storage":
                OnOpenStorage(this, args);
                return _storageWindow is not null;
            case "Events":
                OnOpenEvents(this, args);
                return _eventsWindow is not null;
            case "Debug":
                OnOpenDebug(this, args);
                return _debugWindow is not null;
            case "Parameters":
                OnOpenParameters(this, args);
                return _parametersWindow is not null;
            case "Audio":
                OnOpenAudio(this, args);
                return _audioWindow is not null;
            case "Session":
                OnOpenSessionDesk(this, args);
                return _sessionDeskWindow is not null;
            case "Markets":
                OnOpenMarkets(this, args);
                return _marketsWindow is not null;
            case "HeatMap":
                OnOpenHeatMap(this, args);
                return _heatMapWindow is not null;
            case "Accounts":
                OnOpenPortfolio(this, args);
                return _portfolioWindow is not null;
            case "Trading":
                OnOpenTrading(this, args);
                return _tradingWindow is not null;
            case "OrderDesk":
                OnOpenOrderDesk(this, args);
                return _orderDeskWindow is not null;
            case "Replay":
                OnOpenReplay(this, args);
                return _replayWindow is not null;
            case "StrategyObservation":
                OnOpenTrading(this, args);
                if (_createStrategyObservation is null || _tradingWindow is null)
                    return false;
                _tradingWindow.ShowObservationWindow();
                return _deskWindows.ContainsKey(key);
            default:
                return false;
        }
    }

    private static MenuItem ProfileMenuItem(string id, string name, string icon, bool selected,
        ICommand activateCommand, string detail = "")
    {
        var header = new Grid { ColumnDefinitions = new("*,Auto"), MinWidth = 185, ColumnSpacing = 12 };
        var text = new StackPanel { Spacing = 2 };
        text.Children.Add(new TextBlock { Text = name, TextTrimming = TextTrimming.CharacterEllipsis });
        if (detail.Length > 0) text.Children.Add(new TextBlock { Text = detail, FontSize = 11, Opacity = .8 });
        header.Children.Add(text);
        if (selected)
        {
            var mark = new TextBlock { Text = "✓", VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(mark, 1);
            header.Children.Add(mark);
        }

        var item = new MenuItem
        {
            Header = header,
            Icon = new DisplayProfileIcon { Icon = icon, Width = 18, Height = 16 },
            Command = activateCommand,
            CommandParameter = id
        };
        AutomationProperties.SetName(item, name);
        return item;
    }
}
