/*
 * Decides whether the app may run, and walks the user through linking this computer when it may
 * not. InitializeAsync refreshes the entitlement and falls back to registration only when no
 * server was reached. BeginPairingAsync and then PollPairingUntilResolvedAsync handle activation
 * by code. Each outcome a method returns is also stored in Snapshot, which carries the pairing
 * challenge between those two calls. FromRefresh turns a service result into the state, message
 * and next step shown to the user. In DevelopmentDisabled mode, InitializeAsync makes no service
 * call.
 */
namespace TALRIVO.Application.Commercial;

/// <summary>
/// Drives initial admission and activation. In disabled mode it admits the app
/// without network calls while preserving the same interface used by release
/// builds.
/// </summary>
public sealed class CommercialAccessGate
{
    private readonly CommercialGateMode _mode;
    private readonly IEntitlementService _service;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Waits between pairing polls. It defaults to Task.Delay on _timeProvider, so a
    /// caller-supplied clock or delay function controls both the expiry checks and the waiting.
    /// </summary>
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;

    public CommercialAccessGate(
        CommercialGateMode mode,
        IEntitlementService service,
        TimeProvider? timeProvider = null,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        _mode = mode;
        _service = service;
        _timeProvider = timeProvider ?? TimeProvider.System;
        _delay = delay ?? ((duration, cancellationToken) => Task.Delay(duration, _timeProvider, cancellationToken));
        // Starts as Disabled in development mode, and InitializeAsync returns it unchanged in that
        // mode. Otherwise it reads Checking until a call replaces it.
        Snapshot = mode == CommercialGateMode.DevelopmentDisabled
            ? NewSnapshot(
                CommercialGateState.Disabled,
                "Commercial access checks are disabled for this development build.")
            : NewSnapshot(CommercialGateState.Checking, "Checking your DorneRa access…");
    }

    public CommercialGateSnapshot Snapshot { get; private set; }

    public async Task<CommercialGateSnapshot> InitializeAsync(
        InstallationRegistration registration,
        CancellationToken cancellationToken = default)
    {
        if (_mode == CommercialGateMode.DevelopmentDisabled)
        {
            return Snapshot;
        }

        // Reset to Checking first, so anything reading Snapshot during the awaits below sees a
        // check in progress rather than the previous outcome.
        Snapshot = NewSnapshot(CommercialGateState.Checking, "Checking your DorneRa access…");
        try
        {
            var result = await _service.RefreshAsync(registration.AppVersion, cancellationToken);
            // Registration is tried only for a denial with no source and no server contact. A
            // denial the service actually returned, or one that came from a source, is shown as it
            // is and not replaced by a trial.
            if (!result.Access.IsAllowed
                && result.Access.Source == EntitlementAccessSource.None
                && !result.ServerReached)
            {
                // A signed response cannot be synthesized from no network
                // evidence, so the explicit registration endpoint is allowed
                // to establish the anonymous trial on first launch.
                try
                {
                    result = await _service.RegisterAsync(registration, cancellationToken);
                }
                catch (InvalidOperationException)
                {
                    // Register and refresh use one endpoint/keyset invariant.
                    // A conflicting configuration is a setup error, not a
                    // reason to replace denied access with a second trial.
                }
            }

            // If registration threw InvalidOperationException, result is still the denied refresh,
            // so the user lands on ActivationRequired. Any other registration exception falls
            // through to the catches below.
            return Snapshot = FromRefresh(result);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown and never becomes a Failed snapshot, so Snapshot stays at
            // Checking.
            throw;
        }
        catch (CommercialClockSkewException exception)
        {
            // Clock skew shows the exception's own message instead of the generic retry text.
            return Snapshot = NewSnapshot(CommercialGateState.Failed, exception.Message);
        }
        catch (Exception exception)
        {
            // Keeps diagnostics for the support report. An HttpRequestException carrying status
            // 503 gives HttpStatus 503 and FailureKind Http. One without a status gives Network
            // and no HttpStatus. Any other exception, such as a FormatException, gives its type
            // name.
            return Snapshot = NewSnapshot(
                CommercialGateState.Failed,
                "DorneRa could not verify access. Retry, or contact support if the problem continues.") with
            {
                HttpStatus = exception is HttpRequestException { StatusCode: { } status } ? (int)status : null,
                FailureKind = exception switch
                {
                    HttpRequestException { StatusCode: not null } => "Http",
                    HttpRequestException => "Network",
                    TimeoutException => "Timeout",
                    _ => exception.GetType().Name
                }
            };
        }
    }

