/*
 * Reads every saved session from the unified history service when the window opens and flattens
 * them into one list of RecordItem rows for RecordList. Each session adds, in order, a header row,
 * two summary rows built from its game data, then one row per playback event. Order, quote and
 * fill details are copied in as formatted strings when present. Playback rows whose Row matches a
 * filled event with a quote snapshot are re-marked as trade rows. The static Build*Row helpers
 * create TextBlock layouts that get their text by binding to property names on the data context,
 * not by direct assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Input;

using TALRIVO.Domain;
using TALRIVO.Domain.Unified;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// InitializeComponent loads the window's markup and sets up the named controls, so it must run
    /// before LoadRecords reads RecordList.
    /// </summary>
    public ReplayRecordsWindow() { InitializeComponent(); }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Loading here, after the base handler, reads the history when the window is shown rather
        // than when it is constructed.
        LoadRecords();
    }

    /// <summary>
    /// Builds the whole list in memory and assigns it once at the end. GroupIndex ties each row to
    /// its session's zero-based position, which the header shows as Game g+1.
    /// </summary>
    private void LoadRecords()
    {
        var history = UnifiedHistoryService.GetAll();
        var records = new List<RecordItem>();

        for (int g = 0; g < history.Sessions.Count; g++)
        {
            var session = history.Sessions[g];
            // Keyed by Row; when two filled events with a snapshot share a Row, the first is kept.
            // Only events with a snapshot get in, which lets the trade branch below read
            // BbaSnapshot without a null check.
            var tradeMap = session.Game.Playback
                .Where(e => e.Type == PlaybackType.OrderFilled && e.BbaSnapshot != null)
                .GroupBy(e => e.Row)
                .ToDictionary(grp => grp.Key, grp => grp.First());

            // Header rows carry only the group index and a one-based title, so the first session
            // is labelled "Game 1".
            var header = new RecordItem
            {
                IsHeader = true,
                GroupIndex = g,
                Label = $"Game {g + 1}"
            };
            records.Add(header);

            // Each event's Seconds is cast to int before summing, so fractions are dropped per
            // event. For a total of 135 the text reads " | Replay: 135s (2m 15s)", and a total of
            // zero or less gives an empty string.
            var totalReplay = session.Replay.Sum(ev => (int)ev.Seconds);
            var minReplay = totalReplay > 0 ? $" | Replay: {totalReplay}s ({totalReplay / 60}m {totalReplay % 60}s)" : "";
            // Green marks settled sessions and orange marks unsettled ones; the value goes into
            // row1's SettledColor.
            var settledColor = session.Settled ? "#4CAF50" : "#FF9800";

            var row1 = new RecordItem
            {
                Label = session.MetaData?.SymbolKey ?? "---",
                PnL = session.Game.PnL ?? "",
                Poi = session.Game.Poi?.Poi ?? "",
                Day = "",
                Trades = "",
                High = "",
                Low = "",
                Gap = "",
                Status = session.Settled ? "Done" : "Unsettled",
                Side = "",
                Summary = "",
                Time = session.StartedAt,
                SettledColor = settledColor
            };
            records.Add(row1);

            // CameFromLastMidPoi true gives "HM→FL", while false and null both give "FL→HM". Win
            // true, false and null give "✓ Win", "✗ Loss" and "Pending". Realized 12.5 shows as
            // "$12.50" and exactly zero as "$0". Summary falls back from Reason.PriceAction to
            // PriceDelivery to empty.
            var row2 = new RecordItem
            {
                Label = session.Game.ContractType == ContractType.Forex ? "Forex" : "Stock",
                PnL = session.Game.Realized != 0 ? $"${session.Game.Realized:F2}" : "$0",
                Poi = session.Game.CameFromLastMidPoi == true ? "HM→FL" : "FL→HM",
                Day = $"{session.Game.Day}",
                Trades = $"{session.Game.Trades} trades",
                High = "",
                Low = "",
                Gap = $"{session.Game.Gap}",
                Status = session.Game.Win == true ? "✓ Win" : session.Game.Win == false ? "✗ Loss" : "Pending",
                Side = "",
                Summary = session.Game.Reason.PriceAction ?? session.Game.PriceDelivery ?? ""
            };
            records.Add(row2);

            foreach (var pb in session.Game.Playback)
            {
                // Every playback event becomes a row, including the filled events that serve as
                // trade sources. Label falls back to the enum name of the event type when no label
                // is stored.
                var item = new RecordItem
                {
                    IsHeader = false,
                    GroupIndex = g,
                    Row = pb.Row,
                    Value = pb.Value,
                    Time = pb.Time ?? "",
                    Label = pb.Label ?? pb.Type.ToString(),
                    PnL = ShortPbs(pb.PointBalanceAfter),
                    Summary = pb.Description ?? "",
                    Type = pb.Type
                };
                
                // Prices are shown to four decimals and quantity with none; a missing stop loss or
                // take profit leaves an empty string.
                if (pb.OrderDetails != null)
                {
                    item.OrderPrice = $"{pb.OrderDetails.Price:F4}";
                    item.OrderStatus = pb.OrderDetails.Status;
                    item.OrderSide = pb.OrderDetails.TransactionType.ToString();
                    item.OrderQuantity = $"{pb.OrderDetails.Quantity:F0}";
                    item.OrderStopLoss = pb.OrderDetails.StopLoss.HasValue ? $"{pb.OrderDetails.StopLoss.Value:F4}" : "";
                    item.OrderTakeProfit = pb.OrderDetails.TakeProfit.HasValue ? $"{pb.OrderDetails.TakeProfit.Value:F4}" : "";
                }

                // Quote prices use two decimals, while sizes use default number formatting.
                if (pb.BbaSnapshot != null)
                {
                    item.BidPx = $"{pb.BbaSnapshot.BidPx:F2}";
                    item.BidSz = $"{pb.BbaSnapshot.BidSz}";
                    item.AskPx = $"{pb.BbaSnapshot.AskPx:F2}";
                    item.AskSz = $"{pb.BbaSnapshot.AskSz}";
                }

                // A row becomes a trade row only when its Row has a matching filled event and its
                // point balance is non-zero; GroupIndex -1 sets it apart from the session rows.
                // The side comes from the sign of the fill's Value, so -3 gives "Sell" and 0 gives
                // "Buy". TradeSize shows the absolute size, so -3 shows as "3".
                if (tradeMap.TryGetValue(pb.Row, out var tradeEvent) && pb.PointBalanceAfter != 0)
                {
                    item.GroupIndex = -1;
                    item.Value = tradeEvent.Value;
                    item.HasChildTrade = true;
                    item.TradeSide = tradeEvent.Value >= 0m ? "Buy" : "Sell";
                    item.TradePrice = $"{tradeEvent.BbaSnapshot!.TradePx:F2}";
                    item.TradeSize = $"{Math.Abs(tradeEvent.BbaSnapshot.TradeSz)}";
                }

                records.Add(item);
            }
        }

        RecordList.ItemsSource = records;
    }

    /// <summary>
    /// Prefers the "PbS" entry, then "PbCnr". If "PbS" exists with a null value the result is empty
    /// and "PbCnr" is not checked. A null dictionary also gives an empty string.
    /// </summary>
    private static string ShortPbs(NestedDict? pb)
    {
        if (pb == null) return "";
        if (pb.TryGetValue("PbS", out var pbs)) return pbs?.ToString() ?? "";
        if (pb.TryGetValue("PbCnr", out var cnr)) return cnr?.ToString() ?? "";
        return "";
    }

    /// <summary>
    /// Stacks the bold Label above a smaller, wrapped grey Summary. Both are bound by name, so they
    /// show whichever RecordItem is the control's data context.
    /// </summary>
    private static Control BuildSummaryRow()
    {
        var panel = new StackPanel
        {
            Margin = new Thickness(2, 3, 2, 3),
            Spacing = 1
        };

        var label = new TextBlock { FontWeight = FontWeight.SemiBold };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        panel.Children.Add(label);

        var summary = new TextBlock
        {
            FontSize = 10,
            Foreground = Brush.Parse("#FF606060"),
            TextWrapping = TextWrapping.Wrap
        };
        summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
        panel.Children.Add(summary);

        return panel;
    }

    private static Control BuildGameRow()
    {
        // The star column takes the remaining width for Label, and four fixed-width columns hold
        // Trades, Low, High and Status, all right-aligned.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,45,55,55,70"),
            ColumnSpacing = 6,
            Margin = new Thickness(2, 5, 2, 5)
        };

        var label = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(label);

        var trades = new TextBlock { TextAlignment = TextAlignment.Right };
        Grid.SetColumn(trades, 1);
        trades.Bind(TextBlock.TextProperty, new Binding("Trades"));
        grid.Children.Add(trades);

        var low = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            Foreground = Brush.Parse("#FF505050")
        };
        Grid.SetColumn(low, 2);
        low.Bind(TextBlock.TextProperty, new Binding("Low"));
        grid.Children.Add(low);

        var high = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            Foreground = Brush.Parse("#FF505050")
        };
        Grid.SetColumn(high, 3);
        high.Bind(TextBlock.TextProperty, new Binding("High"));
        grid.Children.Add(high);

        var status = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            Foreground = Brush.Parse("#FF606060"),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(status, 4);
        status.Bind(TextBlock.TextProperty, new Binding("Status"));
        // Status is bound twice so that text cut off by the ellipsis can still be read in full in
        // the tooltip.
        status.Bind(ToolTip.TipProperty, new Binding("Status"));
        grid.Children.Add(status);

        return grid;
    }

    private static Control BuildTradeRow()
    {
        // Time fills the star column, while the Price and Size columns size to their content.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 8,
            Margin = new Thickness(2)
        };

        var time = new TextBlock();
        time.Bind(TextBlock.TextProperty, new Binding("Time"));
        grid.Children.Add(time);

        var price = new TextBlock { TextAlignment = TextAlignment.Right };
        Grid.SetColumn(price, 1);
        price.Bind(TextBlock.TextProperty, new Binding("Price"));
        grid.Children.Add(price);

        var size = new TextBlock { TextAlignment = TextAlignment.Right };
        Grid.SetColumn(size, 2);
        size.Bind(TextBlock.TextProperty, new Binding("Size"));
        grid.Children.Add(size);

        return grid;
    }

    private void CloseBtn_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
    /// <summary>
    /// Pressing on the title area starts a window drag through Avalonia's move-drag support,
    /// passing on the pointer event that began it.
    /// </summary>
    private void Title_OnPointerPressed(object? sender, PointerPressedEventArgs e) => BeginMoveDrag(e);
    private void CloseButton_Click(object? sender, PointerPressedEventArgs e) => Close();
}
