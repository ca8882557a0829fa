/*
 * Copies one theme's colours into the application-wide resource dictionary under fixed keys, as
 * solid brushes and, for five roles, as raw colour strings. It also overwrites Fluent menu-flyout
 * resource keys and sets the accent colour of the Dark and Light palettes on every FluentTheme
 * style. Each call replaces the values left by the previous call, so calling it again with another
 * option switches the theme. If no application is running, it changes nothing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using System.Linq;

namespace DorneRa.Desktop.ViewModels;

public static class AppearanceThemeResources
{
    public static void Apply(AppearanceThemeOption theme)
    {
        // Returning here when Application.Current is null also guards the null-forgiving access to
        // Application.Current below.
        var resources = Application.Current?.Resources;
        if (resources is null) return;

        resources["ThemeCanvasBrush"] = Brush(theme.CanvasBackground);
        resources["ThemeSurface1Brush"] = Brush(theme.SurfaceBackground);
        resources["ThemeSurface2Brush"] = Brush(theme.RaisedSurfaceBackground);
        resources["ThemeSurface3Brush"] = Brush(theme.FieldBackground);
        resources["ThemeBorderSubtleBrush"] = Brush(theme.BorderSubtleBrush);
        resources["ThemeBorderStrongBrush"] = Brush(theme.BorderStrongBrush);
        resources["ThemeTextPrimaryBrush"] = Brush(theme.TextPrimaryBrush);
        resources["ThemeTextSecondaryBrush"] = Brush(theme.TextSecondaryBrush);
        resources["ThemeTextMutedBrush"] = Brush(theme.TextMutedBrush);
        resources["ThemePositiveBrush"] = Brush(theme.PositiveBrush);
        resources["ThemePositiveMutedBrush"] = Brush(theme.PositiveMutedBrush);
        resources["ThemeNegativeBrush"] = Brush(theme.NegativeBrush);
        resources["ThemeNegativeMutedBrush"] = Brush(theme.NegativeMutedBrush);
        resources["ThemeAccentBrush"] = Brush(theme.AccentBrush);
        resources["ThemeWarningBrush"] = Brush(theme.WarningBrush);
        resources["ThemeChartGridBrush"] = Brush(theme.ChartGridBrush);
        resources["ThemeChartAxisBrush"] = Brush(theme.ChartAxisBrush);
        resources["ThemeSelectionBrush"] = Brush(theme.SelectionBrush);
        // These keys hold the hex strings themselves rather than brushes, for consumers that need
        // a colour value instead of a brush.
        resources["ThemePositiveColor"] = theme.PositiveBrush;
        resources["ThemeNegativeColor"] = theme.NegativeBrush;
        resources["ThemeChartGridColor"] = theme.ChartGridBrush;
        resources["ThemeChartAxisColor"] = theme.ChartAxisBrush;
        resources["ThemeWarningColor"] = theme.WarningBrush;
        // Overriding these Fluent menu keys makes menu flyouts use the theme's surfaces, selection
        // and accent instead of the Fluent defaults.
        resources["MenuFlyoutPresenterBackground"] = Brush(theme.SurfaceBackground);
        resources["MenuFlyoutPresenterBorderBrush"] = Brush(theme.BorderSubtleBrush);
        resources["MenuFlyoutItemBackgroundPointerOver"] = Brush(theme.SelectionBrush);
        resources["MenuFlyoutItemBackgroundPressed"] = Brush(theme.FieldBackground);
        resources["MenuFlyoutItemForegroundPointerOver"] = Brush(theme.AccentBrush);
        resources["MenuFlyoutItemForegroundPressed"] = Brush(theme.AccentBrush);
        // Each base key gets four state variants. For example, "MenuFlyoutSubItemChevron" also
        // yields "...PointerOver", "...Pressed" and "...Disabled". The disabled variant is the
        // muted text colour at 0.55 opacity.
        foreach (var text in new[] { "MenuFlyoutSubItemChevron", "MenuFlyoutItemKeyboardAcceleratorTextForeground" })
        {
            resources[text] = Brush(theme.TextSecondaryBrush);
            resources[text + "PointerOver"] = Brush(theme.AccentBrush);
            resources[text + "Pressed"] = Brush(theme.AccentBrush);
            resources[text + "Disabled"] = new SolidColorBrush(Color.Parse(theme.TextMutedBrush), 0.55);
        }
        resources["MenuFlyoutSubItemChevronSubMenuOpened"] = Brush(theme.AccentBrush);

        // The palette update is done for both variants, so the accent follows the theme whichever
        // variant is active. A variant missing from Palettes is skipped.
        foreach (var theme_styles in Application.Current!.Styles.OfType<FluentTheme>())
        {
            foreach (var variant in new[] { ThemeVariant.Dark, ThemeVariant.Light })
                if (theme_styles.Palettes.TryGetValue(variant, out var palette))
                    palette.Accent = Color.Parse(theme.AccentBrush);
        }
    }

    /// <summary>
    /// Creates a fully opaque brush. Color.Parse throws on a string it cannot read, so one bad
    /// field stops Apply partway through, leaving earlier keys already updated.
    /// </summary>
    private static SolidColorBrush Brush(string value) =>
        new(Color.Parse(value), 1);
}
