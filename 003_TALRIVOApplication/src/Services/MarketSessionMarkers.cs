using System.Runtime.CompilerServices;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Session open and close markers of the market pulse instruments, read from the market archive.
/// The open marker carries the first archived five-second bar's open at or after the regular
/// session start, the close marker the last bar's close before the session end; both compare it
/// with the previous daily close. Each marker is produced once per instance.
/// </summary>
public sealed class MarketSessionMarkers
{
    private readonly IMarketDataArchiveReader _archive;
    private readonly TimeZoneInfo _archiveZone;
    private readonly HashSet<string> _emitted = new(StringComparer.Ordinal);
    private readonly object _gate = new();

    /// <param name="archiveZone">The zone whose local date names an archive market date.</param>
    public MarketSessionMarkers(IMarketDataArchiveReader archive, TimeZoneInfo archiveZone)
    {
        _archive = archive;
        _archiveZone = archiveZone;
    }

    /// <summary>
    /// Yields the markers not yet produced for the enabled pulse items whose instrument is in the
    /// runtime and whose regular session of the current session date has opened (or closed) by
    /// nowUtc. A session with no archived bar yields nothing and is looked at again next time.
    /// </summary>
    public async IAsyncEnumerable<MarketAnalysisEvent> CollectAsync(
        DateTimeOffset nowUtc,
        IReadOnlyList<MarketPulseItemDefinition> items,
        IReadOnlyList<InstrumentRuntimeState> runtime,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var keys = items
            .Where(item => item.Enabled && !string.IsNullOrWhiteSpace(item.ResolvedInstrumentKey))
            .OrderBy(item => item.DisplayOrder)
            .Select(item => item.ResolvedInstrumentKey)
            .Distinct(StringComparer.OrdinalIgnoreCase);
        foreach (var key in keys)
        {
            var state = runtime.FirstOrDefault(item => string.Equals(item.Instrument.StableKey, key, StringComparison.OrdinalIgnoreCase));
            if (state is null)
                continue;
            var instrument = state.Instrument;
            var sessionDate = MarketSessionResolver.ResolveTradingSessionDate(instrument, nowUtc);
            foreach (var window in MarketSessionResolver.GetRegularSessionWindows(instrument, sessionDate))
            {
                if (window.StartUtc <= nowUtc)
                {
                    var marker = await ReadMarkerAsync(state, window, open: true, cancellationToken);
                    if (marker is not null)
                        yield return marker;
                }

                if (window.EndUtc <= nowUtc)
                {
                    var marker = await ReadMarkerAsync(state, window, open: false, cancellationToken);
                    if (marker is not null)
                        yield return marker;
                }
            }
        }
    }

    private async Task<MarketAnalysisEvent?> ReadMarkerAsync(
        InstrumentRuntimeState state,
        MarketSessionWindow window,
        bool open,
        CancellationToken cancellationToken)
    {
        var instrument = state.Instrument;
        var markerKey = $"{instrument.StableKey}|{(open ? "open" : "close")}|{window.StartUtc.UtcTicks}";
        lock (_gate)
        {
            if (_emitted.Contains(markerKey))
                return null;
        }

        RealtimeBarSnapshot? bar = null;
        var firstDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(window.StartUtc, _archiveZone).Date);
        var lastDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(window.EndUtc, _archiveZone).Date);
        for (var date = firstDate; date <= lastDate; date = date.AddDays(1))
        {
            await foreach (var item in _archive.ReadRealtimeBarsAsync(date, instrument.StableKey, window.StartUtc, window.EndUtc, cancellationToken))
            {
                if (item.TimestampUtc < window.StartUtc || item.TimestampUtc >= window.EndUtc)
                    continue;
                if (bar is null || (open ? item.TimestampUtc < bar.TimestampUtc : item.TimestampUtc > bar.TimestampUtc))
                    bar = item;
            }
        }

        if (bar is null)
            return null;
        lock (_gate)
        {
            if (!_emitted.Add(markerKey))
                return null;
        }

        var price = open ? bar.Open : bar.Close;
        var previousClose = state.DailyBars
            .Where(daily => daily.Date < window.SessionDate && daily.Close > 0m)
            .OrderBy(daily => daily.Date)
            .LastOrDefault()?.Close;
        decimal? variation = previousClose is { } close
            ? Math.Round((price - close) / close * 100m, 2)
            : null;
        return new MarketAnalysisEvent
        {
            Kind = open ? MarketAnalysisKind.SessionMarkerOpen : MarketAnalysisKind.SessionMarkerClose,
            InstrumentKey = instrument.StableKey,
            DisplaySymbol = instrument.DisplaySymbol,
            TimestampUtc = open ? window.StartUtc : window.EndUtc,
            ObservedUtc = bar.TimestampUtc,
            Direction = variation switch
            {
                > 0m => MarketAnalysisDirection.Up,
                < 0m => MarketAnalysisDirection.Down,
                _ => MarketAnalysisDirection.None
            },
            SessionMarker = new MarketSessionMarkerObservation(price, previousClose, variation)
        };
    }
}
