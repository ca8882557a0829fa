/*
 * Saves each backtest run as a directory named by its run id, holding the full result JSON and a
 * summary that carries the SHA-256 of that result. SaveAsync writes both files into a hidden
 * pending directory and renames it into place, so a listed run never shows half-written files.
 * ListAsync reads only the summaries and reports bad directories as issues instead of failing.
 * OpenVerifiedResultAsync and ReadConfigurationAsync re-hash result.json against the summary
 * before returning any of its content.
 */
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public sealed class BacktestRunLibrary
{
    private readonly string _directory;
    /// <summary>
    /// 4,194,304 bytes is 4 MiB, the limit on a summary file's serialized size.
    /// </summary>
    private const long MaximumSummaryBytes = 4_194_304;

    public BacktestRunLibrary(string directory) { _directory = directory; }

    public async Task<BacktestRunSummary> SaveAsync(BacktestRunDocument run, CancellationToken cancellationToken = default)
    {
        // The result is discarded, so this call matters only for any exception it raises before a
        // directory is created.
        BacktestRunComparison.Summarize(run, "");
        Directory.CreateDirectory(_directory);
        var destination = Path.Combine(_directory, run.RunId.ToString("N"));
        // A fresh random pending name keeps concurrent saves from sharing a work directory.
        var pending = Path.Combine(_directory, $".pending-{Guid.NewGuid():N}");
        Directory.CreateDirectory(pending);
        try
        {
            var resultPath = Path.Combine(pending, "result.json");
            await using (var output = new FileStream(resultPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65_536, useAsync: true))
            {
                await JsonSerializer.SerializeAsync(output, run, BacktestRunComparison.JsonOptions, cancellationToken);
                await output.FlushAsync(cancellationToken);
                // Forcing the bytes to disk before hashing ensures the fingerprint matches what
                // survives a crash.
                output.Flush(flushToDisk: true);
            }
            string hash;
            await using (var input = File.OpenRead(resultPath))
            {
                // Hashing the file as written, not the in-memory run, is what
                // OpenVerifiedResultAsync later compares against.
                hash = Convert.ToHexString(await SHA256.HashDataAsync(input, cancellationToken));
            }
            var summary = BacktestRunComparison.Summarize(run, hash);
            await using (var stream = new FileStream(Path.Combine(pending, "summary.json"), FileMode.CreateNew, FileAccess.Write, FileShare.None, 16_384, useAsync: true))
            {
                await JsonSerializer.SerializeAsync(stream, summary, BacktestRunComparison.JsonOptions, cancellationToken);
                // The check runs after serialization, so an oversized summary is already on disk;
                // the finally block removes it with the pending directory.
                if (stream.Length > MaximumSummaryBytes)
                    throw new InvalidDataException("Run summary exceeds 4 MiB and cannot be published in the library.");
                await stream.FlushAsync(cancellationToken);
                stream.Flush(flushToDisk: true);
            }
            cancellationToken.ThrowIfCancellationRequested();
            // Directory.Move throws when the destination exists, so a saved run id is never
            // overwritten; the pending directory is then cleaned up.
            Directory.Move(pending, destination);
            return summary;
        }
        finally
        {
            // After a successful move the pending path no longer exists, so this deletion only
            // happens when a step failed or was cancelled.
            if (Directory.Exists(pending)) Directory.Delete(pending, recursive: true);
        }
    }

    public async Task<(IReadOnlyList<BacktestRunSummary> Runs, IReadOnlyList<string> Issues)> ListAsync(CancellationToken cancellationToken = default)
    {
        var runs = new List<BacktestRunSummary>();
        var issues = new List<string>();
        if (!Directory.Exists(_directory)) return (runs, issues);
        foreach (var directory in Directory.EnumerateDirectories(_directory))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var name = Path.GetFileName(directory);
            var path = Path.Combine(directory, "summary.json");
            try
            {
                // Pending directories from in-progress or failed saves do not parse as a run id
                // and show up here as issues.
                if (!Guid.TryParseExact(name, "N", out var id)) throw new InvalidDataException("Run directory name is not a valid run id.");
                await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 16_384, useAsync: true);
                var summary = await JsonSerializer.DeserializeAsync<BacktestRunSummary>(stream, BacktestRunComparison.JsonOptions, cancellationToken)
                              ?? throw new InvalidDataException("Missing run summary.");
                // The directory name must match the summary's RunId, so a summary copied into
                // another run's directory is rejected.
                if (summary.SchemaVersion != BacktestRunComparison.SummarySchema(summary.Configuration) || summary.RunId != id)
                    throw new InvalidDataException("Run summary identity or schema is invalid.");
                runs.Add(summary);
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                issues.Add($"{name}: {error.Message}");
            }
        }
        // Newest runs come first; equal timestamps are ordered by descending RunId so the order is
        // stable.
        return (runs.OrderByDescending(run => run.CreatedAtUtc).ThenByDescending(run => run.RunId).ToList(), issues);
    }

    /// <summary>
    /// Returns an open stream that the caller must dispose, positioned at the start after the whole
    /// file has been hashed.
    /// </summary>
    public async Task<Stream> OpenVerifiedResultAsync(BacktestRunSummary summary, CancellationToken cancellationToken = default)
    {
        var path = Path.Combine(_directory, summary.RunId.ToString("N"), "result.json");
        var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65_536, useAsync: true);
        try
        {
            var hash = Convert.ToHexString(await SHA256.HashDataAsync(input, cancellationToken));
            if (hash != summary.ResultSha256)
                throw new InvalidDataException("Saved result changed or is incomplete; its fingerprint does not match the run index.");
            input.Position = 0;
            return input;
        }
        catch
        {
            await input.DisposeAsync();
            throw;
        }
    }

    public async Task<BacktestConfiguration> ReadConfigurationAsync(BacktestRunSummary summary, CancellationToken cancellationToken = default)
    {
        await using var input = await OpenVerifiedResultAsync(summary, cancellationToken);
        var document = await JsonSerializer.DeserializeAsync<BacktestRunDocument>(input, BacktestRunComparison.JsonOptions, cancellationToken)
                       ?? throw new InvalidDataException("Missing saved backtest result.");
        if (document.RunId != summary.RunId) throw new InvalidDataException("Saved result and selected run identity differ.");
        // Re-summarizing the loaded document yields its configuration in the same form that
        // SaveAsync produced.
        var configuration = BacktestRunComparison.Summarize(document, summary.ResultSha256).Configuration;
        // The constructed object is discarded, so the line matters only for any exception the
        // constructor raises on this configuration.
        new FutureTrendBacktest(configuration, null);
        return configuration;
    }
}
