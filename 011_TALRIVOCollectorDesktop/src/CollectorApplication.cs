/*
 * Sets up the Avalonia application. During initialization it adds a Fluent theme with a custom
 * light palette. Once the framework is ready, and only under a classic desktop lifetime, it
 * creates the collector's main window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace TALRIVO.Collector.Desktop;

public sealed class CollectorApplication : Avalonia.Application
{
    /// <summary>
    /// Each call builds a new theme instance. Only the Light variant's palette is overridden here.
    /// </summary>
    public static FluentTheme CreateTheme() => new()
    {
        Palettes =
        {
            [ThemeVariant.Light] = new ColorPaletteResources
            {
                Accent = Color.Parse("#245C49"), RegionColor = Color.Parse("#F4F5EF"),
                BaseHigh = Color.Parse("#203D36"), BaseMedium = Color.Parse("#536960"),
                ChromeLow = Color.Parse("#E8EDE4"), ChromeMediumLow = Color.Parse("#E8EDE4"),
                ChromeHigh = Color.Parse("#D7DED5"), ListLow = Color.Parse("#E8EDE4"),
                ChromeWhite = Color.Parse("#F4F5EF")
            }
        }
    };

    public override void Initialize() => Styles.Add(CreateTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            lifetime.MainWindow = new CollectorWindow(startInTray: !(lifetime.Args?.Contains("--paused") ?? false));

        base.OnFrameworkInitializationCompleted();
    }
}
