/*
 * Answers instrument search and resolution by passing each call and its cancellation token
 * straight to the injected broker session client, keeping no state of its own.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.IB.Services;

public sealed class OfficialInstrumentCatalogService : IInstrumentCatalogService
{
    private readonly IBrokerSessionClient _sessionClient;

    public OfficialInstrumentCatalogService(IBrokerSessionClient sessionClient)
    {
        _sessionClient = sessionClient;
    }

    public Task<IReadOnlyList<ResolvedInstrument>> SearchAsync(string query, CancellationToken cancellationToken = default)
        => _sessionClient.SearchAsync(query, cancellationToken);

    /// <summary>
    /// Any result or exception comes from the session client unchanged.
    /// </summary>
    public Task<ResolvedInstrument> ResolveAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default)
        => _sessionClient.ResolveAsync(instrument, cancellationToken);
}
