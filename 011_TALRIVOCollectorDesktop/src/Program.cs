/*
 * Entry point that answers diagnostic command-line switches or starts the desktop UI. "--version"
 * prints and exits before Velopack runs. After that, Velopack startup hooks run with automatic
 * update application turned off. "--update-info" and "--check-update" then print locator details
 * or an update-check result and exit. Without any of these switches, Avalonia starts with the same
 * args.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using TALRIVO.Application.Updates;
using Velopack;
using Velopack.Locators;

namespace TALRIVO.Collector.Desktop;

static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Checked before VelopackApp runs, so printing the version never triggers install or
        // update hooks.
        if (args.Contains("--version"))
        {
            Console.WriteLine($"DorneRa Collector {typeof(Program).Assembly.GetName().Version?.ToString(3)} · {System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture}");
            return;
        }

        // Must run before any UI so that install and update hooks are handled first.
        VelopackApp.Build()
            .SetAutoApplyOnStartup(false)
            .Run();

        if (args.Contains("--update-info"))
        {
            IVelopackLocator update = VelopackLocator.Current;
            Console.WriteLine($"{update.AppId} · {update.CurrentlyInstalledVersion} · {update.Channel} · portable={update.IsPortable}");
            return;
        }

        if (args.Contains("--check-update"))
        {
            using HttpClient http = new() { Timeout = TimeSpan.FromSeconds(30) };
            // Main is synchronous, so the async check is blocked on here. The 30-second HttpClient
            // timeout bounds how long that can take.
            DesktopUpdateSnapshot result = CollectorUpdateBootstrap.Create(http)
                .CheckAsync().GetAwaiter().GetResult();
            Console.WriteLine($"{result.Status}: {result.UserMessage}");
            return;
        }

        // The full args array is forwarded, which is how CollectorApplication sees "--paused".
        AppBuilder.Configure<CollectorApplication>()
            .UsePlatformDetect()
            .WithInterFont()
            .StartWithClassicDesktopLifetime(args);
    }
}
