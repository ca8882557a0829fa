/*
 * Translates property names from separate areas (server session, summary, tool pane, canvas,
 * search, selected instrument detail, appearance) into the names used at the workspace level, and
 * decides which names should be persisted. Each Resolve method returns the mapped name for a
 * listed input and null for anything else, including null. Each Should method returns a bool.
 * Matching is exact and case-sensitive, and the class holds no state, so calls can come in any
 * order. The result depends on which method the caller picks, because the same input name can map
 * differently in different methods.
 */
namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspaceFacadePropertyRouter
{
    /// <summary>
    /// Returns false for every input, null included, so no server session property asks for a
    /// summary refresh through this method.
    /// </summary>
    public bool ShouldRefreshWorkspaceSummaryForServerSessionProperty(string? propertyName)
    {
        return false;
    }

    /// <summary>
    /// Only these two exact names return true. Matching is ordinal, so "autoconnect" or null
    /// returns false.
    /// </summary>
    public bool ShouldPersistServerSessionProperty(string? propertyName)
    {
        return propertyName is "AutoConnect" or "SelectedServerProfile";
    }

    /// <summary>
    /// "Summary" maps to WorkspaceSummary here, but ResolveSelectedDetailProperty maps the same
    /// name to SelectedInstrumentSummary. The caller must route each source to the right method.
    /// </summary>
    public string? ResolveWorkspaceSummaryProperty(string? propertyName)
    {
        return propertyName == "Summary" ? "WorkspaceSummary" : null;
    }

    /// <summary>
    /// True for exactly these four names. Any other name, or null, is not persisted through this
    /// check.
    /// </summary>
    public bool ShouldPersistToolPaneProperty(string? propertyName)
    {
        return propertyName is "ToolPaneHeight"
            or "ToolPaneCollapsed"
            or "SelectedToolTab"
            or "SelectedSettingsTab";
    }

    /// <summary>
    /// Only the two canvas dimensions are forwarded, each gaining a "Workspace" prefix. For
    /// example, "CanvasHeight" becomes "WorkspaceCanvasHeight".
    /// </summary>
    public string? ResolveWorkspaceCanvasProperty(string? propertyName)
    {
        return propertyName switch
        {
            "CanvasWidth" => "WorkspaceCanvasWidth",
            "CanvasHeight" => "WorkspaceCanvasHeight",
            _ => null
        };
    }

    /// <summary>
    /// Both listed names map to themselves. Any other search property yields null and is not
    /// forwarded.
    /// </summary>
    public string? ResolveSearchProperty(string? propertyName)
    {
        return propertyName switch
        {
            "SearchText" => "SearchText",
            "SelectedSearchResult" => "SelectedSearchResult",
            _ => null
        };
    }

    /// <summary>
    /// Most arms add a "SelectedInstrument" prefix; for example, "BidPriceText" becomes
    /// "SelectedInstrumentBidPriceText". "VoiceId" is the exception and becomes
    /// "SelectedInstrumentVoice", without "Id". A detail property with no arm here resolves to null
    /// and is not forwarded.
    /// </summary>
    public string? ResolveSelectedDetailProperty(string? propertyName)
    {
        return propertyName switch
        {
            "Title" => "SelectedInstrumentTitle",
            "Summary" => "SelectedInstrumentSummary",
            "StatusBadgeText" => "SelectedInstrumentStatusBadgeText",
            "StatusBadgeBackground" => "SelectedInstrumentStatusBadgeBackground",
            "StatusBadgeForeground" => "SelectedInstrumentStatusBadgeForeground",
            "StatusBadgeToolTip" => "SelectedInstrumentStatusBadgeToolTip",
            "Feeds" => "SelectedInstrumentFeeds",
            "FeedRows" => "SelectedInstrumentFeedRows",
            "BenchmarkVisible" => "SelectedInstrumentBenchmarkVisible",
            "BenchmarkStatusText" => "SelectedInstrumentBenchmarkStatusText",
            "BenchmarkDisplayText" => "SelectedInstrumentBenchmarkDisplayText",
            "BenchmarkModeText" => "SelectedInstrumentBenchmarkModeText",
            "BenchmarkSourceBase100Text" => "SelectedInstrumentBenchmarkSourceBase100Text",
            "BenchmarkBase100Text" => "SelectedInstrumentBenchmarkBase100Text",
            "BenchmarkDeltaText" => "SelectedInstrumentBenchmarkDeltaText",
            "BenchmarkDetailText" => "SelectedInstrumentBenchmarkDetailText",
            "LastText" => "SelectedInstrumentLastText",
            "DeltaText" => "SelectedInstrumentDeltaText",
            "VolumeText" => "SelectedInstrumentVolumeText",
            "VolumeRateText" => "SelectedInstrumentVolumeRateText",
            "BidSizeText" => "SelectedInstrumentBidSizeText",
            "BidPriceText" => "SelectedInstrumentBidPriceText",
            "AskPriceText" => "SelectedInstrumentAskPriceText",
            "AskSizeText" => "SelectedInstrumentAskSizeText",
            "FiveSecondBars" => "SelectedInstrumentFiveSecondBars",
            "LowText" => "SelectedInstrumentLowText",
            "HighText" => "SelectedInstrumentHighText",
            "RangeStripText" => "SelectedInstrumentRangeStripText",
            "BrokerMessage" => "SelectedInstrumentBrokerMessage",
            "Trades" => "SelectedInstrumentTrades",
            "Depth" => "SelectedInstrumentDepth",
            "TapeEnabled" => "SelectedInstrumentTapeEnabled",
            "TrendPanelEnabled" => "SelectedInstrumentTrendPanelEnabled",
            "ChartPanelEnabled" => "SelectedInstrumentChartPanelEnabled",
            "TapeDisplayMode" => "SelectedInstrumentTapeDisplayMode",
            "ChartBarInterval" => "SelectedInstrumentChartBarInterval",
            "ChartVolumeEnabled" => "SelectedInstrumentChartVolumeEnabled",
            "DepthEnabled" => "SelectedInstrumentDepthEnabled",
            "DepthToggleEnabled" => "SelectedInstrumentDepthToggleEnabled",
            "VoiceMode" => "SelectedInstrumentVoiceMode",
            "VoiceValueMode" => "SelectedInstrumentVoiceValueMode",
            "VoiceId" => "SelectedInstrumentVoice",
            "VoiceTimerSeconds" => "SelectedInstrumentVoiceTimerSeconds",
            "VoiceIncludeInstrumentName" => "SelectedInstrumentVoiceIncludeInstrumentName",
            "VoiceIncludeUnit" => "SelectedInstrumentVoiceIncludeUnit",
            "VoiceIntegerDigitsToDrop" => "SelectedInstrumentVoiceIntegerDigitsToDrop",
            "VoiceFractionDigitsToSpeak" => "SelectedInstrumentVoiceFractionDigitsToSpeak",
            "PriceMoveSoundEnabled" => "SelectedInstrumentPriceMoveSoundEnabled",
            "PriceMoveSoundPath" => "SelectedInstrumentPriceMoveSoundPath",
            "QuantityMoveSoundEnabled" => "SelectedInstrumentQuantityMoveSoundEnabled",
            "QuantityMoveSoundPath" => "SelectedInstrumentQuantityMoveSoundPath",
            "NewHighSoundEnabled" => "SelectedInstrumentNewHighSoundEnabled",
            "NewHighSoundPath" => "SelectedInstrumentNewHighSoundPath",
            "NewLowSoundEnabled" => "SelectedInstrumentNewLowSoundEnabled",
            "NewLowSoundPath" => "SelectedInstrumentNewLowSoundPath",
            _ => null
        };
    }

    /// <summary>
    /// The mapping is not a uniform prefix. Colour names gain "Theme" ("BorderBrush" becomes
    /// "ThemeBorderBrush"), and "SelectedTheme" becomes "SelectedAppearanceTheme". The two
    /// highlight names gain "Quote", and "QuoteLegendVisible" passes through unchanged.
    /// </summary>
    public string? ResolveAppearanceProperty(string? propertyName)
    {
        return propertyName switch
        {
            "SelectedTheme" => "SelectedAppearanceTheme",
            "MainBackground" => "ThemeMainBackground",
            "OuterBackground" => "ThemeOuterBackground",
            "GroupBackground" => "ThemeGroupBackground",
            "BorderBrush" => "ThemeBorderBrush",
            "CaptionForeground" => "ThemeCaptionForeground",
            "ValueForeground" => "ThemeValueForeground",
            "SecondaryForeground" => "ThemeSecondaryForeground",
            "TapeForeground" => "ThemeTapeForeground",
            "FooterForeground" => "ThemeFooterForeground",
            "DynamicEnabled" => "DynamicAppearanceEnabled",
            "QuoteLegendVisible" => "QuoteLegendVisible",
            "HighlightMode" => "QuoteHighlightMode",
            "HighlightDurationMs" => "QuoteHighlightDurationMs",
            _ => null
        };
    }
}
