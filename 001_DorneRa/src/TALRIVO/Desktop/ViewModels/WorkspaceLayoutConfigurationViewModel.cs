/*
 * Produces updated copies of a workspace layout document from current settings. Both methods use
 * "with" expressions, so the passed-in document is left unchanged and every field not named
 * carries over. Build replaces appearance, connection, operation, item and tool-pane settings.
 * ApplyWindowState replaces only window geometry and the maximized flag.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspaceLayoutConfigurationViewModel
{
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
        string selectedToolTab,
        string selectedSettingsTab,
        TimeZoneOptionViewModel? selectedTimeZone,
        BrokerOperationSettings operationSettings,
        bool quoteLegendVisible = true,
        QuoteHighlightMode quoteHighlightMode = QuoteHighlightMode.BothMonochrome,
        int quoteHighlightDurationMs = 1000)
    {
        // ToList creates new lists, so the stored document does not share the caller's list
        // instances.
        return current with
        {
            Theme = selectedAppearanceTheme.Id,
            DynamicAppearance = dynamicAppearanceEnabled,
            QuoteLegendVisible = quoteLegendVisible,
            QuoteHighlightMode = quoteHighlightMode,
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
                DisplayTimeZoneId = selectedTimeZone?.Id ?? WorkspaceTimeZone.DefaultId
            }
        };
    }

    public WorkspaceLayoutDocument ApplyWindowState(
        WorkspaceLayoutDocument current,
        double width,
        double height,
        double x,
        double y,
        bool isMaximized)
    {
        // Tool pane, zoom and time zone settings carry over from current.Window. DebugWindowOpen
        // is assigned its existing value, so it stays the same.
        return current with
        {
            Window = current.Window with
            {
                Width = width,
                Height = height,
                X = x,
                Y = y,
                IsMaximized = isMaximized,
                DebugWindowOpen = current.Window.DebugWindowOpen
            }
        };
    }
}
