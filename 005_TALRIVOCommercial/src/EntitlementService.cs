/*
 * Manages this installation's commercial entitlement: registering with the server, refreshing the
 * signed entitlement, reading access from the locally cached copy, and claiming an entitlement
 * through device pairing. Each path loads credential state from the store, verifies any signed
 * entitlement against the installation id, saves a new state record and then lets the access
 * policy turn the verified snapshot into a decision. Refresh, pairing and cache evaluation raise
 * HighestTrustedTimeUtc with Max and never lower it, so a local clock set back cannot move the
 * evaluation time earlier. Registration must succeed first, because refresh and pairing require a
 * non-empty installation id and token.
 */
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

public sealed class EntitlementService : IEntitlementService
{
    private readonly ICommercialApiClient _apiClient;
    private readonly IInstallationCredentialStore _credentialStore;
    private readonly EntitlementVerifier _verifier;
    /// <summary>
    /// Built in the constructor from the same time provider, so policy evaluation and the clock
    /// checks in this class read one clock.
    /// </summary>
    private readonly EntitlementAccessPolicy _accessPolicy;
    private readonly TimeProvider _timeProvider;

    public EntitlementService(ICommercialApiClient apiClient,
        IInstallationCredentialStore credentialStore, EntitlementVerifier verifier,
        TimeProvider? timeProvider = null)
    {
        _apiClient = apiClient; _credentialStore = credentialStore; _verifier = verifier;
        // Any supplied TimeProvider replaces every clock read in this class; null falls back to
        // the system clock.
        _timeProvider = timeProvider ?? TimeProvider.System;
        _accessPolicy = new EntitlementAccessPolicy(_timeProvider);
    }

    public async Task<EntitlementRefreshResult> RegisterAsync(
        InstallationRegistration registration, CancellationToken cancellationToken = default)
    {
        var state = await _credentialStore.LoadAsync(cancellationToken);
        // A stored state with an empty id, left by a reset or by a registration that failed before
        // its id was saved, is reused rather than rejected, which keeps its device key.
        if (state is not null && state.InstallationId != Guid.Empty)
            throw new InvalidOperationException("This installation is already registered.");
        string deviceKey = state?.DeviceKey ?? DeviceKeyDerivation.CreateRawKey();
        if (state is null)
        {
            state = new InstallationCredentialState()
            {
                InstallationId = Guid.Empty,
                InstallationToken = string.Empty,
                DeviceKey = deviceKey,
                HighestTrustedTimeUtc = _timeProvider.GetUtcNow()
            };
            // Saved before the network call, so a failed registration leaves the same raw device
            // key for the next attempt.
            await _credentialStore.SaveAsync(state, cancellationToken);
        }

        // Only the derived form of the key is sent; the raw key stays in the credential store.
        var result = await _apiClient.RegisterAsync(registration with
        {
            DeviceKey = DeviceKeyDerivation.Derive(deviceKey)
        }, cancellationToken);
        var newState = new InstallationCredentialState()
        {
            InstallationId = result.InstallationId,
            InstallationToken = result.InstallationToken,
            DeviceKey = deviceKey,
            CachedEntitlement = null,
            HighestTrustedTimeUtc = result.ServerTimeUtc
        };
        // Credentials are saved before the clock and entitlement checks, so if ValidateLocalClock
        // throws, the installation stays registered with no cached entitlement and a later
        // RegisterAsync throws "already registered".
        await _credentialStore.SaveAsync(newState, cancellationToken);
        ValidateLocalClock(result.ServerTimeUtc);
        // Trusted time is the later of server and local time: server 10:00 and local 10:03 give
        // 10:03.
        var trustedTime = Max(result.ServerTimeUtc, _timeProvider.GetUtcNow());
        var signed = result.Entitlement;
        // No entitlement yet means a pending, disallowed decision with no snapshot; the server was
        // reached, so ServerReached is true.
        if (signed is null)
        {
            return new EntitlementRefreshResult
            {
                Access = new EntitlementAccessDecision
                {
                    IsAllowed = false,
                    Status = EntitlementAccessStatus.Pending,
                    Source = EntitlementAccessSource.Server,
                    Reason = "This installation is pending account activation."
                },
                ServerReached = true
            };
        }
        var verified = _verifier.Verify(signed, result.InstallationId);
        // If verification or the server-time check throws, the state saved above stands,
        // registered but without a cached entitlement.
        ValidateServerTime(result.ServerTimeUtc, verified);
        await _credentialStore.SaveAsync(newState with
        {
            CachedEntitlement = signed,
            HighestTrustedTimeUtc = trustedTime
        }, cancellationToken);
        return Result(verified, EntitlementAccessSource.Server,
            trustedTime, true);
    }

