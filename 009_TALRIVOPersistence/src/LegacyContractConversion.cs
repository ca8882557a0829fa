/*
 * Turns the selected rows of a Contracts export into instruments and quote preferences, then
 * builds a workspace preset from them. Review collects every problem as an error text, and any
 * future row that still lacks a valid contract choice is listed as a request. Create accepts a
 * review only when CanCreate holds: no errors and between 1 and 500 selected contracts. It lays
 * these out in a three-column grid, reusing the current layout's other settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Domain;
namespace TALRIVO.Persistence;
public sealed record LegacyContractCandidate(LegacyContractPresetRow Source, ResolvedInstrument Instrument, QuotePreferences Preferences);
public sealed record LegacyContractReview(string Sha256, int SourceRows, int AvailableRows, IReadOnlyList<LegacyContractCandidate> Selected, IReadOnlyList<string> Errors)
{
    public IReadOnlyList<LegacyFutureContractRequest> FutureRequests { get; init; } = [];
    /// <summary>
    /// The 500 limit caps how many instruments a created preset can hold.
    /// </summary>
    public bool CanCreate => Errors.Count == 0 && Selected.Count is > 0 and <= 500;
}
public static class LegacyContractPresetConversion
{
    /// <summary>
    /// Reads the selected rows of a Contracts source into preset candidates. A row is available
    /// when it names a type and a symbol; a selected future takes the contract chosen for its row
    /// (listed in FutureRequests until one is chosen); other types keep a lookup key that the
    /// broker resolves at the next connection. Every row that cannot be used is an error.
    /// </summary>
    public static LegacyContractReview Review(LegacyExchangeDataset dataset, IReadOnlyDictionary<int, LegacyFutureContractChoice> choices)
    {
        if (dataset.Format.Family != LegacyExchangeFamily.Contracts) throw new ArgumentException("Choose a legacy Contracts file.");
        var selected = new List<LegacyContractCandidate>();
        var requests = new List<LegacyFutureContractRequest>();
        var errors = new List<string>();
        // Case-insensitive, matching the comparer of the preferences dictionary in Create, so each
        // selected contract appears there once.
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var available = 0;
        for (var index = 0; index < dataset.Rows.Count; index++)
        {
            var values = dataset.Rows[index];
            // A missing field reads as an empty string, never null, and present values are
            // trimmed.
            string Value(string name) => values.TryGetValue(name, out var value) ? value.Trim() : "";
            var number = index + 1;
            var type = Value("type").ToUpperInvariant();
            // A row without a type or symbol is skipped silently and not counted as available.
            if (type.Length == 0 || Value("symbol").Length == 0) continue;
            available++;
            // bool.TryParse takes true or false in any letter case, and otherwise only "1" selects
            // the row. For example "yes" or "0" leaves the row unselected.
            if (!(bool.TryParse(Value("selected"), out var isSelected) ? isSelected : Value("selected") == "1")) continue;
            // With no stock label, the row is named by type and symbol, such as "FUT ES", for its
            // error texts.
            var stock = Value("stock").Length > 0 ? Value("stock") : type + " " + Value("symbol");
            // A tick that is missing, unparseable or not above zero is stored as 0.
            var seed = new ResolvedInstrument
            {
                Symbol = Value("symbol").ToUpperInvariant(), DisplaySymbol = Value("symbol").ToUpperInvariant(), SecurityType = type,
                Exchange = Value("exchange").ToUpperInvariant(), Currency = Value("currency").ToUpperInvariant(),
                Multiplier = Value("multiplier"), LastTradeDateOrContractMonth = Value("expiry"),
                MinTick = decimal.TryParse(Value("tick"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var tick) && tick > 0 ? tick : 0,
                Industry = Value("industry"), Category = Value("activity"), Subcategory = Value("subactivity")
            };
            // The lookup key is computed from the seed's other fields, so it has to be set after
            // the object initializer.
            seed = seed with { PersistenceKey = LegacyFutureContractChoices.LookupKey(seed) };
            // A tws_id that is not an integer becomes 0.
            var source = new LegacyContractPresetRow(number, int.TryParse(Value("tws_id"), out var requestId) ? requestId : 0,
                stock, Value("category"), seed.PersistenceKey);
            // Futures may lack an exchange here, since the chosen contract supplies it. Every type
            // needs a currency.
            if (seed.Currency.Length == 0 || (type != "FUT" && seed.Exchange.Length == 0))
            {
                errors.Add($"Row {number} ({stock}): the exchange or currency is missing.");
                continue;
            }
            var instrument = seed;
            if (type == "FUT")
            {
                var request = new LegacyFutureContractRequest(dataset.Sha256, source, seed);
                // Choices are keyed by the 1-based row number.
                if (!choices.TryGetValue(number, out var choice))
                {
                    requests.Add(request);
                    errors.Add($"Row {number} ({stock}): choose the future contract.");
                    continue;
                }
                // A choice rejected with an ArgumentException keeps the row listed as a request,
                // using the exception's message as its error.
                try { LegacyFutureContractChoices.Validate(request, choice); }
                catch (ArgumentException exception)
                {
                    requests.Add(request);
                    errors.Add($"Row {number} ({stock}): {exception.Message}");
                    continue;
                }
                // From here the chosen contract replaces the seed, and FutureChoice records seed
                // and chosen values side by side.
                instrument = choice.Instrument;
                source = source with
                {
                    FutureChoice = new(choice.Method.ToString(), seed.PersistenceKey, seed.LastTradeDateOrContractMonth, seed.Exchange,
                        instrument.LastTradeDateOrContractMonth, instrument.Exchange, instrument.Multiplier, instrument.ConId, choice.ChosenUtc)
                };
            }
            // Checks the final instrument's key, so two rows whose futures resolve to one contract
            // count as a duplicate.
            if (!keys.Add(instrument.StableKey))
            {
                errors.Add($"Row {number} ({stock}): the same contract is selected twice.");
                continue;
            }
            // The classification stays null only when industry, activity and subactivity are all
            // empty.
            var classification = seed.Industry.Length + seed.Category.Length + seed.Subcategory.Length == 0 ? null
                : new MarketClassification { Industry = seed.Industry, Activity = seed.Category, Subactivity = seed.Subcategory };
            selected.Add(new(source, instrument, QuotePreferences.CreateDefault(instrument.StableKey) with { Classification = classification }));
        }
        return new LegacyContractReview(dataset.Sha256, dataset.Rows.Count, available, selected, errors) { FutureRequests = requests };
    }

    public static WorkspacePreset Create(LegacyContractReview review, WorkspacePreset current, string name, string sourceCopyId)
    {
        // Trimmed before the length check, so a name of only spaces fails as too short.
        name = name.Trim();
        if (!review.CanCreate) throw new InvalidOperationException("Resolve all review errors before creating a preset.");
        if (name is { Length: < 1 or > 80 }) throw new ArgumentException("Preset name must contain 1–80 characters.");
        // "N" format means 32 hex digits without hyphens.
        if (!Guid.TryParseExact(sourceCopyId, "N", out _)) throw new ArgumentException("A verified source-copy id is required.");
        var instruments = review.Selected.Select(row => row.Instrument).ToList();
        // Items fill rows of three: index 4 goes to column 1 and row 1, at one footprint width
        // right and one footprint height down.
        var items = instruments.Select((instrument, index) => new WorkspaceItemLayout
        {
            ItemId = instrument.StableKey,
            ReferenceKey = instrument.StableKey,
            X = index % 3 * WorkspacePanelLayout.FootprintWidth,
            Y = index / 3 * WorkspacePanelLayout.FootprintHeight
        }).ToList();
        // Panels and benchmarks are cleared, and the legacy source is recorded with its hash, row
        // counts and the used rows.
        return new() {
            Name = name, Layout = current.Layout with { WorkspaceName = name, Items = items, Panels = [], Benchmarks = [] },
            Instruments = instruments,
            Preferences = review.Selected.ToDictionary(row => row.Instrument.StableKey, row => row.Preferences, StringComparer.OrdinalIgnoreCase),
            LegacyContracts = new(review.Sha256, sourceCopyId, review.SourceRows, review.AvailableRows,
                review.Selected.Select(row => row.Source).ToList())
        };
    }
}
