/*
 * Kinds of workspace item. WorkspacePanelLayout sizes TwsPanel items in its own way.
 */
namespace TALRIVO.Domain;

public enum WorkspaceItemKind
{
    TwsPanel = 0,
    DashboardCard = 1,
    EventsPanel = 2,
    PositionsPanel = 3
}
