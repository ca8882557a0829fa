using Xunit;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using TALRIVO.Application.Updates;
using TALRIVO.Updater;

namespace TALRIVO.Tests.Updater;

public sealed class UpdateConfigurationTests
{
    private static readonly (Ed25519PrivateKeyParameters Private, string PublicPem) Release = CreateReleaseKey();

    private static (Ed25519PrivateKeyParameters, string) CreateReleaseKey()
    {
        var generator = new Ed25519KeyPairGenerator();
        generator.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        var pair = generator.GenerateKeyPair();
        using var text = new StringWriter();
        using (var writer = new PemWriter(text)) writer.WriteObject(pair.Public);
        return ((Ed25519PrivateKeyParameters)pair.Private, text.ToString());
    }

    private static DesktopUpdateConfiguration Configuration(string manifest = "https://updates.example.test/dornera-stable.json",
        string rid = "linux-x64", string? pem = null) => new()
    {
        ManifestUri = new Uri(manifest),
        Channel = DesktopUpdateChannel.Stable,
        RuntimeIdentifier = rid,
        PublicKeyPemById = new Dictionary<string, string> { ["release-1"] = pem ?? Release.PublicPem },
    };

    public static TheoryData<string, string, string?, string?> Cases => new()
    {
        { "https://updates.example.test/dornera-stable.json", "linux-x64", null, null },
        { "http://updates.example.test/dornera-stable.json", "linux-x64", null, "Updater enforcement requires an absolute HTTPS manifest URL without embedded credentials." },
        { "https://user:pw@updates.example.test/dornera-stable.json", "linux-x64", null, "Updater enforcement requires an absolute HTTPS manifest URL without embedded credentials." },
        { "https://updates.example.test/dornera-beta.json", "linux-x64", null, "The updater manifest filename does not match its selected channel." },
        { "https://updates.example.test/dornera-stable.json", "linux-arm64", null, "Updater enforcement requires a supported runtime identifier." },
        { "https://updates.example.test/dornera-stable.json", "linux-x64", "-----BEGIN PRIVATE KEY-----\nAAAA\n-----END PRIVATE KEY-----", "The updater public-key keyring contains an invalid entry." },
        { "https://updates.example.test/dornera-stable.json", "linux-x64", RSA.Create(2048).ExportSubjectPublicKeyInfoPem(), "The updater keyring must contain only Ed25519 public keys." },
    };

    [Theory]
    [MemberData(nameof(Cases))]
    public void ValidatorAcceptsOnlyHttpsChannelManifestsAndEd25519PublicKeys(string manifest, string rid, string? pem, string? error) =>
        Assert.Equal(error, DesktopUpdateConfigurationValidator.Validate(Configuration(manifest, rid, pem)));

    private static byte[] Envelope(string product, bool tamper)
    {
        var payload = JsonSerializer.SerializeToUtf8Bytes(new
        {
            product, channel = "stable", version = "2.1.0",
            platforms = new Dictionary<string, object>
            {
                ["linux-x64"] = new
                {
                    updateChannel = "linux-x64-stable",
                    feed = new { url = "https://updates.example.test/releases.linux-x64-stable.json", size = 10, sha256 = new string('a', 64) },
                    packages = new Dictionary<string, object> { ["DorneRa-2.1.0-full.nupkg"] = new { url = "https://updates.example.test/DorneRa-2.1.0-full.nupkg", size = 20, sha256 = new string('b', 64) } },
                },
            },
        });
        var signer = new Ed25519Signer();
        signer.Init(true, Release.Private);
        signer.BlockUpdate(payload, 0, payload.Length);
        var signature = signer.GenerateSignature();
        if (tamper) payload = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(payload).Replace("2.1.0", "9.9.9"));
        return JsonSerializer.SerializeToUtf8Bytes(new { keyId = "release-1", payload = Convert.ToBase64String(payload), signature = Convert.ToBase64String(signature) });
    }

    [Fact]
    public void ManifestIsTrustedOnlyWhenSignedForThisProduct()
    {
        var verified = SignedReleaseManifestClient.Verify(Configuration(), Envelope("Trading", tamper: false));
        Assert.Equal(("2.1.0", "linux-x64-stable", 20L), (verified.Version, verified.UpdateChannel, verified.Packages["DorneRa-2.1.0-full.nupkg"].Size));
        Assert.Throws<UpdateSecurityException>(() => SignedReleaseManifestClient.Verify(Configuration(), Envelope("Trading", tamper: true)));
        Assert.Throws<UpdateSecurityException>(() => SignedReleaseManifestClient.Verify(Configuration(), Envelope("Collector", tamper: false)));
    }
}
