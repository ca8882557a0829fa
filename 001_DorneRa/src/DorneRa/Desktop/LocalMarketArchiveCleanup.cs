using TALRIVO.Commercial;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// Startup's pass over a planned local archive cleanup, with the cloud's removed sources when a
/// storage client exists.
/// </summary>
internal static class LocalMarketArchiveCleanup
{
    public static Task ReconcileAsync(
        string root,
        ICloudStorageClient? storage,
        int activeMaximum,
        CancellationToken cancellationToken = default) =>
        LocalMarketStorage.ReconcileAsync(
            root,
            storage is null ? null : storage.RemovedSourcesAsync,
            activeMaximum,
            cancellationToken);
}
