/*
 * Rolls watchlist futures that are near or past expiry onto the next listed contract and moves
 * that instrument's workspace data over to the new contract. RunAsync loads the watchlist once and
 * walks its futures in key order. For each one it fills in a missing expiry through the broker,
 * compares the days left with the lead window, picks the nearest later contract from broker
 * discovery, and then rewrites the in-memory watchlist, the saved preferences and the saved
 * layout. Each success and each failure is written to diagnostics, and a failure only skips that
 * one instrument. The result holds the changed watchlist with its replacements and warnings, and
 * saving that watchlist is left to the caller.
 */
using System.Globalization;
using TALRIVO.Application.Coordinators;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Migrates expiring futures to their next listed contract.
/// </summary>
public sealed class FuturesRolloverService
{
    private readonly WorkspaceCoordinator _workspace;
    private readonly BrokerSessionCoordinator _broker;
    private readonly InstrumentRuntimeCoordinator _runtime;
    private readonly DiagnosticsCoordinator _diagnostics;
    private readonly FuturesRolloverOptions _options;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// A null options argument falls back to the defaults, and a null time provider falls back to
    /// the system clock, which makes "today" controllable in tests.
    /// </summary>
    public FuturesRolloverService(WorkspaceCoordinator workspace, BrokerSessionCoordinator broker,
        InstrumentRuntimeCoordinator runtime, DiagnosticsCoordinator diagnostics,
        FuturesRolloverOptions? options = null, TimeProvider? timeProvider = null)
    {
        _workspace = workspace;
        _broker = broker;
        _runtime = runtime;
        _diagnostics = diagnostics;
        // Normalize is applied here so that every later use of LeadDays sees a value that is not
        // negative.
        _options = (options ?? new FuturesRolloverOptions()).Normalize();
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<FuturesRolloverResult> RunAsync(CancellationToken cancellationToken = default)
    {
        var today = ResolveWorkspaceToday();
        // This copy is the working list: ReplaceInWatchlist edits it in place during the loop, and
        // it is returned as the result's Watchlist.
        List<ResolvedInstrument> watchlist = [.. await _workspace.LoadWatchlistAsync(cancellationToken)];

        var replacements = new List<FuturesRolloverReplacement>();
        var warnings = new List<FuturesRolloverWarning>();

        // ToArray takes a snapshot before the loop, because the loop replaces and removes
        // watchlist entries and enumerating a List while it changes would throw. Ordering by
        // StableKey keeps the processing order and the output order the same from run to run.
        foreach (var instrument in watchlist
            .Where(IsFuture)
            .OrderBy(instrument => instrument.StableKey, StringComparer.OrdinalIgnoreCase)
            .ToArray())
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The refreshed instrument replaces the original in the watchlist, so later key
            // lookups and the migration use the resolved contract details.
            var current = await ResolveExpiryIfMissingAsync(instrument, watchlist, cancellationToken);
            if (!TryResolveFutureExpiryDate(current, out var expiryDate))
            {
                continue;
            }

            // Days left are measured in workspace-local calendar days. If the expiry is five days
            // after today, the value is 5 and the contract rolls under the default lead of 5,
            // while 6 days would skip it. Expired contracts give negative values and always roll.
            var remainingDays = (expiryDate.Date - today).Days;
            if (remainingDays > _options.LeadDays)
            {
                continue;
            }

            ResolvedInstrument next;
            try
            {
                // The contract id and key are cleared so discovery searches by contract
                // description and returns every listing, not just the current contract.
                var candidates = await _broker.DiscoverAsync(
                    current with { ConId = 0, PersistenceKey = string.Empty },
                    cancellationToken);
                // Picks the earliest candidate whose expiry is strictly after both the current
                // expiry and today, with ties settled by display symbol. If nothing qualifies, the
                // method throws, and the catch below turns that into a warning.
                next = candidates
                    .Where(IsFuture)
                    .Select(candidate => new
                    {
                        Instrument = candidate,
                        Expiry = TryResolveFutureExpiryDate(candidate, out var candidateExpiry)
                            ? candidateExpiry : (DateTime?)null
                    })
                    .Where(candidate => candidate.Expiry is DateTime nextExpiry
                        && nextExpiry.Date > expiryDate.Date
                        && nextExpiry.Date > today)
                    .OrderBy(candidate => candidate.Expiry)
                    .ThenBy(candidate => candidate.Instrument.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault()?.Instrument ?? throw new InvalidOperationException("No later listed contract was returned.");
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Lookup failures, including the empty-result case, become a warning, and the
                // instrument is skipped; cancellation is excluded so it still ends the whole run.
                warnings.Add(await WarnAsync(current,
                    $"{current.DisplaySymbol}: automatic futures rollover lookup failed: {exception.Message}",
                    cancellationToken));
                continue;
            }

            try
            {
                // This is worked out before migration because migration changes the list. When the
                // next contract is already listed, the expiring entry is removed and not replaced,
                // which avoids a duplicate.
                var merged = watchlist.Any(instrument => instrument.StableKey.Equals(
                    next.StableKey, StringComparison.OrdinalIgnoreCase));
                await MigrateInstrumentAsync(current, next, watchlist, merged, cancellationToken);
                replacements.Add(new FuturesRolloverReplacement
                {
                    Previous = current,
                    Replacement = next,
                    ExpiryDate = expiryDate.Date,
                    RemainingDays = remainingDays,
                    Merged = merged
                });
                await RecordInfoAsync(current, next, expiryDate, merged, cancellationToken);
            }
            catch (Exception exception)
            {
                warnings.Add(await WarnAsync(current,
                    $"{current.DisplaySymbol}: automatic futures rollover migration failed: {exception.Message}",
                    cancellationToken));
            }
        }

        return new FuturesRolloverResult
        {
            Replacements = replacements,
            Warnings = warnings,
            Watchlist = watchlist
        };
    }

    private async Task<ResolvedInstrument> ResolveExpiryIfMissingAsync(ResolvedInstrument instrument,
        List<ResolvedInstrument> watchlist, CancellationToken cancellationToken)
    {
        if (TryResolveFutureExpiryDate(instrument, out _))
        {
            return instrument;
        }

        try
        {
            var resolved = await _broker.ResolveAsync(instrument, cancellationToken);
            ReplaceInWatchlist(watchlist, instrument.StableKey, resolved, removeIfReplacementExists: false);
            return resolved;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            await WarnAsync(instrument, $"{instrument.DisplaySymbol}: unable to refresh contract details before rollover: {exception.Message}", cancellationToken);
            return instrument;
        }
    }

    /// <summary>
    /// The watchlist is updated first, then preferences are re-saved under the new key, then the
    /// layout is rewritten. A throw at any step leaves the earlier steps applied, and the caller
    /// records a warning.
    /// </summary>
    private async Task MigrateInstrumentAsync(ResolvedInstrument oldInstrument,
        ResolvedInstrument newInstrument, List<ResolvedInstrument> watchlist, bool merged,
        CancellationToken cancellationToken)
    {
        ReplaceInWatchlist(watchlist, oldInstrument.StableKey, newInstrument, merged);

        var preferences = await _workspace.LoadPreferencesAsync(oldInstrument.StableKey, cancellationToken);
        await _workspace.SavePreferencesAsync(preferences with { InstrumentKey = newInstrument.StableKey }, cancellationToken);

        var layout = MigrateLayout(await _workspace.LoadLayoutAsync(cancellationToken),
            oldInstrument.StableKey, newInstrument.StableKey, newInstrument.DisplaySymbol);
        await _workspace.SaveLayoutAsync(layout, cancellationToken);
    }

    /// <summary>
    /// Scans from the end and acts only on the first match it finds, which is the last entry with
    /// the old key, and then returns. If removal is requested and the replacement key is already
    /// present, that entry is dropped; otherwise it is overwritten. When no entry matches, the list
    /// is left unchanged.
    /// </summary>
    private static void ReplaceInWatchlist(List<ResolvedInstrument> watchlist, string oldKey,
        ResolvedInstrument replacement, bool removeIfReplacementExists)
    {
        var replacementAlreadyExists = watchlist.Any(instrument => instrument.StableKey.Equals(
            replacement.StableKey, StringComparison.OrdinalIgnoreCase));
        for (var index = watchlist.Count - 1; index >= 0; index--)
        {
            if (!watchlist[index].StableKey.Equals(oldKey, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (removeIfReplacementExists && replacementAlreadyExists)
            {
                watchlist.RemoveAt(index);
                return;
            }

            watchlist[index] = replacement;
            return;
        }
    }

    /// <summary>
    /// Every instrument-key field in items, panels, benchmarks and dashboard indicators that equals
    /// the old key, ignoring case, is swapped for the new key. All other values are kept as they
    /// are.
    /// </summary>
    private static WorkspaceLayoutDocument MigrateLayout(WorkspaceLayoutDocument layout, string oldKey,
        string newKey, string newDisplaySymbol)
    {
        return layout with
        {
            Items = layout.Items.Select(item =>
            {
                var referenceKey = ReplaceKey(item.ReferenceKey, oldKey, newKey);
                var itemId = ReplaceKey(item.ItemId, oldKey, newKey);
                return item with { ReferenceKey = referenceKey, ItemId = itemId };
            }).ToList(),
            Panels = layout.Panels.Select(panel => panel with
            {
                InstrumentKey = ReplaceKey(panel.InstrumentKey, oldKey, newKey)
            }).ToList(),
            Benchmarks = layout.Benchmarks.Select(benchmark => benchmark with
            {
                SourceInstrumentKey = ReplaceKey(benchmark.SourceInstrumentKey, oldKey, newKey),
                BenchmarkInstrumentKey = ReplaceKey(benchmark.BenchmarkInstrumentKey, oldKey, newKey),
                BenchmarkDisplaySymbol = benchmark.BenchmarkInstrumentKey.Equals(oldKey, StringComparison.OrdinalIgnoreCase)
                    ? newDisplaySymbol
                    : benchmark.BenchmarkDisplaySymbol
            }).ToList(),
            Dashboard = layout.Dashboard with
            {
                Indicators = layout.Dashboard.Indicators.Select(indicator => indicator with
                {
                    SourceInstrumentKey = ReplaceKey(indicator.SourceInstrumentKey, oldKey, newKey),
                    BenchmarkInstrumentKey = ReplaceKey(indicator.BenchmarkInstrumentKey, oldKey, newKey)
                }).ToList()
            }
        };
    }

    /// <summary>
    /// Only whole-value matches are replaced, ignoring case; a key that merely contains the old key
    /// as a substring is left alone.
    /// </summary>
    private static string ReplaceKey(string value, string oldKey, string newKey) =>
        value.Equals(oldKey, StringComparison.OrdinalIgnoreCase) ? newKey : value;

    private async Task RecordInfoAsync(ResolvedInstrument oldInstrument, ResolvedInstrument newInstrument,
        DateTime expiryDate, bool merged, CancellationToken cancellationToken)
    {
        await _diagnostics.RecordAsync(new IBrokerDiagnosticsEvent
        {
            TimestampUtc = _timeProvider.GetUtcNow(),
            Severity = BrokerDiagnosticSeverity.Info,
            Kind = BrokerDiagnosticKind.RuntimeState,
            Source = "futures-rollover",
            InstrumentKey = newInstrument.StableKey,
            Message = $"{oldInstrument.DisplaySymbol} ({oldInstrument.ConId}) rolled to {newInstrument.DisplaySymbol} " +
                $"({newInstrument.ConId}) before {expiryDate:yyyy-MM-dd}; lead={_options.LeadDays} days; merged={merged.ToString().ToLowerInvariant()}."
        }, cancellationToken);
    }

    /// <summary>
    /// Writes the warning to diagnostics and also returns it, so callers can add it to the result.
    /// ResolveExpiryIfMissingAsync discards the returned value, so its warning appears only in
    /// diagnostics.
    /// </summary>
    private async Task<FuturesRolloverWarning> WarnAsync(ResolvedInstrument instrument, string message,
        CancellationToken cancellationToken)
    {
        await _diagnostics.RecordAsync(new IBrokerDiagnosticsEvent
        {
            TimestampUtc = _timeProvider.GetUtcNow(),
            Severity = BrokerDiagnosticSeverity.Warning,
            Kind = BrokerDiagnosticKind.RuntimeState,
            Source = "futures-rollover",
            InstrumentKey = instrument.StableKey,
            Message = message
        }, cancellationToken);
        return new FuturesRolloverWarning { Instrument = instrument, Message = message };
    }

    /// <summary>
    /// "Today" is the date part of the current time converted into the workspace's default time
    /// zone, not the UTC date.
    /// </summary>
    private DateTime ResolveWorkspaceToday()
    {
        var zone = WorkspaceTimeZone.Resolve(WorkspaceTimeZone.DefaultId);
        return TimeZoneInfo.ConvertTime(_timeProvider.GetUtcNow(), zone).Date;
    }

    private static bool IsFuture(ResolvedInstrument instrument) =>
        instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Sources are tried in this order: real expiration date, then last trade date or contract
    /// month, then contract month. The first one that parses wins, and a month-only value counts as
    /// that month's last day.
    /// </summary>
    public static bool TryResolveFutureExpiryDate(ResolvedInstrument instrument, out DateTime expiryDate)
    {
        return TryParseIbDate(instrument.RealExpirationDate, out expiryDate)
            || TryParseIbDate(instrument.LastTradeDateOrContractMonth, out expiryDate)
            || TryParseIbMonth(instrument.ContractMonth, out expiryDate);
    }

    /// <summary>
    /// Reads the first eight characters as yyyyMMdd and ignores anything after them. If that fails,
    /// the value is retried as a yyyyMM month, so a six-digit value still yields a date.
    /// </summary>
    private static bool TryParseIbDate(string value, out DateTime date)
    {
        var text = value.Trim();
        if (text.Length >= 8
            && DateTime.TryParseExact(text[..8], "yyyyMMdd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            return true;
        }

        return TryParseIbMonth(text, out date);
    }

    private static bool TryParseIbMonth(string value, out DateTime date)
    {
        var text = value.Trim();
        if (text.Length >= 6
            && DateTime.TryParseExact(text[..6], "yyyyMM",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var month))
        {
            // The month is widened to its last day, so a February value in a leap year gives the
            // 29th. Month-only contracts therefore enter the lead window as late as possible.
            date = new DateTime(month.Year, month.Month, DateTime.DaysInMonth(month.Year, month.Month));
            return true;
        }

        date = default;
        return false;
    }
}

/// <summary>
/// Settings for when rollover starts, set once through the service constructor.
/// </summary>
public sealed record FuturesRolloverOptions
{
    /// <summary>
    /// A contract is rolled once its expiry is this many workspace days away or fewer.
    /// </summary>
    public int LeadDays { get; init; } = 5;

    /// <summary>
    /// A negative lead falls back to the default of 5. Zero is kept, and with zero a contract rolls
    /// only on or after its expiry day.
    /// </summary>
    public FuturesRolloverOptions Normalize() => LeadDays < 0 ? this with { LeadDays = 5 } : this;
}

/// <summary>
/// One completed roll, recording the workspace-day count that triggered it.
/// </summary>
public sealed record FuturesRolloverReplacement
{
    public required ResolvedInstrument Previous { get; init; }
    public required ResolvedInstrument Replacement { get; init; }
    public DateTime ExpiryDate { get; init; }
    public int RemainingDays { get; init; }
    /// <summary>
    /// True when the replacement was already on the watchlist and the expiring entry was removed.
    /// </summary>
    public bool Merged { get; init; }
}

/// <summary>
/// A per-instrument failure that did not stop the rest of the run.
/// </summary>
public sealed record FuturesRolloverWarning
{
    public required ResolvedInstrument Instrument { get; init; }
    public string Message { get; init; } = string.Empty;
}

/// <summary>
/// Outcome of one RunAsync call; Watchlist is the updated list that the caller is expected to
/// persist.
/// </summary>
public sealed record FuturesRolloverResult
{
    /// <summary>
    /// A shared instance with all three lists empty, for callers that skip a run.
    /// </summary>
    public static FuturesRolloverResult Empty { get; } = new();

    public IReadOnlyList<FuturesRolloverReplacement> Replacements { get; init; } = [];
    public IReadOnlyList<FuturesRolloverWarning> Warnings { get; init; } = [];
    public IReadOnlyList<ResolvedInstrument> Watchlist { get; init; } = [];
    /// <summary>
    /// True only when at least one roll succeeded; warnings alone do not count as a change.
    /// </summary>
    public bool Changed => Replacements.Count > 0;
}
