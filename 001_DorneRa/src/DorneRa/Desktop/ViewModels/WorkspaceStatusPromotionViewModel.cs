using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Promotes noteworthy connection and order events into the global status strip.
/// Keeping the predicate here lets the workspace wiring stay declarative and
/// gives the selection rules deterministic test coverage.
/// </summary>
public sealed class WorkspaceStatusPromotionViewModel
{
    /// <summary>
    /// Routine market-data notices and instrument lifecycle events remain in
    /// the Diagnostics tab. Contract discovery and unrouted broker notices
    /// still surface because they can explain missing metadata or prices.
    /// </summary>
    public bool ShouldPromoteDiagnostic(IBrokerDiagnosticsEvent entry)
    {
        // Events tied to an instrument are promoted only for connection, order or
        // contract-discovery kinds; market-data noise for one instrument stays in Diagnostics.
        if (!string.IsNullOrWhiteSpace(entry.InstrumentKey))
        {
            return entry.Kind is BrokerDiagnosticKind.Connection
                or BrokerDiagnosticKind.Order
                or BrokerDiagnosticKind.ContractDiscovery;
        }

        // Events with no instrument key are always promoted, whatever their kind.
        return true;
    }

    public bool ShouldPromoteSession(BrokerSessionSnapshot snapshot)
    {
        // The text match lets a recovered session surface even though its state is no longer a
        // failure state.
        return snapshot.State is BrokerConnectionState.Disconnected
            or BrokerConnectionState.Reconnecting
            or BrokerConnectionState.Faulted
            || snapshot.StatusMessage.Contains("Reconnected", StringComparison.OrdinalIgnoreCase);
    }
}
