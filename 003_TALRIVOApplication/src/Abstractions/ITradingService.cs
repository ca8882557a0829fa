/*
 * Reports asynchronously whether trading is available; the interface has no other operation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Application.Abstractions;

public interface ITradingService
{
    Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default);
}
