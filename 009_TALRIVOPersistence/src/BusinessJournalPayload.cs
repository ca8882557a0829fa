using System.Text;
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

/// <summary>
/// Serializes ordinary portfolio and trading events for the business journal after validating them,
/// rejecting capture markers, which only the writer may create, and any payload over 4,000,000
/// UTF-8 bytes.
/// </summary>
internal static class BusinessJournalPayload
{
    public const int MaximumBytes = 4_000_000;

    public static string Serialize(PortfolioEvent item)
    {
        if (item.Capture is not null || item.Kind == PortfolioEventKind.Capture) throw new InvalidDataException("Capture markers belong to the journal owner.");
        PortfolioReplayArchive.Validate(item);
        return SerializeChecked(item);
    }

    public static string Serialize(TradingEvent item)
    {
        if (item.Capture is not null || item.Kind == TradingEventKind.Capture) throw new InvalidDataException("Capture markers belong to the journal owner.");
        TradingReplayArchive.Validate(item);
        return SerializeChecked(item);
    }

    private static string SerializeChecked<T>(T item)
    {
        var payload = JsonSerializer.Serialize(item);
        // The limit counts UTF-8 bytes, not characters; 2,000,000 two-byte characters exactly
        // reach it, and one more byte fails.
        if (Encoding.UTF8.GetByteCount(payload) > MaximumBytes)
            throw new InvalidDataException("Business journal event exceeds the replay reader's 4 MB limit; it was not recorded.");
        return payload;
    }
}
