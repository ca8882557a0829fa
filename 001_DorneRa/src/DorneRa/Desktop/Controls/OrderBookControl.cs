/*
 * Draws a five-row order book ladder straight onto the drawing context in one Render pass. Styled
 * properties supply the rows, the empty-state message and the brushes, and the static constructor
 * registers all six with AffectsRender, so setting any of them triggers a redraw. Render divides
 * the width into four columns and the height into five equal rows. It then either centres the
 * empty message, or draws the centre divider, translucent quantity bars and one text per cell
 * through a local helper that shrinks and clips text to its column.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

/// <summary>
/// Dense IB-style five-row ladder drawn in one Avalonia render pass (no per-cell controls).
/// Bid-size | Bid | Ask | Ask-size columns; bid/ask cells carry proportional fill bars.
/// </summary>
public sealed class OrderBookControl : Control
{
    public static readonly StyledProperty<IReadOnlyList<OrderBookLevelViewModel>> RowsProperty =
        AvaloniaProperty.Register<OrderBookControl, IReadOnlyList<OrderBookLevelViewModel>>(nameof(Rows), Array.Empty<OrderBookLevelViewModel>());
    public static readonly StyledProperty<string> EmptyTextProperty =
        AvaloniaProperty.Register<OrderBookControl, string>(nameof(EmptyText), "Waiting for order book…");
    public static readonly StyledProperty<IBrush> BidBrushProperty =
        AvaloniaProperty.Register<OrderBookControl, IBrush>(nameof(BidBrush), Brushes.LightBlue);
    public static readonly StyledProperty<IBrush> AskBrushProperty =
        AvaloniaProperty.Register<OrderBookControl, IBrush>(nameof(AskBrush), Brushes.SandyBrown);
    public static readonly StyledProperty<IBrush> TextBrushProperty =
        AvaloniaProperty.Register<OrderBookControl, IBrush>(nameof(TextBrush), Brushes.WhiteSmoke);
    public static readonly StyledProperty<IBrush> DividerBrushProperty =
        AvaloniaProperty.Register<OrderBookControl, IBrush>(nameof(DividerBrush), Brushes.Transparent);
    private static readonly Typeface Font = new(new FontFamily("avares://TALRIVO.Desktop/Assets/Fonts#IBM Plex Mono"));

    public IReadOnlyList<OrderBookLevelViewModel> Rows
    {
        get => GetValue(RowsProperty);
        set => SetValue(RowsProperty, value);
    }

    public string EmptyText
    {
        get => GetValue(EmptyTextProperty);
        set => SetValue(EmptyTextProperty, value);
    }

    public IBrush BidBrush
    {
        get => GetValue(BidBrushProperty);
        set => SetValue(BidBrushProperty, value);
    }

    public IBrush AskBrush
    {
        get => GetValue(AskBrushProperty);
        set => SetValue(AskBrushProperty, value);
    }

    public IBrush TextBrush
    {
        get => GetValue(TextBrushProperty);
        set => SetValue(TextBrushProperty, value);
    }

    public IBrush DividerBrush
    {
        get => GetValue(DividerBrushProperty);
        set => SetValue(DividerBrushProperty, value);
    }

    static OrderBookControl()
    {
        AffectsRender<OrderBookControl>(RowsProperty, EmptyTextProperty, BidBrushProperty, AskBrushProperty, TextBrushProperty, DividerBrushProperty);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        if (Bounds.Width <= 0 || Bounds.Height <= 0)
        {
            return;
        }

        // Column boundaries as fractions of the width: at 400 pixels the edges are 0, 92, 200, 308
        // and 400, so each size column is 92 wide and each price column is 108.
        var edges = new double[] { 0, Bounds.Width * 0.23, Bounds.Width * 0.50, Bounds.Width * 0.77, Bounds.Width };
        // Rows always take a fifth of the height, so a book with fewer than five levels leaves
        // blank space below its last row.
        var rowHeight = Bounds.Height / 5d;
        static void Text(DrawingContext context, double[] edges, double rowHeight, string value, int column, double y, IBrush brush, double size)
        {
            var text = new FormattedText(value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Font, size, brush);
            // Keep every book level rigid in its column instead of letting the text's natural width shear it.
            var maximumWidth = Math.Max(1, edges[column + 1] - edges[column] - 8);
            // Scale factor capped at 1, so text only ever shrinks: a 120-pixel-wide price in a
            // 92-pixel column allows 84 pixels and gives 0.7 unless the height limit is tighter.
            // The Math.Max guards avoid dividing by zero for an empty string.
            var fit = Math.Min(1, Math.Min(maximumWidth / Math.Max(1, text.Width), Math.Max(1, rowHeight - 4) / text.Height));
            if (fit < 1)
            {
                // Rebuilds the text at the reduced font size so that its measured width and height
                // match what will be centred below.
                text = new FormattedText(value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Font, size * fit, brush);
            }
            // The clip confines any remaining overflow to this cell and is popped when the helper
            // returns.
            using var clip = context.PushClip(new Rect(edges[column], y, edges[column + 1] - edges[column], rowHeight));
            // Centres the text both horizontally and vertically within its cell.
            context.DrawText(text, new Point(edges[column] + (edges[column + 1] - edges[column] - text.Width) / 2d, y + (rowHeight - text.Height) / 2d));
        }

        if (Rows.Count == 0)
        {
            // The empty message uses a fixed 10-point size. Its horizontal offset is clamped at 0,
            // so a message wider than the control starts at the left edge and the clip cuts off
            // the right.
            var empty = new FormattedText(EmptyText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Font, 10, TextBrush);
            using var clip = context.PushClip(new Rect(Bounds.Size));
            context.DrawText(empty, new Point(Math.Max(0, (Bounds.Width - empty.Width) / 2d), (Bounds.Height - empty.Height) / 2d));
            return;
        }

        // The Bid|Ask spine separating the two sides of the ladder.
        context.FillRectangle(DividerBrush, new Rect(Math.Floor(edges[2]), 2, 1, Math.Max(0, Bounds.Height - 4)));
        // Only the first five levels are drawn, and any further rows are ignored.
        var liveRows = Math.Min(5, Rows.Count);
        // One scale shared by both sides: the largest bid or ask quantity among the shown rows
        // fills its whole column. For example, with a maximum of 500, a bid of 250 draws a bar
        // half as wide as the bid-size column.
        var maximum = Rows.Take(liveRows).Max(row => Math.Max(row.BidQuantity, row.AskQuantity));
        var bidWidth = edges[1] - edges[0];
        var askWidth = edges[4] - edges[3];
        var barHeight = Math.Max(0, rowHeight - 4);
        for (var i = 0; i < liveRows; i++)
        {
            var row = Rows[i];
            var y = i * rowHeight;
            // Bars are skipped when the largest quantity is zero, because the ratios below would
            // divide by it.
            if (maximum > 0)
            {
                // The 0.13 opacity applies only inside this block, so the text drawn afterwards
                // stays fully opaque.
                using var fill = context.PushOpacity(0.13);
                var bid = StableNumerics.ToDouble(row.BidQuantity / maximum) * bidWidth;
                var ask = StableNumerics.ToDouble(row.AskQuantity / maximum) * askWidth;
                // The bid bar grows leftward from the inner edge of the bid-size column, and the
                // ask bar grows rightward from the start of the ask-size column, mirroring the two
                // sides around the centre.
                context.DrawRectangle(BidBrush, null, new Rect(edges[1] - bid, y + 2, bid, barHeight));
                context.DrawRectangle(AskBrush, null, new Rect(edges[3], y + 2, ask, barHeight));
            }

            // Sizes are drawn in the neutral text brush at 12.5 points, while prices use the side
            // colours at 14 points.
            Text(context, edges, rowHeight, row.BidSize, 0, y, TextBrush, 12.5);
            Text(context, edges, rowHeight, row.BidPrice, 1, y, BidBrush, 14);
            Text(context, edges, rowHeight, row.AskPrice, 2, y, AskBrush, 14);
            Text(context, edges, rowHeight, row.AskSize, 3, y, TextBrush, 12.5);
        }
    }
}
