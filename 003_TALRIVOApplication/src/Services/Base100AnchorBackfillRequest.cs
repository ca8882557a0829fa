using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Pacing of the broker backfills behind Base100 anchors. Normalize replaces values that cannot
/// work with the defaults.
/// </summary>
public sealed record Base100AnchorBackfillOptions
{
    public static Base100AnchorBackfillOptions Default { get; } = new();

    public int MaxConcurrentRequests { get; init; } = 1;
    public int MaxRequestsPerWindow { get; init; } = 5;
    public TimeSpan RequestWindow { get; init; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// The broker refuses an identical historical request repeated within 15 seconds.
    /// </summary>
    public TimeSpan IdenticalRequestSpacing { get; init; } = TimeSpan.FromSeconds(15);
    public TimeSpan CompletedRequestSpacing { get; init; } = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Bars are requested from this long before the anchor minute to this long after it.
    /// </summary>
    public TimeSpan AnchorWindow { get; init; } = TimeSpan.FromMinutes(5);
    public string WhatToShow { get; init; } = "TRADES";
    public int DateFormat { get; init; } = 1;

    /// <summary>
    /// Counts and RequestWindow below 1 or zero fall back to the defaults. A zero
    /// IdenticalRequestSpacing is kept and only a negative one is replaced. CompletedRequestSpacing
    /// passes through as given. A DateFormat other than 1 or 2 becomes 1.
    /// </summary>
    public Base100AnchorBackfillOptions Normalize() => this with
    {
        MaxConcurrentRequests = MaxConcurrentRequests < 1 ? Default.MaxConcurrentRequests : MaxConcurrentRequests,
        MaxRequestsPerWindow = MaxRequestsPerWindow < 1 ? Default.MaxRequestsPerWindow : MaxRequestsPerWindow,
        RequestWindow = RequestWindow <= TimeSpan.Zero ? Default.RequestWindow : RequestWindow,
        IdenticalRequestSpacing = IdenticalRequestSpacing < TimeSpan.Zero ? Default.IdenticalRequestSpacing : IdenticalRequestSpacing,
        AnchorWindow = AnchorWindow <= TimeSpan.Zero ? Default.AnchorWindow : AnchorWindow,
        WhatToShow = string.IsNullOrWhiteSpace(WhatToShow) ? Default.WhatToShow : WhatToShow.Trim().ToUpperInvariant(),
        DateFormat = DateFormat is 1 or 2 ? DateFormat : Default.DateFormat
    };
}

/// <summary>
/// A request for the five-second bars around one instrument's anchor minute on one market date.
/// The same instrument, anchor and date give the same key.
/// </summary>
public sealed record Base100AnchorBackfillRequest
{
    public string InstrumentKey { get; init; } = string.Empty;
    public Base100Anchor Anchor { get; init; } = new();
    public DateOnly MarketDate { get; init; }
    public DateTimeOffset AnchorTimestampUtc { get; init; }
    public DateTimeOffset EndTimestampUtc { get; init; }
    public TimeSpan Duration { get; init; }
    public string BarSize { get; init; } = "5 secs";
    public string WhatToShow { get; init; } = "TRADES";
    public bool UseRegularTradingHours { get; init; }
    public int DateFormat { get; init; } = 1;
    public DateTimeOffset EnqueuedAtUtc { get; init; }
    /// <summary>
    /// Only the trimmed, upper-cased instrument key, the anchor id and the date form the key, as
    /// "KEY|anchorId|yyyy-MM-dd". Requests that differ only in window, bar size or WhatToShow share
    /// one key.
    /// </summary>
    public string RequestKey => $"{NormalizeInstrumentKey(InstrumentKey)}|{Anchor.Id}|{MarketDate:yyyy-MM-dd}";

    public static string NormalizeInstrumentKey(string? instrumentKey) =>
        (instrumentKey ?? string.Empty).Trim().ToUpperInvariant();

    public static Base100AnchorBackfillRequest Create(
        string instrumentKey,
        Base100Anchor anchor,
        DateOnly marketDate,
        DateTimeOffset anchorUtc,
        DateTimeOffset nowUtc,
        Base100AnchorBackfillOptions? options = null)
    {
        // Null options mean the defaults, and the request never carries an unnormalized value.
        var normalized = (options ?? Base100AnchorBackfillOptions.Default).Normalize();
        return new Base100AnchorBackfillRequest
        {
            InstrumentKey = NormalizeInstrumentKey(instrumentKey),
            Anchor = anchor,
            MarketDate = marketDate,
            AnchorTimestampUtc = anchorUtc.ToUniversalTime(),
            EndTimestampUtc = anchorUtc.ToUniversalTime() + normalized.AnchorWindow,
            Duration = normalized.AnchorWindow + normalized.AnchorWindow,
            WhatToShow = normalized.WhatToShow,
            DateFormat = normalized.DateFormat,
            EnqueuedAtUtc = nowUtc.ToUniversalTime()
        };
    }
}

public sealed record Base100AnchorBackfillStatus
{
    public string RequestKey { get; init; } = string.Empty;
    public string InstrumentKey { get; init; } = string.Empty;
    public string AnchorId { get; init; } = string.Empty;
    public DateOnly MarketDate { get; init; }
    public Base100AnchorBackfillState State { get; init; }
    public DateTimeOffset LastUpdatedUtc { get; init; }
    public string Message { get; init; } = string.Empty;
}
