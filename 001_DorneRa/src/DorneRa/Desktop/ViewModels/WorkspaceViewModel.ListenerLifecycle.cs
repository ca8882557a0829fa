namespace DorneRa.Desktop.ViewModels;

/// <summary>Owns cancellable background listener tasks for the Workspace root.</summary>
public sealed class WorkspaceListenerLifecycle : IAsyncDisposable
{
    private readonly CancellationTokenSource _cancellation = new();
    private readonly List<Task> _listeners = [];
    private bool _started;
    private bool _disposed;

    /// <summary>Gets the started listener count for deterministic tests.</summary>
    public int ListenerCount => _listeners.Count;

    /// <summary>Starts listener factories once on the thread pool.</summary>
    public void Start(params Func<CancellationToken, Task>[] listenerFactories)
    {
        // A second Start call is ignored entirely, so factories passed to it never run.
        if (_started)
        {
            return;
        }

        _started = true;
        foreach (var listenerFactory in listenerFactories)
        {
            // Task.Run keeps a factory's synchronous prelude off the caller's thread; every
            // listener shares one token, so a single Cancel stops all of them.
            _listeners.Add(Task.Run(() => listenerFactory(_cancellation.Token)));
        }
    }

    /// <summary>Cancels listeners and waits for orderly cancellation completion.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Cancel comes before the wait so listeners observing the token can finish and let WhenAll
        // complete.
        _cancellation.Cancel();
        if (_listeners.Count > 0)
        {
            try
            {
                await Task.WhenAll(_listeners);
            }
            catch (OperationCanceledException)
            {
            }
        }

        // The source is disposed only after every listener has ended, so none reads a disposed
        // token.
        _cancellation.Dispose();
    }
}
