/*
 * Keeps a one-step undo of the workspace card arrangement for each display profile, alongside the
 * selected-instrument price display refresh, a session marker polling loop and audio setting
 * properties. RememberArrangement stores a before/after pair under the active profile id.
 * UndoWorkspaceArrangementAsync waits for pending desk layout operations and checks that the
 * profile is unchanged. It also checks that the current layout still equals the stored after
 * state, then drops the entry and saves the before geometry. While that save runs,
 * _savingWorkspaceArrangement makes CanArrangeWorkspace false, so the undo command stays disabled.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    private void RefreshSelectedPriceDisplay()
    {
        var manualLimit = SelectedInstrument?.ManualPriceLimit ?? 0;
        // The options are rebuilt only when their count changes; a manual limit of 2 gives
        // decimals 0, 1 and 2.
        if (_instrumentPriceDecimalOptions.Count != manualLimit + 1)
        {
            _instrumentPriceDecimalOptions = Enumerable.Range(0, manualLimit + 1).ToArray();
            OnPropertyChanged(nameof(InstrumentPriceDecimalOptions));
        }

        OnPropertyChanged(nameof(SelectedInstrumentPriceDisplayMode));
        OnPropertyChanged(nameof(IsSelectedInstrumentPriceManual));
        OnPropertyChanged(nameof(SelectedInstrumentPriceDecimals));
        OnPropertyChanged(nameof(SelectedInstrumentPriceExample));
    }

    private async Task ListenMarketSessionMarkersAsync(CancellationToken cancellationToken)
    {
        var markers = _marketSessionMarkers;
        if (markers is null)
            return;

        // The do-while reads markers once straight away and then after each 10-second tick, until
        // the tick wait returns false or is cancelled.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
        do
        {
            try
            {
                await foreach (var entry in markers.CollectAsync(
                    DateTimeOffset.UtcNow,
                    _layout.MarketPulse.Items,
                    _workspaceService.GetRuntimeSnapshot(),
                    cancellationToken))
                {
                    // Each entry is appended on the UI thread at background priority, one at a
                    // time as the stream yields it.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        _marketAnalyses.Append([entry], ResolveDisplayTimeZone());
                    }, DispatcherPriority.Background, cancellationToken);
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Read failures are logged and retried on the next tick; cancellation is not
                // caught and ends the loop.
                TraceRuntime("events", "session-marker", "Warning", "Session marker archive could not be read.", new { exception.Message });
            }
        } while (await timer.WaitForNextTickAsync(cancellationToken));
    }

    public bool AudioTradeSoundsEnabled
    {
        get => _layout.Audio.TradeSoundsEnabled;
        set => ApplyAudioSettings(_layout.Audio with { TradeSoundsEnabled = value }, _initialized);
    }

    public string AudioTradeEntrySoundPath
    {
        get => _layout.Audio.TradeEntrySoundPath;
        // A null path is stored as an empty string.
        set => ApplyAudioSettings(_layout.Audio with { TradeEntrySoundPath = value ?? string.Empty }, _initialized);
    }

    public string AudioTradeExitWinSoundPath
    {
        get => _layout.Audio.TradeExitWinSoundPath;
        set => ApplyAudioSettings(_layout.Audio with { TradeExitWinSoundPath = value ?? string.Empty }, _initialized);
    }

    public string AudioTradeExitLossSoundPath
    {
        get => _layout.Audio.TradeExitLossSoundPath;
        set => ApplyAudioSettings(_layout.Audio with { TradeExitLossSoundPath = value ?? string.Empty }, _initialized);
    }

    /// <summary>
    /// These three depend on the order of TradeAudioSoundOptions: entry, winning exit, losing exit.
    /// </summary>
    public WorkspaceAudioSoundOptionViewModel TradeEntrySoundOption => TradeAudioSoundOptions[0];

    public WorkspaceAudioSoundOptionViewModel TradeExitWinSoundOption => TradeAudioSoundOptions[1];

    public WorkspaceAudioSoundOptionViewModel TradeExitLossSoundOption => TradeAudioSoundOptions[2];

    private bool CanArrangeWorkspace()
    {
        return !LayoutLocked && !_savingWorkspaceArrangement && !_disposing;
    }

    private bool CanUndoWorkspaceArrangement() =>
        CanArrangeWorkspace() && _workspaceArrangementUndo.ContainsKey(_activeDisplayProfileId);

    /// <summary>
    /// Each profile holds one undo slot, so a newer arrangement replaces the older one.
    /// </summary>
    private void RememberArrangement(WorkspaceCardLayout before, WorkspaceCardLayout after)
    {
        // A move that leaves every frame unchanged does not overwrite the existing undo entry.
        if (SameArrangement(before, after))
            return;

        WorkspaceUndoBlocked = false;
        _workspaceArrangementUndo[_activeDisplayProfileId] = new Arrangement(before, after);
        NotifyWorkspaceArrangementCommands();
    }

    [RelayCommand(CanExecute = nameof(CanUndoWorkspaceArrangement))]
    private async Task UndoWorkspaceArrangementAsync()
    {
        // Availability is checked again after the wait, because the profile or the flags may
        // change while pending operations finish.
        if (!await WaitForArrangementProfileAsync() || !CanUndoWorkspaceArrangement())
            return;

        var arrangement = _workspaceArrangementUndo[_activeDisplayProfileId];
        // If the layout changed after the recorded move, undo is refused and the entry kept, so a
        // later edit is not silently reverted.
        WorkspaceUndoBlocked = !SameArrangement(ActiveLayout, arrangement.After);
        if (WorkspaceUndoBlocked)
            return;

        // The entry is removed before saving, so the same arrangement cannot be undone twice.
        _ = _workspaceArrangementUndo.Remove(_activeDisplayProfileId);
        await SaveWorkspaceArrangementAsync(arrangement.Before);
    }

    private static bool SameArrangement(WorkspaceCardLayout left, WorkspaceCardLayout right) =>
        left.Count == right.Count && left.Frames.All(frame =>
        {
            var other = right.Find(frame.Key);
            return other is not null && other.Value == frame;
        });

    private async Task<bool> WaitForArrangementProfileAsync()
    {
        // The profile is captured first so a profile switch during the wait makes the result
        // false.
        var profile = _activeDisplayProfileId;
        await WaitForDeskLayoutOperationsAsync();
        return profile == _activeDisplayProfileId &&
               !_synchronizingWorkspace &&
               !_workspaceService.RolloverState.IsRunning &&
               CanArrangeWorkspace();
    }

    private async Task SaveWorkspaceArrangementAsync(WorkspaceCardLayout layout)
    {
        _savingWorkspaceArrangement = true;
        NotifyWorkspaceArrangementCommands();
        try
        {
            await ChangeLayoutsAsync(document =>
                WorkspaceLayouts.WithGeometry(document, _activeDisplayProfileId, layout));
        }
        finally
        {
            // Clearing the flag in finally re-enables arranging even if the save throws.
            _savingWorkspaceArrangement = false;
            NotifyWorkspaceArrangementCommands();
        }
    }

    private void NotifyWorkspaceArrangementCommands()
    {
        UndoWorkspaceArrangementCommand.NotifyCanExecuteChanged();
    }

    private void OnWorkspaceArrangementProfileChanged()
    {
        // Undo entries are kept per profile, so a profile switch clears the blocked state and
        // re-evaluates the command.
        WorkspaceUndoBlocked = false;
        UndoWorkspaceArrangementCommand.NotifyCanExecuteChanged();
    }
}
