/*
 * Keeps the instrument cards in two structures that must stay in step: a case-insensitive
 * dictionary keyed by each instrument's stable key for lookups, and an observable collection whose
 * insertion order drives display and watchlist order. Upsert creates and configures a card the
 * first time a key is seen, then on every call refreshes the card's legend and highlight settings
 * and applies the incoming runtime state. Remove and RemoveMissing take cards out of both
 * structures. ApplyAppearance pushes new settings to every card and re-renders each one from the
 * last state it holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed class InstrumentCardsViewModel
{
    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "abc" and "ABC" reach the same card.
    /// </summary>
    private readonly Dictionary<string, InstrumentCardViewModel> _cards = new(StringComparer.OrdinalIgnoreCase);
    public IReadOnlyDictionary<string, InstrumentCardViewModel> Cards => _cards;
    /// <summary>
    /// Cards stay in the order they were first inserted, and the watchlists are built in this
    /// order.
    /// </summary>
    public ObservableCollection<InstrumentCardViewModel> Instruments { get; } = new();
    public bool Contains(string instrumentKey) => _cards.ContainsKey(instrumentKey);
    public bool TryGet(string instrumentKey, out InstrumentCardViewModel card)
        => _cards.TryGetValue(instrumentKey, out card);
    /// <summary>
    /// Returns null when there are no cards.
    /// </summary>
    public InstrumentCardViewModel FirstOrDefault() => Instruments.FirstOrDefault();

    /// <summary>
    /// Passing true for dynamicAppearanceEnabled gives the Band header colour and false gives None.
    /// The other settings are fixed: code in the header, legend visible, foreground highlight for
    /// 1000 ms, and all three highlight switches on.
    /// </summary>
    public InstrumentCardsUpsertResult Upsert(
        InstrumentRuntimeState state,
        AppearanceThemeOption theme,
        bool dynamicAppearanceEnabled,
        InstrumentCardViewModel? selectedInstrument) => Upsert(
            state,
            theme,
            dynamicAppearanceEnabled ? CardHeaderColorMode.Band : CardHeaderColorMode.None,
            CardHeaderContent.Code,
            quoteLegendVisible: true,
            highlightMode: QuoteHighlightMode.Foreground,
            highlightDurationMs: 1000,
            selectedInstrument);

    public InstrumentCardsUpsertResult Upsert(
        InstrumentRuntimeState state,
        AppearanceThemeOption theme,
        CardHeaderColorMode cardHeaderColor,
        CardHeaderContent cardHeaderContent,
        bool quoteLegendVisible,
        QuoteHighlightMode highlightMode,
        int highlightDurationMs,
        InstrumentCardViewModel? selectedInstrument,
        bool bidAskPriceHighlightEnabled = true,
        bool bidAskSizeHighlightEnabled = true,
        bool lastPriceHighlightEnabled = true)
    {
        // Computed before the lookup. A null selectedInstrument gives null == true, which is
        // false, so wasSelected is true only for a selected card whose key matches ignoring case.
        var wasSelected = selectedInstrument?.Instrument.StableKey.Equals(
                              state.Instrument.StableKey,
                              StringComparison.OrdinalIgnoreCase) ==
                          true;
        var inserted = false;
        // Theme and header appearance are set only when a card is created. Existing cards keep
        // theirs until ApplyAppearance runs.
        if (!_cards.TryGetValue(state.Instrument.StableKey, out var card))
        {
            card = new InstrumentCardViewModel();
            card.ApplyAppearanceTheme(theme);
            card.SetCardHeaderAppearance(cardHeaderColor, cardHeaderContent);
            card.SetQuoteLegendVisible(quoteLegendVisible);
            card.SetQuoteHighlight(
                highlightMode,
                highlightDurationMs,
                bidAskPriceHighlightEnabled,
                bidAskSizeHighlightEnabled,
                lastPriceHighlightEnabled);
            _cards[state.Instrument.StableKey] = card;
            Instruments.Add(card);
            inserted = true;
        }

        // Runs for both new and existing cards, so the legend and highlight follow the latest
        // call. For a card just created, this repeats the setup done above.
        card.SetQuoteLegendVisible(quoteLegendVisible);
        card.SetQuoteHighlight(
            highlightMode,
            highlightDurationMs,
            bidAskPriceHighlightEnabled,
            bidAskSizeHighlightEnabled,
            lastPriceHighlightEnabled);
        // State is applied last so that it renders with the settings above.
        card.Apply(state);
        return new InstrumentCardsUpsertResult(card, inserted, wasSelected);
    }

    public bool Remove(InstrumentCardViewModel card)
    {
        // Each structure is checked on its own, and either removal makes the result true, so a
        // card held in only one of them still counts as removed.
        var mapRemoved = _cards.Remove(card.Instrument.StableKey);
        var target = Instruments.IndexOf(card);
        var listRemoved = target >= 0;
        if (listRemoved) Instruments.RemoveAt(target);
        return mapRemoved || listRemoved;
    }

    public bool RemoveMissing(IReadOnlySet<string> instrumentKeys)
    {
        var changed = false;
        // ToArray snapshots the matches first, because Remove changes Instruments and would break
        // a live enumeration. Contains uses the set's own comparer, which may be case-sensitive,
        // unlike the dictionary.
        foreach (var card in Instruments.Where(card => !instrumentKeys.Contains(card.Instrument.StableKey)).ToArray())
        {
            changed |= Remove(card);
        }

        return changed;
    }

    public IReadOnlyList<ResolvedInstrument> BuildWatchlistWithout(string instrumentKey)
    {
        // Keeps watchlist order and drops the matching key ignoring case. An unknown key returns
        // every instrument.
        return Instruments
            .Where(card => !card.Instrument.StableKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase))
            .Select(card => card.Instrument)
            .ToArray();
    }
    public IReadOnlyList<ResolvedInstrument> BuildWatchlist()
    {
        return Instruments.Select(card => card.Instrument).ToArray();
    }

    public void ApplyAppearance(AppearanceThemeOption theme, bool dynamicAppearanceEnabled)
    {
        ApplyAppearance(
            theme,
            dynamicAppearanceEnabled ? CardHeaderColorMode.Band : CardHeaderColorMode.None,
            CardHeaderContent.Code,
            quoteLegendVisible: true,
            highlightMode: QuoteHighlightMode.Foreground,
            highlightDurationMs: 1000);
    }

    public void ApplyAppearance(
        AppearanceThemeOption theme,
        CardHeaderColorMode cardHeaderColor,
        CardHeaderContent cardHeaderContent,
        bool quoteLegendVisible,
        QuoteHighlightMode highlightMode,
        int highlightDurationMs,
        bool bidAskPriceHighlightEnabled = true,
        bool bidAskSizeHighlightEnabled = true,
        bool lastPriceHighlightEnabled = true)
    {
        foreach (var card in Instruments)
        {
            card.ApplyAppearanceTheme(theme);
            card.SetCardHeaderAppearance(cardHeaderColor, cardHeaderContent);
            card.SetQuoteLegendVisible(quoteLegendVisible);
            card.SetQuoteHighlight(
                highlightMode,
                highlightDurationMs,
                bidAskPriceHighlightEnabled,
                bidAskSizeHighlightEnabled,
                lastPriceHighlightEnabled);
            // Re-renders the card's last state under the new settings without waiting for fresh
            // data.
            card.Apply(card.LatestState);
        }
    }
}
