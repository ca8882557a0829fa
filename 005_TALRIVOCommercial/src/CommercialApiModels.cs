/*
 * Immutable records for registration, entitlement and pairing results; each carries a signed
 * entitlement, and the first two also carry server time.
 */
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>
/// Status defaults to PENDING unless the caller supplies one.
/// </summary>
public sealed record RegistrationApiResult(
    Guid InstallationId,
    string InstallationToken,
    SignedEntitlement Entitlement,
    DateTimeOffset ServerTimeUtc,
    string Status = "PENDING");

public sealed record EntitlementApiResult(
    SignedEntitlement Entitlement,
    DateTimeOffset ServerTimeUtc,
    string Status = "ACTIVE");

public sealed record PairingApiResult(
    PairingStatus Status,
    SignedEntitlement Entitlement);
