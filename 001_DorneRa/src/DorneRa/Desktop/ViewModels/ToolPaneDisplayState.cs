/*
 * Gives three display states for a tool pane, with Expanded as the default value.
 */
namespace DorneRa.Desktop.ViewModels;

public enum ToolPaneDisplayState
{
    Expanded,
    BarOnly,
    Hidden
}