    public async Task<CommercialGateSnapshot> BeginPairingAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var challenge = await _service.CreatePairingAsync(cancellationToken);
            // Pairing is set only here, and it is what PollPairingUntilResolvedAsync reads, so
            // this call must succeed before polling.
            var next = new CommercialGateSnapshot
            {
                State = CommercialGateState.PairingPending,
                Pairing = challenge,
                Message = "Enter code " + challenge.UserCode + " in your browser to activate DorneRa.",
            };
            Snapshot = next;
            return next;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // The failed snapshot carries no Pairing, so polling after this throws until a new
            // challenge is created.
            return Snapshot = NewSnapshot(
                CommercialGateState.Failed,
                "DorneRa could not start activation. Check your connection and retry.");
        }
    }

    public async Task<CommercialGateSnapshot> PollPairingUntilResolvedAsync(
        CancellationToken cancellationToken = default)
    {
        // Every later snapshot, including the one this method returns, leaves Pairing null, so
        // each challenge can be polled to resolution only once.
        var challenge = Snapshot.Pairing
            ?? throw new InvalidOperationException("A pairing challenge must be created before polling.");
        // The deadline is checked before each poll, so a challenge already past ExpiresAtUtc makes
        // no service call and goes straight to the expired result below. Exceptions from
        // PollPairingAsync are not caught here.
        while (_timeProvider.GetUtcNow() < challenge.ExpiresAtUtc)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var poll = await _service.PollPairingAsync(challenge.PairingId, cancellationToken);
            // A Claimed poll with no entitlement does not resolve; it falls through to the wait
            // and polls again.
            if (poll.Status == PairingStatus.Claimed && poll.Entitlement is not null)
            {
                // FromRefresh maps an allowed decision to AccessAllowed and a
                // denied decision to ActivationRequired with its reason.
                var next = FromRefresh(poll.Entitlement);
                Snapshot = next;
                return next;
            }

            if (poll.Status is PairingStatus.Expired or PairingStatus.Denied)
            {
                Snapshot = NewSnapshot(
                    CommercialGateState.ActivationRequired,
                    poll.Status == PairingStatus.Expired
                        ? "The activation code expired. Create a new code to try again."
                        : "Activation was denied. Retry or contact support.",
                    resolution: poll.Status == PairingStatus.Expired
                        ? CommercialResolution.CreateCode
                        : CommercialResolution.ContactSupport);
                return Snapshot;
            }

            // Waits PollAfter before the next poll; the deadline is tested again only after the
            // wait.
            await _delay(challenge.PollAfter, cancellationToken);
        }

        // Reached when the local clock passes ExpiresAtUtc without a final status. It gives the
        // same message and CreateCode as a server-reported expiry.
        Snapshot = NewSnapshot(
            CommercialGateState.ActivationRequired,
            "The activation code expired. Create a new code to try again.",
            resolution: CommercialResolution.CreateCode);
        return Snapshot;
    }

    private static CommercialGateSnapshot FromRefresh(EntitlementRefreshResult result)
    {
        // Denials become ActivationRequired with the service's reason. AccountContextKnown follows
        // ServerReached, so a denial made without server contact does not mark the account state
        // as known. Any status not listed maps to ManageSubscription.
        if (!result.Access.IsAllowed)
        {
            return NewSnapshot(
                CommercialGateState.ActivationRequired,
                result.Access.Reason,
                access: result.Access,
                accountContextKnown: result.ServerReached,
                resolution: result.Access.Status switch
                {
                    EntitlementAccessStatus.Pending => CommercialResolution.CreateCode,
                    EntitlementAccessStatus.Revoked => CommercialResolution.ReplaceLink,
                    EntitlementAccessStatus.Denied or EntitlementAccessStatus.Blocked => CommercialResolution.ContactSupport,
                    _ => CommercialResolution.ManageSubscription
                });
        }

        // Trial wording wins, then offline-cache wording, else a plain active message. Dates are
        // formatted as year-month-day and hour:minute with a literal UTC suffix.
        var message = result.Access.Status == EntitlementAccessStatus.TrialActive
            ? $"Trial access through {result.Access.AccessUntilUtc:yyyy-MM-dd HH:mm 'UTC'}."
            : result.Access.Source == EntitlementAccessSource.SecureCache
                ? $"Subscription active offline through {result.Access.AccessUntilUtc:yyyy-MM-dd HH:mm 'UTC'}."
                : "Subscription active.";
        return NewSnapshot(CommercialGateState.AccessAllowed, message, result.Access) with
        {
            AccountContextKnown = result.ServerReached
        };
    }

    /// <summary>
    /// Shared factory. Pairing, AccountEmail and the failure fields stay null unless a caller adds
    /// them with a with-expression.
    /// </summary>
    private static CommercialGateSnapshot NewSnapshot(
        CommercialGateState state,
        string message,
        EntitlementAccessDecision? access = null,
        CommercialResolution resolution = CommercialResolution.None,
        bool accountContextKnown = false) => new()
        {
            AccountContextKnown = accountContextKnown,
            State = state,
            Message = message,
            Access = access,
            Resolution = resolution,
        };
}
