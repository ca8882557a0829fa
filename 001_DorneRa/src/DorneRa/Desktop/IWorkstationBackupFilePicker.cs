/*
 * Chooses a backup destination parent or a manifest asynchronously, and each call returns a path
 * that may be null.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public interface IWorkstationBackupFilePicker
{
    Task<string?> ChooseDestinationParentAsync(CancellationToken token);
    Task<string?> ChooseManifestAsync(CancellationToken token);
}
