using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Application.Abstractions;

/// <summary>
/// Append-only sink for runtime trace entries.
/// </summary>
public interface IRuntimeTraceStore
{
    ValueTask AppendAsync(RuntimeTraceEntry entry, CancellationToken cancellationToken = default);
}
