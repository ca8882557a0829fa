/*
 * Runs a set of background listeners that share one cancellation token. On disposal it cancels
 * that token, waits for every listener and then releases the token source.
 */
namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspaceListenerLifecycle : IAsyncDisposable
{
    private readonly CancellationTokenSource _cancellation = new();
    private readonly List<Task> _listeners = [];
    private bool _started;
    private bool _disposed;

    public int ListenerCount => _listeners.Count;

    public void Start(params Func<CancellationToken, Task>[] listenerFactories)
    {
        // A second Start call does nothing, even with different factories.
        if (_started)
        {
            return;
        }

        _started = true;
        foreach (var listenerFactory in listenerFactories)
        {
            // CancellationToken.None keeps Task.Run itself from being cancelled. Each listener
            // still receives the shared token.
            _listeners.Add(Task.Run(() => listenerFactory(_cancellation.Token), CancellationToken.None));
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Repeated disposal returns at once.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _cancellation.Cancel();
        if (_listeners.Count > 0)
        {
            try
            {
                // Listeners that end through cancellation surface here as
                // OperationCanceledException and are ignored. Any other exception propagates out
                // of DisposeAsync.
                await Task.WhenAll(_listeners);
            }
            catch (OperationCanceledException)
            {
            }
        }

        _cancellation.Dispose();
    }
}
