/*
 * Builds the records window's interface in code: a header of actions, three side-by-side panels
 * for recordings, recorded instruments and quote/chart, and a status bar. Each button and list is
 * wired to a handler on the window. Most action and playback buttons start disabled.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using TALRIVO.Desktop.Controls;

namespace TALRIVO.Desktop;

public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// Named controls go into a local NameScope, which is attached to the window and completed only
    /// after every control is built.
    /// </summary>
    private static void InitializeComponent(IServiceProvider? provider, ReplayRecordsWindow target)
    {
        var names = new NameScope();

        T Named<T>(T control, string name) where T : Control
        {
            control.Name = name;
            names.Register(name, control);
            return control;
        }

        static ImmutableSolidColorBrush Solid(uint argb) => new(argb);

        static Border MakePanelBorder(int column)
        {
            var border = new Border
            {
                Background = Solid(0xFFFFFFFF),
                BorderBrush = Solid(0xFFA9A9A9),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8)
            };
            Grid.SetColumn(border, column);
            return border;
        }

        target.Title = "DorneRa · Records";
        target.Width = 1180;
        target.Height = 760;
        target.MinWidth = 980;
        target.MinHeight = 620;
        target.Background = Solid(0xFFF2F2F2);
        target.Foreground = Solid(0xFF202020);
        target.RequestedThemeVariant = ThemeVariant.Light;

        target.Styles.Add(new Style(x => Selectors.Or(x.OfType<TextBox>(), x.OfType<ComboBox>(), x.OfType<NumericUpDown>()))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Solid(0xFFFFFFFF)),
                new Setter(TemplatedControl.ForegroundProperty, Solid(0xFF202020)),
                new Setter(TemplatedControl.BorderBrushProperty, Solid(0xFFA9A9A9))
            }
        });
        target.Styles.Add(new Style(x => x.OfType<Button>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Solid(0xFFE8E8E8)),
                new Setter(TemplatedControl.ForegroundProperty, Solid(0xFF202020)),
                new Setter(TemplatedControl.BorderBrushProperty, Solid(0xFFA9A9A9))
            }
        });
        target.Styles.Add(new Style(x => x.OfType<ListBox>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Solid(0xFFFFFFFF)),
                new Setter(TemplatedControl.ForegroundProperty, Solid(0xFF202020)),
                new Setter(TemplatedControl.BorderBrushProperty, Solid(0xFFA9A9A9))
            }
        });
        target.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Solid(0xFFDDEAFF)),
                new Setter(TemplatedControl.ForegroundProperty, Solid(0xFF202020))
            }
        });

        var rootGrid = new Grid
        {
            Margin = new Thickness(12),
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 10
        };
        target.Content = rootGrid;

        // Header
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12
        };
        rootGrid.Children.Add(headerGrid);

        var titlePanel = new StackPanel { Spacing = 3 };
        headerGrid.Children.Add(titlePanel);
        titlePanel.Children.Add(new TextBlock
        {
            Text = "Records",
            FontSize = 22,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF202020)
        });
        titlePanel.Children.Add(new TextBlock
        {
            Text = "Choose a recording · load · inspect quotes",
            Foreground = Solid(0xFF505050)
        });

        var actionPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actionPanel, 1);
        headerGrid.Children.Add(actionPanel);

        var backtestButton = Named(new Button { Content = "Backtest FTF / AutoTrade…", IsEnabled = false }, "BacktestButton");
        backtestButton.Click += target.OpenBacktest;
        ToolTip.SetTip(backtestButton, "Open the currently loaded recording with the same inspected boundaries. Backtest uses its own replay and does not move Records.");
        actionPanel.Children.Add(backtestButton);

        var heatMapButton = Named(new Button { Content = "Heatmap", IsEnabled = false }, "HeatMapButton");
        heatMapButton.Click += target.OpenHeatMap;
        actionPanel.Children.Add(heatMapButton);

        var refreshRecordingsButton = Named(new Button { Content = "Refresh recordings" }, "RefreshRecordingsButton");
        refreshRecordingsButton.Click += target.RefreshRecordings;
        actionPanel.Children.Add(refreshRecordingsButton);

        var openRecordingButton = Named(new Button { Content = "Open v4 recording…" }, "OpenRecordingButton");
        openRecordingButton.Click += target.OpenRecording;
        actionPanel.Children.Add(openRecordingButton);

        // Main area
        var mainGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("240,*,325"),
            ColumnSpacing = 10
        };
        Grid.SetRow(mainGrid, 1);
        rootGrid.Children.Add(mainGrid);

        // Recordings panel
        var recordingsBorder = MakePanelBorder(0);
        mainGrid.Children.Add(recordingsBorder);

        var recordingsGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto,Auto"),
            RowSpacing = 8
        };
        recordingsBorder.Child = recordingsGrid;

        recordingsGrid.Children.Add(new TextBlock
        {
            Text = "Recordings",
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF202020)
        });

        var recordingDirectoryLabel = Named(new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontSize = 11,
            Foreground = Solid(0xFF606060)
        }, "RecordingDirectoryLabel");
        Grid.SetRow(recordingDirectoryLabel, 1);
        ToolTip.SetTip(recordingDirectoryLabel, "Recordings folder");
        recordingsGrid.Children.Add(recordingDirectoryLabel);

        var playbackHint = new TextBlock
        {
            Text = "Playback reads the full selected recording.",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = Solid(0xFF606060)
        };
        Grid.SetRow(playbackHint, 2);
        recordingsGrid.Children.Add(playbackHint);

        var recordingInput = Named(new ListBox
        {
            ItemTemplate = new DataTemplate { Content = (Func<IServiceProvider?, object?>)BuildRecordingItemTemplate }
        }, "RecordingInput");
        Grid.SetRow(recordingInput, 3);
        recordingInput.SelectionChanged += target.RecordingChanged;
        recordingsGrid.Children.Add(recordingInput);

        var loadRecordingButton = Named(new Button { Content = "Load selected recording", IsEnabled = false }, "LoadRecordingButton");
        Grid.SetRow(loadRecordingButton, 4);
        loadRecordingButton.Click += target.LoadRecording;
        recordingsGrid.Children.Add(loadRecordingButton);

        var repairExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Header = new TextBlock
            {
                Text = "Complete or repair data",
                TextWrapping = TextWrapping.Wrap
            }
        };
        Grid.SetRow(repairExpander, 5);
        recordingsGrid.Children.Add(repairExpander);

        var repairScroll = new ScrollViewer { MaxHeight = 270 };
        repairExpander.Content = repairScroll;

        var repairPanel = new StackPanel
        {
            Spacing = 6,
            Margin = new Thickness(0, 6, 4, 4)
        };
        repairScroll.Content = repairPanel;

        repairPanel.Children.Add(new TextBlock
        {
            Text = "These actions change the selected file. IB recovery runs only when requested.",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = Solid(0xFF606060)
        });
        repairPanel.Children.Add(new TextBlock
        {
            Text = "Recovery day",
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF505050)
        });

        var sessionDateInput = Named(new ComboBox(), "SessionDateInput");
        sessionDateInput.SelectionChanged += target.SessionDateChanged;
        ToolTip.SetTip(sessionDateInput, "Market day for recovery and repair; playback reads the full recording");
        repairPanel.Children.Add(sessionDateInput);

        var openSessionPlanButton = Named(new Button { Content = "Open reviewed session plan…" }, "OpenSessionPlanButton");
        openSessionPlanButton.Click += target.OpenSessionPlan;
        repairPanel.Children.Add(openSessionPlanButton);

        var clearSessionPlanButton = Named(new Button { Content = "Clear session plan" }, "ClearSessionPlanButton");
        clearSessionPlanButton.Click += target.ClearSessionPlan;
        repairPanel.Children.Add(clearSessionPlanButton);

        repairPanel.Children.Add(Named(new TextBlock
        {
            Text = "No reviewed session plan loaded. FCE/YM recovery is disabled until one is selected.",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 10,
            Foreground = Solid(0xFF8A4B08)
        }, "SessionPlanLabel"));

        repairPanel.Children.Add(Named(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 10,
            Foreground = Solid(0xFF606060)
        }, "RecoveryStatusLabel"));

        var compactRecordingButton = Named(new Button { Content = "Compact duplicate bars", IsEnabled = false }, "CompactRecordingButton");
        compactRecordingButton.Click += target.CompactRecording;
        repairPanel.Children.Add(compactRecordingButton);

        var recoverMissingButton = Named(new Button { Content = "Recover missing instruments", IsEnabled = false }, "RecoverMissingButton");
        recoverMissingButton.Click += target.RecoverMissing;
        repairPanel.Children.Add(recoverMissingButton);

        var repairSelectedButton = Named(new Button { Content = "Repair selected instrument", IsEnabled = false }, "RepairSelectedButton");
        repairSelectedButton.Click += target.RepairSelected;
        repairPanel.Children.Add(repairSelectedButton);

        repairPanel.Children.Add(new TextBlock
        {
            Text = "Add an instrument",
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF505050)
        });

        repairPanel.Children.Add(Named(new TextBox { PlaceholderText = "Symbol, name or ISIN" }, "ManualSearchInput"));

        var searchInstrumentsButton = Named(new Button { Content = "Search", IsEnabled = false }, "SearchInstrumentsButton");
        searchInstrumentsButton.Click += target.SearchInstruments;
        repairPanel.Children.Add(searchInstrumentsButton);

        var manualSearchResultsInput = Named(new ListBox
        {
            Height = 105,
            ItemTemplate = new DataTemplate { Content = (Func<IServiceProvider?, object?>)BuildSearchResultItemTemplate }
        }, "ManualSearchResultsInput");
        manualSearchResultsInput.SelectionChanged += target.ManualSearchSelectionChanged;
        repairPanel.Children.Add(manualSearchResultsInput);

        var addSelectedInstrumentButton = Named(new Button { Content = "Add to this day", IsEnabled = false }, "AddSelectedInstrumentButton");
        addSelectedInstrumentButton.Click += target.AddSelectedInstrument;
        repairPanel.Children.Add(addSelectedInstrumentButton);

        repairPanel.Children.Add(Named(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 10,
            Foreground = Solid(0xFF606060)
        }, "ManualSearchStatusLabel"));

        // Recorded instruments panel
        var instrumentsBorder = MakePanelBorder(1);
        mainGrid.Children.Add(instrumentsBorder);

        var instrumentsGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto,Auto"),
            RowSpacing = 8
        };
        instrumentsBorder.Child = instrumentsGrid;

        instrumentsGrid.Children.Add(new TextBlock
        {
            Text = "Recorded instruments",
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF202020)
        });

        var fileInfoPanel = new StackPanel { Spacing = 2 };
        Grid.SetRow(fileInfoPanel, 1);
        instrumentsGrid.Children.Add(fileInfoPanel);

        fileInfoPanel.Children.Add(Named(new TextBlock
        {
            Text = "No recording loaded.",
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = Solid(0xFF505050)
        }, "FileLabel"));
        fileInfoPanel.Children.Add(Named(new TextBlock
        {
            Text = "",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = Solid(0xFF606060)
        }, "ConfiguredStatusLabel"));
        fileInfoPanel.Children.Add(Named(new TextBlock
        {
            Text = "",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = Solid(0xFF606060)
        }, "ArchiveQualityLabel"));
        fileInfoPanel.Children.Add(Named(new TextBlock
        {
            Text = "",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF505050)
        }, "CoverageSummaryLabel"));

        var columnHeaderGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,45,55,55,70"),
            ColumnSpacing = 6,
            Margin = new Thickness(8, 0, 8, 0)
        };
        Grid.SetRow(columnHeaderGrid, 2);
        instrumentsGrid.Children.Add(columnHeaderGrid);

        columnHeaderGrid.Children.Add(new TextBlock { Text = "Instrument", FontSize = 11 });

        var tradesHeader = new TextBlock { Text = "Trades", TextAlignment = TextAlignment.Right, FontSize = 11 };
        Grid.SetColumn(tradesHeader, 1);
        ToolTip.SetTip(tradesHeader, "Trade prints in the full recording");
        columnHeaderGrid.Children.Add(tradesHeader);

        var lowHeader = new TextBlock { Text = "Low", TextAlignment = TextAlignment.Right, FontSize = 11 };
        Grid.SetColumn(lowHeader, 2);
        ToolTip.SetTip(lowHeader, "Session low at the replay position");
        columnHeaderGrid.Children.Add(lowHeader);

        var highHeader = new TextBlock { Text = "High", TextAlignment = TextAlignment.Right, FontSize = 11 };
        Grid.SetColumn(highHeader, 3);
        ToolTip.SetTip(highHeader, "Session high at the replay position");
        columnHeaderGrid.Children.Add(highHeader);

        var qualityHeader = new TextBlock { Text = "Quality", TextAlignment = TextAlignment.Right, FontSize = 11 };
        Grid.SetColumn(qualityHeader, 4);
        columnHeaderGrid.Children.Add(qualityHeader);

        var instrumentInput = Named(new ListBox
        {
            ItemTemplate = new DataTemplate { Content = (Func<IServiceProvider?, object?>)BuildInstrumentItemTemplate }
        }, "InstrumentInput");
        Grid.SetRow(instrumentInput, 3);
        instrumentInput.SelectionChanged += target.InstrumentChanged;
        instrumentsGrid.Children.Add(instrumentInput);

        var playbackPanel = new WrapPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(playbackPanel, 4);
        instrumentsGrid.Children.Add(playbackPanel);

        var playButton = Named(new Button { Content = "Play", IsEnabled = false, Margin = new Thickness(0, 0, 4, 4) }, "PlayButton");
        playButton.Click += target.Play;
        playbackPanel.Children.Add(playButton);

        var pauseButton = Named(new Button { Content = "Pause", IsEnabled = false, Margin = new Thickness(0, 0, 4, 4) }, "PauseButton");
        pauseButton.Click += target.Pause;
        playbackPanel.Children.Add(pauseButton);

        var stepButton = Named(new Button { Content = "Step", IsEnabled = false, Margin = new Thickness(0, 0, 4, 4) }, "StepButton");
        stepButton.Click += target.Step;
        playbackPanel.Children.Add(stepButton);

        var stopButton = Named(new Button { Content = "Stop / reset", IsEnabled = false, Margin = new Thickness(0, 0, 4, 4) }, "StopButton");
        stopButton.Click += target.Stop;
        playbackPanel.Children.Add(stopButton);

        var speedPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(8, 0, 0, 4)
        };
        playbackPanel.Children.Add(speedPanel);

        speedPanel.Children.Add(new TextBlock { Text = "Speed", VerticalAlignment = VerticalAlignment.Center });

        var speedInput = Named(new NumericUpDown
        {
            Minimum = 0.1m,
            Maximum = 1000m,
            Increment = 1m,
            Value = 1m,
            Width = 135
        }, "SpeedInput");
        speedInput.ValueChanged += target.SpeedChanged;
        speedPanel.Children.Add(speedInput);

        var seekPanel = new StackPanel { Spacing = 3 };
        Grid.SetRow(seekPanel, 5);
        instrumentsGrid.Children.Add(seekPanel);

        var seekGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };
        seekPanel.Children.Add(seekGrid);

        seekGrid.Children.Add(Named(new Slider { Minimum = 0, Maximum = 100, IsEnabled = false }, "SeekSlider"));

        var seekButton = Named(new Button { Content = "Go to position", IsEnabled = false }, "SeekButton");
        Grid.SetColumn(seekButton, 1);
        seekButton.Click += target.Seek;
        seekGrid.Children.Add(seekButton);

        var seekTargetGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };
        seekPanel.Children.Add(seekTargetGrid);

        seekTargetGrid.Children.Add(Named(new TextBlock
        {
            FontSize = 11,
            Foreground = Solid(0xFF505050),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        }, "SeekTargetLabel"));

        var followPlaybackButton = Named(new Button { Content = "Follow playback", IsVisible = false }, "FollowPlaybackButton");
        Grid.SetColumn(followPlaybackButton, 1);
        followPlaybackButton.Click += target.FollowPlayback;
        seekTargetGrid.Children.Add(followPlaybackButton);

        // Quote and chart panel
        var quoteBorder = MakePanelBorder(2);
        mainGrid.Children.Add(quoteBorder);

        var quoteGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,2*,Auto,*,Auto"),
            RowSpacing = 8
        };
        quoteBorder.Child = quoteGrid;

        quoteGrid.Children.Add(new TextBlock
        {
            Text = "Quote and chart",
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF202020)
        });

        var selectedInstrumentLabel = Named(new TextBlock
        {
            Text = "No instrument selected",
            FontWeight = FontWeight.SemiBold
        }, "SelectedInstrumentLabel");
        Grid.SetRow(selectedInstrumentLabel, 1);
        quoteGrid.Children.Add(selectedInstrumentLabel);

        var quoteSummaryLabel = Named(new TextBlock
        {
            Text = "Load a recording to inspect its values.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = Solid(0xFF505050)
        }, "QuoteSummaryLabel");
        Grid.SetRow(quoteSummaryLabel, 2);
        quoteGrid.Children.Add(quoteSummaryLabel);

        var priceChart = Named(new MiniPriceChartControl
        {
            MinHeight = 150,
            ShowVolume = true,
            UseUtcTimeLabels = true,
            PositiveBrush = "#1F9D55",
            NegativeBrush = "#D64545",
            GridBrush = "#D7DCE2",
            LabelBrush = "#505050"
        }, "PriceChart");
        Grid.SetRow(priceChart, 3);
        quoteGrid.Children.Add(priceChart);

        var tapeHeaderGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 8,
            Margin = new Thickness(8, 0, 8, 0)
        };
        Grid.SetRow(tapeHeaderGrid, 4);
        quoteGrid.Children.Add(tapeHeaderGrid);

        tapeHeaderGrid.Children.Add(new TextBlock
        {
            Text = "Tape · latest trades",
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF505050)
        });

        var priceHeader = new TextBlock { Text = "Price", FontSize = 11, Foreground = Solid(0xFF606060) };
        Grid.SetColumn(priceHeader, 1);
        tapeHeaderGrid.Children.Add(priceHeader);

        var sizeHeader = new TextBlock { Text = "Size", FontSize = 11, Foreground = Solid(0xFF606060) };
        Grid.SetColumn(sizeHeader, 2);
        tapeHeaderGrid.Children.Add(sizeHeader);

        var tapeInput = Named(new ListBox
        {
            MinHeight = 90,
            ItemTemplate = new DataTemplate { Content = (Func<IServiceProvider?, object?>)BuildTapeItemTemplate }
        }, "TapeInput");
        Grid.SetRow(tapeInput, 5);
        quoteGrid.Children.Add(tapeInput);

        var detailStatusLabel = Named(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = Solid(0xFF606060)
        }, "DetailStatusLabel");
        Grid.SetRow(detailStatusLabel, 6);
        quoteGrid.Children.Add(detailStatusLabel);

        // Status bar
        var statusGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 12,
            RowSpacing = 4
        };
        Grid.SetRow(statusGrid, 2);
        rootGrid.Children.Add(statusGrid);

        statusGrid.Children.Add(Named(new TextBlock
        {
            Text = "No recording loaded.",
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Foreground = Solid(0xFF303030)
        }, "StatusLabel"));

        var positionLabel = Named(new TextBlock
        {
            Text = "",
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Solid(0xFF505050)
        }, "PositionLabel");
        Grid.SetColumn(positionLabel, 1);
        statusGrid.Children.Add(positionLabel);

        var cancelOperationButton = Named(new Button { Content = "Cancel operation", IsVisible = false }, "CancelOperationButton");
        Grid.SetColumn(cancelOperationButton, 2);
        cancelOperationButton.Click += target.Cancel;
        statusGrid.Children.Add(cancelOperationButton);

        var operationMessageLabel = Named(new TextBlock
        {
            IsVisible = false,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Foreground = Solid(0xFF303030)
        }, "OperationMessageLabel");
        Grid.SetRow(operationMessageLabel, 1);
        Grid.SetColumnSpan(operationMessageLabel, 2);
        statusGrid.Children.Add(operationMessageLabel);

        var dismissMessageButton = Named(new Button { Content = "Dismiss", IsVisible = false }, "DismissMessageButton");
        Grid.SetRow(dismissMessageButton, 1);
        Grid.SetColumn(dismissMessageButton, 2);
        dismissMessageButton.Click += target.DismissMessage;
        statusGrid.Children.Add(dismissMessageButton);

        NameScope.SetNameScope(target, names);
        names.Complete();
    }
}
