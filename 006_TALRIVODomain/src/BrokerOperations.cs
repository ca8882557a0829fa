namespace TALRIVO.Domain;

/// <summary>One queued or running broker operation as shown in the operations list.</summary>
public sealed record BrokerOperationSnapshot
{
    public string OperationId { get; init; } = string.Empty;
    public string Operation { get; init; } = string.Empty;
    public string InstrumentKey { get; init; } = string.Empty;
    public string InstrumentLabel { get; init; } = string.Empty;
    public BrokerOperationState State { get; init; }
    public string Message { get; init; } = string.Empty;
    public string Detail { get; init; } = string.Empty;
    public DateTimeOffset LastUpdatedUtc { get; init; }
}

/// <summary>Optional feeds to leave out when subscribing an instrument.</summary>
public sealed record BrokerSubscriptionRequest
{
    public IReadOnlyList<BrokerFeedKind> DisabledOptionalFeeds { get; init; } = [];
    /// <summary>The part of the disabled feeds that the broker reported as unavailable.</summary>
    public IReadOnlyList<BrokerFeedKind> BrokerCapabilityDisabledOptionalFeeds { get; init; } = [];
}

/// <summary>Outcome of subscribing one feed.</summary>
public sealed record BrokerFeedSubscriptionResult
{
    public BrokerFeedKind Feed { get; init; }
    public BrokerFeedSubscriptionState State { get; init; }
    public int? RequestId { get; init; }
    public int? ErrorCode { get; init; }
    public string Message { get; init; } = string.Empty;
    /// <summary>True when the feed was skipped because the broker reported it unavailable.</summary>
    public bool IsBrokerCapabilitySkip { get; init; }
    public bool IsUsable => State is BrokerFeedSubscriptionState.Accepted or BrokerFeedSubscriptionState.AlreadyActive;
}

/// <summary>Outcome of subscribing one instrument, feed by feed.</summary>
public sealed record BrokerSubscriptionResult
{
    public string InstrumentKey { get; init; } = string.Empty;
    public IReadOnlyList<BrokerFeedSubscriptionResult> Feeds { get; init; } = [];
}

/// <summary>What the broker last reported about one feed of one instrument.</summary>
public sealed record BrokerFeedCapability
{
    public string InstrumentKey { get; init; } = string.Empty;
    public BrokerFeedKind Feed { get; init; }
    public InstrumentFeedStateKind State { get; init; }
    public int? RequestId { get; init; }
    public int? ErrorCode { get; init; }
    public string Message { get; init; } = string.Empty;
    public DateTimeOffset LastObservedUtc { get; init; }
}

/// <summary>A historical bar request of one instrument ending at EndTimestampUtc.</summary>
public sealed record HistoricalRealtimeBarBackfillRequest
{
    public string InstrumentKey { get; init; } = string.Empty;
    public DateTimeOffset EndTimestampUtc { get; init; } = DateTimeOffset.UtcNow;
    public TimeSpan Duration { get; init; } = TimeSpan.FromHours(1);
    public string BarSize { get; init; } = "5 secs";
    public string WhatToShow { get; init; } = "TRADES";
    public bool UseRegularTradingHours { get; init; }
    public int DateFormat { get; init; } = 2;
    public string TimeZoneId { get; init; } = WorkspaceTimeZone.DefaultId;
    public string Reason { get; init; } = string.Empty;
}

/// <summary>One installed speech voice.</summary>
public sealed record SpeechVoice
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Culture { get; init; } = string.Empty;
    public bool IsDefault { get; init; }
}

/// <summary>One sound or speech cue to play.</summary>
public sealed record AudioCue
{
    public AudioCueKind Kind { get; init; }
    public string InstrumentKey { get; init; } = string.Empty;
    public string DisplaySymbol { get; init; } = string.Empty;
    public string SoundPath { get; init; } = string.Empty;
    public string SpeechText { get; init; } = string.Empty;
    public string VoiceId { get; init; } = string.Empty;
    public double Volume { get; init; } = 1d;
    public DateTimeOffset TimestampUtc { get; init; }
}
