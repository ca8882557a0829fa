/*
 * Asks whether to apply an update that has already been downloaded and verified, closing with true
 * on confirm and false on cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.Updates;

internal sealed partial class UpdateConfirmationWindow : Window
{
    public UpdateConfirmationWindow(string? version)
    {
        InitializeComponent();
        // A null version gives a generic question; otherwise the version is put into the message.
        MessageText.Bind(TextBlock.TextProperty,Loc.DisplayBinding(version is null?"Apply the downloaded and verified IB Desk update now?":"Apply IB Desk "+version+", which has been downloaded and verified?","Shell_,Core_"));
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(false);
    private void OnConfirmClick(object? sender, RoutedEventArgs e) => Close(true);
}
