namespace TALRIVO.Domain;

/// <summary>Connection settings of the broker session.</summary>
public sealed record BrokerSessionOptions
{
    public Guid? ProfileId { get; init; }
    public string Host { get; init; } = "127.0.0.1";
    public int Port { get; init; } = 7496;
    public int ClientId { get; init; }
    public bool AutomaticClientId { get; init; }
    /// <summary>The workstation's automatic client id, shared by profiles without a typed one.</summary>
    public int LocalClientId { get; init; }
    /// <summary>Typed client ids by profile id; null when no profile has one.</summary>
    public Dictionary<Guid, int>? ClientIdOverrides { get; init; }
    public bool AutoConnect { get; init; }
    public bool UseDelayedData { get; init; }
}

/// <summary>One saved broker server (host, port and client id) the operator can pick.</summary>
public sealed record BrokerConnectionProfile
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Host { get; init; } = "127.0.0.1";
    public int Port { get; init; } = 7496;
    public int ClientId { get; init; } = 1;

    /// <summary>The usual local TWS and IB Gateway ports, live and paper.</summary>
    public static IReadOnlyList<BrokerConnectionProfile> CreateDefaults() =>
    [
        new BrokerConnectionProfile { Name = "TWS", Port = 7496 }.WithStableId(),
        new BrokerConnectionProfile { Name = "TWS Paper", Port = 7497 }.WithStableId(),
        new BrokerConnectionProfile { Name = "IB Gateway", Port = 4001 }.WithStableId(),
        new BrokerConnectionProfile { Name = "IB Gateway Paper", Port = 4002 }.WithStableId()
    ];

    public BrokerSessionOptions ToOptions(bool autoConnect) => new()
    {
        ProfileId = Id,
        Host = Host,
        Port = Port,
        ClientId = ClientId,
        AutoConnect = autoConnect
    };

    /// <summary>
    /// Keeps a set id; a profile without one gets an id derived from its name, host, port and
    /// client id, so the same profile read again gets the same id.
    /// </summary>
    public BrokerConnectionProfile WithStableId() => Id != Guid.Empty ? this : this with
    {
        Id = new Guid(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(
            $"{Name.Trim().ToUpperInvariant()}|{Host.Trim().ToUpperInvariant()}|{Port}|{ClientId}"))[..16])
    };
}

/// <summary>Client ids drawn for a workstation that has no typed id (100–999).</summary>
public static class BrokerClientIds
{
    public const int AutomaticMinimum = 100;
    public const int AutomaticMaximum = 999;

    public static int Draw() => Random.Shared.Next(AutomaticMinimum, AutomaticMaximum + 1);

    public static bool IsAutomatic(int clientId) => clientId is >= AutomaticMinimum and <= AutomaticMaximum;
}

/// <summary>Kind of account the broker session is logged into.</summary>
public enum BrokerAccountKind
{
    Unknown,
    Paper,
    Real
}

/// <summary>Result of checking whether the broker accepts API order requests.</summary>
public enum ApiWriteAccessCheck
{
    NotChecked,
    Checking,
    Allowed,
    Unavailable,
    RequestCorrelationUnavailable,
    RequestFailed,
    RestrictedOrUnknown
}

public static class BrokerAccountAccess
{
    public static string Label(BrokerAccountKind kind) => kind switch
    {
        BrokerAccountKind.Paper => "Paper account",
        BrokerAccountKind.Real => "Real account",
        _ => "Account type unknown"
    };

    /// <summary>
    /// True only for a paper session whose managed accounts list the account; IB paper accounts
    /// start with "D".
    /// </summary>
    public static bool IsDetectedDemoAccount(BrokerSessionSnapshot session, string account) =>
        session.AccountKind == BrokerAccountKind.Paper && !string.IsNullOrWhiteSpace(account)
        && account.StartsWith('D')
        && session.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Contains(account, StringComparer.Ordinal);
}

/// <summary>Whether the broker confirmed the tick-by-tick (precision) feed of one instrument.</summary>
public sealed record PrecisionSubscriptionStatus(string InstrumentKey, bool IsConfirmed);

/// <summary>Connection state and counters of the broker session at one moment.</summary>
public sealed record BrokerSessionSnapshot
{
    public BrokerConnectionState State { get; init; }
    public string Host { get; init; } = string.Empty;
    public int Port { get; init; }
    public int ClientId { get; init; }
    public DateTimeOffset? ConnectedAtUtc { get; init; }
    public int ReconnectAttempt { get; init; }
    public int? ServerVersion { get; init; }
    public string ServerTime { get; init; } = string.Empty;
    public DateTimeOffset? ServerTimeReceivedAtUtc { get; init; }
    public int? NextValidOrderId { get; init; }
    public string ManagedAccounts { get; init; } = string.Empty;
    public string StatusMessage { get; init; } = string.Empty;
    public CapturePauseInfo? CapturePause { get; init; }
    public BrokerAccountKind AccountKind { get; init; }
    public IReadOnlyList<string> ConfirmedAccountNames { get; init; } = [];
    public bool ApiWriteRequestsAllowed { get; init; }
    public bool RealAccountApiWritesEnabled { get; init; }
    public ApiWriteAccessCheck ApiWriteAccessCheck { get; init; }
    public string ApiWriteAccessMessage { get; init; } = string.Empty;
    public int MarketDataSubscriptions { get; init; }
    public int MarketDataCapacityEstimate { get; init; }
    public int DepthSubscriptions { get; init; }
    public int DepthCapacityEstimate { get; init; }
    public int PrecisionSubscriptions { get; init; }
    public int PrecisionCapacityEstimate { get; init; }
    public IReadOnlyList<PrecisionSubscriptionStatus> PrecisionSubscriptionDetails { get; init; } = [];
    public IReadOnlyCollection<string> RejectedPrecisionInstruments { get; init; } = [];
    public IReadOnlyCollection<string> RejectedDepthQuotaInstruments { get; init; } = [];
    public string MarketDataSummary { get; init; } = string.Empty;
}

/// <summary>One entry of the broker diagnostics log.</summary>
public sealed record IBrokerDiagnosticsEvent
{
    public DateTimeOffset TimestampUtc { get; init; } = DateTimeOffset.UtcNow;
    public BrokerDiagnosticSeverity Severity { get; init; }
    public BrokerDiagnosticKind Kind { get; init; }
    public string Source { get; init; } = string.Empty;
    public string InstrumentKey { get; init; } = string.Empty;
    public int? RequestId { get; init; }
    public int? ErrorCode { get; init; }
    public string Message { get; init; } = string.Empty;
    public string Payload { get; init; } = string.Empty;
}

public enum BrokerDiagnosticKind
{
    Connection,
    State,
    RuntimeState,
    Subscription,
    Market,
    MarketCapture,
    ContractDiscovery,
    Order,
    News,
    ChartView
}
