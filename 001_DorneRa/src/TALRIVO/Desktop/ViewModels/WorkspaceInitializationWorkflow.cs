/*
 * Makes the stateless startup decisions: whether to initialize, the title to show, whether to save
 * the layout, and whether to auto-connect.
 */
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspaceInitializationWorkflow
{
    public string ReadyStatusMessage => "Workspace ready.";

    public bool ShouldInitialize(bool initialized)
    {
        return !initialized;
    }

    public string ResolveWorkspaceTitle(WorkspaceLayoutDocument layout)
    {
        // A null, empty or whitespace name, such as "  ", falls back to the fixed default title.
        return string.IsNullOrWhiteSpace(layout.WorkspaceName)
            ? "TALRIVO Workspace"
            : layout.WorkspaceName;
    }

    public bool ShouldPersistLayoutAfterSnapshot(bool layoutChanged)
    {
        return layoutChanged;
    }

    public WorkspaceAutoConnectDecision EvaluateAutoConnect(
        bool autoConnectAttempted,
        bool autoConnectEnabled,
        BrokerConnectionState sessionState)
    {
        // For example, not yet attempted, enabled and Disconnected gives true. Any other state
        // gives false.
        var shouldConnect = !autoConnectAttempted
            && autoConnectEnabled
            && sessionState == BrokerConnectionState.Disconnected;
        // Both constructor arguments receive the same value.
        return new WorkspaceAutoConnectDecision(shouldConnect, shouldConnect);
    }
}
