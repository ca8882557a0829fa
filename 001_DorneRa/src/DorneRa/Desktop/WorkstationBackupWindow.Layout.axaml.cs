/*
 * Builds the backup and recovery window entirely in code. InitializeComponent creates each
 * control, stores the named ones in the fields below and wires their events to handlers elsewhere
 * in the class. It then stacks the header, summary cards, five tabs and a status footer in a
 * four-row grid whose third row takes the spare height. Localize supplies the translated text,
 * Named registers controls for lookup, and Surface gives cards a themed rounded background.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class WorkstationBackupWindow : Window
{
    /// <summary>
    /// InitializeComponent assigns each field; the null-forgiving initializer only silences
    /// nullability warnings, so the fields stay null until that method has run.
    /// </summary>
    Button CreateButton = null!;
    Button OpenButton = null!;
    Button CancelButton = null!;
    TextBlock BackupSummaryLabel = null!;
    TextBlock CapturedLabel = null!;
    TextBlock HistorySummaryLabel = null!;
    TextBlock SettingsSummaryLabel = null!;
    TabControl BackupTabs = null!;
    TextBlock BackupLocationLabel = null!;
    TextBlock MissingAudioLabel = null!;
    ListBox FilesList = null!;
    ScrollViewer RecoveryScroll = null!;
    CheckBox RecoveryConfirmed = null!;
    Button RecoverButton = null!;
    TextBlock ConfigurationRecoveryLabel = null!;
    ComboBox PositionSourceInput = null!;
    TextBlock PositionSourceLabel = null!;
    Expander PositionReviewExpander = null!;
    ScrollViewer PositionReviewScroll = null!;
    Grid PositionReviewGrid = null!;
    CheckBox PositionsConfirmed = null!;
    Button RestorePositionsButton = null!;
    TextBlock PositionsRecoveryLabel = null!;
    Button ImportProfilesButton = null!;
    TextBlock ProfileRecoveryLabel = null!;
    Button ReplayButton = null!;
    Button CampaignsButton = null!;
    Button HistoryButton = null!;
    ScrollViewer PreviewScroll = null!;
    TextBlock PreviewLabel = null!;
    TextBlock FileDetails = null!;
    TextBlock ScopeLabel = null!;
    Button RetentionButton = null!;
    TabItem LegacySourcesTab = null!;
    TextBlock LegacySourcesSummaryLabel = null!;
    ListBox LegacySourcesList = null!;
    Button PreviousLegacySourcesButton = null!;
    TextBlock LegacySourcesPageLabel = null!;
    Button NextLegacySourcesButton = null!;
    Button SelectLegacySourcesButton = null!;
    Button ClearLegacySourcesButton = null!;
    Button RecoverLegacySourcesButton = null!;
    Button OpenRecoveredLegacyButton = null!;
    TextBlock LegacyRecoveryLabel = null!;
    TextBlock StatusLabel = null!;
    Button CloseBackupButton = null!;

    void InitializeComponent()
    {
        var nameScope = new NameScope();

        Localize(this, TitleProperty, "Replay_IB_Desk_Backup_recovery_2d0c2f6");
        Width = 1120;
        Height = 850;
        MinWidth = 900;
        MinHeight = 680;
        RequestedThemeVariant = ThemeVariant.Dark;
        Bind(ForegroundProperty, this.GetResourceObservable("ThemeTextPrimaryBrush"));
        Bind(BackgroundProperty, this.GetResourceObservable("ThemeCanvasBrush"));

        // Header and main actions
        CreateButton = Named(nameScope, "CreateButton", Localize(new Button { Margin = new Thickness(0, 0, 10, 0) }, ContentControl.ContentProperty, "Replay_Save_workstation_6c1345c"));
        CreateButton.Click += CreateBundle;
        OpenButton = Named(nameScope, "OpenButton", Localize(new Button { Margin = new Thickness(0, 0, 10, 0) }, ContentControl.ContentProperty, "Replay_Open_backup_1a225b8"));
        OpenButton.Click += OpenBundle;
        CancelButton = Named(nameScope, "CancelButton", Localize(new Button { IsEnabled = false }, ContentControl.ContentProperty, "Replay_Cancel_operation_37aa44a"));
        CancelButton.Click += Cancel;

        var header = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                Localize(new TextBlock { FontSize = 24, FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Backup_recovery_7052a3d"),
                Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Save_an_independent_copy_of_this_workstation__a62a48e"),
                new WrapPanel { Children = { CreateButton, OpenButton, CancelButton } }
            }
        };

        // Summary cards
        BackupSummaryLabel = Named(nameScope, "BackupSummaryLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_No_backup_selected_e5c7fec"));
        CapturedLabel = Named(nameScope, "CapturedLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75, FontSize = 12 }, TextBlock.TextProperty, "Replay_Save_a_copy_or_open_an_existing_one_e9a3940"));
        HistorySummaryLabel = Named(nameScope, "HistorySummaryLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_No_verified_history_ea0b8a1"));
        SettingsSummaryLabel = Named(nameScope, "SettingsSummaryLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_No_verified_settings_3bebb53"));

        var backupCard = Surface(new Thickness(12), new StackPanel
        {
            Spacing = 5,
            Children =
            {
                Localize(new TextBlock { FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Backup_dd96994"),
                BackupSummaryLabel,
                CapturedLabel
            }
        });
        var historyCard = Surface(new Thickness(12), new StackPanel
        {
            Spacing = 5,
            Children =
            {
                Localize(new TextBlock { FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Recorded_history_7fd06ec"),
                HistorySummaryLabel
            }
        });
        Grid.SetColumn(historyCard, 1);
        var settingsCard = Surface(new Thickness(12), new StackPanel
        {
            Spacing = 5,
            Children =
            {
                Localize(new TextBlock { FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Settings_c7f73bb"),
                SettingsSummaryLabel
            }
        });
        Grid.SetColumn(settingsCard, 2);

        var summaries = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            ColumnSpacing = 10,
            Children = { backupCard, historyCard, settingsCard }
        };
        Grid.SetRow(summaries, 1);

        // Contents tab
        BackupLocationLabel = Named(nameScope, "BackupLocationLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Files_will_appear_here_after_a_backup_has_bee_85564b3"));
        MissingAudioLabel = Named(nameScope, "MissingAudioLabel", new TextBlock
        {
            IsVisible = false,
            Foreground = new ImmutableSolidColorBrush(0xFFF6C970),
            TextWrapping = TextWrapping.Wrap
        });
        FilesList = Named(nameScope, "FilesList", new ListBox());
        Grid.SetRow(FilesList, 1);
        FilesList.SelectionChanged += SelectedFileChanged;
        FilesList.ItemTemplate = new FuncDataTemplate<FileChoice>((_, _) => BuildFileChoiceRow(null!));
        ScrollViewer.SetHorizontalScrollBarVisibility(FilesList, ScrollBarVisibility.Disabled);
        var filesNote = Localize(new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.75 }, TextBlock.TextProperty, "Replay_Each_file_is_captured_separately_Changes_made_fba906f");
        Grid.SetRow(filesNote, 2);

        var contentsTab = Localize(new TabItem
        {
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                RowSpacing = 10,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    new StackPanel { Spacing = 6, Children = { BackupLocationLabel, MissingAudioLabel } },
                    FilesList,
                    filesNote
                }
            }
        }, HeaderedContentControl.HeaderProperty, "Replay_Contents_f5cbdf6");

        // Recover settings tab
        RecoveryConfirmed = Named(nameScope, "RecoveryConfirmed", new CheckBox
        {
            Content = Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_I_have_reviewed_this_backup_and_want_to_add_i_47953e8")
        });
        RecoveryConfirmed.IsCheckedChanged += RecoveryChanged;
        RecoverButton = Named(nameScope, "RecoverButton", Localize(new Button { IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Replay_Recover_configuration_copies_206019a"));
        RecoverButton.Click += Recover;
        ConfigurationRecoveryLabel = Named(nameScope, "ConfigurationRecoveryLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 }, TextBlock.TextProperty, "Replay_After_recovery_choose_a_recovered_layout_in_P_f64af6c"));

        var configurationCard = Surface(new Thickness(14), new StackPanel
        {
            Spacing = 10,
            Children =
            {
                Localize(new TextBlock { FontSize = 17, FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Workspace_presets_and_session_tasks_c54d113"),
                Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Add_copies_of_the_saved_layouts_and_tasks_Inc_1bcbe37"),
                RecoveryConfirmed,
                RecoverButton,
                ConfigurationRecoveryLabel
            }
        });

        PositionSourceInput = Named(nameScope, "PositionSourceInput", new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch });
        PositionSourceInput.SelectionChanged += PositionSourceChanged;
        PositionSourceLabel = Named(nameScope, "PositionSourceLabel", new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 });
        PositionReviewGrid = Named(nameScope, "PositionReviewGrid", new Grid
        {
            MinWidth = 650,
            ColumnDefinitions = new ColumnDefinitions("*,140,140,110")
        });
        PositionReviewScroll = Named(nameScope, "PositionReviewScroll", new ScrollViewer
        {
            MaxHeight = 190,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = PositionReviewGrid
        });
        PositionReviewExpander = Named(nameScope, "PositionReviewExpander", Localize(new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = PositionReviewScroll
        }, HeaderedContentControl.HeaderProperty, "Replay_Review_saved_sizes_and_positions_f0ba834"));
        PositionsConfirmed = Named(nameScope, "PositionsConfirmed", new CheckBox
        {
            Content = Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_I_want_to_replace_this_workstation_s_window_p_ef202be")
        });
        PositionsConfirmed.IsCheckedChanged += RecoveryChanged;
        RestorePositionsButton = Named(nameScope, "RestorePositionsButton", Localize(new Button { IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Replay_Apply_saved_window_positions_53e8afa"));
        RestorePositionsButton.Click += RestorePositions;
        PositionsRecoveryLabel = Named(nameScope, "PositionsRecoveryLabel", new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 });

        var positionsCard = Surface(new Thickness(14), new StackPanel
        {
            Spacing = 10,
            Children =
            {
                Localize(new TextBlock { FontSize = 17, FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Saved_window_positions_a8c7c49"),
                Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Apply_the_main_desk_and_secondary_window_posi_dda9f32"),
                Localize(new TextBlock(), TextBlock.TextProperty, "Replay_Choose_the_captured_workspace_or_a_saved_pres_099bbb9"),
                PositionSourceInput,
                PositionSourceLabel,
                PositionReviewExpander,
                PositionsConfirmed,
                RestorePositionsButton,
                PositionsRecoveryLabel
            }
        });

        ImportProfilesButton = Named(nameScope, "ImportProfilesButton", Localize(new Button { IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Replay_Import_strategy_profiles_5b9218d"));
        ImportProfilesButton.Click += ImportStrategyProfiles;
        ProfileRecoveryLabel = Named(nameScope, "ProfileRecoveryLabel", new TextBlock { TextWrapping = TextWrapping.Wrap });

        var profilesCard = Surface(new Thickness(14), new StackPanel
        {
            Spacing = 10,
            Children =
            {
                Localize(new TextBlock { FontSize = 17, FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Strategy_profiles_893e1ea"),
                Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Import_saved_strategy_settings_as_new_profile_9387273"),
                ImportProfilesButton,
                ProfileRecoveryLabel
            }
        });

        RecoveryScroll = Named(nameScope, "RecoveryScroll", new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Margin = new Thickness(0, 10, 0, 0),
            Content = new StackPanel
            {
                Spacing = 14,
                Children =
                {
                    configurationCard,
                    positionsCard,
                    profilesCard,
                    Localize(new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 }, TextBlock.TextProperty, "Replay_Recorded_executions_remain_in_the_backup_Reco_aa00155")
                }
            }
        });
        var recoverTab = Localize(new TabItem { Content = RecoveryScroll }, HeaderedContentControl.HeaderProperty, "Replay_Recover_settings_708249f");

        // Recorded history tab
        ReplayButton = Named(nameScope, "ReplayButton", Localize(new Button { IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Replay_Open_recordings_in_Records_a302169"));
        ReplayButton.Click += OpenReplay;
        CampaignsButton = Named(nameScope, "CampaignsButton", Localize(new Button { IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Replay_Browse_backtest_campaigns_7ae8d5a"));
        CampaignsButton.Click += OpenCampaigns;
        HistoryButton = Named(nameScope, "HistoryButton", Localize(new Button { IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Replay_Browse_session_history_c39f06b"));
        HistoryButton.Click += OpenHistory;

        var historyTab = Localize(new TabItem
        {
            Content = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness(0, 10, 0, 0),
                Content = new StackPanel
                {
                    Spacing = 16,
                    Children =
                    {
                        Localize(new TextBlock { FontSize = 17, FontWeight = FontWeight.SemiBold }, TextBlock.TextProperty, "Replay_Read_the_saved_history_74ee2fc"),
                        Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Keep_the_original_backup_for_replay_archived__49378f1"),
                        ReplayButton,
                        CampaignsButton,
                        HistoryButton
                    }
                }
            }
        }, HeaderedContentControl.HeaderProperty, "Replay_Recorded_history_7fd06ec");

        // Details tab
        PreviewLabel = Named(nameScope, "PreviewLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Open_a_backup_to_verify_its_files_and_recorde_cb89705"));
        FileDetails = Named(nameScope, "FileDetails", new TextBlock { TextWrapping = TextWrapping.Wrap });
        ScopeLabel = Named(nameScope, "ScopeLabel", new TextBlock { TextWrapping = TextWrapping.Wrap });
        RetentionButton = Named(nameScope, "RetentionButton", Localize(new Button { HorizontalAlignment = HorizontalAlignment.Left }, ContentControl.ContentProperty, "Replay_Review_backup_retention_baed0c3"));
        RetentionButton.Click += OpenRetention;

        PreviewScroll = Named(nameScope, "PreviewScroll", new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Margin = new Thickness(0, 10, 0, 0),
            Content = new StackPanel
            {
                Spacing = 14,
                Children =
                {
                    Localize(new Expander { HorizontalAlignment = HorizontalAlignment.Stretch, Content = PreviewLabel }, HeaderedContentControl.HeaderProperty, "Replay_Verification_details_533cd5a"),
                    Localize(new Expander { HorizontalAlignment = HorizontalAlignment.Stretch, Content = FileDetails }, HeaderedContentControl.HeaderProperty, "Replay_Selected_file_0aae158"),
                    Localize(new Expander { HorizontalAlignment = HorizontalAlignment.Stretch, Content = ScopeLabel }, HeaderedContentControl.HeaderProperty, "Replay_Scope_and_unavailable_audio_7fca7d0"),
                    RetentionButton,
                    Localize(new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 }, TextBlock.TextProperty, "Replay_Backups_include_account_identifiers_trading_h_d8df356")
                }
            }
        });
        var detailsTab = Localize(new TabItem { Content = PreviewScroll }, HeaderedContentControl.HeaderProperty, "Replay_Details_dc3decb");

        // Legacy sources tab
        LegacySourcesSummaryLabel = Named(nameScope, "LegacySourcesSummaryLabel", Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Open_a_verified_backup_to_recover_its_saved_s_d2e761e"));
        var legacyIntro = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                LegacySourcesSummaryLabel,
                Localize(new Expander
                {
                    Content = Localize(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Replay_Choose_Daily_Contracts_Parameters_Accounts_or_3c7ddef")
                }, HeaderedContentControl.HeaderProperty, "Replay_Source_recovery_3b70977")
            }
        };

        LegacySourcesList = Named(nameScope, "LegacySourcesList", new ListBox());
        Grid.SetRow(LegacySourcesList, 1);
        LegacySourcesList.SelectionChanged += LegacySourceSelected;
        LegacySourcesList.ItemTemplate = new FuncDataTemplate<LegacySourceChoice>((_, _) => BuildLegacySourceRow(null));

        PreviousLegacySourcesButton = Named(nameScope, "PreviousLegacySourcesButton", Localize(new Button { IsEnabled = false }, ContentControl.ContentProperty, "Replay_Previous_50f9428"));
        PreviousLegacySourcesButton.Click += PreviousLegacySources;
        LegacySourcesPageLabel = Named(nameScope, "LegacySourcesPageLabel", new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });
        Grid.SetColumn(LegacySourcesPageLabel, 1);
        NextLegacySourcesButton = Named(nameScope, "NextLegacySourcesButton", Localize(new Button { IsEnabled = false }, ContentControl.ContentProperty, "Replay_Next_bc98198"));
        Grid.SetColumn(NextLegacySourcesButton, 2);
        NextLegacySourcesButton.Click += NextLegacySources;
        var legacyPaging = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Children = { PreviousLegacySourcesButton, LegacySourcesPageLabel, NextLegacySourcesButton }
        };
        Grid.SetRow(legacyPaging, 2);

        SelectLegacySourcesButton = Named(nameScope, "SelectLegacySourcesButton", Localize(new Button { Margin = new Thickness(0, 0, 8, 4) }, ContentControl.ContentProperty, "Replay_Select_all_remaining_41fbcda"));
        SelectLegacySourcesButton.Click += SelectLegacySources;
        ClearLegacySourcesButton = Named(nameScope, "ClearLegacySourcesButton", Localize(new Button { Margin = new Thickness(0, 0, 8, 4) }, ContentControl.ContentProperty, "Replay_Clear_selection_247fd63"));
        ClearLegacySourcesButton.Click += ClearLegacySources;
        RecoverLegacySourcesButton = Named(nameScope, "RecoverLegacySourcesButton", Localize(new Button { IsEnabled = false, Margin = new Thickness(0, 0, 8, 4) }, ContentControl.ContentProperty, "Replay_Recover_selected_copies_3a54403"));
        RecoverLegacySourcesButton.Click += RecoverLegacySources;
        OpenRecoveredLegacyButton = Named(nameScope, "OpenRecoveredLegacyButton", Localize(new Button { IsEnabled = false, Margin = new Thickness(0, 0, 0, 4) }, ContentControl.ContentProperty, "Replay_Open_recovered_source_73bf10e"));
        OpenRecoveredLegacyButton.Click += OpenRecoveredLegacySource;
        var legacyActions = new WrapPanel
        {
            Children = { SelectLegacySourcesButton, ClearLegacySourcesButton, RecoverLegacySourcesButton, OpenRecoveredLegacyButton }
        };
        Grid.SetRow(legacyActions, 3);

        LegacyRecoveryLabel = Named(nameScope, "LegacyRecoveryLabel", new TextBlock { TextWrapping = TextWrapping.Wrap, MaxHeight = 70 });
        Grid.SetRow(LegacyRecoveryLabel, 4);
        LegacyRecoveryLabel.Bind(ToolTip.TipProperty, new ReflectionBinding("Text") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });

        LegacySourcesTab = Named(nameScope, "LegacySourcesTab", Localize(new TabItem
        {
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto,Auto"),
                RowSpacing = 8,
                Margin = new Thickness(0, 8, 0, 0),
                Children = { legacyIntro, LegacySourcesList, legacyPaging, legacyActions, LegacyRecoveryLabel }
            }
        }, HeaderedContentControl.HeaderProperty, "Replay_Legacy_sources_a17d871"));

        BackupTabs = Named(nameScope, "BackupTabs", new TabControl());
        Grid.SetRow(BackupTabs, 2);
        BackupTabs.Items.Add(contentsTab);
        BackupTabs.Items.Add(recoverTab);
        BackupTabs.Items.Add(historyTab);
        BackupTabs.Items.Add(detailsTab);
        BackupTabs.Items.Add(LegacySourcesTab);

        // Status bar
        StatusLabel = Named(nameScope, "StatusLabel", Localize(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 80,
            VerticalAlignment = VerticalAlignment.Center
        }, TextBlock.TextProperty, "Replay_No_backup_selected_49c60b1"));
        StatusLabel.Bind(ToolTip.TipProperty, new ReflectionBinding("Text") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
        CloseBackupButton = Named(nameScope, "CloseBackupButton", Localize(new Button { VerticalAlignment = VerticalAlignment.Bottom }, ContentControl.ContentProperty, "Replay_Close_bbfa773"));
        Grid.SetColumn(CloseBackupButton, 1);
        CloseBackupButton.Click += CloseBackup;
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            Children = { StatusLabel, CloseBackupButton }
        };
        Grid.SetRow(footer, 3);

        Content = new Grid
        {
            Margin = new Thickness(20),
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            RowSpacing = 14,
            Children = { header, summaries, BackupTabs, footer }
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Turns the key into a value through TrExtension. A binding result is bound, so the property
    /// follows the binding; any other result is set once as a plain value. Returning the target
    /// lets calls nest inside object initializers.
    /// </summary>
    static T Localize<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        var value = new TrExtension(key).ProvideValue(null!);
        if (value is BindingBase binding) target.Bind(property, binding);
        else target.SetValue(property, value);
        return target;
    }

    /// <summary>
    /// Sets Name and registers the control under that same string, so name lookups in the window's
    /// scope return the same instance the field holds.
    /// </summary>
    static T Named<T>(INameScope nameScope, string name, T control) where T : StyledElement
    {
        control.Name = name;
        nameScope.Register(name, control);
        return control;
    }

    static Border Surface(Thickness padding, Control child)
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = padding,
            Child = child
        };
        // Binds the background to the theme resource rather than reading it once, so the card
        // follows later changes to that resource.
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("ThemeSurface1Brush"));
        return border;
    }
}
