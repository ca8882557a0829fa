/*
 * Wraps the broker connect and disconnect calls, then reads the session snapshot's status message
 * to build the command result.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceSessionCommandWorkflow
{
    public async Task<WorkspaceSessionCommandResult> ConnectAsync(
        BrokerSessionOptions options,
        Func<BrokerSessionOptions, CancellationToken, Task> connectAsync,
        Func<BrokerSessionSnapshot> getSessionSnapshot,
        CancellationToken cancellationToken = default)
    {
        // An exception from connecting or from reading the snapshot becomes a Failure carrying its
        // message. Cancellation is caught the same way.
        try
        {
            await connectAsync(options, cancellationToken);
            // The snapshot is read only after the connect completes, so its message reflects the
            // state after connecting.
            return WorkspaceSessionCommandResult.Success(getSessionSnapshot().StatusMessage);
        }
        catch (Exception exception)
        {
            return WorkspaceSessionCommandResult.Failure(exception.Message);
        }
    }

    public async Task<WorkspaceSessionCommandResult> DisconnectAsync(
        Func<CancellationToken, Task> disconnectAsync,
        Func<BrokerSessionSnapshot> getSessionSnapshot,
        CancellationToken cancellationToken = default)
    {
        // Unlike ConnectAsync, exceptions from disconnecting or from reading the snapshot reach
        // the caller.
        await disconnectAsync(cancellationToken);
        return WorkspaceSessionCommandResult.Success(getSessionSnapshot().StatusMessage);
    }
}
