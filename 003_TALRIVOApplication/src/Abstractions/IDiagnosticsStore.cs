/*
 * Persists broker diagnostics events one at a time and reads back recent ones, with take giving
 * how many to return.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IDiagnosticsStore
{
    ValueTask AppendAsync(IBrokerDiagnosticsEvent entry, CancellationToken cancellationToken = default);
    ValueTask<IReadOnlyList<IBrokerDiagnosticsEvent>> LoadRecentAsync(int take, CancellationToken cancellationToken = default);
}
