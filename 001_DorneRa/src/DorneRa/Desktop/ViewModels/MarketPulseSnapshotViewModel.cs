/*
 * Turns application-layer observation state and per-instrument feed state into display strings,
 * colors and flags for the desktop view. ObservationSessionReadout.Project is a pure function that
 * folds the lifecycle, an optional interruption and the bound configuration into three lines of
 * text plus a pause flag. MarketPulseItemViewModel is bound to one instrument, first through
 * ApplyDefinition or ApplyCustomDefinition and then through Matches, and each runtime update is
 * pushed in through ApplyRuntime. ApplyRuntime sets the price, change, brushes and closed badge as
 * observable properties, so bound controls refresh on every update.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Immutable result of Project; OwnedCapturePaused is true only when an entry suspension is treated
/// as a display-only pause rather than a blocking interruption.
/// </summary>
public sealed record ObservationSessionReadout(string Identity, string Authority, string Positions, bool OwnedCapturePaused)
{
    public static ObservationSessionReadout Project(
        TALRIVO.Application.Services.StrategyObservationLifecycleView lifecycle,
        TALRIVO.Application.Services.StrategyObservationInterruptionView? interruption,
        StrategyObservationConfiguration? configuration,
        bool ownedCapturePaused = false)
    {
        // A benchmark-related interruption is downgraded to display-only only when every listed
        // condition holds: a paused capture, a bound configuration, no recovery needed, proposals
        // still enabled and the phase at EntriesSuspended.
        var displayOnlyStop = ownedCapturePaused
            && configuration is not null
            && !lifecycle.RequiresRecovery
            && lifecycle.NewProposalsEnabled
            && lifecycle.Phase == TALRIVO.Application.Services.StrategyObservationLifecyclePhase.EntriesSuspended
            && interruption?.Kind is TALRIVO.Application.Services.StrategyObservationInterruptionKind.BenchmarkProvenanceUnavailable
                or TALRIVO.Application.Services.StrategyObservationInterruptionKind.BenchmarkUnavailableWhileObserving
                or TALRIVO.Application.Services.StrategyObservationInterruptionKind.BenchmarkUnreadableWhileObserving
                or TALRIVO.Application.Services.StrategyObservationInterruptionKind.BenchmarkStaleWhileObserving;
        // Because && binds tighter than ||, RequiresRecovery forces review even when
        // displayOnlyStop is true; displayOnlyStop only cancels the interruption's blocking flag.
        var reviewRequired = lifecycle.RequiresRecovery || interruption?.BlocksAutomaticEntries == true && !displayOnlyStop;
        // Without a configuration, neither entries nor proposals are reported as active, whatever
        // the lifecycle flags say.
        var entriesActive = configuration is not null && lifecycle.AutomaticEntriesEnabled && !reviewRequired;
        var proposalsActive = configuration is not null && lifecycle.NewProposalsEnabled;
        // The first matching state wins: active entries, then review, then a capture pause
        // (suspended with proposals on), and otherwise "disabled".
        var authority = entriesActive
            ? "enabled within the paper mandate"
            : reviewRequired
                ? "blocked · review required"
                : lifecycle.Phase == TALRIVO.Application.Services.StrategyObservationLifecyclePhase.EntriesSuspended && proposalsActive
                    ? "paused for account capture"
                    : "disabled";
        // When there is no interruption, the positions line is an empty string rather than a claim
        // about positions.
        return new ObservationSessionReadout(
            configuration is null
                ? "No bound observation"
                : $"{configuration.Account} · {configuration.StrategyLabel} · {configuration.Signals.SourceKey} / {configuration.Signals.BenchmarkKey}",
            "New proposals " + (proposalsActive ? "enabled" : "disabled") + " · automatic entries " + authority,
            interruption is null
                ? ""
                : $"{interruption.Positions.Count} non-zero position(s) observed · "
                  + (interruption.PositionSnapshotComplete
                        ? "complete position snapshot."
                        : "snapshot incomplete, unavailable or stale; this is not proof of a flat account."),
            displayOnlyStop);
    }
}

public sealed partial class MarketPulseItemViewModel : ObservableObject
{
    /// <summary>
    /// Invariant culture keeps the decimal separator a dot; the group separator it produces is then
    /// replaced with a space in FormatPrice.
    /// </summary>
    private static readonly System.Globalization.CultureInfo NumberFormat = System.Globalization.CultureInfo.InvariantCulture;
    private bool _isCustom;
    /// <summary>
    /// The key is stored trimmed and upper-cased; an empty value means the item falls back to
    /// matching by role in Matches.
    /// </summary>
    private string _resolvedInstrumentKey = string.Empty;

    [ObservableProperty]
    private string label = string.Empty;

    [ObservableProperty]
    private string lastText = "-";

    [ObservableProperty]
    private decimal? displayPrice;

    [ObservableProperty]
    private string deltaText = "-";

    [ObservableProperty]
    private decimal? changePoints;

    [ObservableProperty]
    private bool deltaVisible = true;

    [ObservableProperty]
    private string valueBrush = "#ECF1F6";

    [ObservableProperty]
    private string accentBrush = "#354350";

    [ObservableProperty]
    private string statusBrush = "#A9B4C2";

    [ObservableProperty]
    private string stateBadgeText = string.Empty;

    [ObservableProperty]
    private bool stateBadgeVisible;

    [ObservableProperty]
    private string quoteDetail = "Waiting for broker quotes.";

    [ObservableProperty]
    private bool hasPrice;

    public MarketPulseItemViewModel(MarketPulseRole role)
    {
        this.Role = role;
    }

    public MarketPulseRole Role { get; }

    /// <summary>
    /// Uses the role name as the label when the definition's display label is blank, so preset
    /// tiles always show a caption.
    /// </summary>
    public void ApplyDefinition(MarketPulseItemDefinition definition)
    {
        this._resolvedInstrumentKey = definition.ResolvedInstrumentKey.Trim().ToUpperInvariant();
        this.Label = string.IsNullOrWhiteSpace(definition.DisplayLabel)
            ? FormatRole(definition.Role)
            : definition.DisplayLabel;
    }

    /// <summary>
    /// Marks the item as custom, so ApplyRuntime always formats its price with DeskPriceFormat
    /// instead of the role presets.
    /// </summary>
    public void ApplyCustomDefinition(string instrumentKey, string label)
    {
        this._isCustom = true;
        this._resolvedInstrumentKey = instrumentKey.Trim().ToUpperInvariant();
        this.Label = label;
    }

    /// <summary>
    /// An explicit key takes precedence and is compared ordinally, ignoring case; only keyless
    /// items use the role heuristics on security type, symbol and currency, and unknown roles never
    /// match.
    /// </summary>
    public bool Matches(string instrumentKey, ResolvedInstrument instrument)
    {
        if (!string.IsNullOrWhiteSpace(this._resolvedInstrumentKey))
        {
            return this._resolvedInstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase);
        }

        return this.Role switch
        {
            MarketPulseRole.Cac40 => instrument.SecurityType.Equals("IND", StringComparison.OrdinalIgnoreCase)
                && (instrument.Symbol.Contains("CAC", StringComparison.OrdinalIgnoreCase)
                    || instrument.DisplaySymbol.Contains("CAC", StringComparison.OrdinalIgnoreCase)),
            MarketPulseRole.DowJones => instrument.SecurityType.Equals("IND", StringComparison.OrdinalIgnoreCase)
                && (instrument.Symbol.Equals("INDU", StringComparison.OrdinalIgnoreCase)
                    || instrument.DisplaySymbol.Contains("DOW", StringComparison.OrdinalIgnoreCase)),
            MarketPulseRole.EurUsd => instrument.SecurityType.Equals("CASH", StringComparison.OrdinalIgnoreCase)
                && instrument.Symbol.Equals("EUR", StringComparison.OrdinalIgnoreCase)
                && instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase),
            MarketPulseRole.Oil => instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
                && instrument.Symbol.Equals("CL", StringComparison.OrdinalIgnoreCase),
            MarketPulseRole.Gold => instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
                && instrument.Symbol.Equals("GC", StringComparison.OrdinalIgnoreCase),
            MarketPulseRole.Bitcoin => instrument.SecurityType.Equals("IND", StringComparison.OrdinalIgnoreCase)
                && instrument.Symbol.Equals("BRTI", StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
    }

    /// <summary>
    /// Recomputes every displayed property from one state snapshot; nothing is carried over from
    /// earlier updates except the definition fields.
    /// </summary>
    public void ApplyRuntime(InstrumentRuntimeState state)
    {
        var quote = state.Quote;
        var displayPrice = ResolveDisplayPrice(state);
        this.DisplayPrice = displayPrice;
        this.HasPrice = displayPrice is > 0m;
        var priceFormat = DeskPriceFormat.Resolve(state).Format;
        // The role-specific formatter is used only for preset items with no display preference and
        // no resolved decimal count; the placeholders also differ, "—" on the shared path and "-"
        // on the preset path.
        this.LastText = this._isCustom || state.IsSystemInstrument || state.Preferences.Display.PriceDisplay is not null || priceFormat.Decimals is not null
            ? priceFormat.Format(displayPrice is > 0m ? displayPrice : null, "—")
            : FormatPrice(displayPrice, this.Role);
        this.QuoteDetail = $"{state.Instrument.DisplaySymbol} · {state.Instrument.Exchange} · {state.QuoteStatus.State}\n{state.QuoteStatus.Message}";

        // While quotes are Delayed or Frozen, the bars feed state decides the session state, so
        // bars can still show the instrument as live.
        var sessionState = state.QuoteStatus.State is InstrumentFeedStateKind.Delayed or InstrumentFeedStateKind.Frozen
            ? state.BarsStatus.State
            : state.QuoteStatus.State;
        var closed = sessionState is InstrumentFeedStateKind.Frozen or InstrumentFeedStateKind.Frozen;
        // Example: previous close 100 and display price 102 give a delta of 2 and a percent of 2,
        // which is shown as "+2.00%".
        var delta = quote?.PreviousClose is > 0m && displayPrice is > 0m
            ? displayPrice.Value - quote.PreviousClose.Value
            : (decimal?)null;
        var deltaPercent = delta is null || quote?.PreviousClose is null or <= 0m
            ? (decimal?)null
            : delta.Value / quote.PreviousClose.Value * 100m;
        // A closed session hides the change values but still colors ValueBrush by the sign of the
        // percent and shows the "closed" badge.
        this.DeltaVisible = !closed;
        this.ChangePoints = this.DeltaVisible ? delta : null;
        this.DeltaText = this.DeltaVisible && deltaPercent is { } shownDelta ? FormatSigned(shownDelta) + "%" : string.Empty;
        this.ValueBrush = deltaPercent is > 0m ? "#85BFFF" : deltaPercent is < 0m ? "#FFBA76" : "#ECF1F6";
        this.StatusBrush = sessionState switch
        {
            InstrumentFeedStateKind.Live => "#85BFFF",
            InstrumentFeedStateKind.DelayedFrozen
                or InstrumentFeedStateKind.Frozen
                or InstrumentFeedStateKind.Frozen => "#FFBA76",
            InstrumentFeedStateKind.Unsupported
                or InstrumentFeedStateKind.Error => "#FFBA76",
            _ => "#A9B4C2",
        };
        this.AccentBrush = sessionState is InstrumentFeedStateKind.Unsupported or InstrumentFeedStateKind.Error
            ? "#FFBA76"
            : "#354350";
        this.StateBadgeVisible = closed;
        this.StateBadgeText = this.StateBadgeVisible ? "closed" : string.Empty;
    }

    /// <summary>
    /// The fallback order is a positive last trade, then the latest bar close, then the previous
    /// close.
    /// </summary>
    private static decimal? ResolveDisplayPrice(InstrumentRuntimeState state)
    {
        if (state.Quote?.Last is > 0m)
        {
            return state.Quote.Last;
        }

        if (state.BarsStatus.State is InstrumentFeedStateKind.Live
            or InstrumentFeedStateKind.Frozen
            or InstrumentFeedStateKind.DelayedFrozen
            or InstrumentFeedStateKind.Frozen)
        {
            // A bar close is used only if it is positive and its timestamp is not later than the
            // state's last update.
            var lastBar = state.Bars.LastOrDefault();
            if (lastBar is not null && lastBar.Close > 0m && lastBar.TimestampUtc <= state.LastUpdatedUtc)
            {
                return lastBar.Close;
            }
        }

        // Previous close is used only as a last resort, when the quote feed itself is Frozen.
        if (state.QuoteStatus.State is InstrumentFeedStateKind.Frozen or InstrumentFeedStateKind.Frozen
            && state.Quote?.PreviousClose is > 0m)
        {
            return state.Quote.PreviousClose;
        }

        return null;
    }

    private static string FormatRole(MarketPulseRole role)
    {
        return role switch
        {
            MarketPulseRole.Cac40 => "CAC 40",
            MarketPulseRole.DowJones => "Dow Jones",
            MarketPulseRole.EurUsd => "EUR/USD",
            MarketPulseRole.Oil => "Oil",
            MarketPulseRole.Gold => "Gold",
            MarketPulseRole.Bitcoin => "Bitcoin",
            _ => role.ToString(),
        };
    }

    /// <summary>
    /// Example: CAC 40 at 7512.34 formats as "7,512.3" and becomes "7 512.3"; a null, zero or
    /// negative price shows "-".
    /// </summary>
    private static string FormatPrice(decimal? price, MarketPulseRole role)
    {
        if (price is null or <= 0m)
        {
            return "-";
        }

        return role switch
        {
            MarketPulseRole.Cac40 => price.Value.ToString("#,0.0", NumberFormat).Replace(",", " "),
            MarketPulseRole.DowJones => price.Value.ToString("#,0", NumberFormat).Replace(",", " "),
            MarketPulseRole.EurUsd => price.Value.ToString("0.0000", NumberFormat),
            MarketPulseRole.Oil => price.Value.ToString("0.00", NumberFormat),
            MarketPulseRole.Gold => price.Value.ToString("#,0", NumberFormat).Replace(",", " "),
            MarketPulseRole.Bitcoin => price.Value.ToString("#,0", NumberFormat).Replace(",", " "),
            _ => price.Value.ToString("#,0.##", NumberFormat).Replace(",", " "),
        };
    }

    /// <summary>
    /// Only positive values get an explicit plus sign; negatives keep their minus, so 1.234 gives
    /// "+1.23", -0.5 gives "-0.50" and zero gives "0.00".
    /// </summary>
    private static string FormatSigned(decimal value)
    {
        var sign = value > 0m ? "+" : string.Empty;
        return sign + value.ToString("0.00", NumberFormat);
    }
}
