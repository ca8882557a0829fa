/*
 * Keeps one card view model per instrument. Cards are indexed case-insensitively by the
 * instrument's stable key in a dictionary and also listed in insertion order in an observable
 * collection the view can bind to. Upsert creates a card the first time a key is seen, configures
 * its appearance and then applies the runtime state; later calls reuse that card. The removal
 * methods update both stores together, and the watchlist builders return instruments in collection
 * order.
 */
using System.Collections.ObjectModel;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed class InstrumentCardsViewModel
{
    /// <summary>
    /// Case-insensitive, so keys differing only in letter case map to the same card; it must stay
    /// in step with Instruments.
    /// </summary>
    private readonly Dictionary<string, InstrumentCardViewModel> _cards = new(StringComparer.OrdinalIgnoreCase);

    public ObservableCollection<InstrumentCardViewModel> Instruments { get; } = [];

    public IReadOnlyDictionary<string, InstrumentCardViewModel> Cards => _cards;

    public bool Contains(string instrumentKey) => _cards.ContainsKey(instrumentKey);

    public bool TryGet(string instrumentKey, out InstrumentCardViewModel card) =>
        _cards.TryGetValue(instrumentKey, out card!);

    public InstrumentCardViewModel? FirstOrDefault() => Instruments.FirstOrDefault();

    public InstrumentCardsUpsertResult Upsert(
        InstrumentRuntimeState state,
        AppearanceThemeOption theme,
        bool dynamicAppearanceEnabled,
        InstrumentCardViewModel? selectedInstrument)
    {
        // Uses the defaults: legend visible, highlight mode All, 1000 ms highlight duration.
        return Upsert(state, theme, dynamicAppearanceEnabled, true, QuoteHighlightMode.All, 1000, selectedInstrument);
    }

    public InstrumentCardsUpsertResult Upsert(
        InstrumentRuntimeState state,
        AppearanceThemeOption theme,
        bool dynamicAppearanceEnabled,
        bool quoteLegendVisible,
        QuoteHighlightMode highlightMode,
        int highlightDurationMs,
        InstrumentCardViewModel? selectedInstrument)
    {
        // Worked out before any card is created, so it only reports whether the caller's current
        // selection has this state's key.
        var wasSelected = selectedInstrument?.Instrument.StableKey.Equals(state.Instrument.StableKey, StringComparison.OrdinalIgnoreCase) == true;
        var created = false;
        // Only a new card gets the theme and dynamic-appearance settings here; existing cards keep
        // theirs until ApplyAppearance runs.
        if (!_cards.TryGetValue(state.Instrument.StableKey, out var card))
        {
            card = new InstrumentCardViewModel();
            card.ApplyAppearanceTheme(theme);
            card.SetDynamicAppearance(dynamicAppearanceEnabled);
            card.SetQuoteLegendVisible(quoteLegendVisible);
            card.SetQuoteHighlight(highlightMode, highlightDurationMs);
            _cards[state.Instrument.StableKey] = card;
            Instruments.Add(card);
            created = true;
        }

        // Legend and highlight settings are set again on every upsert, so existing cards pick up
        // changed options before the state is applied.
        card.SetQuoteLegendVisible(quoteLegendVisible);
        card.SetQuoteHighlight(highlightMode, highlightDurationMs);
        card.Apply(state);
        return new InstrumentCardsUpsertResult(card, created, wasSelected);
    }

    public bool Remove(InstrumentCardViewModel card)
    {
        var removedMap = _cards.Remove(card.Instrument.StableKey);
        var removedList = Instruments.Remove(card);
        // Returns true if either store held the card, even when only one did.
        return removedMap || removedList;
    }

    public bool RemoveMissing(IReadOnlySet<string> instrumentKeys)
    {
        var removed = false;
        // ToArray takes a copy first, because Remove changes Instruments while the loop runs; key
        // lookup uses the set's own comparer.
        foreach (var card in Instruments.Where(card => !instrumentKeys.Contains(card.Instrument.StableKey)).ToArray())
            removed |= Remove(card);

        return removed;
    }

    public IReadOnlyList<ResolvedInstrument> BuildWatchlistWithout(string instrumentKey) =>
        Instruments
            .Where(card => !card.Instrument.StableKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase))
            .Select(card => card.Instrument)
            .ToArray();

    public IReadOnlyList<ResolvedInstrument> BuildWatchlist() =>
        Instruments.Select(card => card.Instrument).ToArray();

    public void ApplyAppearance(AppearanceThemeOption theme, bool dynamicAppearanceEnabled)
    {
        ApplyAppearance(theme, dynamicAppearanceEnabled, true, QuoteHighlightMode.All, 1000);
    }

    public void ApplyAppearance(
        AppearanceThemeOption theme,
        bool dynamicAppearanceEnabled,
        bool quoteLegendVisible,
        QuoteHighlightMode highlightMode,
        int highlightDurationMs)
    {
        foreach (var card in Instruments)
        {
            card.ApplyAppearanceTheme(theme);
            card.SetDynamicAppearance(dynamicAppearanceEnabled);
            card.SetQuoteLegendVisible(quoteLegendVisible);
            card.SetQuoteHighlight(highlightMode, highlightDurationMs);
            // Re-applies the last state so the new appearance settings show without waiting for
            // fresh data.
            card.Apply(card.LatestState);
        }
    }
}
