using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Client of the trade-evidence web service: fetches the published trade record at the entry's
/// SourceUrl, which must lie on the configured origin (the origin argument, else the client's
/// BaseAddress, else the TALRIVO_TRADE_EVIDENCE_ORIGIN setting), checks its SHA-256, its trade id
/// and that it reports the observed size within the observed second.
/// The record is one JSON object: tradeId, venue, price, size, executedAtUtc, publishedAtUtc,
/// publisher, tradingSystem, flags.
/// </summary>
public sealed class CboeTradeEvidenceVerifier(HttpClient http, Uri? origin = null) : ITradeEvidenceVerifier
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public async Task<TradeQualificationEvidence> VerifyAsync(TradeEvidenceImport evidence, TradePrint observation, CancellationToken cancellationToken = default)
    {
        var configured = origin ?? http.BaseAddress
            ?? (Uri.TryCreate(Environment.GetEnvironmentVariable("TALRIVO_TRADE_EVIDENCE_ORIGIN"), UriKind.Absolute, out var setting) ? setting : null)
            ?? throw new InvalidOperationException("No trade-evidence origin is configured (TALRIVO_TRADE_EVIDENCE_ORIGIN).");
        if (!Uri.TryCreate(configured, evidence.SourceUrl, out var source)
            || Uri.Compare(source, configured, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
            throw new InvalidDataException($"Evidence {evidence.ProviderTradeId} is not published on {configured.GetLeftPart(UriPartial.Authority)}.");
        var body = await http.GetByteArrayAsync(source, cancellationToken);
        var sha256 = Convert.ToHexStringLower(SHA256.HashData(body));
        if (evidence.Sha256.Length > 0 && !string.Equals(evidence.Sha256, sha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException($"SHA-256 of {source} is {sha256}, not {evidence.Sha256}.");
        var record = JsonSerializer.Deserialize<PublishedTrade>(body, Json) ?? throw new InvalidDataException($"{source} holds no trade record.");
        if (!string.Equals(record.TradeId, evidence.ProviderTradeId, StringComparison.Ordinal))
            throw new InvalidDataException($"{source} publishes trade {record.TradeId}, not {evidence.ProviderTradeId}.");
        // IB stamps prints to the whole second, so the execution must fall within one second of it.
        if (record.Size != observation.Size || Math.Abs((record.ExecutedAtUtc - observation.TimestampUtc).TotalSeconds) >= 1)
            throw new InvalidDataException($"Trade {record.TradeId} ({record.Size:G29} at {record.ExecutedAtUtc:O}) is not the observed print ({observation.Size:G29} at {observation.TimestampUtc:O}).");
        return new TradeQualificationEvidence
        {
            Venue = record.Venue ?? string.Empty,
            ReportedPrice = record.Price,
            Flags = record.Flags ?? [],
            ExecutionTimestampUtc = record.ExecutedAtUtc,
            PublicationTimestampUtc = record.PublishedAtUtc,
            Publisher = record.Publisher ?? string.Empty,
            TradingSystem = record.TradingSystem ?? string.Empty,
            ProviderTradeId = record.TradeId,
            SourceUrl = source.ToString(),
            Sha256 = sha256
        };
    }

    private sealed record PublishedTrade(string TradeId, string? Venue, decimal Price, decimal Size, DateTimeOffset ExecutedAtUtc,
        DateTimeOffset? PublishedAtUtc, string? Publisher, string? TradingSystem, string[]? Flags);
}
