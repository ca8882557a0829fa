using System;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using Avalonia.Markup.Xaml;

namespace DorneRa.Desktop;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        // Keeps only the part of the informational version before the first '+', so "1.2.3+abc"
        // shows as "v1.2.3". A fixed placeholder is used when the attribute is absent.
        var version = typeof(App).Assembly
            .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?
            .InformationalVersion.Split('+')[0]
            ?? "—";
        ProductVersion.Text = $"v{version}";
        ProductCopyright.Text = $"© {DateTimeOffset.Now.Year} DorneRa";
    }

    private async void OnOpenWebsite(object? sender, RoutedEventArgs args)
    {
        if (TopLevel.GetTopLevel(this)?.Launcher is { } launcher)
            await launcher.LaunchUriAsync(new Uri("https://dornera.example"));
    }

    private void OnClose(object? sender, RoutedEventArgs args) => Close();
}

/// <summary>Single-instance owner of the native product About window.</summary>
internal static class ProductAbout
{
    private static AboutWindow? _window;

    public static void Show(Window owner)
    {
        if (_window is { IsVisible: true })
        {
            _window.Activate();
            return;
        }

        var window = new AboutWindow();
        _window = window;
        // The slot is cleared only while it still holds this window, so a late Closed event from
        // an older window cannot drop a newer one.
        window.Closed += (_, _) =>
        {
            if (ReferenceEquals(_window, window))
                _window = null;
        };
        if (owner?.IsVisible == true)
            window.Show(owner);
        else
            window.Show();
    }
}
