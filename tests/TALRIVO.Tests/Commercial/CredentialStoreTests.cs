using Xunit;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;

namespace TALRIVO.Tests.Commercial;

public sealed class CredentialStoreTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory("talrivo-credential-").FullName;

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public async Task StoreRoundTripsTheCredentialInAnOwnerOnlyFile()
    {
        var store = new PlatformInstallationCredentialStore(Path.Combine(_directory, PlatformInstallationCredentialStore.FileName));
        // A missing file loads as null, meaning not registered. This is unlike a damaged file,
        // which throws.
        Assert.Null(await store.LoadAsync(TestContext.Current.CancellationToken));
        var state = new InstallationCredentialState
        {
            InstallationId = Guid.NewGuid(),
            InstallationToken = "token",
            DeviceKey = DeviceKeyDerivation.CreateRawKey(),
            CachedEntitlement = new SignedEntitlement
            {
                Token = "a.b", KeyId = "k1", Status = EntitlementAccessStatus.Active,
                ExpiresAtUtc = DateTimeOffset.UnixEpoch.AddDays(2), OfflineUntilUtc = DateTimeOffset.UnixEpoch.AddDays(1),
            },
            HighestTrustedTimeUtc = DateTimeOffset.UnixEpoch.AddDays(1),
        };
        await store.SaveAsync(state, TestContext.Current.CancellationToken);
        // The state read back must equal the one saved.
        Assert.Equal(state, await store.LoadAsync(TestContext.Current.CancellationToken));
        // Unix permissions only apply off Windows. There the file must be read/write for its owner
        // only.
        if (!OperatingSystem.IsWindows())
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(store.Path));
    }

    /// <summary>
    /// Malformed JSON, well-formed JSON with a device key value the store rejects, and an empty
    /// file.
    /// </summary>
    [Theory]
    [InlineData("{ not json")]
    [InlineData("{\"installationId\":\"00000000-0000-0000-0000-000000000001\",\"installationToken\":\"t\",\"deviceKey\":\"short\",\"highestTrustedTimeUtc\":\"2025-01-01T00:00:00Z\"}")]
    [InlineData("")]
    public async Task CorruptFileIsRefusedNotReadAsUnregistered(string content)
    {
        var path = Path.Combine(_directory, PlatformInstallationCredentialStore.FileName);
        await File.WriteAllTextAsync(path, content, TestContext.Current.CancellationToken);
        // Throwing, rather than returning null as for a missing file, keeps a damaged file from
        // being taken as no registration.
        await Assert.ThrowsAsync<CredentialStoreUnavailableException>(
            () => new PlatformInstallationCredentialStore(path).LoadAsync(TestContext.Current.CancellationToken));
    }
}
