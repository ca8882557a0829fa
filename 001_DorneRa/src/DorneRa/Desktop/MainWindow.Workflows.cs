/*
 * Restores window positions from a saved layout document, pushes trade execution markers to the
 * chart, and recovers the window when an update restart fails. Position recovery freezes
 * persistence and disables every affected window, clamps each saved placement to the available
 * screens, and hands the combined layout to the view model. It then moves the windows to the view
 * model's values, and a finally block restores the earlier enabled state and persistence. Chart
 * publishing caches a built batch and its JSON across calls, rebuilding only when an input changes
 * or a pending execution time arrives.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Application;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;
using System.Net.Http.Json;
using System.IO.Compression;
using TALRIVO.Application.Updates;
using DorneRa.Desktop.Updates;
using TALRIVO.Domain;
using TALRIVO.IB.Session;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Requires an open, visible desk with a MainWindowViewModel; otherwise it throws before
    /// changing any state.
    /// </summary>
    private async Task RestoreBackupPositionsAsync(WindowLayoutDocument saved, CancellationToken token)
    {
        if (_shutdownStarted || _recoveringBackupPositions || !IsVisible ||
            DataContext is not MainWindowViewModel vm) throw new InvalidOperationException(Loc.Text("Core_OpenTheDeskAndWait_70728f"));
        // Layouts are captured before the save timer stops and persistence is suspended, so window
        // moves made during recovery are not written back as new layouts.
        CaptureDeskWindowLayouts();
        _deskWindowSaveTimer?.Stop();
        var manualWindows = _manualTradeWindows.Values.ToArray();
        foreach (var window in manualWindows) window.SuspendPositionPersistence();
        _recoveringBackupPositions = true;
        _deskWindowLayoutsFrozen = true;
        // Every desk, manual trade and floating window plus the main window is listed once, with
        // its current IsEnabled, so the finally block can restore each one.
        var affected = _deskWindows.Values.Select(value => value.Window)
            .Concat(manualWindows)
            .Concat(FloatingWorkspaceWindows)
            .Append(this)
            .Distinct()
            .Select(window => (window, window.IsEnabled))
            .ToArray();
        foreach (var (window, _) in affected) window.IsEnabled = false;
        try
        {
            token.ThrowIfCancellationRequested();
            // WaitAsync only stops the wait on cancellation; the pending window tasks themselves
            // keep running.
            await FinishTradeWindowTasksAsync().WaitAsync(token);
            await FinishFloatingWindowTasksAsync().WaitAsync(token);
            // The open heat map's layout is captured only while it is in the Normal state, not
            // minimized or maximized.
            if (_heatMapWindow is { WindowState: WindowState.Normal } heatMap)
                vm.CaptureOpenHeatMapBeforeDisplayChange(heatMap.CaptureLayout(vm.HeatMapLayout), vm.ActiveDisplayMode);
            var mainPlacement = Placement(this, saved);
            var deskLayouts = DeskWindowLayouts.Normalize(saved.DeskWindows);
            var regionalHeatMaps = HeatMapRegionalPositions.Read(saved.HeatMap);
            // When regional heat map positions exist they take over, so the generic "HeatMap" desk
            // entry is dropped from the desk layouts.
            if (regionalHeatMaps.Count > 0) deskLayouts.Remove("HeatMap");
            foreach (var key in deskLayouts.Keys.ToArray())
            {
                // Saved keys with no open desk window are left unchanged in the layout.
                if (!_deskWindows.TryGetValue(key, out var target)) continue;
                var deskLayout = deskLayouts[key];
                // Missing saved values fall back to the window's current geometry; for example, a
                // null saved Width on an 800-wide window is placed as 800.
                var placement = Placement(target.Window, new()
                {
                    Width = deskLayout.Width ?? target.Window.Width,
                    Height = deskLayout.Height ?? target.Window.Height,
                    X = deskLayout.X ?? target.Window.Position.X,
                    Y = deskLayout.Y ?? target.Window.Position.Y,
                    IsMaximized = deskLayout.IsMaximized
                });
                // The clamped geometry is written back with `with`, so other fields of the saved
                // record are kept.
                deskLayouts[key] = deskLayout with
                {
                    Width = placement.Width, Height = placement.Height,
                    X = placement.X, Y = placement.Y
                };
            }
            var savedFloatingTrade = saved.FloatingTrade;
            var floatingPositions = FloatingTradePositions.Validate(savedFloatingTrade.Positions)
                .Select(position =>
                {
                    // Screens are read from the instrument's own manual trade window if it is
                    // open, else from the main window.
                    var owner = _manualTradeWindows.GetValueOrDefault(position.InstrumentKey) ?? (Window)this;
                    // Floating trade positions are clamped as a fixed 393 by 471 window, which is
                    // also the minimum size passed in.
                    var floatingPlacement = new WorkspaceWindowPlacementWorkflow().Apply(
                        new WindowLayoutDocument { X = position.X, Y = position.Y, Width = 393, Height = 471 },
                        owner.Screens.All.Select(screen => new WorkspaceScreenArea(
                            screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width,
                            screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary)).ToArray(),
                        393, 471);
                    // If placement returns no position, the saved coordinate is kept.
                    return position with { X = floatingPlacement.Position?.X ?? position.X, Y = floatingPlacement.Position?.Y ?? position.Y };
                })
                .ToList();
            // Width and Height fall back to the current main window size; X and Y are taken from
            // the placement as they are.
            var layout = saved with
            {
                Width = mainPlacement.Width ?? Width,
                Height = mainPlacement.Height ?? Height,
                X = mainPlacement.X, Y = mainPlacement.Y,
                DeskWindows = deskLayouts,
                FloatingTrade = savedFloatingTrade with { Positions = floatingPositions }
            };
            // Each floating window position in the saved document passes through
            // UpdateDeskWindowPosition before being stored in the layout.
            var floatingRecoveryPositions = FloatingWindowPositions.Read(saved)
                .Select(UpdateDeskWindowPosition)
                .ToArray();
            var heatMapLayout = vm.SavedHeatMapLayout;
            foreach (var regional in regionalHeatMaps)
            {
                // Only the "US" region uses the alternative size, and each alternative dimension
                // falls back to the main heat map size when null.
                var usesAlternative = regional.Region == "US";
                var width = usesAlternative ? heatMapLayout.AlternativeWidth ?? heatMapLayout.Width : heatMapLayout.Width;
                var height = usesAlternative ? heatMapLayout.AlternativeHeight ?? heatMapLayout.Height : heatMapLayout.Height;
                // Without an open heat map window, the screens come from the main window and the
                // minimum size is 450 by 180.
                var heatMapTarget = _heatMapWindow ?? (Window)this;
                var heatMapPlacement = new WorkspaceWindowPlacementWorkflow().Apply(
                    new WindowLayoutDocument { X = regional.X, Y = regional.Y, Width = width, Height = height },
                    heatMapTarget.Screens.All.Select(screen => new WorkspaceScreenArea(
                        screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width,
                        screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary)).ToArray(),
                    _heatMapWindow?.MinWidth ?? 450, _heatMapWindow?.MinHeight ?? 180);
                layout = layout with { HeatMap = HeatMapRegionalPositions.Set(layout.HeatMap,
                    regional with { X = heatMapPlacement.Position?.X ?? regional.X, Y = heatMapPlacement.Position?.Y ?? regional.Y }) };
            }
            foreach (var position in floatingRecoveryPositions)
                layout = FloatingWindowPositions.Set(layout, position);
            // The view model applies the combined layout; the moves below read their values back
            // from the view model, not from the local copies.
            await vm.RecoverWindowPositionsAsync(layout, token);
            ApplyPlacement(this, mainPlacement);
            if (regionalHeatMaps.Count > 0 && _heatMapWindow is { } appliedHeatMap)
            {
                var applied = vm.HeatMapLayout;
                // The heat map is moved only when both applied coordinates are present.
                if (applied.X is { } applyX && applied.Y is { } applyY)
                    appliedHeatMap.Position = new PixelPoint(applyX, applyY);
                if (_deskWindows.TryGetValue("HeatMap", out var state))
                    state.Placement.Restore(Geometry(appliedHeatMap));
            }
            foreach (var restored in floatingRecoveryPositions)
            {
                // Only these three names map to windows; other names, or windows that are not
                // open, are skipped.
                Window? restoredWindow = restored.Window switch
                {
                    "Clock" => _clockWindow,
                    "Dashboard" => _dashboardWindow,
                    "WeekView" => _weekViewWindow,
                    _ => null
                };
                if (restoredWindow is not null) restoredWindow.Position = new PixelPoint(restored.X, restored.Y);
            }
            // Only manual trade windows whose instrument has a recovered position get the layout
            // again, with instrument keys matched case-insensitively.
            foreach (var (key, window) in _manualTradeWindows)
                if (floatingPositions.Any(position => position.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase)))
                    window.ApplyLayout(vm.FloatingTradeLayout, key);
            foreach (var (key, _) in deskLayouts)
                if (_deskWindows.TryGetValue(key, out var target))
                {
                    // Desk geometry is taken from the view model's saved desk windows after
                    // recovery, so it reflects what the view model accepted.
                    var layoutRecord = vm.SavedDeskWindows[key];
                    target.Placement.Restore(layoutRecord);
                    ApplyPlacement(target.Window, new()
                    {
                        Width = layoutRecord.Width, Height = layoutRecord.Height, X = layoutRecord.X,
                        Y = layoutRecord.Y, IsMaximized = layoutRecord.IsMaximized
                    });
                }
            vm.StatusMessage = Loc.Text("Core_SavedWindowPositionsAppliedExisting_daeedc");
        }
        finally
        {
            // Runs on success, failure or cancellation, returning each window to its own earlier
            // enabled state before persistence resumes.
            foreach (var (window, wasEnabled) in affected) window.IsEnabled = wasEnabled;
            foreach (var window in manualWindows) window.ResumePositionPersistence();
            _recoveringBackupPositions = false;
            ResumeDeskWindowLayouts();
        }
    }

    /// <summary>
    /// Sends execution markers for the current chart context, reusing the cached batch when nothing
    /// relevant has changed.
    /// </summary>
    private async Task PublishChartExecutionsAsync(
        IReadOnlyList<RealtimeBarSnapshot> bars, string contextId,
        ResolvedInstrument? instrument, DeskPriceFormat format)
    {
        // Calls for a chart that is not loaded or for an older context are ignored.
        if (!_chartDocumentLoaded || contextId != _chartContextId) return;

        var ledger = _tradingService?.Snapshot;
        var now = DateTimeOffset.UtcNow;
        // A rebuild is triggered by a new context, ledger, instrument, format or bar set. It is
        // also triggered when the clock moved backward, or when the time of a pending execution
        // has been reached.
        if (_chartExecutionBatch?.ContextId != contextId ||
            !ReferenceEquals(_chartExecutionLedger, ledger) ||
            !ReferenceEquals(_chartExecutionInstrument, instrument) ||
            format != _chartExecutionPriceFormat || now < _chartExecutionEvaluatedAt ||
            now >= _chartExecutionNextClock ||
            !_chartExecutionStarts.SequenceEqual(bars.Select(b => b.TimestampUtc)))
        {
            _chartExecutionBatch = ChartExecutionProjection.Build(contextId, instrument, ledger, bars, now, format);
            _chartExecutionJson = JsonSerializer.Serialize(_chartExecutionBatch, ChartJsonOptions);
            _chartExecutionLedger = ledger;
            _chartExecutionInstrument = instrument;
            _chartExecutionPriceFormat = format;
            _chartExecutionStarts = bars.Select(b => b.TimestampUtc).ToArray();
            _chartExecutionEvaluatedAt = now;
            // The next rebuild time is the earliest future FirstReceivedAtUtc; with executions due
            // at now+5s and now+20s the batch is rebuilt after 5s, and MaxValue means there is no
            // deadline.
            _chartExecutionNextClock = ledger is null
                ? DateTimeOffset.MaxValue
                : ledger.Executions.Where(e => e.FirstReceivedAtUtc > now)
                    .Select(e => e.FirstReceivedAtUtc!.Value)
                    .DefaultIfEmpty(DateTimeOffset.MaxValue).Min();
        }

        var batch = _chartExecutionBatch;
        var executionsJson = _chartExecutionJson!;
        // Identical JSON that was already delivered is not sent again.
        if (executionsJson == _lastChartExecutionJson) return;

        // The revision lets a finished send tell whether a newer publish started while it was
        // awaiting.
        var revision = ++_chartExecutionRevision;
        // The JSON is recorded as delivered only if the send succeeded and neither the context nor
        // the revision changed meanwhile, so a stale success cannot block a later send.
        if (await SendChartMessageAsync(new ChartBridgeMessage(
            "setExecutions", null, null, null, batch, revision)) &&
            contextId == _chartContextId && revision == _chartExecutionRevision)
            _lastChartExecutionJson = executionsJson;
    }

    /// <summary>
    /// Undoes the shutdown state of a failed update restart so the window is usable again, then
    /// reports the failure.
    /// </summary>
    private async Task PresentUpdateRestartFailureAsync(string message)
    {
        ResetLifecycleProgress();
        _updateRestartRequested = false;
        _shutdownStarted = false;
        IsEnabled = true;
        ResumeDeskWindowLayouts();
        // The update card is shown as failed only when an update controller exists; the dialog
        // appears in either case.
        if (_updateController is not null)
        {
            PresentUpdate(_updateController.Snapshot with { UserMessage = message });
            SetUpdateBadgeState(DesktopUpdateStatus.Failed);
            UpdateStatusText.Text = Loc.Text("Shell_UpdateCardFailed");
            UpdateStatusText.Foreground = new SolidColorBrush(Color.Parse("#FFBA76"), 1);
        }
        // The failure dialog is modal to the main window, and this method finishes only when the
        // dialog closes.
        await new UpdateRestartFailureWindow(message).ShowDialog(this);
    }
}
