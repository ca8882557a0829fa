using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// View-model workflows extracted from the workspace composition surface.
/// </summary>
public sealed class WorkspaceFacadePropertyRouter
{
    /// <summary>Determines whether server session workspace summary for server session property.</summary>
    public bool ShouldRefreshWorkspaceSummaryForServerSessionProperty(string propertyName) => false;

    /// <summary>Determines whether should persist server session property.</summary>
    public bool ShouldPersistServerSessionProperty(string propertyName) =>
        propertyName is nameof(ServerSessionViewModel.AutoConnect)
            or nameof(ServerSessionViewModel.SelectedServerProfile)
            or nameof(ServerSessionViewModel.LocalClientId);

    /// <summary>Returns the resolved workspace summary property.</summary>
    public string? ResolveWorkspaceSummaryProperty(string propertyName) => propertyName switch
    {
        nameof(WorkspaceSummaryViewModel.Summary) => nameof(MainWindowViewModel.WorkspaceSummary),
        _ => null,
    };

    /// <summary>Determines whether should persist tool pane property.</summary>
    public bool ShouldPersistToolPaneProperty(string propertyName) =>
        propertyName is nameof(ToolPaneViewModel.ToolPaneHeight)
            or nameof(ToolPaneViewModel.DisplayState)
            or nameof(ToolPaneViewModel.SelectedToolTab)
            or nameof(ToolPaneViewModel.SelectedSettingsTab);

    /// <summary>Returns the resolved workspace canvas property.</summary>
    public string? ResolveWorkspaceCanvasProperty(string propertyName) => propertyName switch
    {
        nameof(WorkspaceCanvasViewModel.CanvasWidth) => nameof(MainWindowViewModel.WorkspaceCanvasWidth),
        nameof(WorkspaceCanvasViewModel.CanvasHeight) => nameof(MainWindowViewModel.WorkspaceCanvasHeight),
        _ => null,
    };

    /// <summary>Returns the resolved search property.</summary>
    public string? ResolveSearchProperty(string propertyName) => propertyName switch
    {
        nameof(SearchWorkflowViewModel.SearchText) => nameof(MainWindowViewModel.SearchText),
        nameof(SearchWorkflowViewModel.SelectedSearchResult) => nameof(MainWindowViewModel.SelectedSearchResult),
        _ => null,
    };

