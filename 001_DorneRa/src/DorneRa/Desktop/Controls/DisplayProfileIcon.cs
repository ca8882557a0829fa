/*
 * Draws a small centred icon from the Icon string: two exact flag strings are painted as
 * rectangles, any other non-blank string is drawn as text, and a blank or null value gets an
 * outlined placeholder. Render takes one branch per call and returns, so only one of these appears
 * at a time. The brushes and pen are shared immutable statics used by every instance.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace DorneRa.Desktop.Controls;

/// <summary>
/// Vector icon for the profile pill. The two flags that may appear there are
/// painted directly with geometry instead of emoji, so every platform shows
/// the same colours.
/// </summary>
public sealed class DisplayProfileIcon : Control
{
    public static readonly StyledProperty<string> IconProperty =
        AvaloniaProperty.Register<DisplayProfileIcon, string>(nameof(Icon), "");

    private static readonly IBrush FranceBlue =
        new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Color.Parse("#2557A7"));
    private static readonly IBrush FranceRed =
        new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Color.Parse("#DB4651"));
    private static readonly IBrush UnitedStatesRed =
        new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Color.Parse("#BF4252"));
    private static readonly IBrush UnitedStatesBlue =
        new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Color.Parse("#364D84"));
    private static readonly IPen FallbackPen =
        new Avalonia.Media.Immutable.ImmutablePen(0xFFAAB8C6, 1.0);

    static DisplayProfileIcon()
    {
        // Without this, changing Icon after the first paint would leave the old drawing on screen
        // until something else invalidated the control.
        AffectsRender<DisplayProfileIcon>(IconProperty);
    }

    public string Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        // The flag box is at most 18 wide, 0.66 as tall, and centred; e.g. Bounds 30×20 gives
        // 18×11.88 placed at (6, 4.06).
        var iconWidth = Math.Min(Bounds.Width, 18d);
        var iconHeight = iconWidth * 0.66d;
        var iconX = (Bounds.Width - iconWidth) / 2;
        var iconY = (Bounds.Height - iconHeight) / 2;
        var iconBounds = new Rect(iconX, iconY, iconWidth, iconHeight);

        if (Icon == "🇫🇷")
        {
            // The white fill shows through as the middle third once the blue and red thirds are
            // painted over it.
            context.FillRectangle(Brushes.WhiteSmoke, iconBounds);
            context.FillRectangle(FranceBlue, new Rect(iconX, iconY, iconWidth / 3, iconHeight));
            context.FillRectangle(FranceRed, new Rect(iconX + 2 * iconWidth / 3, iconY, iconWidth / 3, iconHeight));
            return;
        }

        if (Icon == "🇺🇸")
        {
            context.FillRectangle(Brushes.WhiteSmoke, iconBounds);
            // Even indices 0 to 12 give 7 red stripes, each iconHeight/13 tall, leaving the 6 odd
            // ones white.
            for (var index = 0; index < 13; index += 2)
            {
                context.FillRectangle(
                    UnitedStatesRed,
                    new Rect(iconX, iconY + index * iconHeight / 13, iconWidth, iconHeight / 13));
            }

            // Painted after the stripes so it covers them: the top 7 stripe heights and 43% of the
            // width.
            context.FillRectangle(
                UnitedStatesBlue,
                new Rect(iconX, iconY, iconWidth * 0.43, iconHeight * 7 / 13));
            // Six 0.8-unit dots in a 3×2 grid, offset 1 from the corner; their size does not scale
            // with the icon.
            for (var column = 0; column < 3; column++)
            for (var row = 0; row < 2; row++)
            {
                context.FillRectangle(
                    Brushes.WhiteSmoke,
                    new Rect(
                        iconX + 1 + column * iconWidth / 8d,
                        iconY + 1 + row * iconHeight / 5d,
                        0.8,
                        0.8));
            }
            return;
        }

        // A null Icon counts as blank here and falls through to the placeholder.
        if (!string.IsNullOrWhiteSpace(Icon))
        {
            // Font size is capped at 15, and the text is cut to one line with an ellipsis at the
            // control's width.
            var formatted = new FormattedText(
                Icon,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                Typeface.Default,
                Math.Min(Bounds.Height, 15),
                Brushes.WhiteSmoke)
            {
                MaxTextWidth = Bounds.Width,
                MaxLineCount = 1,
                Trimming = TextTrimming.CharacterEllipsis
            };

            context.DrawText(
                formatted,
                new Point((Bounds.Width - formatted.Width) / 2, (Bounds.Height - formatted.Height) / 2));
            return;
        }

        // Rounded outline inset by 1, with a horizontal bar at mid-height running 4 units in from
        // each side.
        context.DrawRectangle(null, FallbackPen, iconBounds.Deflate(1), 2, 2);
        context.DrawLine(
            FallbackPen,
            new Point(iconX + 4, iconY + iconHeight / 2),
            new Point(iconX + iconWidth - 4, iconY + iconHeight / 2));
    }
}
