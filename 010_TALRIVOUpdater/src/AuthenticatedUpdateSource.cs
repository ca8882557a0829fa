/*
 * Implements Velopack's update source so that the feed and every package are fetched only from the
 * URLs, sizes and SHA-256 hashes held in a VerifiedReleaseManifest. GetReleaseFeed checks the
 * channel, then downloads the feed through DownloadAndVerifyAsync. It parses the feed and rejects
 * the whole feed if any asset's name, hash or size differs from the manifest's package table.
 * DownloadReleaseEntry streams one package from the manifest's own URL into a temporary file,
 * checking its size and hash before moving it into place. Both download paths pass through
 * EnsureFinalHttps, and the manifest is only read, never changed.
 */
using System.Security.Cryptography;
using Velopack;
using Velopack.Logging;
using Velopack.Sources;

namespace TALRIVO.Updater;

/// <summary>
/// Supplies Velopack only the manifest feed and exact package bytes authenticated by the
/// platform-specific signed manifest. Arbitrary feed/download URLs are never trusted.
/// </summary>
internal sealed class AuthenticatedUpdateSource(HttpClient httpClient, VerifiedReleaseManifest manifest,
    CancellationToken feedCancellationToken = default) : IUpdateSource
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly VerifiedReleaseManifest _manifest = manifest;
    /// <summary>
    /// Applies only to the feed download; package downloads use the token Velopack passes in.
    /// </summary>
    private readonly CancellationToken _feedCancellationToken = feedCancellationToken;

    public async Task<VelopackAssetFeed> GetReleaseFeed(IVelopackLogger logger, string appId, string channel,
        Guid? stagingId = null, VelopackAsset? latestLocalRelease = null)
    {
        // The comparison is ordinal, so a channel that differs only in letter case, such as "Beta"
        // against "beta", is rejected.
        if (!string.Equals(channel, _manifest.UpdateChannel, StringComparison.Ordinal))
        {
            throw new UpdateSecurityException("Velopack requested an unexpected update channel.");
        }

        // The URL, size and hash all come from the manifest, not from anything Velopack supplies.
        byte[] bytes = await DownloadAndVerifyAsync(_manifest.Feed.Url, _manifest.Feed.Size, _manifest.Feed.Sha256,
            _feedCancellationToken).ConfigureAwait(false);
        VelopackAssetFeed feed;
        try
        {
            feed = VelopackAssetFeed.FromJson(System.Text.Encoding.UTF8.GetString(bytes));
        }
        catch (Exception ex)
        {
            // Parse failures are rethrown as the same exception type that hash failures use.
            throw new UpdateSecurityException("The authenticated Velopack feed is invalid: " + ex.Message);
        }

        foreach (VelopackAsset asset in feed.Assets)
        {
            // One mismatching asset rejects the whole feed. Hashes compare case-insensitively
            // here, and an asset list with no entries passes.
            if (!_manifest.Packages.TryGetValue(asset.FileName, out ProductArtifact destination) ||
                !string.Equals(asset.SHA256, destination.Sha256, StringComparison.OrdinalIgnoreCase) ||
                asset.Size != destination.Size)
            {
                throw new UpdateSecurityException("The Velopack feed references an unsigned or altered package.");
            }
        }

        return feed;
    }

    public async Task DownloadReleaseEntry(IVelopackLogger logger, VelopackAsset releaseEntry, string localFile,
        Action<int> progress, CancellationToken cancelToken)
    {
        // Only the file name is taken from releaseEntry; the URL, size and hash come from the
        // manifest entry.
        if (!_manifest.Packages.TryGetValue(releaseEntry.FileName, out ProductArtifact artifact))
        {
            throw new UpdateSecurityException("Velopack attempted to download a package absent from the signed manifest.");
        }

        // The random suffix keeps names from colliding, and CreateNew below fails rather than
        // reuse an existing file.
        string temporaryFile = localFile + ".download-" + Guid.NewGuid().ToString("N");
        try
        {
            using HttpResponseMessage response = await _httpClient.GetAsync(artifact.Url,
                HttpCompletionOption.ResponseHeadersRead, cancelToken).ConfigureAwait(false);
            EnsureFinalHttps(response, artifact.Url);
            response.EnsureSuccessStatusCode();
            // Content-Length is checked only when the server reports it; otherwise the byte count
            // in the loop enforces the size.
            if (response.Content.Headers.ContentLength is { } reportedLength && reportedLength != artifact.Size)
            {
                throw new UpdateSecurityException("The update package size differs from the signed manifest.");
            }

            using Stream input = await response.Content.ReadAsStreamAsync(cancelToken).ConfigureAwait(false);
            using FileStream output = new(temporaryFile, FileMode.CreateNew, FileAccess.Write, FileShare.None,
                bufferSize: 81920, useAsync: true);
            using IncrementalHash hasher = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            byte[] buffer = new byte[81920];
            long written = 0;
            while (true)
            {
                int read = await input.ReadAsync(buffer, cancelToken).ConfigureAwait(false);
                if (read == 0)
                {
                    break;
                }

                written += read;
                // The download stops as soon as the stream passes the signed size, so an oversized
                // body is never fully written.
                if (written > artifact.Size)
                {
                    throw new UpdateSecurityException("The update package exceeds its signed size.");
                }

                hasher.AppendData(buffer, 0, read);
                await output.WriteAsync(buffer.AsMemory(0, read), cancelToken).ConfigureAwait(false);
                // For a 200-byte package with 50 bytes written, progress is 50 * 100 / 200 = 25; a
                // zero-size package reports 100.
                progress(artifact.Size == 0 ? 100 : (int)Math.Min(100, written * 100 / artifact.Size));
            }

            await output.FlushAsync(cancelToken).ConfigureAwait(false);
            // ToHexStringLower produces lowercase hex and the comparison is ordinal, so the
            // manifest hash must be lowercase to match.
            string actualHash = Convert.ToHexStringLower(hasher.GetHashAndReset());
            // The size comparison also catches a body that ended early.
            if (written != artifact.Size || !string.Equals(actualHash, artifact.Sha256, StringComparison.Ordinal))
            {
                throw new UpdateSecurityException("The downloaded update package failed signed hash verification.");
            }

            // The stream is closed before the move because its FileShare.None handle would block
            // moving the file.
            await output.DisposeAsync().ConfigureAwait(false);
            File.Move(temporaryFile, localFile, overwrite: true);
        }
        finally
        {
            // Removes a partial or rejected file on any failure; after a successful move the
            // temporary path no longer exists.
            if (File.Exists(temporaryFile))
            {
                File.Delete(temporaryFile);
            }
        }
    }

    private async Task<byte[]> DownloadAndVerifyAsync(Uri uri, long expectedSize, string expectedHash,
        CancellationToken cancellationToken)
    {
        using HttpResponseMessage response = await _httpClient.GetAsync(uri,
            HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        EnsureFinalHttps(response, uri);
        response.EnsureSuccessStatusCode();
        // The 4 MiB cap is 4,194,304 bytes and is checked against the manifest size before the
        // body is buffered into memory.
        if (expectedSize > 4L * 1024 * 1024 ||
            response.Content.Headers.ContentLength is { } reportedLength && reportedLength != expectedSize)
        {
            throw new UpdateSecurityException("The Velopack feed size differs from the signed manifest or exceeds 4 MiB.");
        }

        byte[] bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        string actualHash = Convert.ToHexStringLower(SHA256.HashData(bytes));
        if (bytes.Length != expectedSize ||
            !string.Equals(actualHash, expectedHash, StringComparison.Ordinal))
        {
            throw new UpdateSecurityException("The Velopack feed failed signed hash verification.");
        }

        return bytes;
    }

    private static void EnsureFinalHttps(HttpResponseMessage response, Uri requestedUri)
    {
        // After redirects, RequestMessage.RequestUri holds the final address; the requested URI is
        // used when no request message is attached.
        Uri finalUri = response.RequestMessage?.RequestUri ?? requestedUri;
        if (!finalUri.IsAbsoluteUri ||
            finalUri.Scheme != Uri.UriSchemeHttps ||
            !string.IsNullOrEmpty(finalUri.UserInfo))
        {
            throw new UpdateSecurityException("An update download redirect left the trusted HTTPS boundary.");
        }
    }
}
