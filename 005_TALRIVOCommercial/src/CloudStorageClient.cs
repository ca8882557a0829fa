using System.Globalization;
using System.Text.Json;

namespace TALRIVO.Commercial;

public sealed record CloudStorageTotal(string DayCount, string FirstDay);
public sealed record CloudStorageCategory(string Category, string LogicalBytes, string? EstimatedCompressedBytes);
public sealed record CloudStorageEntry(string Day, int ConId, string SourceId, string Origin, string? InstallationId);
public sealed record CloudStorageDay(string Day, string? EstimatedCompressedBytes, IReadOnlyList<CloudStorageEntry>? Entries = null);
public sealed record CloudStorageRemoval(string Day, bool Completed, IReadOnlyList<Guid>? SourceIds = null);

/// <summary>
/// The account's cloud market storage as the server last computed it. Byte counts travel as
/// invariant digit strings; a null estimate means none is available.
/// </summary>
public sealed record CloudStorageInventory(
    DateTimeOffset SnapshotUtc,
    string? EstimatedCompressedBytes,
    CloudStorageTotal Total,
    IReadOnlyList<CloudStorageCategory> Categories,
    IReadOnlyList<CloudStorageDay>? Days,
    IReadOnlyList<CloudStorageRemoval> Removals);

/// <summary>What removing one day would delete; the token binds the confirmation to it.</summary>
public sealed record CloudRemovalPreview(string Day, string Token, string? EstimatedCompressedBytes);

public interface ICloudStorageClient
{
    Task<CloudStorageInventory> InspectAsync(string scope = "all", CancellationToken cancellationToken = default);
    Task<CloudRemovalPreview> PreviewAsync(string day, CancellationToken cancellationToken = default);
    /// <summary>True when the server finished the removal; false when its cleanup goes on later.</summary>
    Task<bool> RemoveAsync(CloudRemovalPreview preview, CancellationToken cancellationToken = default);
    Task ExportDayAsync(CloudStorageDay day, DateTimeOffset snapshotUtc, Stream destination, CancellationToken cancellationToken = default);
    /// <summary>Recording sources whose cloud copy was removed, so automatic upload must not revive them.</summary>
    Task<IReadOnlyList<Guid>> RemovedSourcesAsync(CancellationToken cancellationToken = default);
}

/// <summary>The storage endpoints of the market cloud API.</summary>
public sealed class CloudStorageClient(MarketCloudClient client) : ICloudStorageClient
{
    public async Task<CloudStorageInventory> InspectAsync(string scope = "all", CancellationToken cancellationToken = default) =>
        (await client.SendAsync($"/api/v1/market-storage?scope={Uri.EscapeDataString(scope)}", null, cancellationToken))
            .Deserialize<CloudStorageInventory>(MarketCloudClient.Json)
        ?? throw new InvalidDataException("The cloud storage inventory is empty.");

    public async Task<CloudRemovalPreview> PreviewAsync(string day, CancellationToken cancellationToken = default) =>
        (await client.SendAsync($"/api/v1/market-storage/removals/preview?day={Day(day)}", null, cancellationToken))
            .Deserialize<CloudRemovalPreview>(MarketCloudClient.Json)
        ?? throw new InvalidDataException("The removal preview is empty.");

    public async Task<bool> RemoveAsync(CloudRemovalPreview preview, CancellationToken cancellationToken = default)
    {
        var result = await client.SendAsync("/api/v1/market-storage/removals", new { day = Day(preview.Day), token = preview.Token }, cancellationToken);
        return result.GetProperty("completed").GetBoolean();
    }

    /// <summary>
    /// Writes the day as NDJSON, one stored event per line, page by page at the inventory's
    /// snapshot so later uploads do not change the export.
    /// </summary>
    public async Task ExportDayAsync(CloudStorageDay day, DateTimeOffset snapshotUtc, Stream destination, CancellationToken cancellationToken = default)
    {
        var newline = "\n"u8.ToArray();
        for (int? offset = 0; offset is not null;)
        {
            var page = await client.SendAsync(
                $"/api/v1/market-storage/export?day={Day(day.Day)}&snapshot={Uri.EscapeDataString(snapshotUtc.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture))}&offset={offset}",
                null, cancellationToken);
            foreach (var row in page.GetProperty("events").EnumerateArray())
            {
                await destination.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(row), cancellationToken);
                await destination.WriteAsync(newline, cancellationToken);
            }
            offset = page.GetProperty("nextOffset").ValueKind is JsonValueKind.Null ? null : page.GetProperty("nextOffset").GetInt32();
        }
        await destination.FlushAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Guid>> RemovedSourcesAsync(CancellationToken cancellationToken = default) =>
        (await InspectAsync("removals", cancellationToken)).Removals.SelectMany(removal => removal.SourceIds ?? []).Distinct().ToArray();

    private static string Day(string day) =>
        DateOnly.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
            ? day
            : throw new ArgumentException("A storage day is written yyyy-MM-dd.", nameof(day));
}
