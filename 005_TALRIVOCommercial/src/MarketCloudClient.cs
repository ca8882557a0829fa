/*
 * Sends authenticated JSON requests to the market backend and checks the replies. SendAsync loads
 * the installation identity, requires an HTTPS origin with no user info, uses GET without a body
 * and POST with one, then reads at most 8 MiB of the reply and returns its parsed root.
 * UploadAsync posts one batch through SendAsync and fails unless the reply confirms every event.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using TALRIVO.Application.Abstractions;

namespace TALRIVO.Commercial;

public sealed class MarketCloudClient
{
    /// <summary>
    /// Web defaults give camelCase property names, so the anonymous upload payload is sent as
    /// schemaVersion, sourceId and so on.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient http;
    private readonly Uri origin;
    private readonly IInstallationCredentialStore credentials;

    public MarketCloudClient(HttpClient http, Uri origin, IInstallationCredentialStore credentials)
    {
        this.http = http;
        this.origin = origin;
        this.credentials = credentials;
    }

    public async Task<JsonElement> SendAsync(string path, object? body = null, CancellationToken token = default)
    {
        // Credentials load before the origin check, so a missing identity is reported before an
        // insecure origin.
        var identity = await credentials.LoadAsync(token) ?? throw new InvalidOperationException("Activate DorneRa before synchronizing market data.");
        if (origin.Scheme != "https" || !string.IsNullOrEmpty(origin.UserInfo))
        {
            throw new InvalidOperationException("Market sync requires HTTPS.");
        }
        using var request = new HttpRequestMessage(body is null ? HttpMethod.Get : HttpMethod.Post, new Uri(origin, path));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", identity.InstallationToken);
        if (body is not null)
        {
            request.Content = JsonContent.Create(body, null, Json);
        }
        // Returning after the headers lets the body be streamed and size-checked below.
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Market cloud returned HTTP {(int)response.StatusCode}. Local data is retained.");
        }
        await using var input = await response.Content.ReadAsStreamAsync(token);
        using var buffer = new MemoryStream();
        var chunk = new byte[8192];
        int count;
        while ((count = await input.ReadAsync(chunk, token)) > 0)
        {
            // The check runs before writing, so a body of exactly 8,388,608 bytes passes and one
            // more byte throws.
            if (buffer.Length + count > 8_388_608)
            {
                throw new InvalidDataException("Market cloud response is too large.");
            }
            buffer.Write(chunk, 0, count);
        }
        using var document = JsonDocument.Parse(buffer.ToArray());
        // The clone outlives the document, which is disposed on return.
        return document.RootElement.Clone();
    }

    public async Task UploadAsync(Guid sourceId, string batchKey, IReadOnlyList<MarketCloudEvent> events, IReadOnlyList<MarketCoverage> coverage, CancellationToken token)
    {
        var result = await SendAsync("/api/v1/market-stream", new {
            schemaVersion = 1,
            sourceId,
            batchKey,
            events,
            coverage = coverage.Select(c => new { c.ConId, c.Stream, From = c.From.ToUniversalTime(), To = c.To.ToUniversalTime(), c.Empty })
        }, token);
        // With three events sent, a reply of records 2 throws; a missing records property or
        // non-boolean accepted also throws.
        if (!result.TryGetProperty("accepted", out var accepted) || !accepted.GetBoolean() || result.GetProperty("records").GetInt32() != events.Count)
        {
            throw new InvalidDataException("The backend did not confirm the complete market batch.");
        }
    }
}
