/*
 * Builds a choice dialog around an error message, with localized explanation texts, the raw error
 * text and two buttons whose clicks close the window with a boolean result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

// Explicit exit from an incomplete forward history-recording session. Keeping the application
// open is the default and cancel action; closing with the incomplete recording must be chosen
// deliberately. The dialog result is true only for the close action.
internal sealed class CaptureRecoveryWindow : Window
{
    public CaptureRecoveryWindow(string error)
    {
        Loc.Bind(this, TitleProperty, "Core_RecordingCouldNotBeCompleted_ab8580");
        Width = 620;
        // Width stays fixed at 620 and only the height follows the content, so the wrapping texts
        // reflow instead of widening the window.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Keep-open has both IsDefault and IsCancel, so Enter and Escape each keep the application
        // open and no key press closes with the incomplete recording.
        var keepOpen = new Button { [!ContentControl.ContentProperty] = Loc.Binding("Core_KeepOpen_333f47"), IsDefault = true, IsCancel = true };
        var close = new Button { [!ContentControl.ContentProperty] = Loc.Binding("Core_CloseWithIncompleteRecording_f1801b") };
        keepOpen.Click += (_, _) => Close(false);
        close.Click += (_, _) => Close(true);
        // The error text is set directly rather than localized, and it sits in a scroll area
        // capped at 180, so a long message cannot stretch the dialog.
        Content = new StackPanel
        {
            Margin = new Thickness(24),
            Spacing = 16,
            Children =
            {
                new TextBlock { [!TextBlock.TextProperty] = Loc.Binding("Core_TheRecordingIsIncomplete_4ab890"), FontSize = 22, TextWrapping = TextWrapping.Wrap },
                new TextBlock { [!TextBlock.TextProperty] = Loc.Binding("Core_KeepTheApplicationOpenTo_1418b3"), TextWrapping = TextWrapping.Wrap },
                new TextBlock { [!TextBlock.TextProperty] = Loc.Binding("Core_ClosingStillWaitsForActive_14bc25"), TextWrapping = TextWrapping.Wrap },
                new ScrollViewer { MaxHeight = 180, Content = new TextBlock { Text = error, TextWrapping = TextWrapping.Wrap } },
                new WrapPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children = { keepOpen, close },
                },
            },
        };
    }
}
