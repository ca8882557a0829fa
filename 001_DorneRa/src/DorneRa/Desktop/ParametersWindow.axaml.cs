/*
 * Shows the workspace parameters in a window whose navigation comes from the Settings control and
 * sits in a side host. Each open button only invokes a callback the caller passed in. Saving
 * awaits the caller's async delegate and reports the outcome in a status label. While a save runs,
 * the _saving flag blocks a second save, closing the window and the Show in desk action.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class ParametersWindow : Window
{
    /// <summary>
    /// Only the workspace constructor sets these callbacks. With the parameterless constructor they
    /// stay null, and the handlers below then do nothing.
    /// </summary>
    private readonly Func<Task> _saveWorkspace;
    private readonly Action _openAudio;
    private readonly Action _openPresets;
    private readonly Action _openBackups;
    private readonly Action _openLegacy;
    private readonly Action _openStorage;
    private readonly Action _openHeader;
    /// <summary>
    /// True while the save delegate is being awaited; the Closing handler, ShowInDesk and
    /// SaveWorkspace all check it.
    /// </summary>
    private bool _saving;

    public ParametersWindow()
    {
        InitializeComponent();
        var settings = Settings.DetachNavigation();
        SettingsNavigationHost.Content = settings;
        // Any button click inside the navigation bubbles up here and scrolls the parameters pane
        // back to the top.
        settings.AddHandler(Button.ClickEvent, (_, _) => ParametersScroll.Offset = default);
        // Cancelling keeps the window open while a save is still running, whichever way the close
        // was requested.
        Closing += (_, e) => { if (_saving) e.Cancel = true; };
    }

    public ParametersWindow(MainWindowViewModel workspace, Func<Task> saveWorkspace, Action openAudio, Action openPresets, Action? openBackups = null, Action? openLegacy = null, Action? openStorage = null, Action? openHeader = null)
        : this()
    {
        DataContext = workspace;
        _saveWorkspace = saveWorkspace;
        _openAudio = openAudio;
        _openPresets = openPresets;
        _openBackups = openBackups;
        SaveWorkspaceButton.IsEnabled = true;
        // A button whose optional callback is null stays disabled, so it cannot be clicked.
        OpenPresetsButton.IsEnabled = openPresets is not null;
        OpenBackupsButton.IsEnabled = openBackups is not null;
        _openLegacy = openLegacy;
        OpenLegacyExchangeButton.IsEnabled = openLegacy is not null;
        _openStorage = openStorage;
        _openHeader = openHeader;
    }

    private void OpenHeader(object? sender, RoutedEventArgs e) => _openHeader?.Invoke();

    private void OpenAudio(object? sender, RoutedEventArgs e) => _openAudio?.Invoke();

    private void OpenStorage(object? sender, RoutedEventArgs e) => _openStorage?.Invoke();

    private void OpenBackups(object? sender, RoutedEventArgs e) => _openBackups?.Invoke();

    private void OpenLegacy(object? sender, RoutedEventArgs e) => _openLegacy?.Invoke();

    private void OpenPresets(object? sender, RoutedEventArgs e) => _openPresets?.Invoke();

    private void ShowInDesk(object? sender, RoutedEventArgs e)
    {
        // Switches the main window to its Settings tab, then closes this window and brings the
        // owner forward.
        if (_saving || DataContext is not MainWindowViewModel workspace) return;
        workspace.SelectToolTabCommand.Execute("Settings");
        Close();
        Owner?.Activate();
    }

    private void CloseParameters(object? sender, RoutedEventArgs e) => Close();

    private async void SaveWorkspace(object? sender, RoutedEventArgs e)
    {
        if (_saving || _saveWorkspace is null) return;
        _saving = true;
        // Disabling both buttons at once stops a second save or a close click from starting
        // mid-save.
        SaveWorkspaceButton.IsEnabled = CloseParametersButton.IsEnabled = false;
        try
        {
            await _saveWorkspace();
            // The time is taken when the save completes, so the label shows when this save
            // finished.
            SaveStatusLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding($"Workspace saved locally · {DateTimeOffset.Now:HH:mm:ss}", "Shell_,Core_"));
        }
        catch (Exception ex)
        {
            // The error is shown in the label instead of escaping this async void handler.
            // Afterwards, the finally block clears the flag and re-enables both buttons.
            SaveStatusLabel.Bind(TextBlock.TextProperty, Loc.DisplayBinding($"Workspace save failed: {ex.Message}", "Shell_,Core_"));
        }
        finally { _saving = false; SaveWorkspaceButton.IsEnabled = CloseParametersButton.IsEnabled = true; }
    }
}
