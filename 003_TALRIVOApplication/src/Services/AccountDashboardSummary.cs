/*
 * Turns an account dashboard export into titled sections of display metrics, and shows "—"
 * wherever the evidence is missing, incomplete, stale or not attributable. Build produces the
 * clean grid: one Global section and one section per strategy. It adds signal Market and Trend
 * metrics only when CurrentSignal ties the observation to the same live session, account and
 * connection, within both age limits. BuildLegacyWindow calls Build and reshapes its output into
 * four fixed legacy cards, computing Position and Slots by their own checks, then appends the
 * remaining Build sections. AccountEntryOccupancy separately narrows a ledger's active orders to
 * top-level entries that no intent of the account claims as a protection exit.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>A named card in the dashboard’s compact operational grid.</summary>
public sealed record AccountDashboardSummarySection(string Title, IReadOnlyList<AccountDashboardSummaryMetric> Metrics);

/// <summary>
/// Projects immutable dashboard evidence into the user interface’s compact language without
/// converting missing or stale evidence into information.
/// </summary>
public static class AccountDashboardSummaryProjection
{
    /// <summary>
    /// Fixed order of the four legacy cards and their labels. "Winrate", "Position" and "Slots"
    /// have no metric of that name in Build and are mapped in LegacyMetric. "Trend" and "Market"
    /// only get values when Build appended a current signal to a section with that exact title.
    /// </summary>
    private static readonly (string Title, string[] Labels)[] LegacyWindowLayout =
    [
        ("Global", ["Opened", "Risk", "Unrealized P&L", "Realized P&L", "Closed", "Winrate"]),
        ("Future Trend Following", ["Position", "Risk", "Unrealized P&L", "Realized P&L", "Closed", "Winrate"]),
        ("Always The Trend [FR]", ["Trend", "Slots", "Unrealized P&L", "Realized P&L", "Winrate"]),
        ("Auto Trade", ["Trend", "Market", "Slots", "Unrealized P&L", "Realized P&L", "Winrate"])
    ];

    /// <summary>Builds four explicit unknown cards while no verified projection has been produced.</summary>
    public static IReadOnlyList<AccountDashboardSummarySection> EmptyLegacyWindow() =>
        LegacyWindowLayout.Select(layout => new AccountDashboardSummarySection(
            layout.Title,
            layout.Labels.Select(label => new AccountDashboardSummaryMetric(label, "—",
                "No matching verified account or strategy observation is available.", AccountDashboardSummaryTone.Neutral)).ToArray())).ToArray();

    /// <summary>
    /// Adapts the clean dashboard cards into the historical Global and
    /// per-strategy presentation. Legacy labels and grouping are display conventions;
    /// every value remains filtered by the same evidence gates as the clean projection.
    /// </summary>
    public static IReadOnlyList<AccountDashboardSummarySection> BuildLegacyWindow(
        AccountDashboardExport report,
        AutoTradeLegacySignalProjection.DashboardObservation? observation = null,
        AutoTradeLegacySignalProjection.DashboardCapacity? capacity = null)
    {
        // Capacity is not passed to Build, because only the legacy Slots metric uses it.
        IReadOnlyList<AccountDashboardSummarySection> sourceSections = Build(report, observation);
        // ToDictionary throws ArgumentException on a repeated title, so Build's section titles
        // must be unique, including titles for strategies that appear in the snapshot.
        Dictionary<string, AccountDashboardSummarySection> byTitle = sourceSections.ToDictionary(
            section => section.Title, StringComparer.Ordinal);

        var historical = LegacyWindowLayout.Select(layout =>
        {
            // A legacy title with no Build section leaves section null, and LegacyMetric then
            // returns the unknown metric for every label except Position and Slots.
            byTitle.TryGetValue(layout.Title, out AccountDashboardSummarySection? section);
            AccountDashboardSummaryMetric[] metrics = layout.Labels.Select(label =>
                LegacyMetric(report, section, layout.Title, label, capacity)).ToArray();
            return new AccountDashboardSummarySection(layout.Title, metrics);
        }).ToList();

        // Build sections whose titles match no legacy card come after the four fixed cards, in
        // Build's order. These are other strategies, and a strategy named "Global" under its
        // renamed title.
        historical.AddRange(sourceSections.Where(section => !LegacyWindowLayout.Any(layout =>
            layout.Title == section.Title)));
        return historical;
    }

    /// <summary>
    /// Resolves one legacy label: Position and Slots are computed directly, and every other label
    /// is copied from the matching Build metric or falls back to "—".
    /// </summary>
    private static AccountDashboardSummaryMetric LegacyMetric(
        AccountDashboardExport report,
        AccountDashboardSummarySection? section,
        string title,
        string label,
        AutoTradeLegacySignalProjection.DashboardCapacity? capacity)
    {
        // Position does not depend on the card title; only the Future Trend Following layout lists
        // it.
        if (label == "Position")
            return FutureTrendPosition(report);

        if (label == "Slots")
            return StrategySlots(report, title, capacity);

        // Legacy "Winrate" reads Build's "Win rate"; all other labels share the same text in both
        // layouts.
        string sourceLabel = label == "Winrate" ? "Win rate" : label;
        AccountDashboardSummaryMetric? source = section?.Metrics.FirstOrDefault(item => item.Label == sourceLabel);
        if (source is null)
        {
            return new AccountDashboardSummaryMetric(label, "—",
                "No matching verified account or strategy observation is available.", AccountDashboardSummaryTone.Neutral);
        }

        // Build shows Global Opened as "occupied / maximum", for example "3 / 5"; the legacy card
        // keeps the source detail and tone but shows only the count, "3", or "—" when occupancy is
        // unknown.
        if (title == "Global" && label == "Opened")
        {
            return source with { Value = report.Result.OccupiedSlots?.ToString(CultureInfo.InvariantCulture) ?? "—" };
        }

        // The with-expression keeps the source value, detail and tone and renames only the label.
        return source with { Label = label };
    }

    /// <summary>
    /// Reports "BUY"/"SELL" plus the symbol only when the evidence identifies exactly one protected
    /// Future Trend Following position; each failed check returns the same unknown metric.
    /// </summary>
    private static AccountDashboardSummaryMetric FutureTrendPosition(AccountDashboardExport report)
    {
        var unknown = new AccountDashboardSummaryMetric("Position", "—",
            "One identified, protected Future Trend Following position in complete account and order snapshots.",
            AccountDashboardSummaryTone.Neutral);
        // SingleOrDefault throws InvalidOperationException if more than one strategy entry has
        // this name.
        AccountDashboardStrategy? strategy = report.Result.Strategies.SingleOrDefault(item =>
            item.Strategy == "Future Trend Following");
        // The strategy must report exactly one open bracket and no unverified ones, with complete
        // snapshots.
        if (!report.Result.CompleteSnapshots || strategy is null || strategy.Open != 1 || strategy.Unverified != 0)
            return unknown;

        // This cross-checks the strategy count against the brackets. Exactly one PositionProtected
        // bracket with a non-null, positive open quantity must belong to the strategy's intent
        // ids.
        BracketProtectionAssessment[] open = report.Result.Brackets.Where(item =>
            item.State == BracketProtectionState.PositionProtected &&
            item.OpenQuantity is > 0 &&
            strategy.IntentIds.Contains(item.IntentId, StringComparer.Ordinal)).ToArray();
        if (open.Length != 1)
            return unknown;

        // The bracket's intent must exist once in the ledger; duplicate ids would make
        // SingleOrDefault throw.
        OrderIntent? intent = report.Input.Ledger.Intents.SingleOrDefault(item => item.Id == open[0].IntentId);
        if (intent is null)
            return unknown;

        ResolvedInstrument instrument = intent.Plan.Draft.Instrument;
        // Falls back from display symbol to symbol to StableKey, treating whitespace-only as
        // absent. For example, a Buy with no display symbol and Symbol "abc" shows "BUY ABC".
        string symbol = !string.IsNullOrWhiteSpace(instrument.DisplaySymbol)
            ? instrument.DisplaySymbol!
            : !string.IsNullOrWhiteSpace(instrument.Symbol)
                ? instrument.Symbol!
                : instrument.StableKey;
        // The with-expression keeps the unknown template's label, detail and Neutral tone and
        // replaces only the value.
        return unknown with
        {
            Value = (intent.Plan.Draft.Direction == OrderDirection.Buy ? "BUY " : "SELL ")
                + symbol.ToUpperInvariant()
        };
    }

    /// <summary>
    /// Shows "occupied / limit" for a strategy card: open brackets plus waiting entries, over a
    /// limit taken only from a current capacity observation.
    /// </summary>
    private static AccountDashboardSummaryMetric StrategySlots(
        AccountDashboardExport report,
        string title,
        AutoTradeLegacySignalProjection.DashboardCapacity? capacity)
    {
        AccountDashboardStrategy? strategy = report.Result.Strategies.SingleOrDefault(item => item.Strategy == title);
        // When strategy is null, strategy?.Unverified > 0 is false, so a missing strategy alone
        // does not force "—" here; only incomplete snapshots or unverified brackets do.
        if (!report.Result.CompleteSnapshots || strategy?.Unverified > 0)
        {
            return new AccountDashboardSummaryMetric("Slots", "—",
                "Identified open brackets plus waiting entries for this strategy; the limit comes only from a matching active AutoTrade observation.",
                AccountDashboardSummaryTone.Neutral);
        }

        // CurrentCapacity returns true only for a non-null capacity, so the null-forgiving
        // dereference follows that check.
        string maximum = CurrentCapacity(report, title, capacity)
            ? capacity!.MaximumSlots.ToString(CultureInfo.InvariantCulture)
            : "—";
        // With no strategy and no limit the value is "—". With no strategy and limit 5 it is "0 /
        // 5". With Open 2, AwaitingEntry 1 and no limit it is "3 / —".
        string value = strategy is null && maximum == "—"
            ? "—"
            : $"{(strategy is null ? 0 : strategy.Open + strategy.AwaitingEntry).ToString(CultureInfo.InvariantCulture)} / {maximum}";
        return new AccountDashboardSummaryMetric("Slots", value,
            "Identified open brackets plus waiting entries for this strategy; the limit comes only from a matching active AutoTrade observation.",
            AccountDashboardSummaryTone.Neutral);
    }

    /// <summary>
    /// A capacity limit counts only when it is between 1 and 1000 and is labeled with this card's
    /// title. The export must be a live observation with complete snapshots, and the capacity's
    /// connection time, connection key and account must equal the session, result, portfolio and
    /// ledger values.
    /// </summary>
    private static bool CurrentCapacity(
        AccountDashboardExport report,
        string title,
        AutoTradeLegacySignalProjection.DashboardCapacity? capacity) =>
        capacity is not null &&
        capacity.MaximumSlots is >= 1 and <= 1000 &&
        capacity.StrategyLabel == title &&
        report.Input.Source == AccountDashboardSource.LiveObservation &&
        report.Result.CompleteSnapshots &&
        report.Input.Session is
        {
            // The pattern binds connectedAt only for a non-null session that is Connected with a
            // non-null ConnectedAtUtc; anything else fails the whole test.
            State: BrokerConnectionState.Connected,
            ConnectedAtUtc: { } connectedAt
        } &&
        connectedAt == capacity.Connection.ConnectedAtUtc &&
        capacity.Connection.Key == report.Result.Connection &&
        capacity.Account == report.Result.Account &&
        capacity.Account == report.Input.Portfolio.Account &&
        capacity.Account == report.Input.Ledger.Account &&
        capacity.Connection.Key == report.Input.Portfolio.Connection &&
        capacity.Connection.Key == report.Input.Ledger.Connection;

    /// <summary>Builds display-ready dashboard groups without changing domain evidence semantics.</summary>
    public static IReadOnlyList<AccountDashboardSummarySection> Build(
        AccountDashboardExport report,
        AutoTradeLegacySignalProjection.DashboardObservation? observation = null)
    {
        AccountDashboardSnapshot snapshot = report.Result;
        string currency = report.Configuration.Currency;
        // Signal currency is decided once and gates both the title reservation below and the
        // signal metrics added at the end.
        bool currentSignal = CurrentSignal(report, observation);
        // Collects every title a strategy or signal section could take, so that the renamed Global
        // strategy avoids all of them.
        HashSet<string> strategyTitles = snapshot.Strategies
            .Select(strategy => strategy.Strategy)
            .ToHashSet(StringComparer.Ordinal);
        if (currentSignal) strategyTitles.Add(observation!.StrategyLabel);
        // A strategy literally named "Global" would collide with the account-wide card. It takes
        // the first free title instead: if "Global (strategy)" is already used, it becomes "Global
        // (strategy 2)".
        string globalStrategyTitle = "Global (strategy)";
        int suffix = 2;
        while (strategyTitles.Contains(globalStrategyTitle))
        {
            globalStrategyTitle = $"Global (strategy {suffix})";
            suffix++;
        }
        // DisplayTitle is applied to strategy and signal labels, so a "Global" signal lands in the
        // renamed strategy section.
        string DisplayTitle(string title) => title == "Global" ? globalStrategyTitle : title;

        // The account-wide card shows Opened as "occupied / configured maximum", or "—" when
        // occupancy is null.
        var sections = new List<AccountDashboardSummarySection>
        {
            new(
                "Global",
                [
                    new(
                        "Opened",
                        snapshot.OccupiedSlots is { } occupied
                            ? $"{occupied} / {report.Configuration.MaximumSlots}"
                            : "—",
                        "Observed nonzero positions plus active entry reservations; unknown until matching snapshots are complete.",
                        AccountDashboardSummaryTone.Neutral),
                    new(
                        "Closed",
                        snapshot.CompleteSnapshots
                            ? snapshot.Strategies.Sum(strategy => strategy.Closed).ToString(CultureInfo.InvariantCulture)
                            : "—",
                        "Identified closed brackets only, when matching snapshots are complete; this is not the count of all completed trades.",
                        AccountDashboardSummaryTone.Neutral),
                    new(
                        "Risk",
                        Money(snapshot.StopRisk.TotalRisk, currency),
                        "Nominal stop risk from verified protection components; unknown when account evidence is incomplete.",
                        AccountDashboardSummaryTone.Neutral),
                    AccountPnl("Realized P&L", snapshot.Values, "RealizedPnL", currency,
                        "Broker-reported account value in the selected currency; its daily reset time is not inferred."),
                    AccountPnl("Unrealized P&L", snapshot.Values, "UnrealizedPnL", currency,
                        "Broker-reported account value in the selected currency, subject to snapshot freshness."),
                    new(
                        "Win rate",
                        "—",
                        "Requires a qualified FIFO trade accounting period; bracket counts cannot establish win rate.",
                        AccountDashboardSummaryTone.Neutral)
                ])
        };

        // Strategy cards show counts only when snapshots are complete. Risk comes from the
        // strategy's own stop risk, and P&L and win rate are always "—", because account totals
        // are not split by strategy.
        foreach (AccountDashboardStrategy strategy in snapshot.Strategies)
        {
            sections.Add(new AccountDashboardSummarySection(
                DisplayTitle(strategy.Strategy),
                [
                    new AccountDashboardSummaryMetric(
                        "Opened",
                        snapshot.CompleteSnapshots
                            ? strategy.Open.ToString(CultureInfo.InvariantCulture)
                            : "—",
                        snapshot.CompleteSnapshots
                            ? $"Identified open brackets; {strategy.AwaitingEntry} awaiting entry and {strategy.Unverified} unverified."
                            : "Matching account and order snapshots are incomplete; strategy occupancy is unverified.",
                        AccountDashboardSummaryTone.Neutral),
                    new AccountDashboardSummaryMetric(
                        "Closed",
                        snapshot.CompleteSnapshots
                            ? strategy.Closed.ToString(CultureInfo.InvariantCulture)
                            : "—",
                        snapshot.CompleteSnapshots
                            ? "Identified closed brackets for this strategy, not completed FIFO campaigns."
                            : "Matching account and order snapshots are incomplete; strategy closed brackets are unverified.",
                        AccountDashboardSummaryTone.Neutral),
                    new AccountDashboardSummaryMetric(
                        "Risk",
                        Money(strategy.NominalStopRisk, currency),
                        "Known only when every outstanding bracket in this strategy has a proven stop-risk component.",
                        AccountDashboardSummaryTone.Neutral),
                    new AccountDashboardSummaryMetric(
                        "Realized P&L",
                        "—",
                        "The broker account total is not attributed to this strategy.",
                        AccountDashboardSummaryTone.Neutral),
                    new AccountDashboardSummaryMetric(
                        "Unrealized P&L",
                        "—",
                        "The broker account total is not attributed to this strategy.",
                        AccountDashboardSummaryTone.Neutral),
                    new AccountDashboardSummaryMetric(
                        "Win rate",
                        "—",
                        "Requires strategy-attributed FIFO trade accounting.",
                        AccountDashboardSummaryTone.Neutral)
                ]));
        }

        // Market and Trend values come from the observation's signal, and both reuse its detail
        // text.
        if (currentSignal)
        {
            AutoTradeLegacySignalProjection.DashboardObservation current = observation!;
            AccountDashboardSummaryMetric[] signalMetrics =
            [
                new("Market", current.Signal.Market, current.Signal.Detail + " The corresponding strategy observation recording is the signal evidence.",
                    AccountDashboardSummaryTone.Neutral),
                new("Trend", current.Signal.Trend, current.Signal.Detail + " The corresponding strategy observation recording is the signal evidence.",
                    AccountDashboardSummaryTone.Neutral)
            ];
            string signalTitle = DisplayTitle(current.StrategyLabel);
            // If a section already has the signal's title, Market and Trend are appended to its
            // metrics; otherwise a new section holding only those two metrics is added at the end.
            int index = sections.FindIndex(section => section.Title == signalTitle);
            if (index < 0) sections.Add(new AccountDashboardSummarySection(signalTitle, signalMetrics));
            else sections[index] = sections[index] with
            {
                Metrics = sections[index].Metrics.Concat(signalMetrics).ToArray()
            };
        }
        return sections;
    }

    /// <summary>
    /// Accepts the observation only if it belongs to the current live, connected session, account
    /// and connection, and is fresh enough.
    /// </summary>
    private static bool CurrentSignal(AccountDashboardExport report,
        AutoTradeLegacySignalProjection.DashboardObservation? observation)
    {
        // Any mismatch returns false. Examples are a missing observation, a non-live source,
        // incomplete snapshots, no connection timestamp, a different connection key or account in
        // result, portfolio or ledger, or a non-positive MaximumAge.
        if (observation is null || report.Input.Source != AccountDashboardSource.LiveObservation ||
            !report.Result.CompleteSnapshots ||
            report.Input.Session is not { State: BrokerConnectionState.Connected, ConnectedAtUtc: { } connectedAt } ||
            connectedAt != observation.Connection.ConnectedAtUtc ||
            observation.Connection.Key != report.Result.Connection ||
            observation.Account != report.Result.Account ||
            observation.Account != report.Input.Portfolio.Account ||
            observation.Account != report.Input.Ledger.Account ||
            observation.Connection.Key != report.Input.Portfolio.Connection ||
            observation.Connection.Key != report.Input.Ledger.Connection ||
            observation.MaximumAge <= TimeSpan.Zero ||
            observation.Signal.AvailableAtUtc < observation.Connection.ConnectedAtUtc ||
            observation.Signal.AvailableAtUtc > report.Result.PositionUtc)
            return false;
        // Because of the check above, age is non-negative. It must fit both limits: at age 40 s,
        // with an observation limit of 60 s and a configured limit of 30 s, the signal is not
        // current.
        TimeSpan age = report.Result.PositionUtc - observation.Signal.AvailableAtUtc;
        return age <= observation.MaximumAge &&
               age <= TimeSpan.FromSeconds(report.Configuration.MaximumAgeSeconds);
    }

    /// <summary>
    /// Looks up one broker account value by key. A missing key gives "—" with Neutral tone; a
    /// repeated key makes SingleOrDefault throw.
    /// </summary>
    private static AccountDashboardSummaryMetric AccountPnl(
        string label,
        IReadOnlyList<AccountDashboardValue> values,
        string key,
        string currency,
        string detail)
    {
        decimal? value = values.SingleOrDefault(value => value.Key == key)?.Amount;
        return new AccountDashboardSummaryMetric(
            label,
            Money(value, currency),
            detail,
            value switch
            {
                > 0 => AccountDashboardSummaryTone.Positive,
                < 0 => AccountDashboardSummaryTone.Negative,
                _ => AccountDashboardSummaryTone.Neutral
            });
    }

    /// <summary>
    /// Formats with two decimals and invariant group separators, so 1234.5 with "USD" becomes
    /// "1,234.50 USD"; null becomes "—".
    /// </summary>
    private static string Money(decimal? value, string currency) =>
        value is { } amount
            ? amount.ToString("N2", CultureInfo.InvariantCulture) + " " + currency
            : "—";
}

/// <summary>
/// Recognizes brackets waiting for entry fills, including opening fragments, without duplicating
/// any account-wide exit rows owned by an active bracket.
/// </summary>
public static class AccountEntryOccupancy
{
    /// <summary>
    /// Keeps orders that are not completed and whose latest observed status, or the order's own
    /// status when none was observed, is not terminal.
    /// </summary>
    public static IReadOnlyList<ObservedOrder> ActiveOrders(TradingLedgerSnapshot ledger) =>
        ledger.Orders.Where(item => !item.Order.Completed &&
                                    !TradingLedger.Terminal(item.LastStatus?.Status ?? item.Order.Status)).ToArray();

    /// <summary>
    /// Returns active top-level orders that no intent of the given account claims as a protection
    /// exit; orders are matched by the (ClientId, OrderId) pair.
    /// </summary>
    public static IReadOnlyList<ObservedOrder> EntryOrders(TradingLedgerSnapshot ledger, string account)
    {
        var ownedExits = new HashSet<(int ClientId, int OrderId)>();
        foreach (OrderIntent intent in ledger.Intents.Where(item => item.Plan.Draft.Account == account))
        {
            try
            {
                foreach (ObservedOrder exit in ProtectionEvidence.Orders(intent, ledger))
                    ownedExits.Add((exit.Order.ClientId, exit.Order.OrderId));
            }
            catch (InvalidOperationException)
            {
                // Incomplete or disproved protection must not remove an unowned entry from account occupancy.
            }
        }

        // ParentId 0 keeps only top-level orders, so child orders attached to a parent are never
        // counted as entries.
        return ActiveOrders(ledger)
            .Where(item => item.Order.ParentId == 0 &&
                           !ownedExits.Contains((item.Order.ClientId, item.Order.OrderId)))
            .ToArray();
    }
}
