// Stand-in for the product's update server, which can't be had here. It serves one release folder
// on loopback HTTPS (a certificate made at start): the channel manifest `dornera-<channel>.json`,
// an Ed25519-signed envelope { keyId, payload, signature } over the product, channel, version and
// each platform's Velopack feed and packages (sizes and SHA-256 computed from the files when the
// manifest is asked for); the Velopack feed `releases.<updateChannel>.json` (hashes in capitals, as
// Velopack compares them); and the packages
// (`<id>-<version>-full.nupkg`, the version read from the package's .nuspec). Its key pair is made
// at start; PublicKeyringJson is the public key in the keyring's form { keyId: PEM }.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace UpdateFeed;

public sealed class UpdateFeedServer(string releaseFolder, string product = "Trading", string channel = "stable",
    string runtimeIdentifier = "linux-x64", string updateChannel = "linux") : IAsyncDisposable
{
    private readonly Ed25519PrivateKeyParameters _signingKey = NewSigningKey();
    private WebApplication? _app;

    public string KeyId { get; } = "feed-" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));
    public X509Certificate2 Certificate { get; } = NewCertificate();
    public Uri Origin { get; private set; } = new("https://127.0.0.1/");
    public Uri ManifestUri => new(Origin, $"dornera-{channel}.json");

    public string PublicKeyPem
    {
        get
        {
            using var text = new StringWriter();
            var writer = new PemWriter(text);
            writer.WriteObject(_signingKey.GeneratePublicKey());
            writer.Writer.Flush();
            return text.ToString();
        }
    }

    public string PublicKeyringJson => JsonSerializer.Serialize(new Dictionary<string, string> { [KeyId] = PublicKeyPem });

    public async Task StartAsync(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(Certificate)));
        _app = builder.Build();
        _app.MapGet("/dornera-{name}.json", (string name) =>
            name == channel ? Results.Json(SignedManifest()) : Results.NotFound());
        _app.MapGet("/releases.{name}.json", (string name) =>
            name == updateChannel ? Results.Bytes(Feed(Packages()), "application/json") : Results.NotFound());
        _app.MapGet("/packages/{file}", (string file) =>
            Packages().Any(p => p.File.Name == file)
                ? Results.File(Path.Combine(releaseFolder, file), "application/octet-stream")
                : Results.NotFound());
        await _app.StartAsync();
        Origin = new Uri(_app.Urls.First().Replace("0.0.0.0", "127.0.0.1") + "/");
    }

    public async ValueTask DisposeAsync()
    {
        if (_app is not null) await _app.DisposeAsync();
        Certificate.Dispose();
    }

    private object SignedManifest()
    {
        var packages = Packages();
        if (packages.Count == 0) throw new InvalidOperationException("The release folder holds no package.");
        var newest = packages.MaxBy(p => p.Version);
        var feed = Feed(packages);
        var payload = JsonSerializer.SerializeToUtf8Bytes(new
        {
            product,
            channel,
            version = newest.Asset.Version,
            platforms = new Dictionary<string, object>
            {
                [runtimeIdentifier] = new
                {
                    updateChannel,
                    feed = new { url = new Uri(Origin, $"releases.{updateChannel}.json").ToString(), size = feed.Length, sha256 = Sha256(feed) },
                    packages = packages.ToDictionary(p => p.File.Name, p => (object)new
                    {
                        url = new Uri(Origin, "packages/" + p.File.Name).ToString(), size = p.File.Length, sha256 = p.Asset.SHA256.ToLowerInvariant(),
                    }),
                },
            },
        });
        var signer = new Ed25519Signer();
        signer.Init(true, _signingKey);
        signer.BlockUpdate(payload, 0, payload.Length);
        return new { keyId = KeyId, payload = Convert.ToBase64String(payload), signature = Convert.ToBase64String(signer.GenerateSignature()) };
    }

    private List<(FileInfo File, Version Version, FeedAsset Asset)> Packages()
    {
        var list = new List<(FileInfo, Version, FeedAsset)>();
        foreach (var file in new DirectoryInfo(releaseFolder).GetFiles("*-full.nupkg"))
        {
            var bytes = File.ReadAllBytes(file.FullName);
            using var zip = new ZipArchive(new MemoryStream(bytes));
            var nuspec = zip.Entries.First(entry => entry.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase));
            using var stream = nuspec.Open();
            var metadata = XDocument.Load(stream).Root!.Elements().First(e => e.Name.LocalName == "metadata");
            string Field(string name) => metadata.Elements().First(e => e.Name.LocalName == name).Value.Trim();
            var version = Field("version");
            list.Add((file, Version.Parse(version.Split('-', '+')[0]), new FeedAsset(Field("id"), version, "Full", file.Name,
                Convert.ToHexString(SHA1.HashData(bytes)), Convert.ToHexString(SHA256.HashData(bytes)), bytes.LongLength)));
        }
        return list;
    }

    private static byte[] Feed(List<(FileInfo File, Version Version, FeedAsset Asset)> packages) =>
        JsonSerializer.SerializeToUtf8Bytes(new { Assets = packages.Select(p => p.Asset).ToArray() });

    private sealed record FeedAsset(string PackageId, string Version, string Type, string FileName, string SHA1, string SHA256, long Size);

    private static string Sha256(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    private static Ed25519PrivateKeyParameters NewSigningKey()
    {
        var generator = new Ed25519KeyPairGenerator();
        generator.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        return (Ed25519PrivateKeyParameters)generator.GenerateKeyPair().Private;
    }

    private static X509Certificate2 NewCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}
