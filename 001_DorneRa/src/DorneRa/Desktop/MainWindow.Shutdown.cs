/*
 * Runs the main window's shutdown as ordered stages and reports whether the window may close. It
 * refuses to start while backup positions are being recovered. It then cancels opening work and
 * stops the session desk, trading observation, order commands, transaction and session recovery,
 * and business capture. Until the child windows are closed, any failure clears the shutdown flag,
 * re-enables the window, resumes desk layouts and returns false, so closing can be retried. After
 * that it saves window state, disposes the view model, stops cloud settings and finishes market
 * uploads, records the timing of each phase, and caches a true result in _shutdownPrepared.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Threading.Channels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Updater;
using TALRIVO.Persistence;
using TALRIVO.Domain;
using System.Net.Http;
using System.Text.Json;
using Avalonia.Platform;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Several awaits are bounded with WaitAsync to ten seconds, and a timeout surfaces as a
    /// TimeoutException that the surrounding catch handles like any other failure.
    /// </summary>
    [SuppressMessage("Usage", "VSTHRD110:Observe result of async calls", Justification = "Closed lifecycle deliberately releases window-scoped operations after ownership has been committed.")]
    private async Task<bool> PrepareShutdownAsync()
    {
        // _shutdownPrepared is set only at the very end, so a failed attempt leaves it false and
        // the next call runs every stage again.
        if (_shutdownPrepared)
        {
            return true;
        }

        // The close is refused here without waiting, and no shutdown state has changed yet, so
        // nothing needs undoing.
        if (_recoveringBackupPositions)
        {
            if (DataContext is MainWindowViewModel busyRestore)
            {
                busyRestore.StatusMessage = Loc.Text("Core_ADeskLayoutChangeIs_a1c7fd");
            }

            return false;
        }

        // Mark stores the time since the previous mark and then restarts the clock, so each entry
        // is its own phase's duration. For example, marks at 120 ms and 300 ms record 120 and 180,
        // and the first phase also includes the wait for the opening task.
        long phaseStarted = Stopwatch.GetTimestamp();
        List<(string Area, string Phase, double Milliseconds)> timings = [];

        void Mark(string area, string phase)
        {
            long now = Stopwatch.GetTimestamp();
            timings.Add((area, phase, Stopwatch.GetElapsedTime(phaseStarted, now).TotalMilliseconds));
            phaseStarted = now;
        }

        _shutdownStarted = true;
        CloseAutoShutdownWarning();
        // Opening work is cancelled before its task is awaited, so the wait ends promptly instead
        // of running the opening to completion.
        _openingCancellation.Cancel();
        await ShowShutdownStepAsync(0);
        if (_openingTask is not null)
        {
            // Any exception from the cancelled opening task, including cancellation, is ignored
            // because only its completion matters here.
            try { await _openingTask; } catch { }
        }
        await _startupHeaderTask;
        // Desk layouts are frozen before any window closes, and every rollback path below calls
        // ResumeDeskWindowLayouts to undo this.
        FreezeDeskWindowLayouts();
        _orderCommands?.BeginShutdown();

        try
        {
            if (_sessionDesk is not null)
            {
                await _sessionDesk.DisposeAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            }

            if (_tradingWindow is not null)
            {
                await _tradingWindow.StopObservationAsync().WaitAsync(TimeSpan.FromSeconds(10));
            }

            if (_orderCommands is not null)
            {
                await _orderCommands.ShutdownAsync();
            }
            // The status text is set before the recovery stops are awaited, so it is visible while
            // they run.
            if (DataContext is MainWindowViewModel workspace)
            {
                workspace.StatusMessage = Loc.Text("Core_StoppingSessionHistoryRecoveryBefore_a12ba1");
            }
            if (DataContext is MainWindowViewModel viewModel)
            {
                await viewModel.StopTransactionRecoveryAsync();
            }
            if (_sessionRecovery is not null)
            {
                await _sessionRecovery.StopAsync();
            }
        }
        catch (Exception ex)
        {
            // The rollback restores the flags and layouts touched so far, so the window is usable
            // again and a later close can start over.
            _shutdownStarted = false;
            IsEnabled = true;
            ResumeDeskWindowLayouts();
            if (DataContext is MainWindowViewModel failed)
            {
                failed.StatusMessage = Loc.Text("Core_ClosingStoppedCommandOrStrategy_fa4086") + ex.Message;
            }

            return false;
        }

        try
        {
            // A false result without an exception rolls back the same way as a thrown one.
            if (!await TryStopBusinessCaptureAsync())
            {
                _shutdownStarted = false;
                IsEnabled = true;
                ResumeDeskWindowLayouts();
                return false;
            }
        }
        catch (Exception ex)
        {
            _shutdownStarted = false;
            IsEnabled = true;
            ResumeDeskWindowLayouts();
            SetCaptureRecoveryStatus(Loc.Text("Core_ClosingStoppedCaptureRecoveryCould_b8a621") + ex.Message);
            return false;
        }
        Mark("stop activity", "completed");
        try
        {
            await ShowShutdownStepAsync(1);
            // The collections are copied first so the loops are unaffected if closing a window
            // removes its entry.
            foreach (ManualTradeWindow window in _manualTradeWindows.Values.ToArray())
                window.Close();
            foreach (Window workspace in FloatingWorkspaceWindows.ToArray())
                workspace.Close();
            // Owned desk windows and the trade and floating window tasks each get their own
            // ten-second bound.
            await CloseOwnedDeskWindowsAsync().WaitAsync(TimeSpan.FromSeconds(10));
            await FinishTradeWindowTasksAsync().WaitAsync(TimeSpan.FromSeconds(10));
            await FinishFloatingWindowTasksAsync().WaitAsync(TimeSpan.FromSeconds(10));
        }
        catch (Exception ex)
        {
            _shutdownStarted = false;
            IsEnabled = true;
            ResumeDeskWindowLayouts();

            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.StatusMessage = Loc.Text("Core_ClosingStoppedAWindowHas_d3c720") + ex.Message;
            }

            return false;
        }

        // From here on, failures no longer roll back: they are reported and shutdown continues,
        // except that save and cleanup errors are rethrown when an update restart is requested.
        _commercialSessionCancellation?.Cancel();
        _updateMonitoringCancellation?.Cancel();
        bool localSaved = false;
        if (DataContext is MainWindowViewModel viewModelForPersistence)
        {
            bool saved = false;
            try
            {
                try
                {
                    viewModelForPersistence.PropertyChanged -= OnViewModelPropertyChanged;
                    viewModelForPersistence.WorkspaceCardRevealRequested -= OnWorkspaceCardRevealRequested;
                    viewModelForPersistence.RecoveryControlRequested -= OnRecoveryControlRequested;
                    viewModelForPersistence.Instruments.CollectionChanged -= OnTradeUniverseChanged;
                    viewModelForPersistence.DisplayProfileChanged -= OnDisplayProfileChanged;
                    StopAutoShutdown();
                    StopChartRefreshTimer();
                    DestroyChartWebView();
                    // Full window state is saved only once the startup layout was applied, and
                    // only placement is saved if just the initial presentation was. If neither was
                    // applied, nothing is written but saved still becomes true.
                    if (_startupLayoutApplied)
                    {
                        CaptureToolPaneHeight(viewModelForPersistence);
                        await viewModelForPersistence.PersistWindowStateAsync(this);
                    }
                    else if (_initialPresentationApplied)
                        await viewModelForPersistence.PersistInitialWindowPlacementAsync(this);
                    saved = true;
                }
                catch (Exception ex)
                {
                    LifecycleOverlay.SetClosingResult(1, "Shell_ClosingSaveFailed", true);
                    viewModelForPersistence.StatusMessage = Loc.Format(
                        "Core_WindowStateSaveFailedDuring_a459e3", ex.Message);
                    if (_updateRestartRequested)
                        throw;
                }
            }
            finally
            {
                // The finally block makes workspace disposal run even when the save failed.
                Mark("save workspace", saved ? "completed" : "failed");
                try
                {
                    await ShowShutdownStepAsync(2, viewModelForPersistence.ClockSession.State != BrokerConnectionState.Disconnected ? "Shell_ClosingCaptureTwsDetail" : null);
                    // The disposal task is kept in _workspaceShutdown with ??=, so a repeated
                    // shutdown awaits the same disposal instead of disposing the view model twice.
                    Task workspaceShutdown = _workspaceShutdownTask ??= viewModelForPersistence.DisposeAsync().AsTask();
                    await workspaceShutdown;
                    // localSaved is true only when both the save and the disposal succeeded, and
                    // it gates whether captured data is published below.
                    localSaved = saved;
                    Mark("save capture", "completed");
                }
                catch (Exception ex)
                {
                    LifecycleOverlay.SetClosingResult(2, "Shell_ClosingCaptureFailed", true);
                    Mark("save capture", "failed");
                    viewModelForPersistence.StatusMessage = Loc.Format("Core_ShutdownCleanupFailed_fbad2a", ex.Message);
                    if (_updateRestartRequested)
                        throw;
                }
            }
        }

        if (_shutdownIncludesCloud)
        {
            // The cloud-attempt detail appears only when there is a local save and a market cloud
            // to publish to.
            await ShowShutdownStepAsync(3, localSaved && _marketCloud is not null ? "Shell_ClosingCloudAttempt" : null);
        }
        if (_tradeSync is not null)
            await _tradeSync.StopAsync(false);
        _updateCancellation?.Cancel();
        _updateCancellation?.Dispose();
        _updateMonitoringCancellation?.Dispose();
        _commercialSessionCancellation?.Dispose();
        if (_cloudSettings is not null)
        {
            _cloudSettings.SynchronizationStateChanged -= OnCloudSettingsSynchronizationStateChanged;
            _cloudSettings.SharedSettingsChanged -= OnSharedSettingsChanged;
            // The catalog sync and settings refresh tasks are awaited before flushing, so neither
            // is still running when settings are flushed and stopped.
            await _connectionCatalogSyncTask;
            await _cloudSettingsRefreshTask;
            // The flush is limited by CloudSettingsShutdownFlush, and its errors, including
            // timeout cancellation, are ignored so shutdown continues.
            try
            {
                using CancellationTokenSource cloudSettingsFlush = new(CloudSettingsShutdownFlush);
                await _cloudSettings.FlushAsync(cloudSettingsFlush.Token);
            }
            catch { }
            if (_connectionCatalog is not null)
            {
                _connectionCatalog.ProfilesChanged -= OnConnectionCatalogChanged;
                _connectionCatalog.SynchronizationFailed -= OnConnectionCatalogFailure;
            }
            try { await _cloudSettings.StopAsync(false); } catch { }
            _cloudSettings = null;
        }
        if (_marketCloud is not null)
        {
            // Without a local save the upload pump only stops, so no batch is published from
            // unsaved data.
            MarketClosingUpload upload = await Task.Run(() => localSaved
                ? _marketCloud.FlushClosingAsync("Final captured-data cloud publication", _lifecycleCancellation.Token)
                : _marketCloud.StopForShutdownAsync(false).ContinueWith(_ => new MarketClosingUpload()));
            // The overlay shows Confirmed and Deferred outcomes by their own text and any other
            // value as no batch.
            LifecycleOverlay.SetClosingResult(3, upload switch
            {
                MarketClosingUpload.Confirmed => "Shell_ClosingCloudConfirmed",
                MarketClosingUpload.Deferred => "Shell_ClosingCloudDeferred",
                _ => "Shell_ClosingCloudNoBatch"
            }, false);
            Mark("market upload", upload.ToString());
        }
        else if (_shutdownIncludesCloud)
        {
            LifecycleOverlay.SetClosingResult(3, "Shell_ClosingCloudDeferred", false);
            Mark("cloud outboxes", "deferred");
        }
        if (DataContext is MainWindowViewModel shutdownTiming)
            await shutdownTiming.RecordShutdownTimingAsync(timings);
        _openingCancellation.Dispose();
        _shutdownPrepared = true;
        // With an update restart pending, the final overlay step is skipped, but the method still
        // reports success.
        if (_updateRestartRequested)
        {
            return true;
        }
        await ShowShutdownStepAsync(4);
        return true;
    }
}
