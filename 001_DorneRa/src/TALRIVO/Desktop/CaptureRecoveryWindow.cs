/*
 * Asks the user what to do after a recording fails to complete and shows the error text. The
 * choice comes back as the dialog result: false keeps the application open, and true closes with
 * an incomplete recording.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
namespace TALRIVO.Desktop;

internal sealed class CaptureRecoveryWindow : Window
{
    public CaptureRecoveryWindow(string error)
    {
        // Width is fixed and only height follows content, so the wrapped text sets how tall the
        // window grows.
        Title = "Recording could not be completed"; Width = 620; SizeToContent = SizeToContent.Height; WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Because this button is both default and cancel, Enter and Escape each pick the
        // non-closing answer.
        var cancel = new Button { Content = "Keep open", IsDefault = true, IsCancel = true };
        var incomplete = new Button { Content = "Close with incomplete recording" };
        cancel.Click += (_, _) => Close(false); incomplete.Click += (_, _) => Close(true);
        // The error sits in a scroll viewer capped at 180 pixels, so a long message cannot stretch
        // the window.
        Content = new StackPanel { Margin = new Thickness(24), Spacing = 16, Children = {
            new TextBlock { Text = "The recording is incomplete", FontSize = 22, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
            new TextBlock { Text = "Keep the application open to resolve the error and retry closing. You can also stop capture and close while retaining the events already recorded. That prefix remains available for replay, but missing events cannot be recovered and the unfinished segment will remain open in the recording history.", TextWrapping = Avalonia.Media.TextWrapping.Wrap },
            new TextBlock { Text = "Closing still waits for active readers and writes to stop. It does not cancel orders at the broker.", TextWrapping = Avalonia.Media.TextWrapping.Wrap },
            new ScrollViewer { MaxHeight = 180, Content = new TextBlock { Text = error, TextWrapping = Avalonia.Media.TextWrapping.Wrap } },
            new WrapPanel { Orientation = Orientation.Horizontal, Children = { cancel, incomplete } }
        }};
    }
}
