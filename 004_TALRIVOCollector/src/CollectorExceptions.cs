using System.Net;

namespace TALRIVO.Collector;

/// <summary>The data account must be linked with the DorneRa subscriber account.</summary>
public sealed class AccountNotLinkedException : Exception
{
    public AccountNotLinkedException() : base("Link your DorneRa account to set up collection.") { }
}

/// <summary>
/// An API response reduced to the fields the Collector UI localizes.
/// </summary>
public sealed class CollectorApiException : Exception
{
    public HttpStatusCode Status { get; }
    public string? ProblemType { get; }
}

/// <summary>
/// A requested historical batch cannot start inside its configured window.
/// </summary>
public sealed class CollectionWindowClosedException : Exception
{
    public CollectionWindowClosedException() : base("Outside the configured collection window.") { }
}

/// <summary>
/// Local time window checks are performed by the collector itself.
/// </summary>
public sealed class CollectionRequestWindowGate(TimeProvider? time = null)
{
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    /// <summary>
    /// Volatile so IsOpen on other threads reads a whole, current snapshot.
    /// </summary>
    private volatile Snapshot? _snapshot;

    public void Update(CollectorConfiguration configuration)
    {
        Validate(configuration);
        // Server time is taken at the end of the request and paired with a monotonic timestamp, so
        // later checks follow server time and ignore changes to the local clock.
        _snapshot = new(configuration, configuration.ServerTime + configuration.RequestDuration, _time.GetTimestamp());
    }
    public static void Validate(CollectorConfiguration configuration)
    {
        if (configuration.CollectionWindow is null)
        {
            // Schema version 2 must carry a window; older schemas without one skip the gate.
            if (configuration.SchemaVersion == 2) throw new InvalidDataException("The collection window configuration is missing.");
            return;
        }
        // An open window needs a closing time after the server time, and a closed one a next
        // opening after it.
        if (configuration.SchemaVersion != 2 || configuration.ServerTime == default ||
            configuration.WindowStatus is not { } status ||
            (status.Allowed ? status.ClosesAt is not { } closesAt || closesAt <= configuration.ServerTime
                            : status.NextOpenAt is not { } nextOpenAt || nextOpenAt <= configuration.ServerTime))
            throw new InvalidDataException("The collection window configuration is incomplete.");
    }

    public bool IsOpen
    {
        get
        {
            var snapshot = _snapshot;
            // With no configuration yet or no window configured, requests are never blocked.
            if (snapshot?.Configuration.CollectionWindow is null) return true;
            var status = snapshot.Configuration.WindowStatus!;
            // A window reported closed stays closed until a new configuration arrives; NextOpenAt
            // is not used to reopen it.
            if (!status.Allowed) return false;
            var serverTime = snapshot.ServerAtReceipt + _time.GetElapsedTime(snapshot.ReceivedTimestamp);
            return serverTime < status.ClosesAt;
        }
    }

    public void EnsureOpen()
    {
        if (!IsOpen) throw new CollectionWindowClosedException();
    }

    private sealed record Snapshot(CollectorConfiguration Configuration, DateTimeOffset ServerAtReceipt, long ReceivedTimestamp);
}

/// <summary>An error the IB API reported for a request or the connection, with its IB code.</summary>
public sealed class HistoricalIbException(int code, string message) : Exception($"IB {code}: {message}")
{
    public int Code { get; } = code;
    /// <summary>IB answered that the account lacks the market-data permission or subscription.</summary>
    public bool PermissionDenied => Code is 354 or 10089 or 10090 or 10091 or 10168
        || (Code == 162 && message.Contains("permission", StringComparison.OrdinalIgnoreCase));
    /// <summary>The historical data service found nothing in the requested range.</summary>
    public bool NoData => Code == 162 && message.Contains("returned no data", StringComparison.OrdinalIgnoreCase);
    public bool PacingViolation => Code is 162 or 420 && message.Contains("pacing violation", StringComparison.OrdinalIgnoreCase);
}

/// <summary>IB has not published the session schedule of the exchange's current day yet.</summary>
public sealed class HistoricalSchedulePendingException(HistoricalIbException inner)
    : Exception("IB has not published today's session schedule yet.", inner);