    /// <summary>Returns the resolved selected detail property.</summary>
    public string? ResolveSelectedDetailProperty(string propertyName) => propertyName switch
    {
        nameof(SelectedInstrumentDetailViewModel.Title) => nameof(MainWindowViewModel.SelectedInstrumentTitle),
        nameof(SelectedInstrumentDetailViewModel.Summary) => nameof(MainWindowViewModel.SelectedInstrumentSummary),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeText) => nameof(MainWindowViewModel.SelectedInstrumentStatusBadgeText),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeBackground) => nameof(MainWindowViewModel.SelectedInstrumentStatusBadgeBackground),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeForeground) => nameof(MainWindowViewModel.SelectedInstrumentStatusBadgeForeground),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeToolTip) => nameof(MainWindowViewModel.SelectedInstrumentStatusBadgeToolTip),
        nameof(SelectedInstrumentDetailViewModel.Feeds) => nameof(MainWindowViewModel.SelectedInstrumentFeeds),
        nameof(SelectedInstrumentDetailViewModel.FeedRows) => nameof(MainWindowViewModel.SelectedInstrumentFeedRows),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkVisible) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkVisible),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkStatusText) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkStatusText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkDisplayText) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkDisplayText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkModeText) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkModeText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkSourceBase100Text) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkSourceBase100Text),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkBase100Text) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkBase100Text),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkDeltaText) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkDeltaText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkDetailText) => nameof(MainWindowViewModel.SelectedInstrumentBenchmarkDetailText),
        nameof(SelectedInstrumentDetailViewModel.LastText) => nameof(MainWindowViewModel.SelectedInstrumentLastText),
        nameof(SelectedInstrumentDetailViewModel.DeltaText) => nameof(MainWindowViewModel.SelectedInstrumentDeltaText),
        nameof(SelectedInstrumentDetailViewModel.VolumeText) => nameof(MainWindowViewModel.SelectedInstrumentVolumeText),
        nameof(SelectedInstrumentDetailViewModel.VolumeRateText) => nameof(MainWindowViewModel.SelectedInstrumentVolumeRateText),
        nameof(SelectedInstrumentDetailViewModel.BidSizeText) => nameof(MainWindowViewModel.SelectedInstrumentBidSizeText),
        nameof(SelectedInstrumentDetailViewModel.BidPriceText) => nameof(MainWindowViewModel.SelectedInstrumentBidPriceText),
        nameof(SelectedInstrumentDetailViewModel.AskPriceText) => nameof(MainWindowViewModel.SelectedInstrumentAskPriceText),
        nameof(SelectedInstrumentDetailViewModel.AskSizeText) => nameof(MainWindowViewModel.SelectedInstrumentAskSizeText),
        nameof(SelectedInstrumentDetailViewModel.FiveSecondBars) => nameof(MainWindowViewModel.SelectedInstrumentFiveSecondBars),
        nameof(SelectedInstrumentDetailViewModel.LowText) => nameof(MainWindowViewModel.SelectedInstrumentLowText),
        nameof(SelectedInstrumentDetailViewModel.HighText) => nameof(MainWindowViewModel.SelectedInstrumentHighText),
        nameof(SelectedInstrumentDetailViewModel.RangeStripText) => nameof(MainWindowViewModel.SelectedInstrumentRangeStripText),
        nameof(SelectedInstrumentDetailViewModel.BrokerMessage) => nameof(MainWindowViewModel.SelectedInstrumentBrokerMessage),
        nameof(SelectedInstrumentDetailViewModel.Trades) => nameof(MainWindowViewModel.SelectedInstrumentTrades),
        nameof(SelectedInstrumentDetailViewModel.Depth) => nameof(MainWindowViewModel.SelectedInstrumentDepth),
        nameof(SelectedInstrumentDetailViewModel.TapeEnabled) => nameof(MainWindowViewModel.SelectedInstrumentTapeEnabled),
        nameof(SelectedInstrumentDetailViewModel.TrendPanelEnabled) => nameof(MainWindowViewModel.SelectedInstrumentTrendPanelEnabled),
        nameof(SelectedInstrumentDetailViewModel.ChartPanelEnabled) => nameof(MainWindowViewModel.SelectedInstrumentChartPanelEnabled),
        nameof(SelectedInstrumentDetailViewModel.TapeDisplayMode) => nameof(MainWindowViewModel.SelectedInstrumentTapeDisplayMode),
        nameof(SelectedInstrumentDetailViewModel.ChartBarInterval) => nameof(MainWindowViewModel.SelectedInstrumentChartBarInterval),
        nameof(SelectedInstrumentDetailViewModel.ChartVolumeEnabled) => nameof(MainWindowViewModel.SelectedInstrumentChartVolumeEnabled),
        nameof(SelectedInstrumentDetailViewModel.DepthEnabled) => nameof(MainWindowViewModel.SelectedInstrumentDepthEnabled),
        nameof(SelectedInstrumentDetailViewModel.DepthToggleEnabled) => nameof(MainWindowViewModel.SelectedInstrumentDepthToggleEnabled),
        nameof(SelectedInstrumentDetailViewModel.VoiceMode) => nameof(MainWindowViewModel.SelectedInstrumentVoiceMode),
        nameof(SelectedInstrumentDetailViewModel.VoiceValueMode) => nameof(MainWindowViewModel.SelectedInstrumentVoiceValueMode),
        nameof(SelectedInstrumentDetailViewModel.VoiceId) => nameof(MainWindowViewModel.SelectedInstrumentVoice),
        nameof(SelectedInstrumentDetailViewModel.VoiceTimerSeconds) => nameof(MainWindowViewModel.SelectedInstrumentVoiceTimerSeconds),
        nameof(SelectedInstrumentDetailViewModel.VoiceIncludeInstrumentName) => nameof(MainWindowViewModel.SelectedInstrumentVoiceIncludeInstrumentName),
        nameof(SelectedInstrumentDetailViewModel.VoiceIncludeUnit) => nameof(MainWindowViewModel.SelectedInstrumentVoiceIncludeUnit),
        nameof(SelectedInstrumentDetailViewModel.VoiceIntegerDigitsToDrop) => nameof(MainWindowViewModel.SelectedInstrumentVoiceIntegerDigitsToDrop),
        nameof(SelectedInstrumentDetailViewModel.VoiceFractionDigitsToSpeak) => nameof(MainWindowViewModel.SelectedInstrumentVoiceFractionDigitsToSpeak),
        nameof(SelectedInstrumentDetailViewModel.PriceMoveSoundEnabled) => nameof(MainWindowViewModel.SelectedInstrumentPriceMoveSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.PriceMoveSoundPath) => nameof(MainWindowViewModel.SelectedInstrumentPriceMoveSoundPath),
        nameof(SelectedInstrumentDetailViewModel.QuantityMoveSoundEnabled) => nameof(MainWindowViewModel.SelectedInstrumentQuantityMoveSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.QuantityMoveSoundPath) => nameof(MainWindowViewModel.SelectedInstrumentQuantityMoveSoundPath),
        nameof(SelectedInstrumentDetailViewModel.NewHighSoundEnabled) => nameof(MainWindowViewModel.SelectedInstrumentNewHighSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.NewHighSoundPath) => nameof(MainWindowViewModel.SelectedInstrumentNewHighSoundPath),
        nameof(SelectedInstrumentDetailViewModel.NewLowSoundEnabled) => nameof(MainWindowViewModel.SelectedInstrumentNewLowSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.NewLowSoundPath) => nameof(MainWindowViewModel.SelectedInstrumentNewLowSoundPath),
        _ => null,
    };

    /// <summary>Returns the resolved appearance property.</summary>
    public string? ResolveAppearanceProperty(string propertyName) => propertyName switch
    {
        nameof(AppearanceViewModel.SelectedTheme) => nameof(MainWindowViewModel.SelectedAppearanceTheme),
        nameof(AppearanceViewModel.MainBackground) => nameof(MainWindowViewModel.ThemeMainBackground),
        nameof(AppearanceViewModel.OuterBackground) => nameof(MainWindowViewModel.ThemeOuterBackground),
        nameof(AppearanceViewModel.GroupBackground) => nameof(MainWindowViewModel.ThemeGroupBackground),
        nameof(AppearanceViewModel.BorderBrush) => nameof(MainWindowViewModel.ThemeBorderBrush),
        nameof(AppearanceViewModel.CaptionForeground) => nameof(MainWindowViewModel.ThemeCaptionForeground),
        nameof(AppearanceViewModel.ValueForeground) => nameof(MainWindowViewModel.ThemeValueForeground),
        nameof(AppearanceViewModel.SecondaryForeground) => nameof(MainWindowViewModel.ThemeSecondaryForeground),
        nameof(AppearanceViewModel.TapeForeground) => nameof(MainWindowViewModel.ThemeTapeForeground),
        nameof(AppearanceViewModel.FooterForeground) => nameof(MainWindowViewModel.ThemeFooterForeground),
        nameof(AppearanceViewModel.CardHeaderColor) => nameof(MainWindowViewModel.CardHeaderColor),
        nameof(AppearanceViewModel.CardHeaderContent) => nameof(MainWindowViewModel.CardHeaderContent),
        nameof(AppearanceViewModel.QuoteLegendVisible) => nameof(MainWindowViewModel.QuoteLegendVisible),
        nameof(AppearanceViewModel.QuoteBidAskPriceHighlightEnabled) => nameof(MainWindowViewModel.QuoteBidAskPriceHighlightEnabled),
        nameof(AppearanceViewModel.QuoteBidAskSizeHighlightEnabled) => nameof(MainWindowViewModel.QuoteBidAskSizeHighlightEnabled),
        nameof(AppearanceViewModel.QuoteLastPriceHighlightEnabled) => nameof(MainWindowViewModel.QuoteLastPriceHighlightEnabled),
        nameof(AppearanceViewModel.HighlightMode) => nameof(MainWindowViewModel.QuoteHighlightMode),
        nameof(AppearanceViewModel.HighlightDurationMs) => nameof(MainWindowViewModel.QuoteHighlightDurationMs),
        _ => null,
    };
}
