/*
 * Draws a pointer-transparent overlay that previews where a dropped item will land in a workspace.
 * Render first draws faint dashed horizontal guide lines spaced 184 units apart. It then draws a
 * rounded placeholder box, with a translucent fill and a dashed accent border, at the rectangle
 * given by the placeholder properties. Setting any styled property redraws the control, and the
 * box is skipped unless both placeholder dimensions are positive.
 */
using System;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;

namespace DorneRa.Desktop.Controls;

public sealed class WorkspaceDropPreviewControl : Avalonia.Controls.Control
{
    public static readonly StyledProperty<int> RowCountProperty =
        AvaloniaProperty.Register<WorkspaceDropPreviewControl, int>(nameof(RowCount));

    public static readonly StyledProperty<double> PlaceholderLeftProperty =
        AvaloniaProperty.Register<WorkspaceDropPreviewControl, double>(nameof(PlaceholderLeft));

    public static readonly StyledProperty<double> PlaceholderTopProperty =
        AvaloniaProperty.Register<WorkspaceDropPreviewControl, double>(nameof(PlaceholderTop));

    public static readonly StyledProperty<double> PlaceholderWidthProperty =
        AvaloniaProperty.Register<WorkspaceDropPreviewControl, double>(nameof(PlaceholderWidth));

    public static readonly StyledProperty<double> PlaceholderHeightProperty =
        AvaloniaProperty.Register<WorkspaceDropPreviewControl, double>(nameof(PlaceholderHeight));

    public static readonly StyledProperty<IBrush?> LineBrushProperty =
        AvaloniaProperty.Register<WorkspaceDropPreviewControl, IBrush?>(nameof(LineBrush), Brushes.Gray);

    public static readonly StyledProperty<IBrush?> AccentBrushProperty =
        AvaloniaProperty.Register<WorkspaceDropPreviewControl, IBrush?>(nameof(AccentBrush), Brushes.CornflowerBlue);

    static WorkspaceDropPreviewControl()
    {
        // Hit testing is off by default, so pointer input passes through this overlay to the
        // controls beneath it.
        InputElement.IsHitTestVisibleProperty.OverrideDefaultValue<WorkspaceDropPreviewControl>(false);
        // Changing any listed property invalidates the visual, so Render runs again with the new
        // values.
        AffectsRender<WorkspaceDropPreviewControl>(
            RowCountProperty,
            PlaceholderLeftProperty,
            PlaceholderTopProperty,
            PlaceholderWidthProperty,
            PlaceholderHeightProperty,
            LineBrushProperty,
            AccentBrushProperty);
    }

    public int RowCount
    {
        get => GetValue(RowCountProperty);
        set => SetValue(RowCountProperty, value);
    }

    public double PlaceholderLeft
    {
        get => GetValue(PlaceholderLeftProperty);
        set => SetValue(PlaceholderLeftProperty, value);
    }

    public double PlaceholderTop
    {
        get => GetValue(PlaceholderTopProperty);
        set => SetValue(PlaceholderTopProperty, value);
    }

    public double PlaceholderWidth
    {
        get => GetValue(PlaceholderWidthProperty);
        set => SetValue(PlaceholderWidthProperty, value);
    }

    public double PlaceholderHeight
    {
        get => GetValue(PlaceholderHeightProperty);
        set => SetValue(PlaceholderHeightProperty, value);
    }

    public IBrush? LineBrush
    {
        get => GetValue(LineBrushProperty);
        set => SetValue(LineBrushProperty, value);
    }

    public IBrush? AccentBrush
    {
        get => GetValue(AccentBrushProperty);
        set => SetValue(AccentBrushProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        // A control with no area draws nothing at all, including the placeholder.
        if (Bounds.Width <= 0 || Bounds.Height <= 0)
            return;

        // Each guide line alternates 4-unit dashes with 4-unit gaps.
        var linePen = new Pen(LineBrush, 1, new DashStyle(new double[] { 4, 4 }, 0));

        using (context.PushOpacity(0.35))
        {
            // The loop runs through RowCount + 1 inclusive. For example, RowCount 2 gives lines at
            // y 0.5, 184.5, 368.5 and 552.5, stopping early once y passes the height.
            for (var rowIndex = 0; rowIndex <= RowCount + 1; rowIndex++)
            {
                // The half-unit offset centres the 1-unit pen on a pixel row so the line stays
                // sharp.
                var y = Math.Floor(rowIndex * 184d) + 0.5;
                if (y > Bounds.Height)
                    break;

                context.DrawLine(linePen, new Point(0, y), new Point(Bounds.Width, y));
            }
        }

        if (PlaceholderWidth <= 0 || PlaceholderHeight <= 0)
            return;

        var outerRect = new Rect(PlaceholderLeft, PlaceholderTop, PlaceholderWidth, PlaceholderHeight);
        // The rectangle shrinks by 2 on every side, so (10, 20, 100×50) becomes (12, 22, 96×46).
        // This keeps the 2-unit border inside the outer rectangle.
        var rect = outerRect.Deflate(2);

        // The fill uses 14% opacity, and the border below is drawn at full opacity over the same
        // rectangle.
        using (context.PushOpacity(0.14))
        {
            context.DrawRectangle(
                AccentBrush,
                null,
                rect,
                radiusX: 6,
                radiusY: 6);
        }

        context.DrawRectangle(
            null,
            new Pen(AccentBrush, 2, new DashStyle(new double[] { 6, 4 }, 0)),
            rect,
            radiusX: 6,
            radiusY: 6);
    }
}
