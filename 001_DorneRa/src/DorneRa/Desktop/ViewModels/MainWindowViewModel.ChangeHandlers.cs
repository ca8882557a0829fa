/*
 * Reacts to changes of the view model's observable properties: instrument selection, workspace
 * zoom, layout lock, display mode, time zone, IB request rate and audio settings. Most handlers
 * pass the new value to a helper such as _selection, _zoomCommand or _timeZoneCommand, which
 * returns flags. The handler then refreshes command states, updates dependent views and persists
 * the layout only as those flags direct. The _initialized and _syncing flags keep startup and
 * programmatic write-backs from being treated as user edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    private static readonly TimeSpan ChartHistoricalBackfillDuration = TimeSpan.FromHours(1);
    private static readonly TimeSpan RuntimeUiFlushMinimumInterval = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan RuntimeWorkspaceSummaryMinimumInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan RuntimeUiFlushWaitTraceThreshold = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan RuntimeCardUpsertTraceThreshold = TimeSpan.FromMilliseconds(50);
    private static readonly DispatcherPriority RuntimeUiFlushPriority = DispatcherPriority.Normal;
    private static readonly JsonSerializerOptions RuntimeTraceJsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Property notifications go out first; the _selection result then decides whether
    /// remove-command state, detail and summary need refreshing, while the voice and sound commands
    /// are re-evaluated on every selection change.
    /// </summary>
    partial void OnSelectedInstrumentChanged(InstrumentCardViewModel? value)
    {
        OnPropertyChanged(nameof(HasSelectedInstrument));
        NotifySelectedInstrumentLayouts();
        OnPropertyChanged(nameof(SelectedInstrumentDepthToggleEnabled));
        var result = _selection.ApplySelectionChange(value);
        if (result.ShouldNotifyRemoveCanExecute)
        {
            RemoveSelectedInstrumentCommand.NotifyCanExecuteChanged();
        }
        TestSelectedInstrumentVoiceCommand.NotifyCanExecuteChanged();
        TestSelectedInstrumentSoundCommand.NotifyCanExecuteChanged();
        ChooseSelectedInstrumentSoundCommand.NotifyCanExecuteChanged();
        if (result.ShouldUpdateDetail)
        {
            UpdateSelectedInstrument(result.SelectedInstrument);
        }
        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    partial void OnWorkspaceZoomChanged(double value)
    {
        // Assigning a normalized zoom re-enters this handler with the corrected value, so the
        // current call returns and the remaining work runs once, with the normalized zoom.
        var result = _zoomCommand.ApplyZoomChange(value, _initialized);
        if (result.ShouldReplaceZoom)
        {
            WorkspaceZoom = result.NormalizedZoom;
            return;
        }
        OnPropertyChanged(nameof(WorkspaceZoomLabel));
        foreach (var card in Instruments)
        {
            // The chart plot width is a base of 456 scaled by zoom, so a zoom of 1.5 gives 684.
            card.SetNativeChartPlotWidth(456d * WorkspaceZoom);
        }
        if (result.ShouldUpdateCanvas)
        {
            UpdateWorkspaceCanvasBounds();
        }
        if (result.ShouldPersistLayout)
        {
            // The layout configuration is refreshed before persisting so that the saved layout
            // carries the new zoom.
            RefreshLayoutConfiguration();
            PersistLayoutOnlyAsync(false);
        }
    }

    partial void OnLayoutLockedChanged(bool value)
    {
        ResetPanelPositionsCommand.NotifyCanExecuteChanged();
        ToggleEventsCardCommand.NotifyCanExecuteChanged();
        NotifyWorkspaceArrangementCommands();
        // Unlocking only updates command availability; locking also projects the active layout.
        if (!value)
        {
            return;
        }
        ProjectActiveLayout();
    }

    partial void OnDisplayModeChanged(WorkspaceDisplayMode value)
    {
        // Changes made during startup or while a display mode is being loaded are ignored, so only
        // later changes request a profile switch.
        if (!_initialized || _loadingDisplayMode)
        {
            return;
        }
        _requestedDisplayProfileId = WorkspaceDisplayProfiles.IdForRegion(value);
        RequestDisplayModeChange();
    }

    partial void OnSelectedTimeZoneChanged(TimeZoneOptionViewModel? value)
    {
        var result = _timeZoneCommand.ApplySelection(value, AvailableTimeZones, _initialized);
        if (result.FallbackSelection != null)
        {
            // The fallback assignment re-enters this handler with a valid option; returning here
            // keeps the selection from being applied twice.
            SelectedTimeZone = result.FallbackSelection;
            return;
        }
        if (!result.ShouldApplySelection || value == null)
        {
            return;
        }
        // Each service gets the new zone before session details and the selected instrument are
        // refreshed, so those refreshes use the new zone.
        _diagnostics.SetTimeZone(value.TimeZone);
        _operations.SetTimeZone(value.TimeZone);
        _marketAnalyses.SetTimeZone(value.TimeZone);
        RefreshSessionDetails();
        UpdateSelectedInstrument(SelectedInstrument);
        if (result.ShouldPersistLayout)
        {
            RefreshLayoutConfiguration();
            PersistLayoutOnlyAsync(false);
        }
    }

    partial void OnBase100BackfillQueueIntervalSecondsTextChanged(string value)
    {
        if (_syncingOperationSettings)
        {
            return;
        }
        if (!_initialized)
        {
            return;
        }
        // Unparseable or non-positive text only sets a status message and leaves the current
        // interval in place.
        if (!TryParsePositiveDouble(value, out var seconds))
        {
            StatusMessage = "Invalid IB request rate.";
            return;
        }
        ApplyIbRequestInterval(seconds, true);
    }

    partial void OnIbRequestRateSecondsChanged(double value)
    {
        if (_syncingOperationSettings)
        {
            return;
        }
        // Unlike the text handler, this runs before initialization too, passing the flag along
        // instead of returning.
        ApplyIbRequestRate(value, _initialized);
    }

    partial void OnAudioEnabledChanged(bool value)
    {
        if (_syncingAudioSettings)
        {
            return;
        }
        // The with-expression copies the current audio settings and changes only Enabled.
        ApplyAudioSettings(_layout.Audio with { Enabled = value }, _initialized);
    }

    partial void OnAudioVolumeChanged(double value)
    {
        if (_syncingAudioSettings)
        {
            return;
        }
        // The value is clamped to 0–100 and then rounded away from zero, so 72.5 becomes 73, 150
        // becomes 100 and -3 becomes 0.
        var volume = (int)Math.Round(Math.Clamp(value, 0d, 100d), MidpointRounding.AwayFromZero);
        ApplyAudioSettings(_layout.Audio with { Volume = volume }, _initialized);
    }

    private BrokerSessionSnapshot GetSessionSnapshot()
    {
        return _workspaceService.Session;
    }

    private BrokerSessionSnapshot CaptureSessionSnapshot()
    {
        return _workspaceService.Session;
    }

    /// <summary>
    /// Rounds to one decimal place, with midpoint ties requested as ToEven.
    /// </summary>
    internal static double RoundToTenth(double value) =>
        StableNumerics.Round(value, 1, MidpointRounding.ToEven);

    /// <summary>
    /// With no instrument selected, the Standard render mode counts as selected.
    /// </summary>
    private bool IsSelectedChartRenderMode(ChartRenderModeOptionViewModel option) => option.Mode == (SelectedInstrument?.LatestState.Preferences.Chart.RenderMode ?? QuoteChartRenderMode.Standard);

    private void ApplySavedInstrumentPresentation(
        QuotePreferences saved,
        InstrumentCardViewModel card,
        string key,
        QuotePreferences optimistic)
    {
        // The pending entry is dropped only if it is still the same optimistic object this save
        // started from, so a newer pending edit for the key is kept.
        if (ReferenceEquals(_pendingInstrumentPresentation.GetValueOrDefault(key), optimistic))
        {
            _pendingInstrumentPresentation.Remove(key);
        }

        // The card may now show another instrument, in which case the saved result no longer
        // applies to it.
        if (card.Instrument.StableKey != key)
        {
            return;
        }

        // The price display is captured before applying, so market pulse is updated only when the
        // save changed it.
        var priceDisplay = card.LatestState.Preferences.Display.PriceDisplay;
        card.Apply(card.LatestState with { Preferences = WithPendingInstrumentPresentation(saved) });
        if (priceDisplay != card.LatestState.Preferences.Display.PriceDisplay)
        {
            _marketPulse.ApplyRuntime(card.LatestState);
        }
        if (SelectedInstrument == card)
        {
            UpdateSelectedInstrument(card);
        }
    }

    /// <summary>
    /// Key, base layout and profile id are fixed when the record is created, while Target is
    /// settable afterwards.
    /// </summary>
    private sealed record LayoutDrag(string Key, WorkspaceCardLayout Base, string ProfileId)
    {
        public CardDropTarget? Target { get; set; }
    }

    public sealed partial record DisplayProfileChoice(string Id, string Name, string Icon, TimeOnly? Start, bool Active, bool Selected, bool Editing)
    {
        /// <summary>
        /// True only for the profile with id "default" that has no start time.
        /// </summary>
        public bool IsUnscheduledDefault => Id == "default" && Start is null;
        /// <summary>
        /// Formats the start as invariant HH:mm, for example 09:30, or as an empty string when no
        /// start is set.
        /// </summary>
        public string StartText => Start?.ToString("HH:mm", CultureInfo.InvariantCulture) ?? string.Empty;
    }
}
