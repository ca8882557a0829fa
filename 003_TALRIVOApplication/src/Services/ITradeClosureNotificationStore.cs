/*
 * Claims a completed trade closure, and the bool reports whether the claim succeeded.
 */
namespace TALRIVO.Application.Services;

public interface ITradeClosureNotificationStore
{
    Task<bool> TryClaimAsync(
        CompletedTradeClosure closure,
        CancellationToken token = default);
}
