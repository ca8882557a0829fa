namespace TALRIVO.Application.Commercial;

/// <summary>
/// InitializeAsync sends this to RegisterAsync only when the first refresh finds nothing. Its
/// AppVersion is also the version used for refresh.
/// </summary>
public sealed record InstallationRegistration
{
    public required string AppVersion { get; init; }
    public required string Platform { get; init; }
    public required string Architecture { get; init; }
    public required string MachineName { get; init; }
    public required string OsVersion { get; init; }
    public required string Locale { get; init; }
    public required string TimeZone { get; init; }
    /// <summary>
    /// Optional. Registration does not require it.
    /// </summary>
    public string? DeviceKey { get; init; }
}

public sealed record SignedEntitlement
{
    public required string Token { get; init; }
    public required string KeyId { get; init; }
    public required EntitlementAccessStatus Status { get; init; }
    public required DateTimeOffset ExpiresAtUtc { get; init; }
    public required DateTimeOffset OfflineUntilUtc { get; init; }
}
