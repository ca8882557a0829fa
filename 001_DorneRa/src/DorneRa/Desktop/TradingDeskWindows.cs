/*
 * Builds the small status cells shown in the trading desk's instrument rows: gap, liquidity,
 * spread, group direction, checks, feed health and market status. Each cell method reads a Row
 * together with the window's shared _snapshot (its AsOfUtc clock, Settings and Connected flag) and
 * chooses an icon, a colour brush and a localized explanation. It then passes the control through
 * Explain, which binds that explanation as both the tooltip and the automation name. Badge and
 * StatusIcon are the drawing helpers the cell methods share.
 */
namespace DorneRa.Desktop;

using System;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

public partial class TradingDeskWindow : Window
{
    /// <summary>
    /// Evaluates the gap at the snapshot's AsOfUtc rather than the current clock, so every cell in
    /// one render reads the same instant. Filled shows a check and Unknown shows a question mark;
    /// every other state shows a cross. Only Bullish and Bearish are drawn in the Bad colour.
    /// </summary>
    private Control GapCell(Row row)
    {
        var gap = MarketAnalysisService.ReadLegacyGap(row.Runtime, _snapshot.AsOfUtc);
        var caption = gap.State switch
        {
            RangeGapState.Filled => Loc.Text("Trade_Readout_Filled_overlapping_ranges_b43da8a7"),
            RangeGapState.Bullish => Loc.Text("Trade_Readout_Bullish_gap_open_8a7307f4"),
            RangeGapState.Bearish => Loc.Text("Trade_Readout_Bearish_gap_open_4022e3c8"),
            _ => Loc.Text("Trade_Readout_Gap_unknown_previous_current_session_range_mi_630f3af4")
        };
        var symbol = gap.State is RangeGapState.Filled ? "check" : gap.State is RangeGapState.Unknown ? "question" : "cross";
        // The explanation is passed as a lambda, which selects the Func overload of Explain. The
        // text is therefore built through Loc.BindExpression instead of being a string fixed when
        // the cell is created.
        return Explain(StatusIcon(symbol, gap.State is RangeGapState.Bullish or RangeGapState.Bearish ? Bad : Quiet), () =>
            Loc.Format("Trade_Cell_GapRemaining", TradingLocalization.Display(caption), Number(gap.RemainingPoints), row.Runtime.Instrument.Currency) +
            Loc.Format(
                "Trade_Readout_Previous_session_0_yyyy_MM_dd_1_2_today_3_4_cd4b4c1d",
                gap.ReferenceDate, Number(gap.PreviousLow), Number(gap.PreviousHigh), Number(gap.SessionLow), Number(gap.SessionHigh)) +
            Loc.Format("Trade_Readout_Observed_0_HH_mm_ss_UTC_Legacy_range_rule_not_2dc223a9", row.Quote?.TimestampUtc));
    }

