using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// View-model workflows extracted from the workspace composition surface.
/// </summary>
public sealed class WorkspaceLayoutConfigurationViewModel
{
    /// <summary>Creates the layout document.</summary>
    public WorkspaceLayoutDocument Build(
        WorkspaceLayoutDocument current,
        IReadOnlyList<WorkspaceItemLayout> items,
        AppearanceThemeOption selectedAppearanceTheme,
        bool dynamicAppearanceEnabled,
        BrokerSessionOptions connection,
        IReadOnlyList<BrokerConnectionProfile> connectionProfiles,
        double workspaceZoom,
        double toolPaneHeight,
        bool toolPaneCollapsed,
        string? selectedToolTab,
        string? selectedSettingsTab,
        TimeZoneOptionViewModel? selectedTimeZone,
        BrokerOperationSettings operationSettings,
        bool quoteLegendVisible = true,
        QuoteHighlightMode quoteHighlightMode = QuoteHighlightMode.Background,
        int quoteHighlightDurationMs = 1000,
        bool quoteBidAskPriceHighlightEnabled = true,
        bool quoteBidAskSizeHighlightEnabled = true,
        bool quoteLastPriceHighlightEnabled = true,
        bool toolBarHidden = false,
        CardHeaderColorMode? cardHeaderColor = null,
        CardHeaderContent? cardHeaderContent = null) =>
        current with
        {
            Theme = selectedAppearanceTheme.Id,
            DynamicAppearance = dynamicAppearanceEnabled,
            QuoteLegendVisible = quoteLegendVisible,
            QuoteHighlightMode = quoteHighlightMode,
            QuoteBidAskPriceHighlightEnabled = quoteBidAskPriceHighlightEnabled,
            QuoteBidAskSizeHighlightEnabled = quoteBidAskSizeHighlightEnabled,
            QuoteLastPriceHighlightEnabled = quoteLastPriceHighlightEnabled,
            QuoteHighlightDurationMs = Math.Clamp(quoteHighlightDurationMs, 100, 5000),
            Connection = connection,
            ConnectionProfiles = connectionProfiles.ToList(),
            Operations = operationSettings.Normalize(),
            Items = items.ToList(),
            Window = current.Window with
            {
                WorkspaceZoom = workspaceZoom,
                ToolPaneHeight = toolPaneHeight,
                ToolPaneCollapsed = toolPaneCollapsed,
                SelectedToolTab = selectedToolTab,
                SelectedSettingsTab = selectedSettingsTab,
                DisplayTimeZoneId = selectedTimeZone?.Id ?? WorkspaceTimeZone.DefaultId,
                ToolBarHidden = toolBarHidden,
                CardHeaderColor = cardHeaderColor ?? (CardHeaderColorMode?)current.Window.CardHeaderColor,
                CardHeaderContent = cardHeaderContent ?? (CardHeaderContent?)current.Window.CardHeaderContent,
            },
        };

    /// <summary>Applies window state.</summary>
    public WorkspaceLayoutDocument ApplyWindowState(
        WorkspaceLayoutDocument current,
        double width,
        double height,
        double x,
        double y,
        bool isMaximized) =>
        current with
        {
            Window = current.Window with
            {
                Width = width,
                Height = height,
                X = x,
                Y = y,
                IsMaximized = isMaximized,
            },
        };
}
