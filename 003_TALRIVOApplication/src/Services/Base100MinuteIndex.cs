/*
 * Builds one-minute bars for a single instrument from streaming raw bars. Raw bars are stored by
 * exact timestamp and grouped into buckets keyed by wall-clock minute in the chosen time zone.
 * After each Add, only the touched buckets are rebuilt through the calculator, and the resulting
 * minute bars are kept sorted by timestamp. Each change bumps Revision and clears the cached
 * Minutes array. An index is either capped by raw-bar count, evicting the oldest, or limited to
 * one local market date with no cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class Base100MinuteIndex
{
    private readonly Dictionary<DateTime, Bucket> _buckets = new();
    private readonly SortedDictionary<DateTimeOffset, RealtimeBarSnapshot> _raw = new();
    private readonly SortedDictionary<DateTimeOffset, Base100OneMinuteBar> _minutes = new();
    private readonly int? _capacity;
    private readonly DateOnly? _marketDate;
    private string? _instrumentKey;
    private readonly string _zoneId;
    private readonly TimeZoneInfo _zone;
    private readonly Base100RelativeStrengthCalculator _calculator;
    private IReadOnlyList<Base100OneMinuteBar>? _snapshot;

    public Base100MinuteIndex(int capacity = 12000, string timeZoneId = "Europe/Paris",
        Base100RelativeStrengthCalculator? calculator = null)
        : this(capacity, null, timeZoneId, calculator)
    {
    }

    public static Base100MinuteIndex ForMarketDate(DateOnly marketDate,
        string timeZoneId = "Europe/Paris", Base100RelativeStrengthCalculator? calculator = null)
        => new(null, marketDate, timeZoneId, calculator);

    private Base100MinuteIndex(int? capacity, DateOnly? marketDate, string timeZoneId,
        Base100RelativeStrengthCalculator? calculator)
    {
        // ForMarketDate passes a null capacity; comparing null with zero is false, so it skips
        // this check.
        if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
        _capacity = capacity;
        _marketDate = marketDate;
        _zoneId = timeZoneId;
        _zone = WorkspaceTimeZone.Resolve(timeZoneId);
        _calculator = calculator ?? new Base100RelativeStrengthCalculator();
    }

    public int Count => _raw.Count;
    public long Revision { get; private set; }
    /// <summary>
    /// The array is rebuilt lazily and reused until a Refresh that changes a minute clears it.
    /// </summary>
    public IReadOnlyList<Base100OneMinuteBar> Minutes => _snapshot ??= _minutes.Values.ToArray();

    public void Add(RealtimeBarSnapshot bar)
    {
        var instrument = bar.InstrumentKey.Trim().ToUpperInvariant();
        // The instrument is checked before the date filter, so even a bar that will be dropped
        // must match the fixed instrument.
        if (instrument.Length == 0 || _instrumentKey is not null && _instrumentKey != instrument)
            throw new ArgumentException("A minute index contains exactly one instrument.", nameof(bar));
        var minute = MinuteKey(bar.TimestampUtc);
        // The market date is compared with the local minute's date, not the UTC date.
        if (_marketDate is { } date && DateOnly.FromDateTime(minute) != date) return;
        _instrumentKey = instrument;
        if (!_buckets.TryGetValue(minute, out var bucket)) _buckets[minute] = bucket = new Bucket();
        // A repeated timestamp replaces the earlier bar, so Count does not grow.
        _raw[bar.TimestampUtc] = bar;
        bucket.Bars[bar.TimestampUtc] = bar;
        Bucket? evictedBucket = null;
        DateTime evictedMinute = default;
        // Each Add inserts at most one bar, so removing one oldest bar restores the cap.
        if (_capacity is { } maximum && _raw.Count > maximum)
        {
            var oldest = _raw.First();
            _raw.Remove(oldest.Key);
            evictedMinute = MinuteKey(oldest.Key);
            evictedBucket = _buckets[evictedMinute];
            evictedBucket.Bars.Remove(oldest.Key);
        }
        Refresh(bucket);
        if (evictedBucket is not null)
        {
            // When the evicted bar came from the same bucket, the Refresh above already covered
            // it.
            if (!ReferenceEquals(bucket, evictedBucket)) Refresh(evictedBucket);
            if (evictedBucket.Bars.Count == 0) _buckets.Remove(evictedMinute);
        }
    }

    private DateTime MinuteKey(DateTimeOffset timestamp)
    {
        var zoned = TimeZoneInfo.ConvertTime(timestamp, _zone);
        return new DateTime(zoned.Year, zoned.Month, zoned.Day, zoned.Hour, zoned.Minute, 0, DateTimeKind.Unspecified);
    }

    private void Refresh(Bucket bucket)
    {
        // SingleOrDefault throws if the calculator yields more than one bar for one minute.
        var updated = _calculator.BuildOneMinuteBars(bucket.Bars.Values, _zoneId).SingleOrDefault();
        if (updated == bucket.Minute) return;
        var old = bucket.Minute;
        // The old bar is removed by its own timestamp, since the rebuilt bar's timestamp may
        // differ.
        if (old is not null) _minutes.Remove(old.TimestampUtc);
        bucket.Minute = updated;
        if (updated is not null) _minutes[updated.TimestampUtc] = updated;
        Revision++;
        _snapshot = null;
    }

    private sealed class Bucket
    {
        public Dictionary<DateTimeOffset, RealtimeBarSnapshot> Bars { get; } = new();
        public Base100OneMinuteBar? Minute;
    }
}
