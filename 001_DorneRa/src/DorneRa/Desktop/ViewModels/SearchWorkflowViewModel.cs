/*
 * Drives instrument search for the dropdown. SearchAsync clears the list, runs a caller-supplied
 * search delegate, keeps the first 25 matches and wraps each in a SearchResultViewModel, flagging
 * the nearest unexpired futures contract of each group as current. Expiry comes from parsing
 * contract date strings as yyyyMMdd or yyyyMM. The selected row is resolved later through another
 * caller-supplied delegate in ResolveSelectedAsync, and selection changes re-raise
 * CanAddSelectedSearchResult so bound controls update.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// One row in the result list rendered by the search dropdown.
/// </summary>
public sealed class SearchResultViewModel
{
    public SearchResultViewModel(ResolvedInstrument instrument, bool isCurrentContract = false)
    {
        Instrument = instrument;
        IsCurrentContract = isCurrentContract;
    }

    public ResolvedInstrument Instrument { get; }

    public bool IsCurrentContract { get; }

    /// <summary>
    /// Non-current rows get an empty badge rather than a null string.
    /// </summary>
    public string CurrentContractBadge => IsCurrentContract ? "Current" : string.Empty;

    public string DisplaySymbol => Instrument.DisplaySymbol;

    public string MarketText
    {
        get
        {
            // The expiry is added with its leading space only when present, so a row without one
            // ends at the currency with no trailing space.
            var expiry = string.IsNullOrWhiteSpace(Instrument.LastTradeDateOrContractMonth)
                ? string.Empty
                : " " + Instrument.LastTradeDateOrContractMonth;
            return $"{Instrument.SecurityType} {Instrument.MarketCode} {Instrument.Currency}{expiry}";
        }
    }

    /// <summary>
    /// Without a long name, the symbol and contract id are shown instead, as symbol then "#" then
    /// id.
    /// </summary>
    public string Description =>
        string.IsNullOrWhiteSpace(Instrument.LongName)
            ? $"{Instrument.Symbol} #{Instrument.ConId}"
            : Instrument.LongName;
}

/// <summary>
/// Owns the instrument search query, results, and the currently selected
/// result.
/// </summary>
public sealed partial class SearchWorkflowViewModel : ObservableObject
{
    public ObservableCollection<SearchResultViewModel> SearchResults { get; } = new();

    [ObservableProperty]
    private string searchText = string.Empty;

    [ObservableProperty]
    private SearchResultViewModel? selectedSearchResult;

    public bool CanAddSelectedSearchResult => SelectedSearchResult is not null;

    /// <summary>
    /// Runs the search query via the supplied delegate and populates
    /// <see cref="SearchResults"/>. Returns the status text the caller
    /// should surface.
    /// </summary>
    public async Task<string> SearchAsync(
        Func<string, CancellationToken, Task<IReadOnlyList<ResolvedInstrument>>> searchAsync,
        CancellationToken cancellationToken = default)
    {
        // Clearing comes first, so a blank query, or a search delegate that throws, leaves the
        // list empty rather than showing stale rows.
        SearchResults.Clear();

        if (string.IsNullOrWhiteSpace(SearchText))
            return "Enter a symbol, name, or ISIN fragment to search.";

        var matches = await searchAsync(SearchText, cancellationToken);
        // Results are capped at 25, and the current-contract check sees only these, so a nearer
        // contract past the cap cannot affect the flags.
        var limited = matches.Take(25).ToArray();
        var currentFutureKeys = ResolveCurrentFutureKeys(limited);
        foreach (var match in limited)
            SearchResults.Add(new SearchResultViewModel(match, currentFutureKeys.Contains(match.StableKey)));
        return $"{SearchResults.Count} result(s) loaded.";
    }

    /// <summary>
    /// If a result is currently selected, resolves it through the supplied
    /// delegate and returns the concrete <see cref="ResolvedInstrument"/>.
    /// Returns <c>null</c> if there's no selection.
    /// </summary>
    public Task<ResolvedInstrument?> ResolveSelectedAsync(
        Func<ResolvedInstrument, CancellationToken, Task<ResolvedInstrument>> resolveAsync,
        CancellationToken cancellationToken = default)
    {
        if (SelectedSearchResult is null)
            return Task.FromResult<ResolvedInstrument?>(null);

        // With no selection, an already-completed task is returned without entering the async
        // path.
        return ResolveSelectedCoreAsync(resolveAsync, cancellationToken);
    }

    private async Task<ResolvedInstrument?> ResolveSelectedCoreAsync(
        Func<ResolvedInstrument, CancellationToken, Task<ResolvedInstrument>> resolveAsync,
        CancellationToken cancellationToken)
    {
        // The selection is read into a local before awaiting, so the instrument handed to the
        // delegate is the one selected at call time.
        var selection = SelectedSearchResult;
        if (selection is null) return null;
        return await resolveAsync(selection.Instrument, cancellationToken);
    }

    /// <summary>
    /// CanAddSelectedSearchResult is computed, so its change has to be raised by hand whenever the
    /// selection changes.
    /// </summary>
    partial void OnSelectedSearchResultChanged(SearchResultViewModel? value)
        => OnPropertyChanged(nameof(CanAddSelectedSearchResult));

    /// <summary>
    /// Only FUT rows with a parseable expiry on or after today's UTC date take part. They are
    /// grouped case-insensitively by symbol, trading class, exchange and currency, and each group
    /// yields the earliest expiry, with DisplaySymbol breaking ties. For example, if a group holds
    /// one contract expired last week and two expiring next month and next quarter, only next
    /// month's is marked current.
    /// </summary>
    private static HashSet<string> ResolveCurrentFutureKeys(IReadOnlyList<ResolvedInstrument> results)
    {
        var today = DateTime.UtcNow.Date;
        return results
            .Where(instrument => instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase))
            .Select(instrument => new
            {
                Instrument = instrument,
                Expiry = TryResolveFutureExpiryDate(instrument, out var expiryDate) ? (DateTime?)expiryDate : null,
            })
            .Where(item => item.Expiry is not null && item.Expiry.Value >= today)
            .GroupBy(item => $"{item.Instrument.Symbol}:{item.Instrument.TradingClass}:{item.Instrument.Exchange}:{item.Instrument.Currency}", StringComparer.OrdinalIgnoreCase)
            .Select(group => group
                .OrderBy(item => item.Expiry)
                .ThenBy(item => item.Instrument.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
                .First()
                .Instrument.StableKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// RealExpirationDate is tried first, then LastTradeDateOrContractMonth, and ContractMonth only
    /// if both fail.
    /// </summary>
    private static bool TryResolveFutureExpiryDate(ResolvedInstrument instrument, out DateTime expiryDate)
    {
        if (TryParseIbDate(instrument.RealExpirationDate, out expiryDate)
            || TryParseIbDate(instrument.LastTradeDateOrContractMonth, out expiryDate))
            return true;

        return TryParseIbMonth(instrument.ContractMonth, out expiryDate);
    }

    private static bool TryParseIbDate(string value, out DateTime date)
    {
        var normalized = value.Trim();
        // Only the first eight characters are parsed, so a value with extra text after a yyyyMMdd
        // date still parses. Shorter values go straight to the month parse.
        var digits = normalized.Length >= 8 ? normalized[..8] : string.Empty;
        if (digits.Length == 8
            && DateTime.TryParseExact(
                digits,
                "yyyyMMdd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out date))
            return true;

        return TryParseIbMonth(normalized, out date);
    }

    private static bool TryParseIbMonth(string value, out DateTime date)
    {
        var normalized = value.Trim();
        var digits = normalized.Length >= 6 ? normalized[..6] : string.Empty;
        if (digits.Length == 6
            && DateTime.TryParseExact(
                digits,
                "yyyyMM",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out var parsed))
        {
            // A month-only value maps to the month's last day, so the contract counts as unexpired
            // all month. A February value in a leap year yields day 29.
            date = new DateTime(parsed.Year, parsed.Month, DateTime.DaysInMonth(parsed.Year, parsed.Month));
            return true;
        }

        date = default;
        return false;
    }
}
