using System.Text.Json;
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>
/// What an installation keeps between runs: its server identity, the raw device key, the last
/// signed entitlement and the highest time it has trusted (so a rewound clock gains nothing).
/// </summary>
public sealed record InstallationCredentialState
{
    public required Guid InstallationId { get; init; }
    public required string InstallationToken { get; init; }
    public required string DeviceKey { get; init; }
    public SignedEntitlement? CachedEntitlement { get; init; }
    public required DateTimeOffset HighestTrustedTimeUtc { get; init; }
}

/// <summary>The credential could not be read or written; access is not granted without it.</summary>
public sealed class CredentialStoreUnavailableException(string message, Exception? innerException = null)
    : Exception(message, innerException);

/// <summary>The byte form every credential store keeps: UTF-8 JSON.</summary>
public static class CredentialSerialization
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
    };

    public static byte[] Serialize(InstallationCredentialState state) =>
        JsonSerializer.SerializeToUtf8Bytes(state, Json);

    /// <summary>
    /// Unreadable bytes are refused rather than read as "no credential", so a damaged store never
    /// starts a fresh registration by itself.
    /// </summary>
    public static InstallationCredentialState Deserialize(byte[] bytes)
    {
        try
        {
            var state = JsonSerializer.Deserialize<InstallationCredentialState>(bytes, Json);
            if (state is not null && state.InstallationToken is not null && DeviceKeyDerivation.IsValidRawKey(state.DeviceKey))
                return state;
        }
        catch (JsonException exception)
        {
            throw new CredentialStoreUnavailableException("The stored DorneRa credential is unreadable.", exception);
        }
        throw new CredentialStoreUnavailableException("The stored DorneRa credential is unreadable.");
    }
}
