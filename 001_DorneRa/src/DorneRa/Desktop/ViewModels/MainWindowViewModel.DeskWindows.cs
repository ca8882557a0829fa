/*
 * Keeps the per-window desk layouts and the reopen-on-startup flag inside the immutable `_layout`
 * record, and writes them through the layout persistence path. Every change swaps `_layout` for a
 * `with` copy rather than mutating it. Desk-window updates that arrive while a preset is being
 * applied are also recorded in `_deskWindowUpdatesDuringPreset`, and persisting waits until no
 * preset is pending. Window-position recovery refuses to start during a preset or another
 * recovery, and it signals its end through `_windowRecoveryFinished`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel
{
    /// <summary>
    /// Combines the layout's window width with the current zoom through the workspace canvas;
    /// `ToggleEventsCardAsync` passes the result when placing a newly shown card.
    /// </summary>
    private double GetPlacementScanWidth() =>
        _workspaceCanvas.GetPlacementScanWidth(_layout.Window.Width, WorkspaceZoom);

    public string DeskWindowRestoreSummary
    {
        get => _deskWindowRestoreSummary;
        set => SetProperty(ref _deskWindowRestoreSummary, value);
    }

    public bool ReopenWindowsOnStartup
    {
        get => _layout.Window.ReopenWindowsOnStartup;
        set
        {
            // Returning early on an unchanged value avoids rebuilding the layout, raising a change
            // and writing to disk.
            if (_layout.Window.ReopenWindowsOnStartup == value) return;
            _layout = _layout with { Window = _layout.Window with { ReopenWindowsOnStartup = value } };
            OnPropertyChanged(nameof(ReopenWindowsOnStartup));
            // Writes only after initialization, so values applied while loading do not trigger a
            // save; the returned task is discarded, and a failure is not observed here.
            if (_initialized) _ = PersistLayoutOnlyAsync();
        }
    }

    public IReadOnlyDictionary<string, DeskWindowLayout> SavedDeskWindows =>
        DeskWindowLayouts.Normalize(_layout.Window.DeskWindows);

    public void UpdateDeskWindowLayout(string key, DeskWindowLayout layout)
    {
        // Keys that `ResolveKey` cannot map are rejected; the resolved key, not the raw one,
        // indexes the dictionary.
        var normalizedKey = DeskWindowLayouts.ResolveKey(key)
            ?? throw new ArgumentException("Unknown desk window.", nameof(key));
        var normalized = DeskWindowLayouts.Normalize(layout);
        // While a preset is applying, the update is also stored separately per key, and a later
        // update for the same key replaces it.
        if (_presetApplicationFinished is not null) _deskWindowUpdatesDuringPreset[normalizedKey] = normalized;
        var layouts = DeskWindowLayouts.Normalize(_layout.Window.DeskWindows);
        layouts[normalizedKey] = normalized;
        // Only memory changes here; `PersistDeskWindowLayoutsAsync` writes to disk.
        _layout = _layout with { Window = _layout.Window with { DeskWindows = layouts } };
    }

    public async System.Threading.Tasks.Task PersistDeskWindowLayoutsAsync()
    {
        while (_presetApplicationFinished is { } pending) await pending.Task;
        await PersistLayoutOnlyAsync();
    }

    public async System.Threading.Tasks.Task RecoverWindowPositionsAsync(
        WindowLayoutDocument saved,
        System.Threading.CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // Only one preset or recovery may run at a time; a second caller gets an exception instead
        // of waiting.
        if (_presetApplicationFinished is not null || _recoveringWindowPositions)
            throw new InvalidOperationException("Wait for the current preset or window-position application to finish.");
        _recoveringWindowPositions = true;
        // `RunContinuationsAsynchronously` keeps code awaiting this signal from running inline
        // inside the `finally` below.
        var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _windowRecoveryFinished = finished;
        try
        {
            RefreshLayoutConfiguration();
            var window = new WorkspaceWindowRecoveryWorkflow().Apply(_layout.Window, saved);
            var layout = _layout with { Window = window };
            // The rollover revision is captured before the await, so the save is tied to the
            // revision current when recovery began.
            var revision = _appliedRolloverRevision;
            var result = await _persistence.PersistLayoutAsync(
                layout,
                persistedLayout => _workspaceService.SaveLayoutAtRolloverRevisionAsync(
                    persistedLayout,
                    revision,
                    token)).ConfigureAwait(true);
            if (result.HasStatusMessage)
            {
                // When the failure coincides with cancellation, the caller sees cancellation
                // rather than the `IOException`.
                token.ThrowIfCancellationRequested();
                throw new IOException(result.StatusMessage);
            }
            // The recovered window is kept only after a successful save, and it is applied to the
            // current `_layout`, which may have changed during the await.
            _layout = _layout with { Window = window };
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so later preset or recovery calls
            // are never blocked.
            _recoveringWindowPositions = false;
            _windowRecoveryFinished = null;
            finished.TrySetResult();
        }
    }
}
