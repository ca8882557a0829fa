/*
 * Searches instruments by a text query and returns a resolved form of a given instrument, with no
 * session streams or subscriptions involved.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IInstrumentCatalogService
{
    Task<IReadOnlyList<ResolvedInstrument>> SearchAsync(string query, CancellationToken cancellationToken = default);
    Task<ResolvedInstrument> ResolveAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default);
}
