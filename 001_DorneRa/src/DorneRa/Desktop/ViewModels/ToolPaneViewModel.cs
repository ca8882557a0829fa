/*
 * Holds the tool pane's height, its three-way display state, the selected tool and settings tabs,
 * and a compact-layout flag for server settings, and exposes derived booleans, labels and grid
 * definitions for binding. The generated change hooks run each assigned height or tab name through
 * WorkspacePanelLayout. When that changes the value, the hook writes the corrected value back and
 * returns, and the nested assignment raises the dependent notifications. The computed properties
 * have no fields of their own, so each hook announces the ones that depend on its field.
 * ApplyWindowLayout restores saved state, while SyncHeightFromView and SetContentWidth feed view
 * measurements back in.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class ToolPaneViewModel : ObservableObject
{
    /// <summary>
    /// Content-width breakpoint below which Server settings stack the label
    /// above the session info.
    /// </summary>
    public const double CompactServerLayoutThreshold = 980d;

    /// <summary>
    /// The initializer does not go through the change hook, so 260 is clamped only if it is
    /// assigned again.
    /// </summary>
    [ObservableProperty]
    private double toolPaneHeight = 260d;

    /// <summary>Tri-state tool panel display (Expanded → BarOnly → Hidden).</summary>
    [ObservableProperty]
    private ToolPaneDisplayState displayState = ToolPaneDisplayState.BarOnly;

    [ObservableProperty]
    private string selectedToolTab = "Selection";

    [ObservableProperty]
    private string selectedSettingsTab = "Server";

    /// <summary>
    /// Written only by SetContentWidth, and it decides the four Server grid properties below.
    /// </summary>
    [ObservableProperty]
    private bool compactServerSettingsLayout;

    /// <summary>True when the tray is not fully expanded.</summary>
    public bool ToolPaneCollapsed
    {
        get => DisplayState != ToolPaneDisplayState.Expanded;
        // Collapsing keeps Hidden if the bar is already hidden and otherwise gives BarOnly, so
        // setting true never hides an expanded or bar-only pane. Setting false always expands,
        // even from Hidden.
        set => DisplayState = value
            ? (ToolBarHidden ? ToolPaneDisplayState.Hidden : ToolPaneDisplayState.BarOnly)
            : ToolPaneDisplayState.Expanded;
    }

    public bool ToolPaneExpanded => DisplayState == ToolPaneDisplayState.Expanded;

    public bool ToolBarHidden => DisplayState == ToolPaneDisplayState.Hidden;

    public bool ToolBarVisible => !ToolBarHidden;

    public bool ToolBarOnly => DisplayState == ToolPaneDisplayState.BarOnly;

    public string ToolPaneStateText => ToolPaneCollapsed ? "Closed" : "Open";

    /// <summary>
    /// The "0" format rounds to whole pixels, so 260.6 shows as "261px".
    /// </summary>
    public string ToolPaneHeightLabel => $"{ToolPaneHeight:0}px";

    public bool IsSelectionToolActive => IsToolActive("Selection");

    public bool IsSearchToolActive => IsToolActive("Search");

    public bool IsDiagnosticsToolActive => IsToolActive("Diagnostics");

    public bool IsOperationsToolActive => IsToolActive("Operations");

    public bool IsSettingsToolActive => IsToolActive("Settings");

    public bool IsAppearanceSettingsActive => IsSettingsTabActive("Appearance");

    public bool IsWorkspaceSettingsActive => IsSettingsTabActive("Workspace");

    public bool IsAudioSettingsActive => IsSettingsTabActive("Audio");

    public bool IsServerSettingsActive => IsSettingsTabActive("Server");

    // --- Server settings responsive layout --------------------------------
    //
    // At ≥ the compact threshold the label & session columns sit side by side.
    // Below the threshold the two stack, label above session, so each has
    // full tool-pane width to render.

    public string ServerSettingsColumnDefinitions =>
        CompactServerSettingsLayout ? "*" : "360,*";

    /// <summary>
    /// Compact mode uses one star column with two Auto rows, while wide mode uses one row with a
    /// 360-wide label column beside a star column.
    /// </summary>
    public string ServerSettingsRowDefinitions =>
        CompactServerSettingsLayout ? "Auto,Auto" : "*";

    /// <summary>
    /// Together with ServerSessionRow, this puts the session block at column 1, row 0 when wide and
    /// at column 0, row 1 when compact.
    /// </summary>
    public int ServerSessionColumn => CompactServerSettingsLayout ? 0 : 1;

    public int ServerSessionRow => CompactServerSettingsLayout ? 1 : 0;

    public void ApplyWindowLayout(WindowLayoutDocument window)
    {
        // Saved values go through the same clamping and normalization hooks as any other
        // assignment, so an out-of-range height or a tab name that differs from its normalized
        // form is corrected here.
        ToolPaneHeight = window.ToolPaneHeight;
        // Hidden wins over the collapsed flag, so only when both flags are false does the pane
        // come back Expanded.
        DisplayState = window.ToolBarHidden
            ? ToolPaneDisplayState.Hidden
            : window.ToolPaneCollapsed ? ToolPaneDisplayState.BarOnly : ToolPaneDisplayState.Expanded;
        SelectedToolTab = window.SelectedToolTab;
        SelectedSettingsTab = window.SelectedSettingsTab;
    }

    public void SyncHeightFromView(double height)
    {
        // While the pane is not expanded, a measured height never overwrites the stored one, and
        // zero or negative heights are also ignored.
        if (ToolPaneCollapsed || height <= 0d)
        {
            return;
        }

        // The value is clamped before the comparison, so a view height past the limit is measured
        // against the limit rather than the raw number.
        var clamped = WorkspacePanelLayout.ClampToolPaneHeight(height);
        // Only push the clamped value back if it differs by more than half a
        // pixel; otherwise a stream of tiny grid-splitter updates triggers a
        // layout feedback loop.
        if (Math.Abs(clamped - ToolPaneHeight) <= 0.5)
        {
            return;
        }

        ToolPaneHeight = clamped;
    }

    /// <summary>
    /// Recomputes the responsive layout flags from the tool pane's current
    /// content width so the server settings panel can pivot between the
    /// paired layout and the stacked layout.
    /// </summary>
    public void SetContentWidth(double width)
    {
        // A zero or negative width leaves the current flag unchanged.
        if (width <= 0d)
        {
            return;
        }

        // A width of 979 gives the stacked layout, while exactly 980 keeps the side-by-side
        // layout.
        CompactServerSettingsLayout = width < CompactServerLayoutThreshold;
    }

    public void SelectToolTab(string tab)
    {
        SelectedToolTab = WorkspacePanelLayout.NormalizeToolTab(tab);
        // Choosing a tool also expands the pane, even from Hidden.
        ToolPaneCollapsed = false;
    }

    public void SelectSettingsTab(string tab)
    {
        // Unlike SelectToolTab, this leaves the display state unchanged.
        SelectedSettingsTab = WorkspacePanelLayout.NormalizeSettingsTab(tab);
    }

    public void Toggle()
    {
        // Cycles Expanded → BarOnly → Hidden → Expanded, and any other enum value also goes to
        // Expanded.
        DisplayState = DisplayState switch
        {
            ToolPaneDisplayState.Expanded => ToolPaneDisplayState.BarOnly,
            ToolPaneDisplayState.BarOnly => ToolPaneDisplayState.Hidden,
            _ => ToolPaneDisplayState.Expanded
        };
    }

    partial void OnToolPaneHeightChanged(double value)
    {
        var clamped = WorkspacePanelLayout.ClampToolPaneHeight(value);
        // A height more than 0.0001 from its clamped form is written back, and the nested set
        // re-enters this hook in range and raises the label notification then.
        if (Math.Abs(clamped - value) > 0.0001)
        {
            ToolPaneHeight = clamped;
            return;
        }

        OnPropertyChanged(nameof(ToolPaneHeightLabel));
    }

    partial void OnDisplayStateChanged(ToolPaneDisplayState value)
    {
        // None of these derived members has its own field, so every change of DisplayState must
        // announce each one.
        OnPropertyChanged(nameof(ToolPaneCollapsed));
        OnPropertyChanged(nameof(ToolPaneExpanded));
        OnPropertyChanged(nameof(ToolBarHidden));
        OnPropertyChanged(nameof(ToolBarVisible));
        OnPropertyChanged(nameof(ToolBarOnly));
        OnPropertyChanged(nameof(ToolPaneStateText));
    }

    partial void OnSelectedToolTabChanged(string value)
    {
        var normalized = WorkspacePanelLayout.NormalizeToolTab(value);
        // The ordinal comparison means a name that differs from its normalized form only in letter
        // case is still rewritten.
        if (!string.Equals(normalized, value, StringComparison.Ordinal))
        {
            SelectedToolTab = normalized;
            return;
        }

        OnPropertyChanged(nameof(IsSelectionToolActive));
        OnPropertyChanged(nameof(IsSearchToolActive));
        OnPropertyChanged(nameof(IsDiagnosticsToolActive));
        OnPropertyChanged(nameof(IsOperationsToolActive));
        OnPropertyChanged(nameof(IsSettingsToolActive));
    }

    partial void OnSelectedSettingsTabChanged(string value)
    {
        var normalized = WorkspacePanelLayout.NormalizeSettingsTab(value);
        if (!string.Equals(normalized, value, StringComparison.Ordinal))
        {
            SelectedSettingsTab = normalized;
            return;
        }

        OnPropertyChanged(nameof(IsAppearanceSettingsActive));
        OnPropertyChanged(nameof(IsWorkspaceSettingsActive));
        OnPropertyChanged(nameof(IsAudioSettingsActive));
        OnPropertyChanged(nameof(IsServerSettingsActive));
    }

    partial void OnCompactServerSettingsLayoutChanged(bool value)
    {
        OnPropertyChanged(nameof(ServerSettingsColumnDefinitions));
        OnPropertyChanged(nameof(ServerSettingsRowDefinitions));
        OnPropertyChanged(nameof(ServerSessionColumn));
        OnPropertyChanged(nameof(ServerSessionRow));
    }

    private bool IsToolActive(string tab)
    {
        // The match ignores case, but the stored tab is already normalized by the hook.
        return SelectedToolTab.Equals(tab, StringComparison.OrdinalIgnoreCase);
    }

    private bool IsSettingsTabActive(string tab)
    {
        return SelectedSettingsTab.Equals(tab, StringComparison.OrdinalIgnoreCase);
    }
}
