using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorneRa.Desktop;
using DorneRa.Desktop.Commercial;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Application.Commercial;

[assembly: AvaloniaTestApplication(typeof(TALRIVO.Tests.Desktop.DesktopTestApp))]
// One headless application for the whole run: starting one per test now and then met a render
// loop still owned by the previous test's dispatcher.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace TALRIVO.Tests.Desktop;

public static class DesktopTestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

public sealed class MainWindowTests
{
    /// <summary>
    /// The build is Enforced and ships no keyring: the access panel the program starts with shows
    /// the configuration error and grants nothing.
    /// </summary>
    [AvaloniaFact]
    public void EnforcedBuildWithoutKeyringStopsAtTheAccessPanel()
    {
        var commercial = CommercialBootstrap.Create(Directory.CreateTempSubdirectory("talrivo-access-").FullName);
        Assert.Equal(CommercialGateMode.Enforced, commercial.Mode);
        Assert.Null(commercial.Gate);
        var panel = new ActivationPanel(commercial.Gate!, commercial.Registration, new DesktopUriLauncher(), commercial.ConfigurationError);
        var granted = false;
        panel.AccessGranted += (_, _) => granted = true;
        new Window { Content = panel }.Show();
        panel.Start();
        Dispatcher.UIThread.RunJobs();

        Assert.Contains("keyring is missing", panel.StatusText.Text);
        Assert.False(granted);
    }

    /// <summary>
    /// Behind the gate, with no commercial result: the window the program builds opens on its
    /// workspace, with its menus, and an empty instrument list for a fresh data folder.
    /// </summary>
    [AvaloniaFact]
    public async Task MainWindowWithoutCommercialResultOpensOnEmptyWorkspace()
    {
        var data = Directory.CreateTempSubdirectory("talrivo-desktop-").FullName;
        var window = App.CreateMainWindow(new ClassicDesktopStyleApplicationLifetime(), data, null, null, null);
        await window.PreparePresentationAsync(CancellationToken.None);
        window.Show();
        var viewModel = Assert.IsType<MainWindowViewModel>(window.DataContext);
        for (var i = 0; i < 200 && !window.RootLayoutGrid.IsEnabled; i++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }

        Assert.True(window.RootLayoutGrid.IsEnabled);
        Assert.True(window.WorkspaceScrollViewer.IsVisible);
        Assert.NotEmpty(window.OpenDeskWindowsMenuItem.Items);
        Assert.Empty(viewModel.Instruments);
        Assert.False(window.LifecycleOverlay.IsVisible);
    }

    /// <summary>The Markets window moved, then closed: the saved layout keeps where it stood.</summary>
    [AvaloniaFact]
    public async Task ClosedMarketsWindowKeepsItsPlacement()
    {
        var (window, viewModel) = await GatewayWorkspace.OpenWindowAsync(Directory.CreateTempSubdirectory("talrivo-desktop-").FullName);
        window.OpenMarketsButton.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        var markets = window.OwnedWindows.OfType<MarketsWindow>().Single();
        markets.Position = new PixelPoint(140, 90);
        markets.Close();

        await GatewayWorkspace.Until(() => viewModel.MarketsLayout.X is not null, 5);
        Assert.Equal<int?>(140, viewModel.MarketsLayout.X);
        Assert.Equal<int?>(90, viewModel.MarketsLayout.Y);
    }
}
