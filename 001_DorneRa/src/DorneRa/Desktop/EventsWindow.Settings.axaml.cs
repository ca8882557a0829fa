/*
 * Reads the checkbox states into new event-window settings, applies them to the window, and then
 * saves them through the workspace.
 */
using Avalonia.Controls;
using Avalonia.Input;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

public partial class EventsWindow : Window
{
    private async void SaveEventSettingsAsync()
    {
        // Without an events view model there is no workspace to save to, so the settings are
        // neither rebuilt nor applied.
        if (_events == null)
            return;

        _settings = new TALRIVO.Domain.EventsWindowSettings { ActiveTab = CurrentTab, LegendVisible = EventsLegendInput.IsChecked == true, NewsVisible = EventsNewsInput.IsChecked == true, SmartTab = EventsSmartTabInput.IsChecked == true, AutoScrollEvents = EventsAutoScrollInput.IsChecked == true, AutoScrollLogs = EventsLogsAutoScrollInput.IsChecked == true };
        _settings = _settings with { EventsScrollbar = EventsScrollbarInput.IsChecked == true, LogsScrollbar = EventsLogsScrollbarInput.IsChecked == true };
        ApplySettings();
        // The button stays disabled while the save is awaited, and the finally block re-enables it
        // even if the save throws.
        SaveEventsSettingsButton.IsEnabled = false;
        try
        {
            await _events.Workspace.SaveOperatorSettingsAsync(_settings);
        }
        finally
        {
            SaveEventsSettingsButton.IsEnabled = true;
        }
    }
}