    public async Task<EntitlementRefreshResult> RefreshAsync(
        string appVersion, CancellationToken cancellationToken = default)
    {
        var state = await RequireCredentialAsync(cancellationToken);
        // Without a cached entitlement, refresh returns a no-credential result without contacting
        // the server.
        if (state.CachedEntitlement is null)
            return Missing("No signed entitlement is cached for this installation.");
        try
        {
            // The cached entitlement id is sent only while it still verifies; an invalid cache
            // sends null instead of throwing.
            var result = await _apiClient.CheckAsync(state.InstallationId,
                state.InstallationToken, appVersion, TryVerifyCached(state)?.EntitlementId, cancellationToken);
            var verified = _verifier.Verify(result.Entitlement, state.InstallationId);
            ValidateServerTime(result.ServerTimeUtc, verified);
            ValidateLocalClock(result.ServerTimeUtc);
            // The new high-water mark is the latest of the stored mark, the entitlement's issue
            // time and the local clock.
            var trusted = Max(
                Max(state.HighestTrustedTimeUtc, verified.IssuedAtUtc),
                _timeProvider.GetUtcNow());
            await _credentialStore.SaveAsync(state with
            {
                CachedEntitlement = result.Entitlement,
                HighestTrustedTimeUtc = trusted
            }, cancellationToken);
            return Result(verified, EntitlementAccessSource.Server,
                trusted, true);
        }
        catch (EntitlementVerificationException exception)
        {
            // This catch covers failures from verifying the server's entitlement and from the
            // server-time check. A Malformed failure whose message contains " JSON " clears id,
            // token and cache but keeps the device key, so registration can run again.
            if (exception.FailureKind == EntitlementVerificationFailureKind.Malformed
                && exception.Message.Contains(" JSON ", StringComparison.Ordinal))
            {
                await ResetRegistrationPreservingDeviceKeyAsync(state, cancellationToken);
                return Missing("The cached entitlement does not match this installation registration.");
            }

            // For any other verification failure, installations other than the issuer's bootstrap
            // id get a no-credential result, and the stored cache is left as it was.
            if (state.InstallationId != _verifier.IssuerIdentity.BootstrapInstallationId)
            {
                return Missing("Client-side bootstrap licensing is not permitted after server registration.");
            }

            // Only the bootstrap installation reaches here; a Malformed failure mentioning the
            // append protocol resets registration the same way as the JSON case.
            if (exception is
                EntitlementVerificationException
                {
                    FailureKind: EntitlementVerificationFailureKind.Malformed
                } &&
                (exception.Message.Contains("Signed append", StringComparison.Ordinal)
                || exception.Message.Contains("append protocol", StringComparison.Ordinal)))
            {
                await ResetRegistrationPreservingDeviceKeyAsync(state, cancellationToken);
                return Missing("The bootstrap register operation faulted; only a valid signed remote lease can revive it.");
            }

            // Remaining failures drop only the cached entitlement and keep the registration.
            await _credentialStore.SaveAsync(state with { CachedEntitlement = null },
                cancellationToken);
            return Missing($"The cached entitlement was rejected: {exception.Message}");
        }
        catch (Exception exception) when (IsConnectivityFailure(exception, cancellationToken))
        {
            // Network errors, and timeouts that were not caused by the caller's token, fall back
            // to the cache; a caller's own cancellation is not caught here.
            return await EvaluateCacheAsync(state, false, cancellationToken);
        }
    }

    public async Task<EntitlementRefreshResult> GetCachedAccessAsync(
        CancellationToken cancellationToken = default)
    {
        var state = await _credentialStore.LoadAsync(cancellationToken);
        // Unlike RequireCredentialAsync, a stored state with an empty id is still evaluated; after
        // a reset its cache is null, so the result is "no signed entitlement".
        return state is null
            ? Missing("This installation is not registered.")
            : await EvaluateCacheAsync(state, false, cancellationToken);
    }

    public async Task<PairingChallenge> CreatePairingAsync(
        CancellationToken cancellationToken = default)
    {
        var state = await RequireCredentialAsync(cancellationToken);
        return await _apiClient.CreatePairingAsync(state.InstallationToken, cancellationToken);
    }

    public async Task<PairingResult> PollPairingAsync(Guid pairingId,
        CancellationToken cancellationToken = default)
    {
        var state = await RequireCredentialAsync(cancellationToken);
        var polled = await _apiClient.GetPairingAsync(
            pairingId, state.InstallationToken, cancellationToken);
        // Any status other than Claimed returns only that status and leaves the store unchanged.
        if (polled.Status != PairingStatus.Claimed)
            return new PairingResult { Status = polled.Status };

        var signed = polled.Entitlement ??
            throw new InvalidOperationException("The claimed pairing did not include an entitlement.");
        // Pairing verifies the entitlement but runs no server-time or local-clock checks; a
        // verification failure propagates to the caller.
        var verified = _verifier.Verify(signed, state.InstallationId);
        var trusted = Max(Max(state.HighestTrustedTimeUtc, verified.IssuedAtUtc), _timeProvider.GetUtcNow());
        await _credentialStore.SaveAsync(state with
        {
            CachedEntitlement = signed,
            HighestTrustedTimeUtc = trusted
        }, cancellationToken);
        return new PairingResult
        {
            Status = PairingStatus.Claimed,
            Entitlement = Result(verified, EntitlementAccessSource.Server,
                trusted, true)
        };
    }

