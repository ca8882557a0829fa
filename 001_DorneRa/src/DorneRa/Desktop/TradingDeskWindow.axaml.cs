/*
 * Backs a trading desk window. It applies the scan settings the user picks, records the window's
 * presentation state for saving, and builds the grid cells and text shown for each opportunity
 * row. ApplyScan reconfigures the scan, copies the new settings into the presentation, saves it
 * through CapturePresentation when allowed, and then refreshes. Static helpers turn nullable
 * numbers, flags and opportunity states into invariant-culture or localized text, with "—" for
 * missing values. BuildVisualCell sends each column name to a cell builder, and several builders
 * pass their control to Explain together with a text function made from SignalCaption and
 * SignalReason.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class TradingDeskWindow : Window
{
    /// <summary>
    /// This is an async void handler, so failures from ConfigureAsync or SaveAsync are caught here
    /// and shown as the status text rather than escaping the handler.
    /// </summary>
    private async void ApplyScan(object? sender, RoutedEventArgs args)
    {
        // With no scan service there is nothing to configure, so the click does nothing.
        if (_scan is null) return;
        // Both pickers must hold a ContractChoice. Otherwise the status shows a prompt and no
        // settings change.
        if (SourceInput.SelectedItem is not ContractChoice source || BenchmarkInput.SelectedItem is not ContractChoice benchmark)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Select_the_exact_replacement_for_each_missing__2033b3");
            return;
        }
        try
        {
            // The record is copied with `with`, and the other scan settings carry over. An empty
            // liquidity input falls back to a notional of 1000.
            var settings = _snapshot.Settings with
            {
                SourceKey = source.Key,
                BenchmarkKey = benchmark.Key,
                LiquidityNotional = LiquidityInput.Value ?? 1000
            };
            // The scan is configured before _presentation is updated, so an exception leaves the
            // stored presentation unchanged.
            await _scan.ConfigureAsync(settings);
            _presentation = _presentation with { Scan = settings };
            // Saving needs both a store and _canSave. CapturePresentation then reads the scan's
            // snapshot settings again rather than the local copy.
            if (_store is not null && _canSave)
                await _store.SaveAsync(CapturePresentation());
            Refresh();
        }
        catch (Exception ex) { StatusLabel.Text = ex.Message; }
    }

    public TradingDeskPresentation CapturePresentation()
    {
        // The live scan settings take priority. The window's snapshot settings are used only when
        // no scan service exists.
        var presentation = _presentation with { Scan = _scan?.Snapshot.Settings ?? _snapshot.Settings };
        // Filter values are set on the copy, and each falls back to a default label when nothing
        // is selected.
        presentation.Filter = StateFilter.SelectedItem as string ?? "All stocks";
        presentation.MarketFilter = MarketFilter.SelectedItem as string ?? "Active market";
        // The size is captured only in the Normal state. A maximized or minimized window keeps the
        // previously stored size, so its restored dimensions survive.
        presentation.WindowWidth = WindowState == WindowState.Normal ? Width : _presentation.WindowWidth;
        presentation.WindowHeight = WindowState == WindowState.Normal ? Height : _presentation.WindowHeight;
        // Maps the tab index to a view name. Index 0, -1 and any index above 3 all become
        // "Opportunities".
        presentation.SelectedView = DeskTabs.SelectedIndex switch
        {
            1 => "FCE / YM",
            2 => "Positions & orders",
            3 => "Strategies & results",
            _ => "Opportunities"
        };
        return presentation;
    }

    /// <summary>
    /// Shows up to four decimals and drops trailing zeros, so 12.50 becomes "12.5".
    /// </summary>
    private static string Number(decimal? value) => value?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) ?? "—";
    /// <summary>
    /// Percent change relative to the reference. For example, 110 against 100 gives 10. If either
    /// value is null, zero or negative, the result is null, which also avoids dividing by zero.
    /// </summary>
    private static decimal? Change(decimal? value, decimal? reference) => value is > 0 && reference is > 0 ? (value / reference - 1) * 100 : null;
    /// <summary>
    /// Two fixed decimals, so the 110/100 case gives "10.00".
    /// </summary>
    private static string Percent(decimal? value, decimal? reference) => Change(value, reference)?.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) ?? "—";
    private static string Flag(bool? value) => value is null ? "—" : value.Value ? Loc.Text("Trade_CS_yes_fb360f") : Loc.Text("Trade_CS_no_fd1286");

    /// <summary>
    /// The order of checks matters. Zero recent volume is reported before the missing-measurement
    /// check, and "Passed" means no reason mentions "volume" or "infrequent" in any letter case.
    /// </summary>
    private static string Liquidity(Row row)
    {
        if (row.Input is null) return "—";
        var liquidity = row.Input.Liquidity;
        if (liquidity.LastCompletedMinuteVolume == 0)
            return Loc.Text("Trade_CS_No_recent_volume_c7d213");
        if (liquidity.MeanPositiveBarVolume is null ||
            liquidity.MeanPositiveBarIntervalSeconds is null ||
            liquidity.LastCompletedMinuteVolume is null)
            return Loc.Text("Trade_CS_Measuring_13a40d");
        return row.Opportunity.Reasons.Any(reason =>
                reason.Contains("volume", StringComparison.OrdinalIgnoreCase) ||
                reason.Contains("infrequent", StringComparison.OrdinalIgnoreCase))
            ? Loc.Text("Trade_CS_Insufficient_8909bf")
            : Loc.Text("Trade_CS_Passed_271d60");
    }

    private static IBrush StateBrush(MarketOpportunityState state) => state switch
    {
        MarketOpportunityState.Candidate => Brush.Parse("#29CE9B"),
        MarketOpportunityState.Suspended => Brush.Parse("#E57980"),
        _ => Brush.Parse("#90A5B4")
    };

    /// <summary>
    /// EUR and USD require an open session and a matching currency, and "Active market" requires
    /// only an open session. Any other selection, including none, lets every row through.
    /// </summary>
    private bool MatchesMarket(Row row, MarketOpportunitySnapshot snapshot) => MarketFilter.SelectedItem as string switch
    {
        "EUR" => row.Opportunity.SessionState == MarketSessionState.Open && row.Opportunity.Currency == "EUR",
        "USD" => row.Opportunity.SessionState == MarketSessionState.Open && row.Opportunity.Currency == "USD",
        "Active market" => row.Opportunity.SessionState == MarketSessionState.Open,
        _ => true
    };

    /// <summary>
    /// A positive direction needs a recent high, while zero or negative needs a recent low. A row
    /// without input is never ready.
    /// </summary>
    private static bool TriggerReady(Row row) => row.Opportunity.Direction > 0 ? row.Input?.RecentHigh == true : row.Input?.RecentLow == true;
    /// <summary>
    /// A session that is not open overrides the opportunity state, so a closed market never shows a
    /// signal.
    /// </summary>
    private static string SignalCaption(Row row) => row.Opportunity.SessionState != MarketSessionState.Open
        ? (row.Opportunity.SessionState == MarketSessionState.Closed ? Loc.Text("Trade_CS_Closed_88d86b") : Loc.Text("Trade_CS_Hours_unavailable_d9660f"))
        : row.Opportunity.State switch
        {
            MarketOpportunityState.Candidate => row.Opportunity.Direction > 0 ? Loc.Text("Trade_CS_BUY_signal_350fa0") : Loc.Text("Trade_CS_SELL_signal_63547e"),
            MarketOpportunityState.WaitingForTrigger => Loc.Text("Trade_CS_Awaiting_setup_c9cca2"),
            MarketOpportunityState.Rejected => Loc.Text("Trade_CS_Excluded_980495"),
            MarketOpportunityState.Triggered => Loc.Text("Trade_CS_Expired_a689a9"),
            MarketOpportunityState.Suspended => Loc.Text("Trade_CS_Paused_c7dfb6"),
            _ => Loc.Text("Trade_CS_Context_missing_9e9aaa")
        };
    /// <summary>
    /// Gives the short reason that follows the caption in a signal cell's explanation text.
    /// </summary>
    private static string SignalReason(Row row)
    {
        switch (row.Opportunity.State)
        {
            case MarketOpportunityState.Candidate:
                return row.Opportunity.Direction > 0 ? Loc.Text("Trade_CS_new_relative_high_59dced") : Loc.Text("Trade_CS_new_relative_low_87cf29");
            case MarketOpportunityState.WaitingForTrigger:
                return row.Opportunity.Direction > 0 ? Loc.Text("Trade_CS_new_relative_high_needed_075b63") : Loc.Text("Trade_CS_new_relative_low_needed_96a83d");
            case MarketOpportunityState.Triggered:
                return Loc.Text("Trade_CS_new_trigger_needed_688218");
            // A general or volatility halt on the quote wins. Otherwise the exact reason string
            // "Market gate: OutsideTradingHours" selects the outside-hours text.
            case MarketOpportunityState.Suspended:
                return row.Quote?.HaltState is TradingHaltState.GeneralHalt or TradingHaltState.VolatilityHalt
                    ? Loc.Text("Trade_CS_trading_suspended_2724e6")
                    : row.Opportunity.Reasons.Contains("Market gate: OutsideTradingHours")
                        ? Loc.Text("Trade_CS_outside_entry_hours_5dd403")
                        : Loc.Text("Trade_CS_market_context_unavailable_e120f4");
            default:
                // Zero completed-minute volume takes precedence over any listed reason.
                if (row.Input?.Liquidity.LastCompletedMinuteVolume == 0)
                    return Loc.Text("Trade_CS_no_recent_volume_c81fc0");
                // Only the first reason is translated. An unrecognized reason is shown as-is, and
                // an empty list shows the collecting-context text.
                var condition = row.Opportunity.Reasons.FirstOrDefault();
                return condition switch
                {
                    "IndustryDirection" => Loc.Text("Trade_CS_industry_disagrees_dd9f51"),
                    "ActivityDirection" => Loc.Text("Trade_CS_activity_disagrees_730283"),
                    "WrongMarket" => Loc.Text("Trade_CS_other_market_regime_a8b75e"),
                    "WrongRelativeDirection" => Loc.Text("Trade_CS_relative_trend_disagrees_2bedda"),
                    "MissingRelativeStrength" => Loc.Text("Trade_CS_Base_100_missing_51f675"),
                    "ShortUnavailable" => Loc.Text("Trade_CS_not_shortable_4f723e"),
                    "MissingLiquidity" => Loc.Text("Trade_CS_liquidity_still_measuring_5a5945"),
                    "StaleQuote" => Loc.Text("Trade_CS_quote_not_current_cb9ac2"),
                    "Insufficient completed-minute volume" => Loc.Text("Trade_CS_minute_volume_too_low_dcf2e3"),
                    "Insufficient mean positive-bar volume" => Loc.Text("Trade_CS_bar_volume_too_low_5584aa"),
                    "Positive bars too infrequent" => Loc.Text("Trade_CS_trading_too_infrequent_ac39f9"),
                    "Liquidity unavailable" => Loc.Text("Trade_CS_liquidity_still_measuring_5a5945"),
                    _ => condition ?? Loc.Text("Trade_CS_collecting_market_context_ecf4ae")
                };
        }
    }

    /// <summary>
    /// Returns null for an unknown column name, so the caller gets no cell for it.
    /// </summary>
    private Control? BuildVisualCell(string column, Row row)
    {
        // The Trigger check is null when input is missing. Otherwise it needs a ready trigger and
        // ValidUntilUtc later than the snapshot's AsOfUtc.
        Control? cell = column switch
        {
            "Stock" => Explain(new TextBlock
            {
                [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => row.Opportunity.Symbol, "Trade_"),
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            }, () => $"{row.Runtime.Instrument.LongName} · {row.Opportunity.Symbol} · {row.Runtime.Instrument.PrimaryExchange} · {row.Runtime.Instrument.Currency}"),
            "State" => SignalCell(row),
            "Strength" => TrendCell(row),
            "Gap" => GapCell(row),
            "Liquidity" => LiquidityCell(row),
            "Spread" => SpreadCell(row),
            "Industry" => GroupCell(row.Input?.IndustryDirection, row.Runtime.Instrument.Industry, "Industry"),
            "Activity" => GroupCell(row.Input?.ActivityDirection, row.Runtime.Instrument.Category, "Activity"),
            "High" => CheckCell(row.Input?.RecentHigh, Loc.Text("Trade_Readout_New_relative_high_b5a957dd")),
            "Low" => CheckCell(row.Input?.RecentLow, Loc.Text("Trade_Readout_New_relative_low_f5224641")),
            "Trigger" => CheckCell(row.Input is null ? null : TriggerReady(row) && row.Opportunity.ValidUntilUtc > _snapshot.AsOfUtc,
                row.Opportunity.Direction > 0 ? Loc.Text("Trade_Readout_New_relative_high_within_two_minutes_6bbf1edf") : Loc.Text("Trade_Readout_New_relative_low_within_two_minutes_4eae4bdc")),
            "Feed" => FeedCell(row),
            "Halt" => MarketStatusCell(row),
            _ => null
        };
        // Every built cell gets the same 3,4 margin.
        if (cell is not null)
            cell.Margin = new Thickness(3, 4);
        return cell;
    }

    private Control SignalCell(Row row)
    {
        // Only candidates get a directional colour (Good for long, Bad for short). Every other
        // state uses Quiet.
        var candidate = row.Opportunity.State == MarketOpportunityState.Candidate;
        var brush = candidate ? (row.Opportunity.Direction > 0 ? Good : Bad) : Quiet;
        var text = new TextBlock
        {
            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => SignalCaption(row), "Trade_"),
            Foreground = brush,
            FontWeight = FontWeight.SemiBold,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        var panel = new Grid { ColumnDefinitions = new ColumnDefinitions("22,*"), ColumnSpacing = 5 };
        // The icon is up or down for candidates, a cross for rejected rows and a clock for every
        // other state.
        panel.Children.Add(StatusIcon(
            candidate ? row.Opportunity.Direction > 0 ? "up" : "down" :
            row.Opportunity.State == MarketOpportunityState.Rejected ? "cross" : "clock",
            brush));
        Grid.SetColumn(text, 1);
        panel.Children.Add(text);
        // The explanation joins the caption, the reason and the full localized reason list
        // separated by " · ".
        return Explain(panel, () => SignalCaption(row) + ": " + SignalReason(row) + ". " + TradingLocalization.Reasons(row.Opportunity.Reasons, " · "));
    }

    private Control TrendCell(Row row)
    {
        // Formats with an explicit sign, so 1.234 shows "+1.23" and -0.5 shows "-0.50". A null
        // strength shows "—" and gets the Quiet brush, because both comparisons are false.
        var delta = row.Opportunity.Strength;
        var brush = delta > 0 ? Good : delta < 0 ? Bad : Quiet;
        var value = new TextBlock
        {
            [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => delta?.ToString("+0.00;-0.00;0.00", System.Globalization.CultureInfo.InvariantCulture) ?? "—", "Trade_"),
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            Foreground = brush,
            VerticalAlignment = VerticalAlignment.Center
        };
        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(value);
        // A High or Low badge appears only while its expiry is after the snapshot time. A null
        // expiry compares false and adds no badge.
        if (row.Opportunity.NewHighUntilUtc > _snapshot.AsOfUtc)
            panel.Children.Add(Explain(TrendBadge(Loc.Text("Trade_Column_High"), Good), () => Loc.Format("Trade_Readout_New_Base_100_relative_high_recent_until_0_HH__24990bb8", row.Opportunity.NewHighUntilUtc!)));
        if (row.Opportunity.NewLowUntilUtc > _snapshot.AsOfUtc)
            panel.Children.Add(Explain(TrendBadge(Loc.Text("Trade_Column_Low"), Bad), () => Loc.Format("Trade_Readout_New_Base_100_relative_low_recent_until_0_HH_m_53474d5f", row.Opportunity.NewLowUntilUtc!)));
        // The indicators are read once here and captured by the explanation text function below.
        var indicators = row.Runtime.Indicators;
        return Explain(panel, () => Loc.Format("Trade_Readout_Base_100_gap_0_points_Stock_index_1_minus_ben_a5b445e3", Number(delta), Number(indicators.SourceBase100), indicators.BenchmarkDisplaySymbol, Number(indicators.BenchmarkBase100), row.Opportunity.TrendEvidence));
    }

    /// <summary>
    /// Builds a small outlined label whose border and text share the given colour. Its text is
    /// bound through TradingLocalization.Display.
    /// </summary>
    private static Control TrendBadge(string label, IBrush color) => new Border
    {
        BorderBrush = color, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3),
        Padding = new Thickness(3, 1), HorizontalAlignment = HorizontalAlignment.Left,
        Child = new TextBlock { [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => TradingLocalization.Display(label), "Trade_"), FontSize = 11, FontWeight = FontWeight.SemiBold, Foreground = color }
    };
}
