/*
 * Fans each diagnostics event out to several stores in order, and the debug window's settings can
 * switch off the text file and SQLite stores. Errors from the first store, and any cancellation,
 * reach the caller only after every store has been tried. Errors from the other stores are
 * ignored. Recent events are read back from the first store alone.
 */
using TALRIVO.Domain;
using TALRIVO.Application.Abstractions;

namespace TALRIVO.Persistence;

public sealed class CompositeDiagnosticsStore : IDiagnosticsStore, IConfigurableDiagnosticsStore
{
    private readonly IReadOnlyList<IDiagnosticsStore> _stores;
    // Until the debug window's choices arrive, every store records.
    private volatile bool _recordFile = true;
    private volatile bool _recordSqlite = true;

    public CompositeDiagnosticsStore(params IDiagnosticsStore[] stores)
    {
        // Nulls are dropped here, so index 0 is the first non-null store passed in.
        _stores = stores.Where(store => store is not null).ToArray();
    }

    /// <summary>The text file and SQLite stores append only while their recording is chosen.</summary>
    public void ConfigureRecording(DebugWindowSettings settings)
    {
        _recordFile = settings.RecordFile;
        _recordSqlite = settings.RecordSqlite;
    }

    public async ValueTask AppendAsync(IBrokerDiagnosticsEvent entry, CancellationToken cancellationToken = default)
    {
        Exception? primaryException = null;

        for (var index = 0; index < _stores.Count; index++)
        {
            // The && pairs bind before ||, so each store type is skipped only when its own flag is
            // off.
            if (_stores[index] is TextFileDiagnosticsStore && !_recordFile || _stores[index] is SqliteDiagnosticsStore && !_recordSqlite)
                continue;
            try
            {
                await _stores[index].AppendAsync(entry, cancellationToken);
            }
            catch (Exception exception) when (index > 0 && exception is not OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // When several exceptions are kept, a later one replaces an earlier one, so only
                // the last is thrown.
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
            return Array.Empty<IBrokerDiagnosticsEvent>();
        }

        // Reads ignore the recording flags.
        return await _stores[0].LoadRecentAsync(take, cancellationToken);
    }
}
