using Avalonia.Controls;
using Avalonia.Threading;
using TALRIVO.Application.Updates;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    private void OnHeatMapLayoutChanged(HeatMapWindow window, HeatMapLayoutDocument? closingLayout) =>
        TrackFloatingWindowTaskAsync(HeatMapLayoutSaveAsync(window, closingLayout));

    private void OnHeatMapWindowClosed(HeatMapWindow window, HeatMapLayoutDocument? closingLayout)
    {
        // Cleared before saving so a new heat map window can be opened while the save is still
        // pending.
        _heatMapWindow = null;
        TrackFloatingWindowTaskAsync(HeatMapLayoutSaveAsync(window, closingLayout, true));
    }

    private async Task HeatMapLayoutSaveAsync(HeatMapWindow window, HeatMapLayoutDocument? closingLayout, bool closing = false)
    {
        // While backup positions are being recovered, layout events are ignored so recovery does
        // not persist intermediate layouts.
        if (DataContext is not MainWindowViewModel viewModel || _recoveringBackupPositions) return;
        try
        {
            // On close the layout captured by the closing window is preferred, since capturing
            // from a closing window may no longer reflect its final placement.
            await viewModel.SaveHeatMapLayoutAsync(
                closing && closingLayout is not null
                    ? closingLayout
                    : window.CaptureLayout(viewModel.HeatMapLayout));
        }
        catch (Exception ex)
        {
            viewModel.StatusMessage = Loc.Format("Core_HeatmapLayoutCouldNotBe_54ff13", ex.Message);
        }
    }

    private async Task DownloadUpdateAsync()
    {
        ResetUpdateCancellation();
        UpdateActionButton.IsEnabled = false;
        Progress<int> progress = new(value => PresentDownloadProgress(value));
        try
        {
            DesktopUpdateSnapshot snapshot = await _updateController.DownloadAsync(progress, _updateCancellation.Token);
            PresentUpdate(snapshot);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the controller's current snapshot is shown, restoring the state
            // before the download began.
            PresentUpdate(_updateController.Snapshot);
        }
        catch (Exception)
        {
            PresentUpdateFailure(Loc.Text("Core_TheUpdateDownloadCouldNot_181f25"));
        }
    }

    internal async Task PreparePresentationAsync(
        CancellationToken cancellationToken)
    {
        if (_initialPresentationApplied) return;
        // Presentation must be applied before the window is shown; preparing a visible window
        // would flash the unprepared layout.
        if (IsVisible) throw new InvalidOperationException(Loc.Text("Core_PreparePresentationBeforeShowingThe_3d2d36"));
        if (DataContext is not MainWindowViewModel viewModel) return;
        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(
            _openingCancellation.Token, cancellationToken);

        // Runtime detection must be complete before any runtime health,
        // account or workspace work starts.
        await viewModel.PreparePresentationAsync(linked.Token);
        // The view model call may finish without observing cancellation, so cancellation is
        // checked again before touching the window.
        linked.Token.ThrowIfCancellationRequested();
        viewModel.ApplyWindowLayout(this);
        ApplyToolPaneLayout(viewModel);

        // Keep the first screen in its startup state until the workspace is ready.
        WorkspaceHeaderBand.Opacity = 0;
        LifecycleOverlay.ShowStartupStep(StartupProgressStep.Workspace,
            viewModel.StartupAutoConnectPlanned);
        RootLayoutGrid.IsEnabled = false;
        FloatingDrawerHandle.IsEnabled = false;
        // Set last, so a cancelled or failed prepare can run again.
        _initialPresentationApplied = true;
    }
    private async Task WaitForSplashExitAsync()
    {
        // Give the window one background frame to run its loaded and layout
        // handlers before continuing.
        RootLayoutGrid.IsEnabled = false;
        FloatingDrawerHandle.IsEnabled = false;
        LifecycleOverlay.Focus();
        await Dispatcher.UIThread.InvokeAsync(static () => { }, DispatcherPriority.Background);
    }

    /// <summary>
    /// Closing is always cancelled first and re-raised by Close() once shutdown finishes; the
    /// _shutdownCompleted check lets that second pass through so the window actually closes.
    /// </summary>
    private async void MainWindow_Closing(object? sender, WindowClosingEventArgs e)
    {
        if (_shutdownCompleted) return;
        e.Cancel = true;
        // Update restart is a graceful shutdown too. It must persist
        // layout/runtime state and stop services before Velopack launches
        // the staged version.
        if (_shutdownStarted || _updateCloseInProgress) return;
        try
        {
            if (_updateRestartRequested)
            {
                _updateCloseInProgress = true;
                DesktopUpdateSnapshot snapshot = await _updateController.ApplyAfterShutdownAsync(
                    true,
                    () => PrepareShutdownAsync());
                // The status here decides the path: only Applying falls through to mark
                // shutdown complete and close the window.
                if (snapshot.Status != DesktopUpdateStatus.Applying)
                {
                    // Any result other than Applying means this
                    // attempted restart ended and ordinary close handling may continue.
                    _updateRestartRequested = false;
                    ResetLifecycleProgress();
                    PresentUpdate(snapshot);
                    return;
                }
                PresentUpdate(snapshot);
            }
            else if (!await PrepareShutdownAsync())
                return;
            _shutdownCompleted = true;
            if (_returnToActivationAfterShutdown)
            {
                CommercialAccessRevokedAfterShutdown?.Invoke();
            }
            Close();
        }
        catch (Exception ex)
        {
            // During an update restart the flags stay set and the failure is reported through the
            // update dialog, not the status bar.
            if (_updateRestartRequested)
                await PresentUpdateRestartFailureAsync(Loc.Text("Core_ShutdownOrUpdaterStartupFailed_7749e3") + ex.Message);
            else
            {
                // Clearing the flag and re-enabling the window lets the user retry closing after a
                // failed shutdown.
                _shutdownStarted = false;
                IsEnabled = true;
                if (DataContext is MainWindowViewModel viewModel)
                    viewModel.StatusMessage = Loc.Text("Core_ClosingStopped_d9cca9") + ex.Message;
            }
        }
        finally
        {
            _updateCloseInProgress = false;
            // Runs on every exit path, including the early returns inside try, so progress is
            // reset unless the window is closing or startup owns the overlay.
            if (!_shutdownCompleted
                && LifecycleOverlay.Mode != LifecycleProgressMode.Startup)
            {
                // Startup owns the persistent progress shell; leave it visible
                // when the first prepare fails or is cancelled.
                ResetLifecycleProgress();
            }
        }
    }
}
