/*
 * Turns a saved workspace preset into one whose instruments are identified IB contracts, then
 * rewrites every key the preset uses to the resolved keys. Entries that already have a positive
 * ConId are kept, and the others go through the caller's resolve callback one at a time, in preset
 * order. Each result is checked against its saved entry and against the entries before it. The
 * saved-to-resolved key map built along the way then remaps preferences, layout items, panels,
 * benchmark relations, quote card sets and hidden heat-map keys, and keys absent from the map pass
 * through unchanged.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class WorkspacePresetContractResolution
{
    public static async Task<WorkspacePreset> ResolveAsync(
        WorkspacePreset preset,
        Func<ResolvedInstrument, CancellationToken, Task<ResolvedInstrument>> resolve,
        CancellationToken token)
    {
        var instruments = new List<ResolvedInstrument>();
        // Maps each saved StableKey to its resolved StableKey, case-insensitively; every later
        // remap reads this map.
        var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var stableKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var conIds = new HashSet<int>();
        foreach (var saved in preset.Instruments)
        {
            token.ThrowIfCancellationRequested();
            // A positive ConId skips the callback, so the entry is checked against itself and
            // passes as long as its Symbol is not blank.
            var current = saved.ConId > 0 ? saved : await resolve(saved, token);
            token.ThrowIfCancellationRequested();
            // The contract-month prefix check applies only to entries that went through resolve;
            // for example, a saved 202406 accepts 20240621 but rejects 202407.
            if (current.ConId <= 0 ||
                string.IsNullOrWhiteSpace(current.Symbol) ||
                !current.Symbol.Equals(saved.Symbol, StringComparison.OrdinalIgnoreCase) ||
                !current.SecurityType.Equals(saved.SecurityType, StringComparison.OrdinalIgnoreCase) ||
                !current.Currency.Equals(saved.Currency, StringComparison.OrdinalIgnoreCase) ||
                saved.ConId <= 0 && saved.LastTradeDateOrContractMonth.Length > 0 &&
                !current.LastTradeDateOrContractMonth.StartsWith(
                    saved.LastTradeDateOrContractMonth,
                    StringComparison.Ordinal))
                throw new InvalidOperationException(
                    $"{saved.DisplaySymbol}: IB did not return a compatible identified contract.");
            // Two entries resolving to the same StableKey or ConId are rejected, so the result
            // holds one entry per contract.
            if (!stableKeys.Add(current.StableKey) || !conIds.Add(current.ConId))
                throw new InvalidOperationException(
                    $"{saved.DisplaySymbol}: multiple preset entries resolve to the same IB contract. Review the source universe.");
            // Reached when two saved entries share a StableKey yet resolve to different contracts.
            if (!keys.TryAdd(saved.StableKey, current.StableKey))
                throw new ArgumentException("Duplicate preset lookup key.");
            instruments.Add(current);
        }
        var preferences = new Dictionary<string, QuotePreferences>(
            StringComparer.OrdinalIgnoreCase);
        foreach (var instrument in preset.Instruments)
        {
            // Preferences are rebuilt only from the saved instruments: a missing entry gets
            // defaults, and preferences keyed to anything else are dropped.
            var value = preset.Preferences.GetValueOrDefault(instrument.StableKey) ??
                        QuotePreferences.CreateDefault(instrument.StableKey);
            var key = keys.GetValueOrDefault(instrument.StableKey) ?? instrument.StableKey;
            // A benchmark key outside the map is kept as saved.
            preferences[key] = value with
            {
                InstrumentKey = key,
                DailyBenchmarkInstrumentKey = value.DailyBenchmarkInstrumentKey is null
                    ? null
                    : keys.GetValueOrDefault(value.DailyBenchmarkInstrumentKey) ??
                      value.DailyBenchmarkInstrumentKey
            };
        }
        string Remap(string key) => keys.GetValueOrDefault(key) ?? key;
        // With-expressions and ToList build new records and lists rather than mutating the input
        // preset.
        return preset with
        {
            Instruments = instruments,
            Preferences = preferences,
            Layout = preset.Layout with
            {
                Items = preset.Layout.Items.Select(item => item with
                {
                    ItemId = Remap(item.ItemId),
                    ReferenceKey = Remap(item.ReferenceKey)
                }).ToList(),
                Panels = preset.Layout.Panels.Select(panel => panel with
                {
                    InstrumentKey = Remap(panel.InstrumentKey)
                }).ToList(),
                Benchmarks = preset.Layout.Benchmarks.Select(relation => relation with
                {
                    SourceInstrumentKey = Remap(relation.SourceInstrumentKey),
                    BenchmarkInstrumentKey = Remap(relation.BenchmarkInstrumentKey)
                }).ToList(),
                Window = preset.Layout.Window with
                {
                    QuoteCardSets = QuoteCardSetLayouts.Remap(
                        preset.Layout.Window.QuoteCardSets, Remap),
                    HeatMap = preset.Layout.Window.HeatMap with
                    {
                        HiddenQuoteKeys = preset.Layout.Window.HeatMap.HiddenQuoteKeys
                            .Select(Remap).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                    }
                }
            }
        };
    }
}
