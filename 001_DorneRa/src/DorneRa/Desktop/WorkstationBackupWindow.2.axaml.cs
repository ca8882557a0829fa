using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class WorkstationBackupWindow : Window
{
    /// <summary>
    /// Each named control is null if the loaded XAML lacks that name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
        CreateButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("CreateButton");
        OpenButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("OpenButton");
        CancelButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("CancelButton");
        BackupSummaryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("BackupSummaryLabel");
        CapturedLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("CapturedLabel");
        HistorySummaryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("HistorySummaryLabel");
        SettingsSummaryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("SettingsSummaryLabel");
        BackupTabs = this.FindNameScope()?.Find<global::Avalonia.Controls.TabControl>("BackupTabs");
        BackupLocationLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("BackupLocationLabel");
        MissingAudioLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("MissingAudioLabel");
        FilesList = this.FindNameScope()?.Find<global::Avalonia.Controls.ListBox>("FilesList");
        RecoveryScroll = this.FindNameScope()?.Find<global::Avalonia.Controls.ScrollViewer>("RecoveryScroll");
        RecoveryConfirmed = this.FindNameScope()?.Find<global::Avalonia.Controls.CheckBox>("RecoveryConfirmed");
        RecoverButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("RecoverButton");
        ConfigurationRecoveryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("ConfigurationRecoveryLabel");
        PositionSourceInput = this.FindNameScope()?.Find<global::Avalonia.Controls.ComboBox>("PositionSourceInput");
        PositionSourceLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("PositionSourceLabel");
        PositionReviewExpander = this.FindNameScope()?.Find<global::Avalonia.Controls.Expander>("PositionReviewExpander");
        PositionReviewScroll = this.FindNameScope()?.Find<global::Avalonia.Controls.ScrollViewer>("PositionReviewScroll");
        PositionReviewGrid = this.FindNameScope()?.Find<global::Avalonia.Controls.Grid>("PositionReviewGrid");
        PositionsConfirmed = this.FindNameScope()?.Find<global::Avalonia.Controls.CheckBox>("PositionsConfirmed");
        RestorePositionsButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("RestorePositionsButton");
        PositionsRecoveryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("PositionsRecoveryLabel");
        ImportProfilesButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("ImportProfilesButton");
        ProfileRecoveryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("ProfileRecoveryLabel");
        ReplayButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("ReplayButton");
        CampaignsButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("CampaignsButton");
        HistoryButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("HistoryButton");
        PreviewScroll = this.FindNameScope()?.Find<global::Avalonia.Controls.ScrollViewer>("PreviewScroll");
        PreviewLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("PreviewLabel");
        FileDetails = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("FileDetails");
        ScopeLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("ScopeLabel");
        RetentionButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("RetentionButton");
        LegacySourcesTab = this.FindNameScope()?.Find<global::Avalonia.Controls.TabItem>("LegacySourcesTab");
        LegacySourcesSummaryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("LegacySourcesSummaryLabel");
        LegacySourcesList = this.FindNameScope()?.Find<global::Avalonia.Controls.ListBox>("LegacySourcesList");
        PreviousLegacySourcesButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("PreviousLegacySourcesButton");
        LegacySourcesPageLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("LegacySourcesPageLabel");
        NextLegacySourcesButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("NextLegacySourcesButton");
        SelectLegacySourcesButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("SelectLegacySourcesButton");
        ClearLegacySourcesButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("ClearLegacySourcesButton");
        RecoverLegacySourcesButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("RecoverLegacySourcesButton");
        OpenRecoveredLegacyButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("OpenRecoveredLegacyButton");
        LegacyRecoveryLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("LegacyRecoveryLabel");
        StatusLabel = this.FindNameScope()?.Find<global::Avalonia.Controls.TextBlock>("StatusLabel");
        CloseBackupButton = this.FindNameScope()?.Find<global::Avalonia.Controls.Button>("CloseBackupButton");
    }

    /// <summary>
    /// Null shows the localized "automatic" text when isMain, else "keep"; numbers use invariant
    /// culture, up to two decimals, so 1.005 prints "1".
    /// </summary>
    private static string FormatOptionalNumber(double? value, bool isMain) =>
        value?.ToString("0.##", CultureInfo.InvariantCulture)
        ?? (isMain ? Loc.Text("Replay_automatic_ebe8872") : Loc.Text("Replay_keep_1264bdf"));
}