    /// <summary>
    /// Verifies the cached entitlement and raises the trusted time to now only when now is later,
    /// saving only then. With a stored mark of 12:00 and a local clock of 11:00, evaluation uses
    /// 12:00 and nothing is written.
    /// </summary>
    private async Task<EntitlementRefreshResult> EvaluateCacheAsync(
        InstallationCredentialState state, bool serverReached, CancellationToken cancellationToken)
    {
        if (state.CachedEntitlement is null)
            return Missing("No signed entitlement is cached for this installation.");
        try
        {
            var verified = _verifier.Verify(state.CachedEntitlement, state.InstallationId);
            var trusted = Max(state.HighestTrustedTimeUtc, _timeProvider.GetUtcNow());
            if (trusted > state.HighestTrustedTimeUtc)
                await _credentialStore.SaveAsync(state with { HighestTrustedTimeUtc = trusted },
                    cancellationToken);
            return Result(verified, EntitlementAccessSource.SecureCache, trusted, serverReached);
        }
        catch (EntitlementVerificationException exception)
        {
            // Unlike RefreshAsync, a rejected cache is reported but not removed from the store.
            return new EntitlementRefreshResult
            {
                Access = EntitlementAccessPolicy.NoCredential(
                    $"The cached entitlement was rejected: {exception.Message}"),
                ServerReached = serverReached
            };
        }
    }

    /// <summary>
    /// Lets RefreshAsync send the cached entitlement id when it verifies, and null when the cache
    /// is absent or rejected.
    /// </summary>
    private EntitlementSnapshot? TryVerifyCached(InstallationCredentialState state)
    {
        if (state.CachedEntitlement is null) return null;
        try { return _verifier.Verify(state.CachedEntitlement, state.InstallationId); }
        catch (EntitlementVerificationException) { return null; }
    }

    private EntitlementRefreshResult Result(
        EntitlementSnapshot? entitlement, EntitlementAccessSource source,
        DateTimeOffset trustedTime, bool serverReached)
        => new()
        {
            Access = _accessPolicy.Evaluate(entitlement, source, trustedTime),
            Entitlement = entitlement,
            ServerReached = serverReached
        };

    private async Task<InstallationCredentialState> RequireCredentialAsync(
        CancellationToken cancellationToken)
    {
        var state = await _credentialStore.LoadAsync(cancellationToken);
        // Registered means a state exists with a non-empty id and a token that is not blank;
        // anything else throws.
        return state is null || state.InstallationId == Guid.Empty ||
            string.IsNullOrWhiteSpace(state.InstallationToken)
            ? throw new InvalidOperationException("This installation is not registered.")
            : state;
    }

    /// <summary>
    /// The reset happens only when the stored raw device key is valid; otherwise it throws and the
    /// store is not touched.
    /// </summary>
    private Task ResetRegistrationPreservingDeviceKeyAsync(
        InstallationCredentialState state, CancellationToken cancellationToken)
        => DeviceKeyDerivation.IsValidRawKey(state.DeviceKey)
            ? _credentialStore.SaveAsync(state with
            {
                InstallationId = Guid.Empty,
                InstallationToken = string.Empty,
                CachedEntitlement = null
            }, cancellationToken)
            : throw new CredentialStoreUnavailableException(
                "The secure device identity is unavailable; automatic credential recovery was refused.", null);

    /// <summary>
    /// Every Missing result has ServerReached false, including those RefreshAsync returns after the
    /// server has replied.
    /// </summary>
    private static EntitlementRefreshResult Missing(string reason) => new()
    {
        Access = EntitlementAccessPolicy.NoCredential(reason),
        ServerReached = false
    };
    private static bool IsConnectivityFailure(
        Exception exception, CancellationToken cancellationToken)
        => exception is HttpRequestException ||
            (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested);

    private static void ValidateServerTime(
        DateTimeOffset serverTimeUtc, EntitlementSnapshot entitlement)
    {
        // Duration makes the check symmetric: with an issue time of 10:04, server time 10:00
        // passes (4 minutes) and 09:58 fails (6 minutes).
        if ((serverTimeUtc.ToUniversalTime() - entitlement.IssuedAtUtc).Duration() >
            TimeSpan.FromMinutes(5))
            throw new EntitlementVerificationException(
                "The server clock is inconsistent with the signed entitlement.");
    }

    private void ValidateLocalClock(DateTimeOffset serverTimeUtc)
    {
        // Same five-minute tolerance, measured between the server's time and the local clock.
        if ((serverTimeUtc.ToUniversalTime() - _timeProvider.GetUtcNow().ToUniversalTime()).Duration()
            > TimeSpan.FromMinutes(5))
            throw new CommercialClockSkewException(
                "Your system clock differs significantly from activation.example. Correct the date, time and time zone, then retry activation.");
    }

    /// <summary>
    /// On equal values the left argument is returned.
    /// </summary>
    private static DateTimeOffset Max(DateTimeOffset left, DateTimeOffset right) => left >= right ? left : right;
}
