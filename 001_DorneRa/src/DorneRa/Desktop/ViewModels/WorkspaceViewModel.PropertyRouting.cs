using DorneRa.Domain;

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
        nameof(WorkspaceViewModel.Summary) => nameof(WorkspaceViewModel.WorkspaceSummary),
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
        nameof(WorkspaceCanvasViewModel.CanvasWidth) => nameof(WorkspaceViewModel.WorkspaceCanvasWidth),
        nameof(WorkspaceCanvasViewModel.CanvasHeight) => nameof(WorkspaceViewModel.WorkspaceCanvasHeight),
        _ => null,
    };

    /// <summary>Returns the resolved search property.</summary>
    public string? ResolveSearchProperty(string propertyName) => propertyName switch
    {
        nameof(WorkspaceSearchViewModel.SearchText) => nameof(WorkspaceViewModel.SearchText),
        nameof(WorkspaceSearchViewModel.SelectedSearchResult) => nameof(WorkspaceViewModel.SelectedSearchResult),
        _ => null,
    };

    /// <summary>Returns the resolved selected detail property.</summary>
    public string? ResolveSelectedDetailProperty(string propertyName) => propertyName switch
    {
        nameof(SelectedInstrumentDetailViewModel.Title) => nameof(WorkspaceViewModel.SelectedInstrumentTitle),
        nameof(SelectedInstrumentDetailViewModel.Summary) => nameof(WorkspaceViewModel.SelectedInstrumentSummary),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeText) => nameof(WorkspaceViewModel.SelectedInstrumentStatusBadgeText),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeBackground) => nameof(WorkspaceViewModel.SelectedInstrumentStatusBadgeBackground),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeForeground) => nameof(WorkspaceViewModel.SelectedInstrumentStatusBadgeForeground),
        nameof(SelectedInstrumentDetailViewModel.StatusBadgeToolTip) => nameof(WorkspaceViewModel.SelectedInstrumentStatusBadgeToolTip),
        nameof(SelectedInstrumentDetailViewModel.Feeds) => nameof(WorkspaceViewModel.SelectedInstrumentFeeds),
        nameof(SelectedInstrumentDetailViewModel.FeedRows) => nameof(WorkspaceViewModel.SelectedInstrumentFeedRows),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkVisible) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkVisible),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkStatusText) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkStatusText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkDisplayText) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkDisplayText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkModeText) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkModeText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkSourceBase100Text) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkSourceBase100Text),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkBase100Text) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkBase100Text),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkDeltaText) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkDeltaText),
        nameof(SelectedInstrumentDetailViewModel.BenchmarkDetailText) => nameof(WorkspaceViewModel.SelectedInstrumentBenchmarkDetailText),
        nameof(SelectedInstrumentDetailViewModel.LastText) => nameof(WorkspaceViewModel.SelectedInstrumentLastText),
        nameof(SelectedInstrumentDetailViewModel.DeltaText) => nameof(WorkspaceViewModel.SelectedInstrumentDeltaText),
        nameof(SelectedInstrumentDetailViewModel.VolumeText) => nameof(WorkspaceViewModel.SelectedInstrumentVolumeText),
        nameof(SelectedInstrumentDetailViewModel.VolumeRateText) => nameof(WorkspaceViewModel.SelectedInstrumentVolumeRateText),
        nameof(SelectedInstrumentDetailViewModel.BidSizeText) => nameof(WorkspaceViewModel.SelectedInstrumentBidSizeText),
        nameof(SelectedInstrumentDetailViewModel.BidPriceText) => nameof(WorkspaceViewModel.SelectedInstrumentBidPriceText),
        nameof(SelectedInstrumentDetailViewModel.AskPriceText) => nameof(WorkspaceViewModel.SelectedInstrumentAskPriceText),
        nameof(SelectedInstrumentDetailViewModel.AskSizeText) => nameof(WorkspaceViewModel.SelectedInstrumentAskSizeText),
        nameof(SelectedInstrumentDetailViewModel.FiveSecondBars) => nameof(WorkspaceViewModel.SelectedInstrumentFiveSecondBars),
        nameof(SelectedInstrumentDetailViewModel.LowText) => nameof(WorkspaceViewModel.SelectedInstrumentLowText),
        nameof(SelectedInstrumentDetailViewModel.HighText) => nameof(WorkspaceViewModel.SelectedInstrumentHighText),
        nameof(SelectedInstrumentDetailViewModel.RangeStripText) => nameof(WorkspaceViewModel.SelectedInstrumentRangeStripText),
        nameof(SelectedInstrumentDetailViewModel.BrokerMessage) => nameof(WorkspaceViewModel.SelectedInstrumentBrokerMessage),
        nameof(SelectedInstrumentDetailViewModel.Trades) => nameof(WorkspaceViewModel.SelectedInstrumentTrades),
        nameof(SelectedInstrumentDetailViewModel.Depth) => nameof(WorkspaceViewModel.SelectedInstrumentDepth),
        nameof(SelectedInstrumentDetailViewModel.TapeEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentTapeEnabled),
        nameof(SelectedInstrumentDetailViewModel.TrendPanelEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentTrendPanelEnabled),
        nameof(SelectedInstrumentDetailViewModel.ChartPanelEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentChartPanelEnabled),
        nameof(SelectedInstrumentDetailViewModel.TapeDisplayMode) => nameof(WorkspaceViewModel.SelectedInstrumentTapeDisplayMode),
        nameof(SelectedInstrumentDetailViewModel.ChartBarInterval) => nameof(WorkspaceViewModel.SelectedInstrumentChartBarInterval),
        nameof(SelectedInstrumentDetailViewModel.ChartVolumeEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentChartVolumeEnabled),
        nameof(SelectedInstrumentDetailViewModel.DepthEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentDepthEnabled),
        nameof(SelectedInstrumentDetailViewModel.DepthToggleEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentDepthToggleEnabled),
        nameof(SelectedInstrumentDetailViewModel.VoiceMode) => nameof(WorkspaceViewModel.SelectedInstrumentVoiceMode),
        nameof(SelectedInstrumentDetailViewModel.VoiceValueMode) => nameof(WorkspaceViewModel.SelectedInstrumentVoiceValueMode),
        nameof(SelectedInstrumentDetailViewModel.VoiceId) => nameof(WorkspaceViewModel.SelectedInstrumentVoice),
        nameof(SelectedInstrumentDetailViewModel.VoiceTimerSeconds) => nameof(WorkspaceViewModel.SelectedInstrumentVoiceTimerSeconds),
        nameof(SelectedInstrumentDetailViewModel.VoiceIncludeInstrumentName) => nameof(WorkspaceViewModel.SelectedInstrumentVoiceIncludeInstrumentName),
        nameof(SelectedInstrumentDetailViewModel.VoiceIncludeUnit) => nameof(WorkspaceViewModel.SelectedInstrumentVoiceIncludeUnit),
        nameof(SelectedInstrumentDetailViewModel.VoiceIntegerDigitsToDrop) => nameof(WorkspaceViewModel.SelectedInstrumentVoiceIntegerDigitsToDrop),
        nameof(SelectedInstrumentDetailViewModel.VoiceFractionDigitsToSpeak) => nameof(WorkspaceViewModel.SelectedInstrumentVoiceFractionDigitsToSpeak),
        nameof(SelectedInstrumentDetailViewModel.PriceMoveSoundEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentPriceMoveSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.PriceMoveSoundPath) => nameof(WorkspaceViewModel.SelectedInstrumentPriceMoveSoundPath),
        nameof(SelectedInstrumentDetailViewModel.QuantityMoveSoundEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentQuantityMoveSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.QuantityMoveSoundPath) => nameof(WorkspaceViewModel.SelectedInstrumentQuantityMoveSoundPath),
        nameof(SelectedInstrumentDetailViewModel.NewHighSoundEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentNewHighSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.NewHighSoundPath) => nameof(WorkspaceViewModel.SelectedInstrumentNewHighSoundPath),
        nameof(SelectedInstrumentDetailViewModel.NewLowSoundEnabled) => nameof(WorkspaceViewModel.SelectedInstrumentNewLowSoundEnabled),
        nameof(SelectedInstrumentDetailViewModel.NewLowSoundPath) => nameof(WorkspaceViewModel.SelectedInstrumentNewLowSoundPath),
        _ => null,
    };

    /// <summary>Returns the resolved appearance property.</summary>
    public string? ResolveAppearanceProperty(string propertyName) => propertyName switch
    {
        nameof(WorkspaceAppearanceViewModel.SelectedTheme) => nameof(WorkspaceViewModel.SelectedAppearanceTheme),
        nameof(WorkspaceAppearanceViewModel.MainBackground) => nameof(WorkspaceViewModel.ThemeMainBackground),
        nameof(WorkspaceAppearanceViewModel.OuterBackground) => nameof(WorkspaceViewModel.ThemeOuterBackground),
        nameof(WorkspaceAppearanceViewModel.GroupBackground) => nameof(WorkspaceViewModel.ThemeGroupBackground),
        nameof(WorkspaceAppearanceViewModel.BorderBrush) => nameof(WorkspaceViewModel.ThemeBorderBrush),
        nameof(WorkspaceAppearanceViewModel.CaptionForeground) => nameof(WorkspaceViewModel.ThemeCaptionForeground),
        nameof(WorkspaceAppearanceViewModel.ValueForeground) => nameof(WorkspaceViewModel.ThemeValueForeground),
        nameof(WorkspaceAppearanceViewModel.SecondaryForeground) => nameof(WorkspaceViewModel.ThemeSecondaryForeground),
        nameof(WorkspaceAppearanceViewModel.TapeForeground) => nameof(WorkspaceViewModel.ThemeTapeForeground),
        nameof(WorkspaceAppearanceViewModel.FooterForeground) => nameof(WorkspaceViewModel.ThemeFooterForeground),
        nameof(WorkspaceAppearanceViewModel.CardHeaderColor) => nameof(WorkspaceViewModel.CardHeaderColor),
        nameof(WorkspaceAppearanceViewModel.CardHeaderContent) => nameof(WorkspaceViewModel.CardHeaderContent),
        nameof(WorkspaceAppearanceViewModel.QuoteLegendVisible) => nameof(WorkspaceViewModel.QuoteLegendVisible),
        nameof(WorkspaceAppearanceViewModel.QuoteBidAskPriceHighlightEnabled) => nameof(WorkspaceViewModel.QuoteBidAskPriceHighlightEnabled),
        nameof(WorkspaceAppearanceViewModel.QuoteBidAskSizeHighlightEnabled) => nameof(WorkspaceViewModel.QuoteBidAskSizeHighlightEnabled),
        nameof(WorkspaceAppearanceViewModel.QuoteLastPriceHighlightEnabled) => nameof(WorkspaceViewModel.QuoteLastPriceHighlightEnabled),
        nameof(WorkspaceAppearanceViewModel.HighlightMode) => nameof(WorkspaceViewModel.QuoteHighlightMode),
        nameof(WorkspaceAppearanceViewModel.HighlightDurationMs) => nameof(WorkspaceViewModel.QuoteHighlightDurationMs),
        _ => null,
    };
}
