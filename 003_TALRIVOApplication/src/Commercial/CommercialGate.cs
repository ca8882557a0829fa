/*
 * Defines the commercial gate's values: whether the gate is enforced, where an access check
 * stands, the entitlement status, and where that status came from. It also defines an exception
 * for clock skew.
 */
namespace TALRIVO.Application.Commercial;

public enum CommercialGateMode
{
    DevelopmentDisabled,
    Enforced,
}

public enum CommercialGateState
{
    Disabled,
    Checking,
    AccessAllowed,
    ActivationRequired,
    PairingPending,
    Failed,
}

public enum EntitlementAccessStatus
{
    Pending,
    TrialActive,
    TrialExpired,
    Active,
    CancelAtPeriodEnd,
    PastDue,
    Denied,
    Revoked,
    Blocked,
}

public enum EntitlementAccessSource
{
    None,
    Server,
    SecureCache,
}

public sealed class CommercialClockSkewException : Exception
{
    public CommercialClockSkewException(string message) : base(message)
    {
    }
}
