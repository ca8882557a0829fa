/*
 * Runs the main window's audio tests and its manual drag of layout tiles. Each audio test builds
 * an AudioCue from the current layout's audio settings and sends it through PreviewAudioAsync,
 * which reports the outcome as status text. A drag lives in _layoutDrag. BeginLayoutDrag captures
 * the active arrangement and display profile. PreviewLayoutDrag redraws only when the drop target
 * changes. CompleteLayoutDragAsync or CancelLayoutDrag first clear the drag through EndLayoutDrag,
 * then commit or restore the active projection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    private void RefreshSelectedAudioBindings()
    {
        _instrumentVoiceLanguage = null;
        NotifyInstrumentVoicePresentation();
        // Raises change notifications for each per-instrument voice and sound property, so
        // bindings read them again for the newly selected instrument.
        foreach (var property in new[] { nameof(SelectedInstrumentVoiceMode), nameof(SelectedInstrumentVoiceValueMode), nameof(SelectedInstrumentVoice), nameof(SelectedInstrumentVoiceTimerSeconds), nameof(SelectedInstrumentVoiceIncludeInstrumentName), nameof(SelectedInstrumentVoiceIncludeUnit), nameof(SelectedInstrumentVoiceIntegerDigitsToDrop), nameof(SelectedInstrumentVoiceFractionDigitsToSpeak), nameof(SelectedInstrumentPriceMoveSoundEnabled), nameof(SelectedInstrumentPriceMoveSoundPath), nameof(SelectedInstrumentQuantityMoveSoundEnabled), nameof(SelectedInstrumentQuantityMoveSoundPath), nameof(SelectedInstrumentNewHighSoundEnabled), nameof(SelectedInstrumentNewHighSoundPath), nameof(SelectedInstrumentNewLowSoundEnabled), nameof(SelectedInstrumentNewLowSoundPath) })
        {
            OnPropertyChanged(property);
        }
    }
    private async Task PreviewAudioAsync(AudioCue cue, string label)
    {
        // While disposing, a test does nothing and reports no status.
        if (_disposing)
        {
            return;
        }
        // A zero or negative volume reports a status message and never calls the audio service.
        if (cue.Volume <= 0)
        {
            ReportAudioStatus("Audio test silent: volume is 0%.");
            return;
        }
        try
        {
            // Passes the token of _audioTimerCancellation, so cancelling that source also cancels
            // this playback request.
            await _audioService.PlayAsync(cue, _audioTimerCancellation.Token);
            ReportAudioStatus(label + " test queued.");
        }
        catch (Exception exception)
        {
            // A playback failure becomes status text and does not propagate to the command.
            ReportAudioStatus("Audio test failed: " + exception.Message);
        }
    }
    /// <summary>
    /// Speaks a fixed sample sentence with the default voice, at the global volume from the layout.
    /// </summary>
    [RelayCommand]
    private Task TestDefaultVoiceAsync() => PreviewAudioAsync(new AudioCue
    {
        Kind = AudioCueKind.TestSpeech,
        SpeechText = "trois cent soixante-sept virgule neuf cinq un",
        VoiceId = _layout.Audio.DefaultVoiceId,
        Volume = _layout.Audio.Volume,
        TimestampUtc = DateTimeOffset.UtcNow
    }, "Default voice");
    [RelayCommand]
    private Task TestWorkspaceAudioSoundAsync(WorkspaceAudioSoundOptionViewModel option)
    {
        if (option is null)
        {
            return Task.CompletedTask;
        }
        // Maps the option kind to its configured sound path. Any other kind gives null and falls
        // through to the "no sound file" status.
        var path = option.Kind switch
        {
            AudioCueKind.MarketEvent => _layout.Audio.MarketEventSoundPath,
            AudioCueKind.MarketAlert => _layout.Audio.MarketAlertSoundPath,
            AudioCueKind.MarketBell => _layout.Audio.MarketBellSoundPath,
            AudioCueKind.TradeEntry => _layout.Audio.TradeEntrySoundPath,
            AudioCueKind.TradeExitWin => _layout.Audio.TradeExitWinSoundPath,
            AudioCueKind.TradeExitLoss => _layout.Audio.TradeExitLossSoundPath,
            _ => null
        };
        if (string.IsNullOrWhiteSpace(path))
        {
            ReportAudioStatus("No sound file configured for this audio test.");
            return Task.CompletedTask;
        }
        // The cue is always a TestSound, whatever the option's kind, and uses the global volume.
        return PreviewAudioAsync(new AudioCue
        {
            Kind = AudioCueKind.TestSound,
            SoundPath = path,
            Volume = _layout.Audio.Volume,
            TimestampUtc = DateTimeOffset.UtcNow
        }, option.Label);
    }
    [RelayCommand]
    private async Task StopAudioAsync()
    {
        if (_disposing)
        {
            return;
        }
        try
        {
            await _audioService.StopAsync();
            // The status message appends AudioStateText as it reads after StopAsync has returned.
            ReportAudioStatus("Current and queued audio stopped. " + AudioStateText + ".");
        }
        catch (Exception exception)
        {
            ReportAudioStatus("Audio stop failed: " + exception.Message);
        }
    }
    /// <summary>True while a manual live-layout drag transaction is active.</summary>
    public bool IsLayoutDragging => _layoutDrag is not null;
    /// <summary>Begin a manual drag transaction from the immutable active arrangement.</summary>
    private void BeginLayoutDrag(string key)
    {
        var layout = ActiveLayout;
        // A key missing from the active layout clears any existing drag, so later previews return
        // early.
        if (!layout.Contains(key))
        {
            _layoutDrag = null;
            return;
        }
        _layoutDrag = new LayoutDrag(key, layout, _activeDisplayProfileId);
    }
    /// <summary>Preview a drag target without persisting or creating history.</summary>
    private void PreviewLayoutDrag(double left, double top)
    {
        var drag = _layoutDrag;
        if (drag is null)
        {
            return;
        }
        // DropTarget receives the previous target. The preview is rebuilt and reprojected only
        // when the computed target differs from it.
        var target = drag.Base.DropTarget(drag.Key, left, top, drag.Target);
        if (drag.Target != target)
        {
            drag.Target = target;
            var preview = drag.Base.Preview(drag.Key, target);
            ProjectPreview(preview, drag.Key);
            DropPreview.Show(preview.Find(drag.Key)!.Value, preview.RowCount);
        }
        // Canvas bounds are recomputed on every move, even when the target did not change.
        UpdateWorkspaceCanvasBounds();
    }
    /// <summary>Commit a previewed target and record undo only on effective change.</summary>
    private async Task<bool> CompleteLayoutDragAsync(string key, double left, double top)
    {
        // Compares keys case-insensitively. Without a matching active drag, a fresh LayoutDrag is
        // built whose Target is unset, so the target is later computed from the drop coordinates.
        var drag = _layoutDrag is { } active && active.Key.Equals(key, StringComparison.OrdinalIgnoreCase)
            ? active
            : new LayoutDrag(key, ActiveLayout, _activeDisplayProfileId);
        // Ends the drag before any validation, so the drop preview is hidden on every exit path.
        EndLayoutDrag();
        // If the display profile changed during the drag or the key no longer exists, the
        // committed layout is reprojected and false is returned.
        if (drag.ProfileId != _activeDisplayProfileId || !ActiveLayout.Contains(drag.Key))
        {
            ProjectActiveLayout();
            return false;
        }
        var target = drag.Target ?? drag.Base.DropTarget(drag.Key, left, top, null);
        // The arrangement is captured before ChangeLayouts, so RememberArrangement can compare the
        // old and new layouts.
        var before = ActiveLayout;
        ChangeLayouts(layout => WorkspaceLayouts.Move(layout, drag.ProfileId, drag.Key, target));
        RememberArrangement(before, ActiveLayout);
        // Persists with reportAudio set to false.
        await PersistLayoutOnlyAsync(reportAudio: false);
        return true;
    }
    /// <summary>Cancel a manual drag and restore the committed active projection.</summary>
    private void CancelLayoutDrag()
    {
        // Does nothing when no drag is active, so the projection is left untouched.
        if (_layoutDrag is null)
        {
            return;
        }
        EndLayoutDrag();
        ProjectActiveLayout();
    }
    private void EndLayoutDrag()
    {
        _layoutDrag = null;
        DropPreview.Hide();
    }
    /// <summary>Name of the currently assigned display profile selected for this Avalonia window.</summary>
    public string ActiveDisplayLabel => _layout.Window.DisplayProfiles?.Find(_activeDisplayProfileId)?.Name ?? "Default";
    /// <summary>Active display mode selected by Avalonia window geometry or the desktop toggle.</summary>
    public WorkspaceDisplayMode ActiveDisplayMode => _activeDisplayMode;
    public event Action<WorkspaceDisplayMode, bool>? DisplayProfileChanged;
}
