using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TALRIVO.Commercial;

/// <summary>
/// JSON over HTTPS to the configured commercial API origin, authenticated with the installation
/// token when a credential store is given. Plain HTTP is accepted only for a loopback origin that
/// the options explicitly allow for development.
/// </summary>
internal sealed class CommercialHttp(HttpClient http, CommercialApiOptions options, IInstallationCredentialStore? credentials = null)
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    public static void RequireSecureOrigin(CommercialApiOptions options)
    {
        var uri = options.BaseUri;
        var secure = uri.IsAbsoluteUri && string.IsNullOrEmpty(uri.UserInfo) &&
            (uri.Scheme == Uri.UriSchemeHttps ||
             options.AllowInsecureLoopbackForDevelopment && uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback);
        if (!secure) throw new InvalidOperationException("The DorneRa service address must use HTTPS.");
    }

    public async Task<string> InstallationTokenAsync(CancellationToken cancellationToken)
    {
        var state = credentials is null ? null : await credentials.LoadAsync(cancellationToken);
        return state is { InstallationId: var id, InstallationToken: { Length: > 0 } token } && id != Guid.Empty
            ? token
            : throw new InvalidOperationException("Activate DorneRa before using cloud services.");
    }

    /// <summary>
    /// Sends one request; the token is the explicit one, else the stored installation token when a
    /// credential store was given. A non-success status throws HttpRequestException with the code.
    /// </summary>
    public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? body,
        CancellationToken cancellationToken, string? token = null, Action<HttpRequestHeaders>? headers = null)
    {
        RequireSecureOrigin(options);
        token ??= credentials is null ? null : await InstallationTokenAsync(cancellationToken);
        using var request = new HttpRequestMessage(method, new Uri(options.BaseUri, path.TrimStart('/')));
        if (token is not null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType(), null, Json);
        headers?.Invoke(request.Headers);
        var response = await http.SendAsync(request, cancellationToken);
        return response;
    }

    public async Task<T> SendJsonAsync<T>(HttpMethod method, string path, object? body,
        CancellationToken cancellationToken, string? token = null)
    {
        using var response = await SendAsync(method, path, body, cancellationToken, token);
        await EnsureSuccessAsync(response, cancellationToken);
        return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken)
            ?? throw new InvalidDataException("The DorneRa service returned an empty response.");
    }

    public static Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken) =>
        response.IsSuccessStatusCode
            ? Task.CompletedTask
            : throw new HttpRequestException($"The DorneRa service returned HTTP {(int)response.StatusCode}.", null, response.StatusCode);

    public static bool IsNotFound(HttpResponseMessage response) => response.StatusCode == HttpStatusCode.NotFound;
}
