using System.Security.Cryptography;
using System.Text;

namespace TALRIVO.Commercial;

/// <summary>
/// The raw device key is 32 random bytes (base64) that never leave the credential store; the
/// server only sees its one-way derivation.
/// </summary>
public static class DeviceKeyDerivation
{
    private static readonly byte[] Context = Encoding.ASCII.GetBytes("dornera-device-key-v1");

    public static string CreateRawKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    public static bool IsValidRawKey(string? rawKey)
    {
        Span<byte> buffer = stackalloc byte[33];
        return rawKey is not null && Convert.TryFromBase64String(rawKey, buffer, out var written) && written == 32;
    }

    public static string Derive(string rawKey)
    {
        if (!IsValidRawKey(rawKey)) throw new ArgumentException("The device key is invalid.", nameof(rawKey));
        return Convert.ToHexStringLower(HMACSHA256.HashData(Convert.FromBase64String(rawKey), Context));
    }
}
