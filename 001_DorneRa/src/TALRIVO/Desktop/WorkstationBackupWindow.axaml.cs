/*
 * Builds the backup window in code: header actions, three summary cards, five tabs and a status
 * bar. Controls needed later are named and registered in one NameScope, which is attached to the
 * window and completed only after the whole tree is built.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class WorkstationBackupWindow : Window
{
    private void InitializeComponent()
    {
        var scope = new NameScope();

        Title = "DorneRa · Backup & recovery";
        Width = 1120;
        Height = 850;
        MinWidth = 900;
        MinHeight = 680;
        RequestedThemeVariant = ThemeVariant.Dark;
        Bind( ForegroundProperty, this.GetResourceObservable( "ThemeTextPrimaryBrush" ) );
        Bind( BackgroundProperty, this.GetResourceObservable( "ThemeCanvasBrush" ) );

        // Header with the main actions
        var createButton = Named( scope, "CreateButton", new Button { Content = "Save workstation…", Margin = new Thickness( 0, 0, 10, 0 ) } );
        createButton.Click += CreateBundle;
        var openButton = Named( scope, "OpenButton", new Button { Content = "Open backup…", Margin = new Thickness( 0, 0, 10, 0 ) } );
        openButton.Click += OpenBundle;
        var cancelButton = Named( scope, "CancelButton", new Button { Content = "Cancel operation", IsEnabled = false } );
        cancelButton.Click += Cancel;

        var header = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new TextBlock { Text = "Backup & recovery", FontSize = 24, FontWeight = FontWeight.SemiBold },
                new TextBlock
                {
                    Text = "Save an independent copy of this workstation, check an existing backup, or recover its settings.",
                    TextWrapping = TextWrapping.Wrap
                },
                new WrapPanel { Children = { createButton, openButton, cancelButton } }
            }
        };

        // Summary cards
        var backupSummaryLabel = Named( scope, "BackupSummaryLabel", new TextBlock { Text = "No backup selected", TextWrapping = TextWrapping.Wrap } );
        var capturedLabel = Named( scope, "CapturedLabel", new TextBlock
        {
            Text = "Save a copy or open an existing one.",
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.75,
            FontSize = 12
        } );
        var historySummaryLabel = Named( scope, "HistorySummaryLabel", new TextBlock { Text = "No verified history", TextWrapping = TextWrapping.Wrap } );
        var settingsSummaryLabel = Named( scope, "SettingsSummaryLabel", new TextBlock { Text = "No verified settings", TextWrapping = TextWrapping.Wrap } );

        var backupCard = CreateSurface( 12, new StackPanel
        {
            Spacing = 5,
            Children =
            {
                new TextBlock { Text = "Backup", FontWeight = FontWeight.SemiBold },
                backupSummaryLabel,
                capturedLabel
            }
        } );
        var historyCard = CreateSurface( 12, new StackPanel
        {
            Spacing = 5,
            Children =
            {
                new TextBlock { Text = "Recorded history", FontWeight = FontWeight.SemiBold },
                historySummaryLabel
            }
        } );
        Grid.SetColumn( historyCard, 1 );
        var settingsCard = CreateSurface( 12, new StackPanel
        {
            Spacing = 5,
            Children =
            {
                new TextBlock { Text = "Settings", FontWeight = FontWeight.SemiBold },
                settingsSummaryLabel
            }
        } );
        Grid.SetColumn( settingsCard, 2 );

        var summaries = new Grid
        {
            [Grid.RowProperty] = 1,
            ColumnDefinitions = new ColumnDefinitions( "*,*,*" ),
            ColumnSpacing = 10,
            Children = { backupCard, historyCard, settingsCard }
        };

        // Contents tab
        var backupLocationLabel = Named( scope, "BackupLocationLabel", new TextBlock
        {
            Text = "Files will appear here after a backup has been checked.",
            TextWrapping = TextWrapping.Wrap
        } );
        var missingAudioLabel = Named( scope, "MissingAudioLabel", new TextBlock
        {
            IsVisible = false,
            Foreground = new ImmutableSolidColorBrush( 0xFFF6C970 ),
            TextWrapping = TextWrapping.Wrap
        } );
        var filesList = Named( scope, "FilesList", new ListBox
        {
            [Grid.RowProperty] = 1,
            [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled
        } );
        filesList.SelectionChanged += SelectedFileChanged;
        filesList.ItemTemplate = new FuncDataTemplate<object>( ( _, _ ) => BuildFileItem() );

        var contentsTab = new TabItem
        {
            Header = "Contents",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions( "Auto,*,Auto" ),
                RowSpacing = 10,
                Margin = new Thickness( 0, 10, 0, 0 ),
                Children =
                {
                    new StackPanel { Spacing = 6, Children = { backupLocationLabel, missingAudioLabel } },
                    filesList,
                    new TextBlock
                    {
                        [Grid.RowProperty] = 2,
                        Text = "Each file is captured separately. Changes made after its capture stay in the active workstation.",
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 12,
                        Opacity = 0.75
                    }
                }
            }
        };

        // Recover settings tab
        var recoveryConfirmed = Named( scope, "RecoveryConfirmed", new CheckBox
        {
            Content = new TextBlock
            {
                Text = "I have reviewed this backup and want to add its settings as copies.",
                TextWrapping = TextWrapping.Wrap
            }
        } );
        recoveryConfirmed.IsCheckedChanged += RecoveryChanged;
        var recoverButton = Named( scope, "RecoverButton", new Button
        {
            Content = "Recover configuration copies",
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Left
        } );
        recoverButton.Click += Recover;
        var configurationRecoveryLabel = Named( scope, "ConfigurationRecoveryLabel", new TextBlock
        {
            Text = "After recovery, choose a recovered layout in Parameters → Layout presets. Review tasks in Clock & session before enabling them.",
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.75
        } );

        var positionSourceInput = Named( scope, "PositionSourceInput", new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch } );
        positionSourceInput.SelectionChanged += PositionSourceChanged;
        var positionSourceLabel = Named( scope, "PositionSourceLabel", new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 } );
        var positionReviewGrid = Named( scope, "PositionReviewGrid", new Grid
        {
            MinWidth = 650,
            ColumnDefinitions = new ColumnDefinitions( "*,140,140,110" )
        } );
        var positionReviewScroll = Named( scope, "PositionReviewScroll", new ScrollViewer
        {
            MaxHeight = 190,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = positionReviewGrid
        } );
        var positionReviewExpander = Named( scope, "PositionReviewExpander", new Expander
        {
            Header = "Review saved sizes and positions",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = positionReviewScroll
        } );
        var positionsConfirmed = Named( scope, "PositionsConfirmed", new CheckBox
        {
            Content = new TextBlock
            {
                Text = "I want to replace this workstation's window positions with the saved positions.",
                TextWrapping = TextWrapping.Wrap
            }
        } );
        positionsConfirmed.IsCheckedChanged += RecoveryChanged;
        var restorePositionsButton = Named( scope, "RestorePositionsButton", new Button
        {
            Content = "Apply saved window positions",
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Left
        } );
        restorePositionsButton.Click += RestorePositions;
        var positionsRecoveryLabel = Named( scope, "PositionsRecoveryLabel", new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 } );

        var importProfilesButton = Named( scope, "ImportProfilesButton", new Button
        {
            Content = "Import strategy profiles",
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Left
        } );
        importProfilesButton.Click += ImportStrategyProfiles;
        var profileRecoveryLabel = Named( scope, "ProfileRecoveryLabel", new TextBlock { TextWrapping = TextWrapping.Wrap } );

        var recoveryScroll = Named( scope, "RecoveryScroll", new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Margin = new Thickness( 0, 10, 0, 0 ),
            Content = new StackPanel
            {
                Spacing = 14,
                Children =
                {
                    CreateSurface( 14, new StackPanel
                    {
                        Spacing = 10,
                        Children =
                        {
                            new TextBlock { Text = "Workspace presets and session tasks", FontSize = 17, FontWeight = FontWeight.SemiBold },
                            new TextBlock
                            {
                                Text = "Add copies of the saved layouts and tasks. Included sounds are copied locally. Recovered tasks stay disabled and require review; your current workspace and existing tasks are kept.",
                                TextWrapping = TextWrapping.Wrap
                            },
                            recoveryConfirmed,
                            recoverButton,
                            configurationRecoveryLabel
                        }
                    } ),
                    CreateSurface( 14, new StackPanel
                    {
                        Spacing = 10,
                        Children =
                        {
                            new TextBlock { Text = "Saved window positions", FontSize = 17, FontWeight = FontWeight.SemiBold },
                            new TextBlock
                            {
                                Text = "Apply the main desk and secondary-window positions from this backup. Open windows stay open; other positions are kept for their next manual opening. Startup reopening and other settings are kept. Positions outside available screens are adjusted.",
                                TextWrapping = TextWrapping.Wrap
                            },
                            new TextBlock { Text = "Choose the captured workspace or a saved preset" },
                            positionSourceInput,
                            positionSourceLabel,
                            positionReviewExpander,
                            positionsConfirmed,
                            restorePositionsButton,
                            positionsRecoveryLabel
                        }
                    } ),
                    CreateSurface( 14, new StackPanel
                    {
                        Spacing = 10,
                        Children =
                        {
                            new TextBlock { Text = "Strategy profiles", FontSize = 17, FontWeight = FontWeight.SemiBold },
                            new TextBlock
                            {
                                Text = "Import saved strategy settings as new profiles. Existing profiles are kept. Load a profile in Strategy observation to review it; account selection and execution permissions remain explicit.",
                                TextWrapping = TextWrapping.Wrap
                            },
                            importProfilesButton,
                            profileRecoveryLabel
                        }
                    } ),
                    new TextBlock
                    {
                        Text = "Recorded executions remain in the backup. Recovery does not replace live databases or activate orders, strategies or subscriptions.",
                        TextWrapping = TextWrapping.Wrap,
                        Opacity = 0.75
                    }
                }
            }
        } );

        var recoverTab = new TabItem { Header = "Recover settings", Content = recoveryScroll };

        // Recorded history tab
        var replayButton = Named( scope, "ReplayButton", new Button
        {
            Content = "Open recordings in Records…",
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Left
        } );
        replayButton.Click += OpenReplay;
        var campaignsButton = Named( scope, "CampaignsButton", new Button
        {
            Content = "Browse backtest campaigns…",
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Left
        } );
        campaignsButton.Click += OpenCampaigns;
        var historyButton = Named( scope, "HistoryButton", new Button
        {
            Content = "Browse session history…",
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Left
        } );
        historyButton.Click += OpenHistory;

        var historyTab = new TabItem
        {
            Header = "Recorded history",
            Content = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness( 0, 10, 0, 0 ),
                Content = new StackPanel
                {
                    Spacing = 16,
                    Children =
                    {
                        new TextBlock { Text = "Read the saved history", FontSize = 17, FontWeight = FontWeight.SemiBold },
                        new TextBlock
                        {
                            Text = "Keep the original backup for replay, archived backtests and session history. Opening a recording uses an isolated Records session.",
                            TextWrapping = TextWrapping.Wrap
                        },
                        replayButton,
                        campaignsButton,
                        historyButton
                    }
                }
            }
        };

        // Details tab
        var previewLabel = Named( scope, "PreviewLabel", new TextBlock
        {
            Text = "Open a backup to verify its files and recorded events.",
            TextWrapping = TextWrapping.Wrap
        } );
        var fileDetails = Named( scope, "FileDetails", new TextBlock { TextWrapping = TextWrapping.Wrap } );
        var scopeLabel = Named( scope, "ScopeLabel", new TextBlock { TextWrapping = TextWrapping.Wrap } );
        var retentionButton = Named( scope, "RetentionButton", new Button
        {
            Content = "Review backup retention…",
            HorizontalAlignment = HorizontalAlignment.Left
        } );
        retentionButton.Click += OpenRetention;

        var previewScroll = Named( scope, "PreviewScroll", new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Margin = new Thickness( 0, 10, 0, 0 ),
            Content = new StackPanel
            {
                Spacing = 14,
                Children =
                {
                    new Expander { Header = "Verification details", HorizontalAlignment = HorizontalAlignment.Stretch, Content = previewLabel },
                    new Expander { Header = "Selected file", HorizontalAlignment = HorizontalAlignment.Stretch, Content = fileDetails },
                    new Expander { Header = "Scope and unavailable audio", HorizontalAlignment = HorizontalAlignment.Stretch, Content = scopeLabel },
                    retentionButton,
                    new TextBlock
                    {
                        Text = "Backups include account identifiers, trading history and diagnostics. Commercial credentials, cloud cache, application binaries and OS voices are excluded.",
                        TextWrapping = TextWrapping.Wrap,
                        Opacity = 0.75
                    }
                }
            }
        } );

        var detailsTab = new TabItem { Header = "Details", Content = previewScroll };

        // Legacy sources tab
        var legacySourcesSummaryLabel = Named( scope, "LegacySourcesSummaryLabel", new TextBlock
        {
            Text = "Open a verified backup to recover its saved source copies.",
            TextWrapping = TextWrapping.Wrap
        } );
        var legacySourcesList = Named( scope, "LegacySourcesList", new ListBox { [Grid.RowProperty] = 1 } );
        legacySourcesList.SelectionChanged += LegacySourceSelected;
        legacySourcesList.ItemTemplate = new FuncDataTemplate<object>( ( _, _ ) => BuildLegacySourceItem() );

        var previousLegacySourcesButton = Named( scope, "PreviousLegacySourcesButton", new Button { Content = "Previous", IsEnabled = false } );
        previousLegacySourcesButton.Click += PreviousLegacySources;
        var legacySourcesPageLabel = Named( scope, "LegacySourcesPageLabel", new TextBlock
        {
            [Grid.ColumnProperty] = 1,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        } );
        var nextLegacySourcesButton = Named( scope, "NextLegacySourcesButton", new Button
        {
            [Grid.ColumnProperty] = 2,
            Content = "Next",
            IsEnabled = false
        } );
        nextLegacySourcesButton.Click += NextLegacySources;

        var selectLegacySourcesButton = Named( scope, "SelectLegacySourcesButton", new Button
        {
            Content = "Select all remaining",
            Margin = new Thickness( 0, 0, 8, 4 )
        } );
        selectLegacySourcesButton.Click += SelectLegacySources;
        var clearLegacySourcesButton = Named( scope, "ClearLegacySourcesButton", new Button
        {
            Content = "Clear selection",
            Margin = new Thickness( 0, 0, 8, 4 )
        } );
        clearLegacySourcesButton.Click += ClearLegacySources;
        var recoverLegacySourcesButton = Named( scope, "RecoverLegacySourcesButton", new Button
        {
            Content = "Recover selected copies",
            IsEnabled = false,
            Margin = new Thickness( 0, 0, 8, 4 )
        } );
        recoverLegacySourcesButton.Click += RecoverLegacySources;
        var openRecoveredLegacyButton = Named( scope, "OpenRecoveredLegacyButton", new Button
        {
            Content = "Open recovered source…",
            IsEnabled = false,
            Margin = new Thickness( 0, 0, 0, 4 )
        } );
        openRecoveredLegacyButton.Click += OpenRecoveredLegacySource;

        var legacyRecoveryLabel = Named( scope, "LegacyRecoveryLabel", new TextBlock
        {
            [Grid.RowProperty] = 4,
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 70
        } );
        legacyRecoveryLabel.Bind( ToolTip.TipProperty, new ReflectionBinding( "Text" ) { RelativeSource = new RelativeSource( RelativeSourceMode.Self ) } );

        var legacySourcesTab = Named( scope, "LegacySourcesTab", new TabItem
        {
            Header = "Legacy sources",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions( "Auto,*,Auto,Auto,Auto" ),
                RowSpacing = 8,
                Margin = new Thickness( 0, 8, 0, 0 ),
                Children =
                {
                    new StackPanel
                    {
                        Spacing = 4,
                        Children =
                        {
                            legacySourcesSummaryLabel,
                            new Expander
                            {
                                Header = "Source recovery",
                                Content = new TextBlock
                                {
                                    Text = "Choose Daily, Contracts, Parameters, Accounts or Trades copies. Each receives a new local identity and keeps its original name and bytes. Settings and histories become usable through their existing review and analysis routes; recovery does not apply a preset or change current broker data.",
                                    TextWrapping = TextWrapping.Wrap
                                }
                            }
                        }
                    },
                    legacySourcesList,
                    new Grid
                    {
                        [Grid.RowProperty] = 2,
                        ColumnDefinitions = new ColumnDefinitions( "Auto,*,Auto" ),
                        Children = { previousLegacySourcesButton, legacySourcesPageLabel, nextLegacySourcesButton }
                    },
                    new WrapPanel
                    {
                        [Grid.RowProperty] = 3,
                        Children = { selectLegacySourcesButton, clearLegacySourcesButton, recoverLegacySourcesButton, openRecoveredLegacyButton }
                    },
                    legacyRecoveryLabel
                }
            }
        } );

        var backupTabs = Named( scope, "BackupTabs", new TabControl
        {
            [Grid.RowProperty] = 2,
            Items = { contentsTab, recoverTab, historyTab, detailsTab, legacySourcesTab }
        } );

        // Status line
        var statusLabel = Named( scope, "StatusLabel", new TextBlock
        {
            Text = "No backup selected.",
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 80,
            VerticalAlignment = VerticalAlignment.Center
        } );
        statusLabel.Bind( ToolTip.TipProperty, new ReflectionBinding( "Text" ) { RelativeSource = new RelativeSource( RelativeSourceMode.Self ) } );
        var closeBackupButton = Named( scope, "CloseBackupButton", new Button
        {
            [Grid.ColumnProperty] = 1,
            Content = "Close",
            VerticalAlignment = VerticalAlignment.Bottom
        } );
        closeBackupButton.Click += CloseBackup;

        var statusBar = new Grid
        {
            [Grid.RowProperty] = 3,
            ColumnDefinitions = new ColumnDefinitions( "*,Auto" ),
            ColumnSpacing = 12,
            Children = { statusLabel, closeBackupButton }
        };

        Content = new Grid
        {
            Margin = new Thickness( 20 ),
            RowDefinitions = new RowDefinitions( "Auto,Auto,*,Auto" ),
            RowSpacing = 14,
            Children = { header, summaries, backupTabs, statusBar }
        };

        NameScope.SetNameScope( this, scope );
        scope.Complete();
    }

    private static T Named<T>( NameScope scope, string name, T element ) where T : StyledElement
    {
        element.Name = name;
        // Registering makes the control findable by this name once the scope is attached to the
        // window.
        scope.Register( name, element );
        return element;
    }

    private static Border CreateSurface( double padding, Control child )
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius( 8 ),
            Padding = new Thickness( padding ),
            Child = child
        };
        border.Bind( Border.BackgroundProperty, border.GetResourceObservable( "ThemeSurface1Brush" ) );
        return border;
    }
}
