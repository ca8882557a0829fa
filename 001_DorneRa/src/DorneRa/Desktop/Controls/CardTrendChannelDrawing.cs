/*
 * Draws a trend channel as two dotted boundary lines and marks a channel exit with a small filled
 * triangle. Each call builds its pen from the shared dot pattern and the caller's brush, so one
 * channel draws in one colour; the caller supplies all points already in screen coordinates.
 */
using Avalonia;
using Avalonia.Media;

namespace DorneRa.Desktop.Controls;

internal static class CardTrendChannelDrawing
{
    /// <summary>
    /// Short dashes with longer gaps give the boundaries a dotted look that stays distinct from
    /// solid price lines.
    /// </summary>
    private static readonly DashStyle Dots = new([1, 2.5], 0);

    public static void Draw(
        DrawingContext context,
        IBrush brush,
        Point lowerStart,
        Point lowerEnd,
        Point upperStart,
        Point upperEnd)
    {
        var pen = new Pen(brush, 1.35, Dots, lineJoin: PenLineJoin.Miter);
        context.DrawLine(pen, lowerStart, lowerEnd);
        context.DrawLine(pen, upperStart, upperEnd);
    }

    public static void DrawExit(
        DrawingContext context,
        IBrush brush,
        Point position,
        bool above)
    {
        // With above true, direction is -1, so the tip sits 4 units above the position and the
        // base corners sit at (-3, +2) and (+3, +2); because screen y grows downward, the triangle
        // points up.
        var direction = above ? -1 : 1;
        var geometry = new StreamGeometry();
        using (var figure = geometry.Open())
        {
            figure.BeginFigure(position + new Vector(0, direction * 4), true);
            figure.LineTo(position + new Vector(-3, -direction * 2), true);
            figure.LineTo(position + new Vector(3, -direction * 2), true);
            figure.EndFigure(true);
        }

        // The null pen fills the triangle with no outline.
        context.DrawGeometry(brush, null, geometry);
    }
}
