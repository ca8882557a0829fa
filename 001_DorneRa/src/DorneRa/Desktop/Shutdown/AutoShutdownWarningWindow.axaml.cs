/*
 * Shows when automatic shutdown is due and records which of three buttons was pressed, then
 * closes; callers read Choice afterwards.
 */
using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.Shutdown;

public partial class AutoShutdownWarningWindow : Window
{
    public AutoShutdownWarningWindow()
        : this(DateTime.Now.AddMinutes(5)) { }

    public AutoShutdownWarningWindow(DateTime due)
    {
        InitializeComponent();
        // The due time goes in as an invariant HH:mm argument, such as 23:30, whatever the
        // culture.
        Loc.Bind(MessageText, TextBlock.TextProperty, "AutoShutdown_WarningMessage",
            due.ToString("HH:mm", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Keeps the enum's default if the window closes without a button.
    /// </summary>
    public AutoShutdownWarningChoice Choice { get; private set; }

    private void OnCloseNowClick(object? sender, RoutedEventArgs e) => Choose(AutoShutdownWarningChoice.CloseNow);

    private void OnPostponeClick(object? sender, RoutedEventArgs e) => Choose(AutoShutdownWarningChoice.Postpone);

    private void OnSkipClick(object? sender, RoutedEventArgs e) => Choose(AutoShutdownWarningChoice.SkipTonight);

    private void Choose(AutoShutdownWarningChoice choice)
    {
        Choice = choice;
        Close();
    }
}