    private Control LiquidityCell(Row row)
    {
        // Below this multiple the instrument counts as under its minimum. A multiple of exactly 1
        // is coloured Warning, because it is not above 1, but it is labelled "minimum", because it
        // is not below 1.
        const int liquidActivity = 1;
        var readout = MarketLiquidityReadout.Read(row.Input, _snapshot.Settings.LiquidityNotional);
        var multiple = readout.MinimumMultiple;
        // The colour cascade runs as follows: above 1 is Good, from just over 0 up to 1 is
        // Warning, and exactly 0 is Bad. Null, and any negative value, match none of these tests
        // and fall through to Quiet. For example, 0.5 is Warning and is labelled "below min".
        var color = multiple > liquidActivity ? Good : multiple is > 0m ? Warning : multiple == 0m ? Bad : Quiet;
        var labels = new StackPanel { Spacing = 1 };
        // Multiples of 16 or more show a fixed capped text. Other values use up to two decimals in
        // the invariant culture followed by a suffix, so 2.5 shows as "2.5". Null shows "?".
        labels.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => multiple is >= 16 ? Loc.Text("Trade_CS_16_7f048e") : multiple is null ? "?" : multiple.Value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + Loc.Text("Trade_CS__67fba2"), "Trade_"),
            Foreground = color,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        });
        labels.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => multiple is null ? Loc.Text("Trade_CS_measuring_82396d") : multiple == 0m ? Loc.Text("Trade_CS_no_volume_b1e921") : multiple < liquidActivity ? Loc.Text("Trade_CS_below_min_1704ff") : Loc.Text("Trade_CS_minimum_bd164f"), "Trade_"),
            FontSize = 10,
            Foreground = Quiet
        });

        // The first column is a fixed 66-pixel bar graphic and the second column holds the two
        // stacked labels. SpreadCell uses the same layout.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("66,*"), ColumnSpacing = 5 };
        grid.Children.Add(new LiquidityBars(multiple) { Height = 32 });
        Grid.SetColumn(labels, 1);
        grid.Children.Add(labels);
        return Explain(grid, () => readout.Evidence);
    }

    private static Control SpreadCell(Row row)
    {
        const decimal perfectLinearOrdinate = 1m;
        const decimal acceptableTightOrdinate = 0.5m;
        var quote = row.Quote;
        // A missing quote, a bid of zero or less, or an ask below the bid produces a dash with an
        // explanation. Rejecting a zero bid here also keeps the percentage division below from
        // dividing by zero.
        if (quote == null || quote.Bid <= 0 || quote.Ask < quote.Bid)
            return Explain(new TextBlock
            {
                [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => "—", "Trade_"),
                Foreground = Quiet
            }, () => Loc.Text("Trade_Readout_Spread_unavailable_bid_ask_missing_or_crossed_a0f5ca6e"));

        var spread = quote.Ask - quote.Bid;
        // The percentage is relative to the bid. For example, bid 100 and ask 100.5 give a spread
        // of 0.5 and 0.5%.
        var spreadPercentage = spread / quote.Bid * 100m;

        var preferences = row.Runtime.Preferences.Triggers;
        var tight = preferences.BookSpreadLiquidityValue;
        var wide = preferences.BookSpreadAlertValue;
        // Maps the absolute spread, not the percentage, linearly from the tight level (0) to the
        // wide level (1) and clamps the result to that range. For example, tight 0.1, wide 0.5 and
        // spread 0.3 give 0.5. The ordinate is null when tight is negative or wide is not above
        // tight, which also avoids a zero denominator.
        decimal? spreadOrdinate = tight >= 0m && wide > tight
            ? Math.Clamp(
                (spread - tight) / (wide - tight), 0m, perfectLinearOrdinate)
            : null;

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("66,*"), ColumnSpacing = 3 };

        grid.Children.Add(new SpreadBars(spreadOrdinate) { Height = 32 });

        var spreadValue = new TextBlock
        {
            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => $"{spreadPercentage.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}%", "Trade_"),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            Foreground = spreadOrdinate is { } interpolated
                ? interpolated < acceptableTightOrdinate
                    ? Good
                    : interpolated < perfectLinearOrdinate
                        ? Warning
                        : Bad
                : Quiet
        };

        Grid.SetColumn(spreadValue, 1);

        grid.Children.Add(spreadValue);

        return Explain(grid, () => $"Spread {Number(spread)} {row.Runtime.Instrument.Currency} ({Number(spreadPercentage)}%). " +
            Loc.Format("Trade_Readout_Instrument_reference_levels_tight_0_points_wi_3fdd9b75", Number(tight), Number(wide)) +
            Loc.Text("Trade_Readout_Green_is_tight_orange_red_is_wide_Presentatio_36aaae75"));
    }
    /// <summary>
    /// Long shows an up arrow in Good and Short a down arrow in Bad. Inactive shows a dash and null
    /// shows a question mark, both in Quiet. A null direction is explained as not observed, without
    /// a direction label.
    /// </summary>
    private static Control GroupCell(AutoTradeGroupDirection? direction, string name, string kind) =>
        Explain(StatusIcon(direction switch
        {
            AutoTradeGroupDirection.Long => "up",
            AutoTradeGroupDirection.Short => "down",
            AutoTradeGroupDirection.Inactive => "dash",
            _ => "question"
        }, direction switch
        {
            AutoTradeGroupDirection.Long => Good,
            AutoTradeGroupDirection.Short => Bad,
            _ => Quiet
        }), () => Loc.Format(
            "Trade_Readout_0_1_2_Direction_relative_to_the_other_groups__fde12c18",
            TradingLocalization.Display(kind),
            name,
            direction is not { } observedDirection
                ? Loc.Text("Trade_Cell_NotObserved")
                : TradingLocalization.ChoiceLabel(observedDirection)));
    /// <summary>
    /// Only true is highlighted, with a check in Good. False shows a dash and null shows a question
    /// mark, both in Quiet. The same three-way split chooses the suffix appended to meaning.
    /// </summary>
    private static Control CheckCell(bool? value, string meaning) => Explain(
        StatusIcon(value == true ? "check" : value == false ? "dash" : "question", value == true ? Good : Quiet),
        () => meaning + (value == true
            ? Loc.Text("Trade_Cell_Met")
            : value is false
                ? Loc.Text("Trade_Readout_not_met_yet_5c928cb2")
                : Loc.Text("Trade_Readout_not_observed_ec726d82")));

    private Control FeedCell(Row row)
    {
        // Prefers the state reported on the quote itself and falls back to the runtime's quote
        // status when there is no quote.
        var state = row.Quote?.FeedState ?? row.Runtime.QuoteStatus.State;
        var now = _snapshot.AsOfUtc;
        var freshWindow = TimeSpan.FromSeconds(_snapshot.Settings.MaximumQuoteAgeSeconds);
        // Requires a connection, a runtime that is not stale, and a quote with a positive last
        // price, a positive bid and an ask not below the bid. Because this is evaluated first, the
        // later row.Quote! accesses run only when the quote exists.
        var fluidLive = _snapshot.Connected && !row.Runtime.IsStale && row.Quote is { Last: > 0, Bid: > 0 } && row.Quote.Ask >= row.Quote.Bid;
        // Under the BarHeartbeat rule only the bars are checked. Otherwise both the last-trade age
        // and the book age must be within their limits, and the book check does not require sizes.
        var lastFresh = fluidLive && (_snapshot.Settings.QuoteFreshness == QuoteFreshnessRule.BarHeartbeat
            ? QuoteFreshness.BarHeartbeat(row.Runtime.Bars, now)
            : QuoteFreshness.Last(row.Quote!, now, _snapshot.Settings.LastTradeAge()) &&
              QuoteFreshness.Book(row.Quote!, now, freshWindow, requireSizes: false));
        var provable = lastFresh && state == InstrumentFeedStateKind.Live;
        // Disconnection takes priority, then a Live state whose data failed the freshness test is
        // reported as stale. Only after both checks does the raw feed state choose the text.
        var meaning = !_snapshot.Connected ? Loc.Text("Trade_CS_Disconnected_49aa6c")
            : !lastFresh && state == InstrumentFeedStateKind.Live ? Loc.Text("Trade_Readout_Stale_quote_93e3ad0e")
            : state switch
            {
                InstrumentFeedStateKind.Live => Loc.Text("Trade_Readout_Live_current_market_prices_45cddfba"),
                InstrumentFeedStateKind.Frozen => Loc.Text("Trade_Readout_Frozen_last_available_snapshot_not_live_83317530"),
                InstrumentFeedStateKind.Delayed => Loc.Text("Trade_Readout_Delayed_prices_arrive_with_a_delay_c02975a0"),
                InstrumentFeedStateKind.DelayedFrozen => Loc.Text("Trade_Readout_Delayed_frozen_snapshot_0bd3fda3"),
                InstrumentFeedStateKind.Pending => Loc.Text("Trade_Service_Waiting_for_market_data_8782c8f4"),
                InstrumentFeedStateKind.Unsupported => Loc.Text("Trade_Readout_Market_data_unavailable_for_this_subscription_85327842"),
                InstrumentFeedStateKind.Error => Loc.Text("Trade_Readout_Market_data_error_63cb0655"),
                _ => Loc.Text("Trade_Readout_Market_data_inactive_eacb8b20")
            };
        // The bars icon in Good appears only when the data is both fresh and Live. Frozen states
        // show pause and everything else shows a clock, all in Warning.
        var icon = provable ? "bars" : state is InstrumentFeedStateKind.Frozen or InstrumentFeedStateKind.DelayedFrozen ? "pause" : "clock";
        return Explain(StatusIcon(icon, provable ? Good : Warning), () => $"{meaning}. {row.Runtime.QuoteStatus.Message}" + Loc.Format("Trade_Readout_Last_observation_0_HH_mm_ss_UTC_9a4a4634", row.Quote?.TimestampUtc));
    }
    private Control MarketStatusCell(Row row)
    {
        // The checks run in priority order and the first match wins: session, halts, connection,
        // feed state, quote presence, crossed book, freshness, then unknown halt status.
        // Reordering them changes which badge a row shows when several conditions hold at once.
        if (row.Opportunity.SessionState == MarketSessionState.Closed) return Badge("CLOSED", Quiet, Loc.Text("Trade_Readout_Outside_the_instrument_s_regular_trading_sess_1a48dd77"));
        if (row.Opportunity.SessionState != MarketSessionState.Open) return Badge("HOURS?", Warning, Loc.Text("Trade_Readout_Dated_regular_session_calendar_unavailable_en_f8b9f8ea"));
        if (row.Quote?.HaltState == TradingHaltState.GeneralHalt) return Badge("HALT", Bad, Loc.Text("Trade_Readout_Trading_suspended_general_halt_02a67059"));
        if (row.Quote?.HaltState == TradingHaltState.VolatilityHalt) return Badge("HALT", Warning, Loc.Text("Trade_Readout_Trading_suspended_volatility_interruption_3fb33966"));
        if (!_snapshot.Connected) return Badge("OFFLINE", Warning, Loc.Text("Trade_Readout_Disconnected_market_session_bdc96ce8"));
        var state = row.Quote?.FeedState ?? row.Runtime.QuoteStatus.State;
        if (state is InstrumentFeedStateKind.Frozen or InstrumentFeedStateKind.DelayedFrozen) return Badge("FROZEN", Warning, Loc.Text("Trade_Readout_Frozen_last_available_snapshot_not_current_li_c6a20a3e"));
        if (state == InstrumentFeedStateKind.Delayed) return Badge("DELAYED", Warning, Loc.Text("Trade_Readout_Delayed_market_prices_0ee0dc10"));
        if (state is InstrumentFeedStateKind.Unsupported or InstrumentFeedStateKind.Error) return Badge("NO DATA", Warning, row.Runtime.QuoteStatus.Message);
        // After this line row.Quote is known to be non-null, so the later checks dereference it
        // directly.
        if (row.Quote is null || state is InstrumentFeedStateKind.Inactive or InstrumentFeedStateKind.Pending) return Badge("PENDING", Quiet, Loc.Text("Trade_Readout_Waiting_for_market_observations_23f0344d"));
        var quoteAge = TimeSpan.FromSeconds(_snapshot.Settings.MaximumQuoteAgeSeconds);
        if (row.Quote.Bid <= 0 || row.Quote.Ask < row.Quote.Bid) return Badge("QUOTE?", Warning, Loc.Text("Trade_Readout_Missing_or_crossed_bid_ask_56bf132a"));
        // Repeats FeedCell's freshness test in negated form, adding the runtime's own stale flag.
        // Any failure yields STALE, with a per-component age breakdown as the explanation.
        if (row.Runtime.IsStale || (_snapshot.Settings.QuoteFreshness == QuoteFreshnessRule.BarHeartbeat
            ? !QuoteFreshness.BarHeartbeat(row.Runtime.Bars, _snapshot.AsOfUtc)
            : !QuoteFreshness.Last(row.Quote, _snapshot.AsOfUtc, _snapshot.Settings.LastTradeAge()) ||
              !QuoteFreshness.Book(row.Quote, _snapshot.AsOfUtc, quoteAge, requireSizes: false))) return Badge("STALE", Warning, QuoteAgeEvidence(row));
        if (row.Quote.HaltState == TradingHaltState.Unknown) return Badge("HALT?", Warning, Loc.Text("Trade_Readout_Suspension_status_not_supplied_by_IB_this_is__8838ec83"));
        // The normal case renders an empty Border, so the cell shows nothing but still carries
        // hover text.
        return Explain(new Border(), () => Loc.Text("Trade_Readout_Normal_live_data_trading_not_suspended_0cc1d351"));
    }

    private string QuoteAgeEvidence(Row row)
    {
        // A missing stamp reads as unobserved and a stamp after AsOfUtc reads as future. Otherwise
        // the age is given in seconds to one decimal, so a stamp 2.5 seconds before AsOfUtc gives
        // "2.5" plus the unit suffix.
        string Age(DateTimeOffset? stamp) => stamp is null
            ? Loc.Text("Trade_CS_unobserved_344235")
            : stamp.Value > _snapshot.AsOfUtc
                ? Loc.Text("Trade_CS_future_d848c9")
                : (_snapshot.AsOfUtc - stamp.Value).TotalSeconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + Loc.Text("Trade_CS_s_06d1d8");
        var quote = row.Quote;
        return Loc.Format(
                "Trade_CS_Market_observation_ages_Last_0_c6ea1d",
                Age(quote is null ? null : QuoteFreshness.LastAt(quote))) +
            Loc.Format("Trade_CS_bid_0_3551c9", Age(quote?.Components is null ? quote?.TimestampUtc : quote.Components.Bid)) +
            Loc.Format("Trade_CS_ask_0_255b0b", Age(quote?.Components is null ? quote?.TimestampUtc : quote.Components.Ask)) +
                Loc.Format(
                    "Trade_CS_Maximum_0_s_Session_1_suspension_2_An_unchange_7e44ef",
                    _snapshot.Settings.MaximumQuoteAgeSeconds,
                    row.Opportunity.SessionState,
                    quote?.HaltState);
    }
    /// <summary>
    /// Draws a rounded, outlined tag whose border and text share the given brush. The label passes
    /// through TradingLocalization.Display before it is shown.
    /// </summary>
    private static Control Badge(string label, IBrush color, string meaning) => Explain(new Border
    {
        BorderBrush = color,
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(4),
        Padding = new Thickness(5, 3),
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
        Child = new TextBlock
        {
            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => TradingLocalization.Display(label), "Trade_"),
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Foreground = color
        }
    }, () => meaning);

    /// <summary>
    /// Binds one fixed string to both the tooltip and the automation name, so pointer users and
    /// assistive technology get the same explanation. It returns the same control so it can wrap a
    /// constructor inline.
    /// </summary>
    private static T Explain<T>(T control, string meaning) where T : Control
    {
        Loc.BindDisplay(control, ToolTip.TipProperty, meaning, "Trade_");
        Loc.BindDisplay(control, AutomationProperties.NameProperty, meaning, "Trade_");
        return control;
    }

    /// <summary>
    /// Same as the string overload, but binds a text-producing function through Loc.BindExpression.
    /// All the cell methods in this class use this overload.
    /// </summary>
    private static T Explain<T>(T control, Func<string> meaning) where T : Control
    {
        Loc.BindExpression(control, ToolTip.TipProperty, meaning, "Trade_");
        Loc.BindExpression(control, AutomationProperties.NameProperty, meaning, "Trade_");
        return control;
    }

    private static Control StatusIcon(string name, IBrush color)
    {
        // Each entry is SVG path data on a 16-unit grid. Any name not listed, including "dash" as
        // used by GroupCell and CheckCell, falls to the default horizontal bar.
        var data = name switch
        {
            "up" => "M7,16 V5 L3,9 L1,7 L8,0 L15,7 L13,9 L9,5 V16 Z",
            "down" => "M7,0 V11 L3,7 L1,9 L8,16 L15,9 L13,7 L9,11 V0 Z",
            "check" => "M6,13 L1,8 L3,6 L6,9 L13,2 L15,4 Z",
            "cross" => "M2,0 L8,6 L14,0 L16,2 L10,8 L16,14 L14,16 L8,10 L2,16 L0,14 L6,8 L0,2 Z",
            "bars" => "M1,10 H4 V16 H1 Z M6,6 H9 V16 H6 Z M11,1 H14 V16 H11 Z",
            "pause" => "M3,1 H7 V15 H3 Z M10,1 H14 V15 H10 Z",
            "stop" => "M5,0 H11 L16,5 V11 L11,16 H5 L0,11 V5 Z",
            "clock" => "M8,0 A8,8 0 1 1 8,16 A8,8 0 1 1 8,0 Z M8,2 A6,6 0 1 0 8,14 A6,6 0 1 0 8,2 Z M7,4 H9 V8 H12 V10 H7 Z",
            "question" => "M3,1 H12 L15,4 V8 L10,11 V12 H7 V9 L12,6 V4 H5 V6 H2 V3 Z M7,14 H10 V17 H7 Z",
            _ => "M2,7 H14 V9 H2 Z"
        };
        return new PathIcon
        {
            Data = Geometry.Parse(data),
            Foreground = color,
            Width = 16,
            Height = 16,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
    }
}
