/*
 * Backs one tile of a market overview strip. A fixed role chooses the instrument-matching rules
 * and the price format. ApplyDefinition can pin an exact instrument key and a label. Matches
 * decides whether an incoming instrument belongs to the tile, and ApplyRuntime turns each feed
 * state into bindable texts and colour strings. The pinned key is the only state the tile keeps
 * between calls, apart from its observable properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.ViewModels;

public sealed partial class MarketPulseItemViewModel : ObservableObject
{
    /// <summary>
    /// Stored trimmed and upper-cased; empty means no key is pinned, so Matches falls back to the
    /// role rules.
    /// </summary>
    private string _resolvedInstrumentKey = string.Empty;
    private static readonly CultureInfo NumberFormat = CultureInfo.InvariantCulture;

    public MarketPulseItemViewModel(MarketPulseRole role)
    {
        Role = role;
    }

    public MarketPulseRole Role { get; }

    [ObservableProperty]
    private string label = string.Empty;

    [ObservableProperty]
    private string lastText = "-";

    [ObservableProperty]
    private string deltaText = "-";

    [ObservableProperty]
    private bool deltaVisible = true;

    [ObservableProperty]
    private string valueBrush = "#EDF4FB";

    [ObservableProperty]
    private string accentBrush = "#56616D";

    [ObservableProperty]
    private string statusBrush = "#6F7C89";

    [ObservableProperty]
    private string stateBadgeText = string.Empty;

    [ObservableProperty]
    private bool stateBadgeVisible;

    public void ApplyDefinition(MarketPulseItemDefinition definition)
    {
        _resolvedInstrumentKey = definition.ResolvedInstrumentKey.Trim().ToUpperInvariant();
        // An empty or whitespace display label falls back to the role's fixed name from
        // FormatRole.
        Label = string.IsNullOrWhiteSpace(definition.DisplayLabel) ? FormatRole(definition.Role) : definition.DisplayLabel;
    }

    public bool Matches(string instrumentKey, ResolvedInstrument instrument)
    {
        // A pinned key wins when it equals the incoming key, ignoring case. Otherwise the role's
        // rules decide from security type, symbol, display symbol and currency, and an unlisted
        // role never matches.
        if (!string.IsNullOrWhiteSpace(_resolvedInstrumentKey)
            && _resolvedInstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return Role switch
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
            _ => false
        };
    }

    public void ApplyRuntime(InstrumentRuntimeState state)
    {
        var quote = state.Quote;
        var displayPrice = ResolveDisplayPrice(state);
        LastText = FormatPrice(displayPrice, Role);

        // When the quote feed's state has an underlying value no greater than AttachedWaiting, the
        // bars feed's state drives closed detection and colours instead.
        var useBarsStatus = state.QuoteStatus.State <= InstrumentFeedStateKind.AttachedWaiting;

        var effectiveState = useBarsStatus ? state.BarsStatus.State : state.QuoteStatus.State;
        // Only MarketClosedStale and DelayedFrozen count as closed; this hides the delta and shows
        // the badge.
        var isClosed = effectiveState == InstrumentFeedStateKind.MarketClosedStale
            || effectiveState == InstrumentFeedStateKind.DelayedFrozen;

        var previousClose = quote?.PreviousClose;
        // Both prices must be positive. Example: a previous close of 100 and a display price of
        // 101.5 give (1.5 / 100) * 100 = 1.5, shown as '+1.50%'.
        var deltaPercent = previousClose is > 0m && displayPrice is > 0m
            ? ((displayPrice.Value - previousClose.Value) / previousClose.Value) * 100m
            : (decimal?)null;

        DeltaVisible = !isClosed;
        DeltaText = DeltaVisible && deltaPercent is { } delta ? $"{FormatSigned(delta)}%" : string.Empty;
        // The value colour follows the delta's sign even while the tile is closed; with no delta
        // it keeps the neutral initial value.
        ValueBrush = deltaPercent is > 0m ? "#00E020" : deltaPercent < 0m ? "#FF1E2E" : "#EDF4FB";
        // Unlisted states, including the waiting ones, get the same value as the initial status
        // colour.
        StatusBrush = effectiveState switch
        {
            InstrumentFeedStateKind.Live => "#00E020",
            InstrumentFeedStateKind.MarketClosedStale => "#F2D16B",
            InstrumentFeedStateKind.Delayed => "#F2D16B",
            InstrumentFeedStateKind.DelayedFrozen => "#F2D16B",
            InstrumentFeedStateKind.Failed => "#FF1E2E",
            InstrumentFeedStateKind.Suspended => "#FF1E2E",
            _ => "#6F7C89"
        };
        AccentBrush = effectiveState switch
        {
            InstrumentFeedStateKind.MarketClosedStale => "#5D4B1E",
            InstrumentFeedStateKind.DelayedFrozen => "#5D4B1E",
            InstrumentFeedStateKind.Failed => "#6C1721",
            InstrumentFeedStateKind.Suspended => "#6C1721",
            _ => "#2B3846"
        };
        StateBadgeVisible = isClosed;
        StateBadgeText = StateBadgeVisible ? "Closed" : string.Empty;
    }

    private static decimal? ResolveDisplayPrice(InstrumentRuntimeState state)
    {
        // The price falls back in order: a positive quote last, then a positive close of the last
        // bar, then a positive previous close, otherwise null. When the previous close is used,
        // the delta comes out as 0.00%.
        var last = state.Quote?.Last;
        if (last is > 0m)
        {
            return state.Quote!.Last;
        }

        var barClose = state.Bars.LastOrDefault()?.Close;
        if (barClose is > 0m)
        {
            return barClose;
        }

        return state.Quote?.PreviousClose is > 0m ? state.Quote.PreviousClose : null;
    }

    private static string FormatRole(MarketPulseRole role) => role switch
    {
        MarketPulseRole.Cac40 => "CAC 40",
        MarketPulseRole.DowJones => "Dow Jones",
        MarketPulseRole.EurUsd => "EUR/USD",
        MarketPulseRole.Oil => "Oil",
        MarketPulseRole.Gold => "Gold",
        MarketPulseRole.Bitcoin => "Bitcoin",
        _ => role.ToString()
    };

    private static string FormatPrice(decimal? price, MarketPulseRole role)
    {
        // Null, zero and negative prices all show '-', the same as the initial LastText.
        if (price is null or <= 0m)
        {
            return "-";
        }

        // Each role has fixed precision, and group commas become spaces. Example: CAC 40 at
        // 7512.34 formats to '7,512.3' and shows as '7 512.3'; EUR/USD at 1.08456 shows as
        // '1.0846'.
        return role switch
        {
            MarketPulseRole.Cac40 => price.Value.ToString("#,0.0", NumberFormat).Replace(",", " "),
            MarketPulseRole.DowJones => price.Value.ToString("#,0", NumberFormat).Replace(",", " "),
            MarketPulseRole.EurUsd => price.Value.ToString("0.0000", NumberFormat),
            MarketPulseRole.Oil => price.Value.ToString("0.00", NumberFormat),
            MarketPulseRole.Gold => price.Value.ToString("#,0", NumberFormat).Replace(",", " "),
            MarketPulseRole.Bitcoin => price.Value.ToString("#,0", NumberFormat).Replace(",", " "),
            _ => price.Value.ToString("#,0.##", NumberFormat).Replace(",", " ")
        };
    }

    private static string FormatSigned(decimal value)
    {
        // Only positive values get an explicit '+'; negatives get their minus sign from
        // formatting, and zero shows as '0.00'.
        var prefix = value > 0m ? "+" : string.Empty;
        return prefix + value.ToString("0.00", NumberFormat);
    }
}
