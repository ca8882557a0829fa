/*
 * Defines the padded price range for chart axes and the desktop entry point, which records a
 * startup timestamp, runs Velopack without auto-applying updates, loads the localization settings,
 * and opens the Avalonia window only if the single-instance lock is acquired.
 */
using Avalonia;
using Avalonia.Logging;
using Velopack;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using System.Diagnostics;

namespace DorneRa.Desktop;

public readonly record struct PriceChartScale(decimal Low, decimal High)
{
    public decimal Range => High - Low;

    public static PriceChartScale Create(decimal low, decimal high)
    {
        // A real range gets 8% padding on each side: 100 to 110 pads by 0.8, giving 99.2 to 110.8.
        if (high > low)
        {
            var padding = (high - low) * 0.08m;
            return new PriceChartScale(low - padding, high + padding);
        }

        // A flat range (100 to 100) is centred with total width max(0.0001, 0.1) × 1.16 = 0.116,
        // giving 99.942 to 100.058, so Range never reaches zero.
        var center = low + (high - low) / 2m;
        var halfRange = Math.Max(0.0001m, Math.Abs(center) * 0.001m) * 1.16m;
        return new PriceChartScale(center - halfRange / 2m, center + halfRange / 2m);
    }
}

internal static class Program
{
    internal static long StartupTimestamp { get; private set; }

    [STAThread]
    public static void Main(string[] args)
    {
        StartupTimestamp = Stopwatch.GetTimestamp();
        // Velopack runs first in Main, and updates are not applied automatically at startup.
        VelopackApp.Build().SetAutoApplyOnStartup(false).Run();
        LocalizationService.Current.Initialize(LocalDataDirectory.Combine("presentation.json"));
        // The lock is held until the application exits, so a second instance
        // cannot start while this one is running.
        using var singleInstance = SingleInstanceGuard.TryAcquire();
        // A second launch shows a message and returns before any window is built.
        if (!singleInstance.HasLock)
        {
            SingleInstanceGuard.ShowAlreadyRunningMessage();
            return;
        }
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        // Dirty-region clipping turns on only when DORNERA_RENDER_DIRTY_REGIONS is exactly "1";
        // warnings and above are logged to trace.
        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .With(new Avalonia.Rendering.Composition.CompositionOptions
            {
                UseRegionDirtyRectClipping =
                    Environment.GetEnvironmentVariable("DORNERA_RENDER_DIRTY_REGIONS") == "1"
            })
            .WithInterFont()
            .LogToTrace(LogEventLevel.Warning);
    }
}
