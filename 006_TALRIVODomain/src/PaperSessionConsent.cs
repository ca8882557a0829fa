using System;
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// Existing upgrade-compatible consent defaults to manual-only. Automatic
/// sessions require a separate explicit automatic-session consent.
/// </summary>
public sealed record PaperSessionConsent(
    string Account,
    BrokerConnectionIdentity Connection,
    DateTimeOffset ExpiresAtUtc)
{
    /// <summary>No consent: no account, no connection and already expired.</summary>
    public static PaperSessionConsent Inactive { get; } =
        new("", new BrokerConnectionIdentity("", 0, 0, DateTimeOffset.MinValue), DateTimeOffset.MinValue);

    public DateTimeOffset ConfirmedAtUtc
    {
        get;
        init;
    }

    /// <summary>
    /// Null is omitted from JSON; a consent without a scope counts as manual-only, per the type's
    /// summary.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PaperSessionConsentScope? Scope
    {
        get;
        init;
    }
}
