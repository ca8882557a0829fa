/*
 * Backs the instrument settings panel: the General, Chart and Audio tab state, plus the chart and
 * trend-channel options for the selected instrument. The chart setters queue a change through
 * `QueueChartPresentationChange` instead of writing directly, and the getters read the
 * instrument's latest preferences. The trend channel is stored as instrument keys in the layout
 * and persisted at once.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel
{
    public bool IsInstrumentGeneralSettingsActive => _instrumentSettingsTab == "General";
    public bool IsInstrumentChartSettingsActive => _instrumentSettingsTab == "Chart";
    public bool IsInstrumentAudioSettingsActive => _instrumentSettingsTab == "Audio";

    [RelayCommand]
    private void SelectInstrumentSettingsTab(string? tab)
    {
        // Any other value is ignored and the current tab stays.
        if (tab is not "General" and not "Chart" and not "Audio") return;
        _instrumentSettingsTab = tab;
        OnPropertyChanged(nameof(IsInstrumentGeneralSettingsActive));
        OnPropertyChanged(nameof(IsInstrumentChartSettingsActive));
        OnPropertyChanged(nameof(IsInstrumentAudioSettingsActive));
    }

    public ChartRenderModeOptionViewModel SelectedInstrumentChartRenderMode
    {
        // Falls back to the first option when no instrument is selected or no option matches its
        // render mode.
        get => InstrumentChartRenderModes.FirstOrDefault(option => option.Mode == SelectedInstrument?.LatestState.Preferences.Chart.RenderMode) ?? InstrumentChartRenderModes[0];
        // Null values and modes outside the enum are ignored.
        set { if (value != null && Enum.IsDefined(value.Mode)) QueueChartPresentationChange(chart => chart with { RenderMode = value.Mode }); }
    }

    public bool SelectedInstrumentChartHighVisible
    {
        // With no selection these lines read as shown (true), while the trend channel below reads
        // as hidden.
        get => SelectedInstrument?.LatestState.Preferences.Chart.ShowHigh ?? true;
        set => QueueChartPresentationChange(chart => chart with { ShowHigh = value });
    }

    public bool SelectedInstrumentChartLowVisible
    {
        get => SelectedInstrument?.LatestState.Preferences.Chart.ShowLow ?? true;
        set => QueueChartPresentationChange(chart => chart with { ShowLow = value });
    }

    public bool SelectedInstrumentChartPreviousCloseVisible
    {
        get => SelectedInstrument?.LatestState.Preferences.Chart.ShowPreviousClose ?? true;
        set => QueueChartPresentationChange(chart => chart with { ShowPreviousClose = value });
    }

    public bool SelectedInstrumentChartCurrentPriceVisible
    {
        get => SelectedInstrument?.LatestState.Preferences.Chart.ShowCurrentPrice ?? true;
        set => QueueChartPresentationChange(chart => chart with { ShowCurrentPrice = value });
    }

    public bool SelectedInstrumentTrendChannelVisible
    {
        get => SelectedInstrument?.TrendChannelVisible ?? false;
        set
        {
            // A no-op without a selection or when the value is unchanged, which avoids a needless
            // save.
            if (SelectedInstrument is not { } instrument || instrument.TrendChannelVisible == value) return;
            // The layout is updated first, keyed by the instrument's stable key, then the
            // instrument view model; the save is fire-and-forget.
            _layout = _layout with { Window = _layout.Window with {
                TrendChannelInstrumentKeys = UpdateChannelKeys(
                    _layout.Window.TrendChannelInstrumentKeys, instrument.Instrument.StableKey, value) } };
            instrument.TrendChannelVisible = value;
            OnPropertyChanged(nameof(SelectedInstrumentTrendChannelVisible));
            _ = PersistLayoutOnlyAsync();
        }
    }
}
