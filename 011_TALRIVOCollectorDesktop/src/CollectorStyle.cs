/*
 * Supplies a fixed light palette, small factories for wrapped text, one-pixel dividers and
 * buttons, and Apply, which puts a light theme and window-level styles on a window. Buttons built
 * with primary set get the "primary" class, and code can add a "selected" class to any button.
 * Those classes only change a button's colours inside a window that has been passed to Apply,
 * because the matching styles are added there.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace TALRIVO.Collector.Desktop;

internal static class CollectorStyle
{
    public static readonly IBrush Ink = Brush("#203D36");
    public static readonly IBrush Muted = Brush("#536960");
    public static readonly IBrush Paper = Brush("#F4F5EF");
    public static readonly IBrush Line = Brush("#D7DED5");
    public static readonly IBrush Green = Brush("#245C49");

    /// <summary>
    /// Parses the hex string on every call and returns a new brush, so each call site gets its own
    /// instance; Color.Parse throws on a string it cannot read.
    /// </summary>
    public static IBrush Brush(string value) =>
        new SolidColorBrush(Color.Parse(value));

    /// <summary>
    /// A null weight falls back to Normal, and text always wraps, so long labels grow taller
    /// instead of being clipped.
    /// </summary>
    public static TextBlock Text(string text, double size = 14, FontWeight? weight = null) =>
        new() { Text = text, FontSize = size, FontWeight = weight ?? FontWeight.Normal, Foreground = Ink, TextWrapping = TextWrapping.Wrap };

    /// <summary>
    /// A one-pixel line with 8 units of space above and below.
    /// </summary>
    public static Border Rule() => new() { Height = 1, Background = Line, Margin = new Thickness(0, 8) };

    public static Button Button(string text, bool primary = false)
    {
        var button = new Button
        {
            Content = text,
            MinHeight = 44,
            Padding = new Thickness(18, 10),
            CornerRadius = new CornerRadius(6),
        };
        // The class is only a marker; the green colours come from the "primary" style that Apply
        // adds.
        if (primary)
            button.Classes.Add("primary");
        return button;
    }

    public static void Apply(Window window)
    {
        window.RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Light;
        window.Background = Paper;
        window.Foreground = Ink;
        window.FontFamily = new FontFamily("Aptos, Avenir Next, Segoe UI, sans-serif");
        window.FontSize = 14;

        // The base button style is added before the class styles; Avalonia lets later matching
        // styles override earlier ones, so "primary" and "selected" buttons take the green
        // background.
        var button = new Style(selector => selector.OfType<Button>());
        button.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, Brush("#E8EDE4")));
        button.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, Ink));
        button.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, Line));

        var primary = new Style(selector => selector.OfType<Button>().Class("primary"));
        primary.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, Green));
        primary.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, Brush("#F9FAF4")));

        var textBox = new Style(selector => selector.OfType<TextBox>());
        // Written as a double literal so the boxed value matches the double-typed MinHeight
        // property.
        textBox.Setters.Add(new Setter(Layoutable.MinHeightProperty, 42.0));
        textBox.Setters.Add(new Setter(TextBox.CornerRadiusProperty, new CornerRadius(5)));

        var selected = new Style(selector => selector.OfType<Button>().Class("selected"));
        selected.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, Green));
        selected.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, Brush("#F9FAF4")));

        window.Styles.Add(button);
        window.Styles.Add(primary);
        window.Styles.Add(textBox);
        window.Styles.Add(selected);
    }
}
