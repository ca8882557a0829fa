/*
 * Builds a market view result from a request synchronously, with an optional cancellation token.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public interface IMarketViewProjection
{
    MarketViewProjectionResult Build(
        MarketViewProjectionRequest request,
        CancellationToken token = default);
}
