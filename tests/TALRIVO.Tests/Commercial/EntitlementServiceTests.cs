using Xunit;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;

namespace TALRIVO.Tests.Commercial;

public sealed class EntitlementServiceTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory("talrivo-entitlement-").FullName;
    /// <summary>
    /// Its KeyId matches nothing in the empty keyring built in Create, so it can never verify,
    /// whatever the token holds.
    /// </summary>
    private static readonly SignedEntitlement Forged = new()
    {
        Token = "eyJzdGF0dXMiOiJBY3RpdmUifQ.AAAA", KeyId = "made-up", Status = EntitlementAccessStatus.Active,
        ExpiresAtUtc = DateTimeOffset.UtcNow.AddYears(1), OfflineUntilUtc = DateTimeOffset.UtcNow.AddYears(1),
    };

    public void Dispose() => Directory.Delete(_directory, true);

    /// <summary>
    /// Registration returns the supplied result. Every other call throws HttpRequestException as an
    /// unreachable server would, which pushes refresh onto the cached state.
    /// </summary>
    private sealed class Api(Func<RegistrationApiResult> register) : ICommercialApiClient
    {
        public Task<RegistrationApiResult> RegisterAsync(InstallationRegistration registration, CancellationToken cancellationToken) =>
            Task.FromResult(register());
        public Task<EntitlementApiResult> CheckAsync(Guid installationId, string installationToken, string appVersion, Guid? currentEntitlementId, CancellationToken cancellationToken) =>
            throw new HttpRequestException("offline");
        public Task<PairingChallenge> CreatePairingAsync(string installationToken, CancellationToken cancellationToken) => throw new HttpRequestException("offline");
        public Task<PairingApiResult> GetPairingAsync(Guid pairingId, string installationToken, CancellationToken cancellationToken) => throw new HttpRequestException("offline");
    }

    private (EntitlementService Service, PlatformInstallationCredentialStore Store) Create(Func<RegistrationApiResult> register)
    {
        var store = new PlatformInstallationCredentialStore(Path.Combine(_directory, PlatformInstallationCredentialStore.FileName));
        // The shipped product has no keyring either: nothing the server (or anyone) signs can verify.
        var verifier = new EntitlementVerifier(new EntitlementIssuerIdentity("issuer", "desktop"), new Dictionary<string, string>());
        return (new EntitlementService(new Api(register), store, verifier), store);
    }

    private static InstallationRegistration Registration => new()
    {
        AppVersion = "1.0.0", Platform = "linux", Architecture = "x64", MachineName = "test", OsVersion = "linux", Locale = "en", TimeZone = "UTC",
    };

    /// <summary>
    /// Server time 6 minutes ahead is refused as clock skew. With no skew, the clock check passes
    /// and the unverifiable entitlement is refused next.
    /// </summary>
    [Theory]
    [InlineData(6, typeof(CommercialClockSkewException))]
    [InlineData(0, typeof(EntitlementVerificationException))]
    public async Task RegistrationRefusesASkewedClockAndAnUnverifiableEntitlement(int serverAheadMinutes, Type refusal)
    {
        var id = Guid.NewGuid();
        var (service, store) = Create(() => new RegistrationApiResult(id, "token", Forged, DateTimeOffset.UtcNow.AddMinutes(serverAheadMinutes)));
        await Assert.ThrowsAsync(refusal, () => service.RegisterAsync(Registration, TestContext.Current.CancellationToken));
        // Even on refusal the installation id is stored, but no entitlement is cached.
        var saved = await store.LoadAsync(TestContext.Current.CancellationToken);
        Assert.Equal(id, saved!.InstallationId);
        Assert.Null(saved.CachedEntitlement);
    }

    [Fact]
    public async Task OfflineRefreshDeniesAnUnverifiableCachedEntitlement()
    {
        // Registration throws if reached, so the refresh can only work from the stored state.
        var (service, store) = Create(() => throw new InvalidOperationException());
        await store.SaveAsync(new InstallationCredentialState
        {
            InstallationId = Guid.NewGuid(), InstallationToken = "token", DeviceKey = DeviceKeyDerivation.CreateRawKey(),
            CachedEntitlement = Forged, HighestTrustedTimeUtc = DateTimeOffset.UtcNow,
        }, TestContext.Current.CancellationToken);
        var result = await service.RefreshAsync("1.0.0", TestContext.Current.CancellationToken);
        Assert.False(result.Access.IsAllowed);
        // The check call always throws, so the server counts as not reached.
        Assert.False(result.ServerReached);
    }

    /// <summary>
    /// Each configuration has an empty keyring. The second case also has HTTP and the third also
    /// lacks an issuer, yet those faults are reported. The address is checked before issuer and
    /// audience, and both before the keyring.
    /// </summary>
    [Theory]
    [InlineData("https://api.example.test/", true, "the entitlement public-key keyring is empty.")]
    [InlineData("http://api.example.test/", true, "the commercial API address is missing or not HTTPS.")]
    [InlineData("https://api.example.test/", false, "the entitlement issuer or audience is missing.")]
    public void ConfigurationWithoutACompleteKeyringIsRefused(string origin, bool issuer, string error)
    {
        var configuration = new CommercialRuntimeConfiguration
        {
            Mode = CommercialGateMode.Enforced,
            ApiBaseUri = new Uri(origin),
            Issuer = issuer ? "issuer" : null,
            Audience = "desktop",
        };
        Assert.Equal(error, configuration.Validate());
        // Creating the service refuses the same invalid configuration instead of building one.
        Assert.Throws<InvalidOperationException>(() => configuration.CreateService(new HttpClient(), _directory));
    }
}
