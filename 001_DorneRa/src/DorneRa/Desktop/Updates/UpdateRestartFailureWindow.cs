/*
 * Builds in code a dialog reporting that an update restart stopped: a heading, the caller's
 * message, guidance text and a Close button. Each string is English source text passed through
 * Loc.DisplayBinding with the Shell_ and Core_ prefixes, so it is translated again when the
 * language changes.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.Updates
{
    internal sealed class UpdateRestartFailureWindow : Window
    {
        public UpdateRestartFailureWindow(string message)
        {
            this.Bind(TitleProperty, Loc.DisplayBinding("IB Desk update — restart stopped", "Shell_,Core_"));
            Width = 500;
            // Width stays at 500 while the height grows to fit the wrapped text.
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The [!Property] indexer binds rather than assigns, so the label follows the binding.
            var close = new Button
            {
                [!Button.ContentProperty] = Loc.DisplayBinding("Close", "Shell_,Core_"),
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 90
            };
            close.Click += (_, _) => Close();
            // The caller's message goes through the same translation as the fixed strings.
            Content = new StackPanel
            {
                Margin = new Avalonia.Thickness(24),
                Spacing = 16,
                Children =
                {
                    new TextBlock { [!TextBlock.TextProperty] = Loc.DisplayBinding("The update could not restart IB Desk", "Shell_,Core_"), FontSize = 20, FontWeight = Avalonia.Media.FontWeight.SemiBold, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                    new TextBlock { [!TextBlock.TextProperty] = Loc.DisplayBinding(message, "Shell_,Core_"), TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                    new TextBlock { [!TextBlock.TextProperty] = Loc.DisplayBinding("The downloaded update is retained. Resolve the issue, then retry. If shutdown cleanup failed, close IB Desk and use the installer from downloads.example.", "Shell_,Core_"), TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                    close
                }
            };
        }
    }
}
