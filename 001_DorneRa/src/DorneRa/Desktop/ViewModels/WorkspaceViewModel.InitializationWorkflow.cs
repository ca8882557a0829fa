using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// View-model workflows extracted from the workspace composition surface.
/// </summary>
public sealed class WorkspaceInitializationWorkflow
{
    /// <summary>Gets the ready status message.</summary>
    public string ReadyStatusMessage => "Workspace ready.";

    /// <summary>Determines whether should initialize.</summary>
    public bool ShouldInitialize(bool initialized) => !initialized;

    /// <summary>Resolves the workspace title.</summary>
    public string ResolveWorkspaceTitle(WorkspaceLayoutDocument layout) =>
        string.IsNullOrWhiteSpace(layout.WorkspaceName)
            ? "TALRIVO Workspace"
            : layout.WorkspaceName;

    /// <summary>Determines whether should persist layout after snapshot.</summary>
    public bool ShouldPersistLayoutAfterSnapshot(bool layoutChanged) => layoutChanged;

    /// <summary>Evaluates auto connect state transitions.</summary>
    public WorkspaceAutoConnectDecision EvaluateAutoConnect(
        bool autoConnectAttempted,
        bool autoConnectEnabled,
        BrokerConnectionState sessionState)
    {
        // Auto-connect runs at most once per session, and only from a disconnected state, so a
        // manual disconnect is not undone by a later evaluation.
        var shouldConnect = !autoConnectAttempted
                            && autoConnectEnabled
                            && sessionState == BrokerConnectionState.Disconnected;
        // The attempt is marked only when a connection is started; while auto-connect is off or
        // the session is not disconnected, a later evaluation can still connect.
        return new WorkspaceAutoConnectDecision(
            ShouldConnect: shouldConnect,
            ShouldMarkAttempted: shouldConnect);
    }
}

/// <summary>Represents workspace auto connect decision.</summary>
public sealed record WorkspaceAutoConnectDecision(
    bool ShouldConnect,
    bool ShouldMarkAttempted);
