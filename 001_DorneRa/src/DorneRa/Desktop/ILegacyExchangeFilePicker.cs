/*
 * Chooses a source or destination path asynchronously for a legacy exchange family, and each
 * result may be null and can be cancelled by token.
 */
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public interface ILegacyExchangeFilePicker
{
    Task<string?> ChooseSourceAsync(LegacyExchangeFamily family, CancellationToken token);
    Task<string?> ChooseDestinationAsync(LegacyExchangeFamily family, CancellationToken token);
}
