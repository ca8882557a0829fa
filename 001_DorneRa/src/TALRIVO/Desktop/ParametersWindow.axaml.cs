/*
 * Shows a settings window over a MainWindowViewModel whose buttons run callbacks supplied by the
 * caller. The full constructor first runs the parameterless one, then stores the callbacks and
 * enables each optional button only when its callback was given. The _saving flag, set around the
 * awaited save, makes the Closing handler, ShowInDesk and SaveWorkspace refuse to act meanwhile.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Desktop.ViewModels;

namespace TALRIVO.Desktop;

public partial class ParametersWindow : Window
{
    private readonly Func<Task>? _saveWorkspace;
    private readonly Action? _openAudio;
    private readonly Action? _openPresets;
    private readonly Action? _openBackups;
    private readonly Action? _openLegacy;
    private bool _saving;

    public ParametersWindow()
    {
        InitializeComponent();
        // Cancelling the close keeps the window and its status label alive until the pending save
        // finishes and the finally block clears _saving.
        Closing += (_, e) =>
        {
            if (_saving)
                e.Cancel = true;
        };
    }

    public ParametersWindow(MainWindowViewModel workspace, Func<Task> saveWorkspace, Action openAudio, Action openPresets, Action? openBackups = null, Action? openLegacy = null)
        : this()
    {
        DataContext = workspace;
        _saveWorkspace = saveWorkspace;
        _openAudio = openAudio;
        _openPresets = openPresets;
        _openBackups = openBackups;
        SaveWorkspaceButton.IsEnabled = true;
        OpenPresetsButton.IsEnabled = openPresets != null;
        OpenBackupsButton.IsEnabled = openBackups != null;
        _openLegacy = openLegacy;
        OpenLegacyExchangeButton.IsEnabled = openLegacy != null;
    }

    private void OpenAudio(object? sender, RoutedEventArgs e) => _openAudio?.Invoke();
    private void OpenBackups(object? sender, RoutedEventArgs e) => _openBackups?.Invoke();
    private void OpenLegacy(object? sender, RoutedEventArgs e) => _openLegacy?.Invoke();
    private void OpenPresets(object? sender, RoutedEventArgs e) => _openPresets?.Invoke();

    private void ShowInDesk(object? sender, RoutedEventArgs e)
    {
        if (_saving || DataContext is not MainWindowViewModel workspace) return;
        // Switches the workspace to its Settings tool tab, then closes this window and brings the
        // owner window forward.
        workspace.SelectToolTabCommand.Execute("Settings");
        Close();
        Owner?.Activate();
    }
    private void CloseParameters(object? sender, RoutedEventArgs e) => Close();

    private async void SaveWorkspace(object? sender, RoutedEventArgs e)
    {
        if (_saving || _saveWorkspace == null) return;
        _saving = true;
        // Disabling Close as well as Save blocks a second save or a close through the button while
        // the first save is pending.
        SaveWorkspaceButton.IsEnabled = CloseParametersButton.IsEnabled = false;
        // An async void handler has no caller to observe a failure, so every exception from the
        // save is caught here and shown on the status label.
        try
        {
            await _saveWorkspace();
            SaveStatusLabel.Text = "Workspace saved · " + DateTimeOffset.Now.ToString("HH:mm:ss");
        }
        catch (Exception ex) { SaveStatusLabel.Text = "Workspace save failed: " + ex.Message; }
        finally { _saving = false; SaveWorkspaceButton.IsEnabled = CloseParametersButton.IsEnabled = true; }
    }
}
