using System.Security.Cryptography;
using TALRIVO.Application.Updates;
using TALRIVO.Collector.Desktop;
using TALRIVO.Tests.Updater;
using TALRIVO.Updater;

namespace TALRIVO.Tests.Collector;

public sealed class CollectorUpdateTests
{
    /// <summary>
    /// The collector's update controller over the service its bootstrap would build, against the
    /// update-feed stand-in: a newer signed release is found, its package downloaded and verified
    /// against the signed SHA-256, and it waits while collection may not restart.
    /// </summary>
    [Fact]
    public async Task ANewerReleaseIsFoundDownloadedAndVerified()
    {
        await using var feed = new UpdateFeedJobsTests.Feed(DesktopUpdateProduct.Collector, "1.4.0");
        var service = await feed.ServiceAsync(DesktopUpdateProduct.Collector, "1.3.2");
        var controller = new CollectorUpdateController(service, _ => false, _ => Task.FromResult(false), () => { },
            Path.Combine(feed.Installed, "postponement.json"));

        await controller.CheckNowAsync(CancellationToken.None);

        var update = controller.Presentation.Update;
        Assert.Equal(DesktopUpdateStatus.ReadyToApply, update.Status);
        Assert.Equal("1.4.0", update.Candidate!.Version);
        Assert.Null(controller.Presentation.Remaining);
        var downloaded = Path.Combine(feed.PackagesDir, update.Candidate.PackageFileName);
        Assert.Equal(update.Candidate.PackageSha256, Convert.ToHexStringLower(SHA256.HashData(await File.ReadAllBytesAsync(downloaded))));
    }
}
