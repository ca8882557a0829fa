/*
 * Applies one recorded replay event to an InstrumentRuntimeCoordinator. Capture events are only
 * validated. Instrument events register the instrument, set its role and replay status, track
 * removal in the caller-owned removed set, and refresh benchmarks. Other event kinds are ignored
 * for removed instruments, create a placeholder instrument when the key is unknown, and are then
 * dispatched by kind. A missing or mismatched payload throws InvalidDataException.
 */
using TALRIVO.Application.Coordinators;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

internal static class RecordedMarketProjection
{
    public static void Apply(InstrumentRuntimeCoordinator runtime, HashSet<string> removed, ReplayEvent item)
    {
        if (item.Kind == ReplayEventKind.Capture)
        {
            RecordingCaptureEvent.Validate(item);
            return;
        }
        // A capture payload on a non-capture event is rejected.
        if (item.Capture is not null) throw InvalidPayload();
        if (item.Kind == ReplayEventKind.Instrument)
        {
            var recorded = item.Definition ?? throw InvalidPayload();
            runtime.EnsureInstrument(recorded.Instrument, recorded.Preferences,
                writeDefaults: true, isSystemInstrument: recorded.IsSystemInstrument);
            runtime.SetInstrumentRole(recorded.Instrument.StableKey, recorded.IsSystemInstrument);
            if (recorded.RuntimeStatus is { } status)
                runtime.ApplyReplayStatus(recorded.Instrument.StableKey, status);
            // The removed set persists across calls. An absent status adds the key and any other
            // status clears it.
            if (recorded.RuntimeStatus is { IsPresent: false })
                removed.Add(recorded.Instrument.StableKey);
            else removed.Remove(recorded.Instrument.StableKey);
            // Without recorded benchmarks, relations are resolved from an empty relation list over
            // every instrument in the current snapshot.
            runtime.SetBenchmarks(recorded.Benchmarks
                ?? LegacyBenchmarkRelationResolver.Resolve(Array.Empty<BenchmarkRelation>(),
                    runtime.Snapshot().Select(state => state.Instrument).ToArray()));
            return;
        }
        if (removed.Contains(item.InstrumentKey)) return;
        // The placeholder uses the key as its display symbol with empty currency and security
        // type, so market data for an undefined instrument still applies.
        if (runtime.GetState(item.InstrumentKey) is null)
            runtime.EnsureInstrument(
                new() { PersistenceKey = item.InstrumentKey, DisplaySymbol = item.InstrumentKey, Currency = "", SecurityType = "" },
                new() { InstrumentKey = item.InstrumentKey }, true);
        switch (item.Kind)
        {
            case ReplayEventKind.Quote: runtime.ApplyQuote(item.Quote ?? throw InvalidPayload()); break;
            case ReplayEventKind.RealtimeBar: runtime.ApplyRealtimeBar(item.Bar ?? throw InvalidPayload()); break;
            case ReplayEventKind.HistoricalRealtimeBar:
                runtime.ApplyHistoricalRealtimeBar(item.Bar ?? throw InvalidPayload()); break;
            case ReplayEventKind.HistoricalBar:
                runtime.ApplyHistoricalBars([item.HistoricalBar ?? throw InvalidPayload()]); break;
            case ReplayEventKind.DailyBar: runtime.ApplyDailyBar(item.DailyBar ?? throw InvalidPayload()); break;
            case ReplayEventKind.TradePrint:
                // Context prints take the historical path.
                if (item.IsContext) runtime.ApplyHistoricalTradePrint(item.Trade ?? throw InvalidPayload());
                else runtime.ApplyTradePrint(item.Trade ?? throw InvalidPayload());
                break;
            case ReplayEventKind.MarketDepth: runtime.ApplyMarketDepth(item.Depth ?? throw InvalidPayload()); break;
            // Any unlisted event kind is rejected as an invalid payload.
            default: throw InvalidPayload();
        }
    }

    private static InvalidDataException InvalidPayload()
        => new("Recording payload does not match its event type.");
}
