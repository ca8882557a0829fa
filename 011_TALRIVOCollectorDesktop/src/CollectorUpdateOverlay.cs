/*
 * Shows a hidden full-window card announcing a downloaded update, with a five-minute countdown, a
 * progress bar and Cancel and Apply buttons that only raise events for the owner to handle. The
 * owner makes it visible and calls Update on each tick with the time left, passing applying once
 * the restart begins, which locks both buttons. Escape acts as Cancel only while Cancel is
 * enabled.
 */
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;

namespace TALRIVO.Collector.Desktop;

public sealed class CollectorUpdateOverlay : Border
{
    readonly TextBlock _version;
    readonly TextBlock _countdown;
    readonly ProgressBar _progress;
    readonly Button _cancel;
    readonly Button _apply;

    public CollectorUpdateOverlay()
    {
        _version = CollectorStyle.Text("", 15);
        // The initial "05:00" matches the progress maximum of 300 seconds.
        _countdown = CollectorStyle.Text("05:00", 64, Avalonia.Media.FontWeight.SemiBold);
        // The scale is seconds elapsed out of 300, so the bar fills as the countdown runs down.
        _progress = new ProgressBar
        {
            Minimum = 0,
            Maximum = 300,
            Height = 5,
            Foreground = CollectorStyle.Green
        };
        _cancel = CollectorStyle.Button("Cancel");
        _apply = CollectorStyle.Button("Apply now", true);

        // Stays hidden until the owner sets IsVisible.
        IsVisible = false;
        Background = CollectorStyle.Brush("#B3203D36");
        Padding = new Avalonia.Thickness(20);
        // Cycle keeps Tab focus inside the overlay instead of letting it reach controls behind it.
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        AutomationProperties.SetName(this, "Automatic Collector update");
        _cancel.Click += (_, _) => CancelRequested?.Invoke();
        _apply.Click += (_, _) => ApplyRequested?.Invoke();
        KeyDown += (_, e) => MapKey(e);

        var panel = new StackPanel { Spacing = 16 };
        panel.Children.Add(CollectorStyle.Text("COLLECTOR UPDATE", 12, Avalonia.Media.FontWeight.Bold));
        panel.Children.Add(CollectorStyle.Text("Ready to update", 27, Avalonia.Media.FontWeight.SemiBold));
        panel.Children.Add(_version);
        panel.Children.Add(CollectorStyle.Text("AUTOMATIC RESTART IN", 12, Avalonia.Media.FontWeight.SemiBold));
        panel.Children.Add(_countdown);
        panel.Children.Add(_progress);
        panel.Children.Add(CollectorStyle.Text("Collector is idle. It will save its progress, install the update and restart when this countdown ends.", 15));
        panel.Children.Add(new WrapPanel { ItemSpacing = 10, LineSpacing = 10, Children = { _cancel, _apply } });
        panel.Children.Add(CollectorStyle.Text("Cancel postpones this version for 24 hours. Your account, settings and collected data are kept.", 12));
        var content = new ScrollViewer { MaxHeight = 640, Content = panel };
        var card = new Border
        {
            Background = CollectorStyle.Paper,
            Padding = new Avalonia.Thickness(28),
            MaxWidth = 480,
            CornerRadius = new Avalonia.CornerRadius(16),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = content
        };
        Child = card;
    }

    public event Action? CancelRequested;
    public event Action? ApplyRequested;

    public void Update(string version, TimeSpan remaining, bool applying)
    {
        _version.Text = "Version " + version + " is downloaded and verified.";
        // Minutes come from the truncated total, so 4:05.7 left gives 4.09 minutes and 5 seconds,
        // shown as "04:05".
        _countdown.Text = applying ? "Restarting…" : $"{(int)remaining.TotalMinutes:00}:{remaining.Seconds:00}";
        _countdown.FontSize = applying ? 28 : 64;
        // The spoken name rounds seconds up, so 245.2 seconds is read as 246.
        AutomationProperties.SetName(_countdown, applying
            ? "Preparing to restart"
            : $"Installing in {Math.Ceiling(remaining.TotalSeconds)} seconds");
        // For example, 245 seconds left gives a value of 55.
        _progress.Value = 300 - remaining.TotalSeconds;
        // Disabling Cancel while applying also blocks Escape, because MapKey checks
        // _cancel.IsEnabled.
        _cancel.IsEnabled = _apply.IsEnabled = !applying;
    }

    public void FocusCancel() => _cancel.Focus();
    void Cancel(object? _, Avalonia.Interactivity.RoutedEventArgs __) => CancelRequested?.Invoke();
    void Apply(object? _, Avalonia.Interactivity.RoutedEventArgs __) => ApplyRequested?.Invoke();

    void MapKey(KeyEventArgs e)
    {
        if (e.Key == Key.Escape && _cancel.IsEnabled)
        {
            // Marking the key handled stops Escape from also reaching handlers further up the
            // tree.
            e.Handled = true;
            CancelRequested?.Invoke();
        }
    }
}
