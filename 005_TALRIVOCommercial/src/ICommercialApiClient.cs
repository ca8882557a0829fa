/*
 * Defines the calls to the commercial service: registering an installation, checking its
 * entitlement, and creating and then reading a pairing challenge. Each call takes a cancellation
 * token.
 */
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

public interface ICommercialApiClient
{
    Task<RegistrationApiResult> RegisterAsync(InstallationRegistration registration, CancellationToken cancellationToken);
    /// <summary>
    /// The current entitlement id is nullable, so a check can be made when no entitlement is held.
    /// </summary>
    Task<EntitlementApiResult> CheckAsync(
        Guid installationId,
        string installationToken,
        string appVersion,
        Guid? currentEntitlementId,
        CancellationToken cancellationToken);
    Task<PairingChallenge> CreatePairingAsync(string installationToken, CancellationToken cancellationToken);
    Task<PairingApiResult> GetPairingAsync(Guid pairingId, string installationToken, CancellationToken cancellationToken);
}
