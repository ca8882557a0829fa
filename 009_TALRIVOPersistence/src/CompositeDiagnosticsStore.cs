using TALRIVO.Domain;
using TALRIVO.Application.Abstractions;

namespace TALRIVO.Persistence;

public sealed class CompositeDiagnosticsStore : IDiagnosticsStore
{
    private readonly IReadOnlyList<IDiagnosticsStore> _stores;

    public CompositeDiagnosticsStore(params IDiagnosticsStore[] stores)
    {
        // Null entries are dropped, so the first non-null store becomes the main store that reads
        // use.
        _stores = stores.Where(store => store is not null).ToArray();
    }

    public async ValueTask AppendAsync(IBrokerDiagnosticsEvent entry, CancellationToken cancellationToken = default)
    {
        Exception? primaryException = null;

        for (var index = 0; index < _stores.Count; index++)
        {
            try
            {
                await _stores[index].AppendAsync(entry, cancellationToken);
            }
            catch (Exception exception) when (index > 0 && exception is not OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Reached for any failure of the first store and for cancellation from any store.
                // A later one replaces an earlier one, and the loop still writes to the remaining
                // stores before rethrowing.
                primaryException = exception;
            }
        }

        if (primaryException is not null)
        {
            throw primaryException;
        }
    }

    public async ValueTask<IReadOnlyList<IBrokerDiagnosticsEvent>> LoadRecentAsync(int take, CancellationToken cancellationToken = default)
    {
        if (_stores.Count == 0)
        {
            // With no stores configured, appends do nothing and reads return an empty list.
            return Array.Empty<IBrokerDiagnosticsEvent>();
        }

        return await _stores[0].LoadRecentAsync(take, cancellationToken);
    }
}
