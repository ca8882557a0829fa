using System.IO.Compression;
using System.Security.Cryptography;
using TALRIVO.Application.Updates;
using TALRIVO.Updater;
using UpdateFeed;
using Velopack.Locators;

namespace TALRIVO.Tests.Updater;

/// <summary>
/// The update check against the update-feed stand-in, with the service the bootstraps would build
/// from metadata: the stand-in's key in the keyring and an installed (test-located) older version.
/// </summary>
public sealed class UpdateFeedJobsTests
{
    internal sealed class Feed : IAsyncDisposable
    {
        public string Releases { get; } = Directory.CreateTempSubdirectory("talrivo-releases-").FullName;
        public string Installed { get; } = Directory.CreateTempSubdirectory("talrivo-installed-").FullName;
        public UpdateFeedServer Server { get; }

        public Feed(DesktopUpdateProduct product, string releasedVersion)
        {
            var package = Path.Combine(Releases, $"DorneRa-{releasedVersion}-full.nupkg");
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("DorneRa.nuspec").Open()))
                writer.Write($"<package><metadata><id>DorneRa</id><version>{releasedVersion}</version></metadata></package>");
            Server = new UpdateFeedServer(Releases, product.ToString());
        }

        public string PackagesDir => Path.Combine(Installed, "packages");

        public async Task<DesktopUpdateService> ServiceAsync(DesktopUpdateProduct product, string installedVersion, string? publicKeyPem = null)
        {
            if (Server.Origin.Port == 443) await Server.StartAsync(0);
            Directory.CreateDirectory(PackagesDir);
            var configuration = new DesktopUpdateConfiguration
            {
                Product = product,
                ManifestUri = Server.ManifestUri,
                Channel = DesktopUpdateChannel.Stable,
                RuntimeIdentifier = "linux-x64",
                PublicKeyPemById = new Dictionary<string, string> { [Server.KeyId] = publicKeyPem ?? Server.PublicKeyPem },
            };
            Assert.Null(DesktopUpdateConfigurationValidator.Validate(configuration));
            var thumbprint = Server.Certificate.Thumbprint;
            var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, certificate, _, _) => certificate?.Thumbprint == thumbprint });
            var locator = new TestVelopackLocator("DorneRa", installedVersion, PackagesDir, Installed, Installed,
                Path.Combine(Installed, "Update"), "linux", null, null, Path.Combine(Installed, "DorneRa"));
            return new DesktopUpdateService(configuration, http, locator);
        }

        public async ValueTask DisposeAsync() => await Server.DisposeAsync();
    }

    [Fact]
    public async Task TheSameVersionIsUpToDate()
    {
        await using var feed = new Feed(DesktopUpdateProduct.Trading, "2.0.0");
        var service = await feed.ServiceAsync(DesktopUpdateProduct.Trading, "2.0.0");

        var snapshot = await service.CheckAsync();

        Assert.Equal(DesktopUpdateStatus.UpToDate, snapshot.Status);
        Assert.Null(snapshot.Candidate);
    }

    [Fact]
    public async Task AManifestSignedByAnotherKeyIsRefused()
    {
        await using var feed = new Feed(DesktopUpdateProduct.Trading, "2.1.0");
        await using var other = new UpdateFeedServer(feed.Releases);
        var service = await feed.ServiceAsync(DesktopUpdateProduct.Trading, "2.0.0", other.PublicKeyPem);

        var snapshot = await service.CheckAsync();

        Assert.Equal(DesktopUpdateStatus.Failed, snapshot.Status);
        Assert.Contains("refused", snapshot.UserMessage);
        Assert.Null(snapshot.Candidate);
    }

    [Fact]
    public async Task APackageWhoseBytesDifferFromTheSignedHashIsRefused()
    {
        await using var feed = new Feed(DesktopUpdateProduct.Trading, "2.1.0");
        var service = await feed.ServiceAsync(DesktopUpdateProduct.Trading, "2.0.0");
        Assert.Equal(DesktopUpdateStatus.Available, (await service.CheckAsync()).Status);
        var package = Directory.GetFiles(feed.Releases).Single();
        var bytes = await File.ReadAllBytesAsync(package);
        bytes[^1] ^= 0xFF;
        await File.WriteAllBytesAsync(package, bytes);

        var snapshot = await service.DownloadAsync();

        Assert.Equal(DesktopUpdateStatus.Failed, snapshot.Status);
        Assert.Empty(Directory.GetFiles(feed.PackagesDir, "*.nupkg"));
    }
}
