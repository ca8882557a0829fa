/*
 * Drives the main window's update card, the dragging and selection of instrument cards, and the
 * embedded web chart pane. The update card displays a DesktopUpdateSnapshot as text, a badge
 * colour, a tooltip and an enabled action button; its click handler checks for, downloads or
 * applies an update through the shell controller. Instrument cards move through a press, move,
 * release or capture-lost sequence, and they share the _drag* fields and the
 * _releasingPointerCapture flag. The chart pane loads a new HTML document on each navigation,
 * bumps a version counter, and pushes chart state when navigation completes, on bridgeReady
 * messages and on a one-second timer.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using TALRIVO.Application.Updates;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.ViewModels;
using DorneRa.Desktop.Updates;
using System;
using Avalonia.Interactivity;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.IB.Session;

namespace DorneRa.Desktop;

public partial class MainWindow
{
    /// <summary>
    /// Maps each update status to localized card text; unknown statuses fall back to the idle text.
    /// The Downloading text reads the _downloadProgress field rather than snapshot.ProgressPercent,
    /// so callers must set that field before calling this.
    /// </summary>
    private string ResolveUpdateStatusText(DesktopUpdateSnapshot snapshot) => snapshot.Status switch
    {
        DesktopUpdateStatus.Disabled => Localization.Loc.Text("Shell_UpdateCardDisabled"),
        DesktopUpdateStatus.NotInstalled => Localization.Loc.Text("Shell_UpdateCardNotInstalled"),
        DesktopUpdateStatus.Checking => Localization.Loc.Text("Shell_UpdateCardChecking"),
        DesktopUpdateStatus.UpToDate => Localization.Loc.Text("Shell_UpdateCardCurrent"),
        DesktopUpdateStatus.Available => Localization.Loc.Text("Shell_UpdateCardAvailable"),
        DesktopUpdateStatus.Downloading => Localization.Loc.Format("Shell_UpdateCardDownloading", _downloadProgress),
        DesktopUpdateStatus.ReadyToApply => Localization.Loc.Text("Shell_UpdateCardReady"),
        DesktopUpdateStatus.Applying => Localization.Loc.Text("Shell_UpdateCardApplying"),
        DesktopUpdateStatus.Failed => Localization.Loc.Text("Shell_UpdateCardFailed"),
        _ => Localization.Loc.Text("Shell_UpdateCardIdle"),
    };

    /// <summary>
    /// Shows an in-flight download percentage without replacing the whole snapshot.
    /// </summary>
    private void PresentDownloadProgress(int value)
    {
        // Out-of-range reports are clamped, so 130 shows as 100 and -5 as 0; the field is set
        // before the status text is resolved because that text reads it.
        _downloadProgress = Math.Clamp(value, 0, 100);
        if (_presentedUpdateSnapshot is not null)
        {
            // The record copy keeps the snapshot's other fields and only marks it Downloading with
            // the new percent.
            _presentedUpdateSnapshot = _presentedUpdateSnapshot with
            {
                Status = DesktopUpdateStatus.Downloading,
                ProgressPercent = _downloadProgress,
            };
            UpdateStatusText.Text = ResolveUpdateStatusText(_presentedUpdateSnapshot);
        }

        // The badge is set even when no snapshot has been presented yet.
        SetUpdateBadgeState(DesktopUpdateStatus.Downloading);
        // This comes after SetUpdateBadgeState on purpose, because that call also sets the text
        // foreground from a theme brush; this explicit brush then overrides it.
        UpdateStatusText.Foreground = new SolidColorBrush(Color.Parse("#85BFFF"), 1);
        ToolTip.SetTip(UpdateStatusCard, Localization.Loc.Format("Core_DownloadingTheVerifiedDorneRa_44a936", _downloadProgress));
    }

    /// <summary>
    /// Keeps the compact update card explainable without expanding the title bar.
    /// </summary>
    private void RefreshUpdateCardToolTip(string updateMessage)
    {
        // An up-to-date card has no tooltip at all.
        if (_presentedUpdateSnapshot?.Status is DesktopUpdateStatus.UpToDate)
        {
            ToolTip.SetTip(UpdateStatusCard, null);
            return;
        }

        // The tooltip always has a version line and a status line, and the status line falls back
        // to a localized "not available" text when the message is blank; the commercial status is
        // appended only when present, and all lines are joined with newlines.
        var lines = new List<string>
        {
            $"IB Desk {BuildIdentity.Version}",
            string.IsNullOrWhiteSpace(updateMessage)
                ? Localization.Loc.Text("Core_UpdateStatusIsNotAvailable_eec04d")
                : Localization.PresentationText.Translate(updateMessage.Trim(), "Core_", "Shell_"),
        };
        if (!string.IsNullOrWhiteSpace(_commercialStatus))
        {
            lines.Add(Localization.PresentationText.Translate(_commercialStatus, "Core_", "Shell_"));
        }

        ToolTip.SetTip(UpdateStatusCard, string.Join(Environment.NewLine, lines));
    }

    /// <summary>
    /// Cancels any check still running, then swaps in a fresh source so the next check gets an
    /// uncancelled token.
    /// </summary>
    private void ResetUpdateCancellation()
    {
        _updateCancellation?.Cancel();
        _updateCancellation?.Dispose();
        _updateCancellation = new CancellationTokenSource();
    }

    /// <summary>
    /// Builds a failed snapshot at the current build version with zero progress and presents it
    /// through the normal path, so badge, button and tooltip all update together.
    /// </summary>
    private void PresentUpdateFailure(string message) =>
        PresentUpdate(new DesktopUpdateSnapshot
        {
            Status = DesktopUpdateStatus.Failed,
            CurrentVersion = BuildIdentity.Version,
            ProgressPercent = 0,
            UserMessage = message,
        });

    /// <summary>
    /// Set elsewhere; while it is null the update button handler does nothing.
    /// </summary>
    private DesktopUpdateShellController? _updateController;
    /// <summary>
    /// Last snapshot shown on the card; PresentDownloadProgress derives Downloading copies from it.
    /// </summary>
    private DesktopUpdateSnapshot? _presentedUpdateSnapshot;
    /// <summary>
    /// Token source for the current manual check; ResetUpdateCancellation replaces it before each
    /// check.
    /// </summary>
    private CancellationTokenSource? _updateCancellation;
    private int _downloadProgress;
    /// <summary>
    /// Set just before Close() when the user confirms applying a ready update.
    /// </summary>
    private bool _updateRestartRequested;

    /// <summary>
    /// Single entry point for showing a full snapshot, keeping text, badge, button state and
    /// tooltip consistent.
    /// </summary>
    private void PresentUpdate(DesktopUpdateSnapshot snapshot)
    {
        _presentedUpdateSnapshot = snapshot;
        // Stored before the text is resolved because the Downloading text reads this field.
        _downloadProgress = Math.Clamp(snapshot.ProgressPercent, 0, 100);
        UpdateStatusText.Text = ResolveUpdateStatusText(snapshot);
        SetUpdateBadgeState(snapshot.Status);
        // The card acts only where a check, a download or a restart can follow.
        UpdateActionButton.IsEnabled = snapshot.Status is DesktopUpdateStatus.Idle
            or DesktopUpdateStatus.UpToDate or DesktopUpdateStatus.Available
            or DesktopUpdateStatus.ReadyToApply or DesktopUpdateStatus.Failed;
        // The tooltip uses the snapshot's own user message, so a blank message gives the fallback
        // line.
        RefreshUpdateCardToolTip(snapshot.UserMessage);
    }

    /// <summary>
    /// Failed gets the negative/warning pair, every in-progress or available state gets the
    /// positive/accent pair, and every other status gets the neutral surface pair.
    /// </summary>
    private void SetUpdateBadgeState(DesktopUpdateStatus status)
    {
        var (background, foreground) = status switch
        {
            DesktopUpdateStatus.Failed => ("ThemeNegativeMutedBrush", "ThemeWarningBrush"),
            DesktopUpdateStatus.Available or DesktopUpdateStatus.Downloading or DesktopUpdateStatus.ReadyToApply
                or DesktopUpdateStatus.Applying => ("ThemePositiveMutedBrush", "ThemeAccentBrush"),
            _ => ("ThemeSurface2Brush", "ThemeTextSecondaryBrush"),
        };
        // Resources are looked up by key at call time, so they follow the active theme; a key that
        // is missing or not a brush leaves null.
        UpdateStatusBadge.Background = this.FindResource(background) as IBrush;
        UpdateStatusText.Foreground = this.FindResource(foreground) as IBrush;
    }

    /// <summary>
    /// The update card's one button: it checks, downloads a verified update, or, once the update
    /// is ready and the user confirms, closes the desk so the update applies after shutdown.
    /// </summary>
    private async void OnUpdateActionClick(object? sender, RoutedEventArgs e)
    {
        // Ignored while no controller exists or once shutdown has begun, so a late click can't
        // start update work on a closing window.
        if (_updateController is null || _shutdownStarted)
            return;
        // The controller's live snapshot decides the action, not the snapshot last presented.
        var snapshot = _updateController.Snapshot;
        if (snapshot.Status == DesktopUpdateStatus.Available)
        {
            await DownloadUpdateAsync();
        }
        else if (snapshot.Status == DesktopUpdateStatus.ReadyToApply)
        {
            // Candidate version may be null; the update applies only if the dialog returns true.
            if (await new UpdateConfirmationWindow(snapshot.Candidate?.Version).ShowDialog<bool>(this))
            {
                // The flag is set before Close() so it is already true while the window closes.
                _updateRestartRequested = true;
                Close();
            }
        }
        else
        {
            // Every other status, including Failed and UpToDate, starts a fresh check.
            ResetUpdateCancellation();
            // Disabled for the length of the check; PresentUpdate re-enables it depending on the
            // resulting status.
            UpdateActionButton.IsEnabled = false;
            try
            {
                // The field was just assigned by ResetUpdateCancellation, hence the null-forgiving
                // operator.
                PresentUpdate(await _updateController.CheckAsync(_updateCancellation!.Token));
            }
            catch (OperationCanceledException)
            {
                // A cancelled check shows whatever state the controller holds instead of leaving
                // the button disabled.
                PresentUpdate(_updateController.Snapshot);
            }
        }
    }

    /// <summary>
    /// Ends a press on an instrument card: a press that moved past the threshold finishes as a
    /// drag, and any other press counts as a click that selects the card.
    /// </summary>
    private async void OnInstrumentPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm || _dragCard is null) return;
        if (sender is not Control control) return;

        // Releasing capture raises the capture-lost event; this flag makes
        // OnInstrumentPointerCaptureLost ignore that self-inflicted loss so it does not cancel the
        // drag being completed.
        _releasingPointerCapture = true;
        e.Pointer.Capture(null);
        try
        {
            if (_dragStarted)
            {
                // Card animations are restored before the final position is committed.
                RestoreCardDragTransitions();
                // The card's current preview coordinates become the final drop position.
                await vm.CompletePanelDragAsync(_dragCard, _dragCard.CanvasLeft, _dragCard.CanvasTop);
            }
            else
            {
                vm.SelectInstrumentCommand.Execute(_dragCard);
            }
        }
        finally
        {
            _releasingPointerCapture = false;
            // The finally block clears the flag and drag state even if completing the drag throws.
            ClearDragState(control);
        }

        e.Handled = true;
    }

    /// <summary>
    /// Starts a possible drag: it records where the pointer and the card began and captures the
    /// pointer, but the drag itself only begins once OnInstrumentPointerMoved sees enough movement.
    /// </summary>
    private void OnInstrumentPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left press on a card control is handled; presses that IsInteractiveCardChild
        // accepts are left to that child.
        if (DataContext is not MainWindowViewModel vm || sender is not Control control ||
            control.DataContext is not InstrumentCardViewModel card ||
            !e.GetCurrentPoint(control).Properties.IsLeftButtonPressed ||
            IsInteractiveCardChild(e.Source))
        {
            return;
        }

        // A double press opens the selection drawer, and it is checked before the lock so it also
        // works on a locked layout.
        if (e.ClickCount >= 2)
        {
            vm.OpenSelectionDrawerForInstrument(card);
            e.Handled = true;
            return;
        }

        // With the layout locked a press only selects, and no drag state is recorded.
        if (vm.LayoutLocked)
        {
            vm.SelectInstrumentCommand.Execute(card);
            e.Handled = true;
            return;
        }

        _dragCard = card;
        _dragControl = control;
        // The pointer origin is in workspace logical coordinates, the same space the move handler
        // measures deltas in.
        _dragPointerOrigin = GetWorkspaceLogicalPoint(e);
        _dragCardOrigin = new Point(card.CanvasLeft, card.CanvasTop);
        _dragStarted = false;
        _dragPointer = e.Pointer;
        // Capture keeps move and release events on this card even when the pointer leaves it.
        e.Pointer.Capture(control);
        e.Handled = true;
    }

    /// <summary>
    /// Marks the click handled and opens the lightweight chart for the sender's card, or for the
    /// selected card as a fallback.
    /// </summary>
    private async void OnOpenLightweightChartClick(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        await OpenChartFromButtonAsync(sender, "lightweight");
    }

    private async void OnBackfillChartClick(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        // The card comes from the button's DataContext, falling back to the selected instrument.
        if (!TryResolveActionCard(sender, out var viewModel, out var card)) return;

        try
        {
            // The backfilled bars are stored before navigation, so they are already set when the
            // new chart document loads.
            var result = await viewModel.BackfillChartAsync(card);
            _pendingChartBars = result.Bars;
            _activeChartCard = card;
            viewModel.ShowChart(card, "lightweight");
            NavigateChart("lightweight");
            StartChartRefreshTimer();
        }
        catch (Exception ex)
        {
            // If the backfill throws, the chart is not opened and the exception text is shown in
            // the status line.
            viewModel.StatusMessage = DorneRa.Desktop.Localization.Loc.Format("Core_ChartBackfillFailed_4d7eb3", ex.Message);
        }
    }

    /// <summary>
    /// A double tap on a search result runs the same add command as its button, but only when the
    /// command can currently execute.
    /// </summary>
    private async void OnSearchResultDoubleTapped(object? sender, TappedEventArgs e)
    {
        e.Handled = true;
        if (DataContext is not MainWindowViewModel vm ||
            !vm.AddSelectedSearchResultCommand.CanExecute(null))
        {
            return;
        }

        await vm.AddSelectedSearchResultCommand.ExecuteAsync(null);
    }

    private void OnChartPaneLightweightClick(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        SwitchChartEngine("lightweight");
    }

    /// <summary>
    /// Stopping the timer before destroying the web view means no further tick pushes state into a
    /// chart that is being torn down.
    /// </summary>
    private void OnCloseChartPaneClick(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (DataContext is MainWindowViewModel viewModel)
        {
            StopChartRefreshTimer();
            DestroyChartWebView();
            viewModel.CloseChartPane();
        }
    }

    /// <summary>
    /// Moves the captured card, but only for the control that began the drag.
    /// </summary>
    private void OnInstrumentPointerMoved(object? sender, PointerEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm || _dragCard is null ||
            sender is not Control control || control != _dragControl)
        {
            return;
        }

        // If the layout becomes locked mid-press, a started drag is cancelled and capture is
        // released; the flag stops the capture-lost handler from cancelling it a second time.
        if (vm.LayoutLocked)
        {
            if (_dragStarted)
            {
                vm.CancelPanelDrag(_dragCard);
            }

            _releasingPointerCapture = true;
            e.Pointer.Capture(null);
            _releasingPointerCapture = false;
            ClearDragState(control);
            return;
        }

        var point = GetWorkspaceLogicalPoint(e);
        var delta = point - _dragPointerOrigin;
        // The drag starts only after the pointer leaves a 4-unit box on either axis: a delta of
        // (3, 2) is ignored, while (5, 0) starts the drag.
        if (!_dragStarted)
        {
            if (Math.Abs(delta.X) <= 4 && Math.Abs(delta.Y) <= 4)
            {
                return;
            }

            _dragStarted = true;
            vm.BeginPanelDrag(_dragCard);

            if (_dragControl?.Parent is ContentPresenter presenter)
            {
                // Clearing the presenter's transitions makes the card follow the pointer without
                // easing; RestoreCardDragTransitions brings them back on release.
                presenter.Transitions = null;
            }
        }

        // Left is clamped at zero and top at -138. With an origin of (100, 50) and a delta of
        // (-150, -300), the preview lands at (0, -138).
        var nextLeft = Math.Max(0, _dragCardOrigin.X + delta.X);
        var nextTop = Math.Max(-138, _dragCardOrigin.Y + delta.Y);
        // Only the preview position changes here; the final position is committed on release.
        vm.UpdatePanelPreviewPosition(_dragCard, nextLeft, nextTop);
        e.Handled = true;
    }

    /// <summary>
    /// Builds the interval and session menu for a card's native chart each time the button is
    /// clicked, replacing any previous menu.
    /// </summary>
    private void OnNativeChartIntervalClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: InstrumentCardViewModel card } button ||
            DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        var items = viewModel.SelectedInstrumentChartBarIntervalOptions
            .Select(option =>
            {
                // The Auto entry is ticked when auto interval is on, and a fixed entry is ticked
                // only when auto is off and its interval matches the card's, so exactly one of
                // these can show a tick.
                var selected = option.IsAuto
                    ? card.LatestState.Preferences.Chart.NativeAutoInterval
                    : !card.LatestState.Preferences.Chart.NativeAutoInterval &&
                      card.ChartBarInterval == option.Interval;
                var item = new MenuItem
                {
                    Header = option.Label,
                    Icon = selected ? "✓" : null,
                };
                item.Click += async (_, _) =>
                {
                    // Choosing Auto sends a null interval; any other entry sends its own interval.
                    await viewModel.SetNativeChartIntervalAsync(
                        card,
                        option.IsAuto ? null : option.Interval);
                };
                return item;
            })
            .ToArray();

        var menuItems = items.Cast<object>().ToList();
        // The session submenu is added only for instruments that report an extended session.
        if (card.ExtendedSessionAvailable)
        {
            menuItems.Add(new Separator());
            var sessionItem = new MenuItem
            {
                Header = DorneRa.Desktop.Localization.Loc.Text("Instrument_AcquisitionHours"),
            };
            // Two entries, false then true; the one matching ExtendedSessionEnabled gets the tick.
            foreach (var extended in new[] { false, true })
            {
                var item = new MenuItem
                {
                    Header = extended ? "TradingHours" : "LiquidHours",
                    Icon = card.ExtendedSessionEnabled == extended ? "✓" : null,
                };
                item.Click += async (_, _) =>
                    await viewModel.SetInstrumentAcquisitionHoursAsync(card, extended);
                sessionItem.Items.Add(item);
            }
            menuItems.Add(sessionItem);
        }

        button.ContextMenu = new ContextMenu { ItemsSource = menuItems };
        button.ContextMenu.Open(button);
        e.Handled = true;
    }

    /// <summary>
    /// Tracks the hover over the first mini price chart inside the host, translating the pointer X
    /// into a bucket; a miss or a missing chart clears the hover.
    /// </summary>
    private void OnPriceChartPointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender is not Control { DataContext: InstrumentCardViewModel card } chartHost)
        {
            return;
        }

        var point = e.GetPosition(chartHost);
        var chart = chartHost.GetVisualDescendants()
            .OfType<MiniPriceChartControl>()
            .FirstOrDefault();
        if (chart is not null && chart.TryGetHoveredBucket(point.X, out var bucket, out var closeY))
        {
            // The chart width is passed along so the card can place its hover readout relative to
            // the chart.
            card.UpdatePriceChartHover(bucket, closeY, chart.Bounds.Width);
        }
        else
        {
            card.ClearPriceChartHover();
        }
        e.Handled = true;
    }

    private void OnPriceChartPointerExited(object? sender, PointerEventArgs e)
    {
        if (sender is Control { DataContext: InstrumentCardViewModel card })
        {
            card.ClearPriceChartHover();
        }
    }

    /// <summary>
    /// Handles capture that is lost unexpectedly. Releases made by this window set the flag and are
    /// skipped here, so only external losses cancel a started drag and clear state.
    /// </summary>
    private void OnInstrumentPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        if (_releasingPointerCapture ||
            DataContext is not MainWindowViewModel vm ||
            _dragCard is null)
        {
            return;
        }

        if (_dragStarted)
        {
            vm.CancelPanelDrag(_dragCard);
        }

        if (sender is Control control)
        {
            ClearDragState(control);
        }
    }

    private void OnWorkspaceViewportChanged(object? sender, SizeChangedEventArgs e)
    {
        if (DataContext is MainWindowViewModel vm)
        {
            SyncWorkspaceViewport(vm);
        }
    }

    /// <summary>
    /// After the splitter is released, the dragged height is stored and the layout and viewport are
    /// refreshed; a collapsed pane is left alone.
    /// </summary>
    private void OnToolPaneSplitterReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm || vm.ToolPaneCollapsed)
        {
            return;
        }

        CaptureToolPaneHeight(vm);
        ApplyToolPaneLayout(vm);
        SyncToolPaneViewport(vm);
    }

    private void OnToolPaneContentHostSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (DataContext is MainWindowViewModel vm)
        {
            SyncToolPaneViewport(vm);
        }
    }

    /// <summary>
    /// Toggles the lower tool-pane drawer from the footer tool strip.
    /// </summary>
    private void OnToggleToolPaneClick(object? sender, RoutedEventArgs e)
    {
        // No view model, nothing to toggle.
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        // The height is captured before collapsing so the expanded height can be restored later.
        if (vm.ToolPaneExpanded)
        {
            CaptureToolPaneHeight(vm);
        }

        if (vm.ToggleToolPaneCommand.CanExecute(null))
        {
            // Focus moves to whichever control stays visible: the floating handle when the toolbar
            // is hidden, otherwise the cycle button.
            vm.ToggleToolPaneCommand.Execute(null);
            (vm.ToolBarHidden ? FloatingDrawerHandle : DrawerCycleButton).Focus();
        }
    }

    /// <summary>
    /// Reacts to view model changes that need direct control work: the startup overlay status,
    /// tool-pane layout, the settings layout and scroll, and workspace zoom.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not MainWindowViewModel viewModel)
        {
            return;
        }

        // A change to SessionText while connected is used as the signal that the gateway link is
        // up; the header's session label stays, so connected or disconnected remains visible.
        if (e.PropertyName == nameof(MainWindowViewModel.SessionText)
            && viewModel.ClockSession.State == BrokerConnectionState.Connected)
        {
            // The overlay is updated only while it is visible, shutdown has not begun, and the
            // startup TWS step is active or pending.
            if (!_shutdownStarted
                && LifecycleOverlay.IsVisible
                && (LifecycleOverlay.IsStartupTwsActive
                    || LifecycleOverlay.StartupTwsPending))
            {
                LifecycleOverlay.SetStartupTwsStatus(
                    "Shell_StartupTwsSubscribing", null, true);
            }
        }

        switch (e.PropertyName)
        {
            case nameof(MainWindowViewModel.ToolPaneCollapsed):
            case nameof(MainWindowViewModel.ToolPaneHeight):
            case nameof(MainWindowViewModel.ToolBarHidden):
                // Layout work is skipped once shutdown has begun.
                if (_shutdownStarted) return;
                ApplyToolPaneLayout(viewModel);
                SyncWorkspaceViewport(viewModel);
                SyncToolPaneViewport(viewModel);
                break;

            case nameof(MainWindowViewModel.CompactServerSettingsLayout):
                ApplyServerSettingsLayout(viewModel);
                break;

            case nameof(MainWindowViewModel.IsAudioSettingsActive):
                // The settings scroller goes back to the top whenever the audio settings flag
                // changes.
                if (DeskSettings.FindControl<ScrollViewer>("SettingsScrollViewer") is { } settingsScroller)
                {
                    settingsScroller.Offset = new Vector();
                }
                break;

            case nameof(MainWindowViewModel.WorkspaceZoom):
                // Card geometry belongs to the root layout transform. The
                // viewport itself remains stable, so every zoom notification
                // must refresh the scroll extent after Avalonia has applied
                // the transformed slot width.
                Dispatcher.UIThread.Post(
                    () => SyncWorkspaceViewport(viewModel),
                    DispatcherPriority.Background);
                break;
        }
    }

    /// <summary>
    /// Handles the end of a chart document navigation; a failure is traced and shown as a status,
    /// and the document stays marked as not loaded.
    /// </summary>
    private async Task OnChartWebViewNavigationCompletedAsync(bool isSuccess)
    {
        if (!isSuccess)
        {
            ChartTrace(DorneRa.Desktop.Localization.Loc.Text("Core_ChartNavigationFailed_98bae6"));
            if (DataContext is MainWindowViewModel failedNavigationVm)
            {
                failedNavigationVm.StatusMessage = DorneRa.Desktop.Localization.Loc.Text("Core_ChartWebviewNavigationFailed_286eb8");
            }
            return;
        }

        _chartDocumentLoaded = true;
        // Send the translated text catalog before the first execution batch.
        ChartTrace($"Chart navigation completed for v{_chartDocumentVersion}.");
        await SendChartMessageAsync(new ChartBridgeMessage("setLabels", null, null, null, null, 0L, "", ChartEngineDocumentBuilder.Labels(), Localization.LocalizationService.Current.ResolvedLanguage, null, false));
        // The current chart state follows the labels, and then a retry is scheduled that is tied
        // to this document version.
        await PushCurrentChartStateAsync();
        ScheduleChartBridgeRetry(_chartDocumentVersion);
    }

    /// <summary>
    /// Loads the session history into _pendingChartBars first, then shows the pane, navigates the
    /// engine document and starts the refresh timer.
    /// </summary>
    private async Task OpenChartFromButtonAsync(object? sender, string engine)
    {
        if (!TryResolveActionCard(sender, out var viewModel, out var card)) return;
        _activeChartCard = card;

        _pendingChartBars = await viewModel.LoadChartHistoryAsync(card);
        ChartTrace($"{ResolveChartSymbol(card.Instrument)}: opening {engine} chart with {_pendingChartBars.Count} session bars.");
        viewModel.ShowChart(card, engine);
        NavigateChart(engine);
        StartChartRefreshTimer();
    }

    /// <summary>
    /// Succeeds when a view model exists and a card is found on the sender or, failing that, on the
    /// current selection.
    /// </summary>
    private bool TryResolveActionCard(
        object? sender,
        [NotNullWhen(true)] out MainWindowViewModel? viewModel,
        [NotNullWhen(true)] out InstrumentCardViewModel? card)
    {
        viewModel = DataContext as MainWindowViewModel;
        card = sender is Control { DataContext: InstrumentCardViewModel item }
            ? item
            : viewModel?.SelectedInstrument;
        return viewModel is not null && card is not null;
    }

    private void SwitchChartEngine(string engine)
    {
        if (DataContext is not MainWindowViewModel vm) return;
        vm.SwitchChartEngine(engine);
        NavigateChart(engine);
        StartChartRefreshTimer();
    }

    /// <summary>
    /// Loads a fresh chart document. Each navigation gets a new 32-digit hex context id and a
    /// higher version, and the bridge caches are reset, so nothing from an earlier document counts
    /// as already sent.
    /// </summary>
    private void NavigateChart(string engine)
    {
        var contextId = Guid.NewGuid().ToString("N");
        var document = ResolveChartEngineDocument(engine, contextId);
        // When no document is found, only a status message is set and the current chart fields
        // stay as they were.
        if (document is not { } chartDocument)
        {
            if (DataContext is MainWindowViewModel missingViewModel)
            {
                missingViewModel.StatusMessage = DorneRa.Desktop.Localization.Loc.Text("Core_ChartAssetsNotFoundBuild_052243");
            }
            return;
        }

        // Marked not loaded until navigation completes or the page reports bridgeReady, which
        // blocks timer pushes in the meantime.
        _chartDocumentLoaded = false;
        _chartDocumentVersion++;
        _chartContextId = contextId;
        _lastChartExecutionJson = "";
        // A new HTML context starts with no acknowledged chart semantics. Keeping
        // these sent-state caches across same-engine navigation can make the
        // first execution batch deceptively similar to the previous instrument.
        _lastSentChartBars = Array.Empty<ChartBridgeBar>();
        _lastSentChartPriceFormat = null;
        ChartTrace($"Navigating {engine} chart document v{_chartDocumentVersion}: {chartDocument.Html.Length} chars.");
        // The web view is created on demand before the HTML is loaded with its base URI.
        EnsureChartWebView().NavigateToString(chartDocument.Html, chartDocument.BaseUri);
    }

    /// <summary>
    /// Replaces any running timer so only one pushes state, once a second.
    /// </summary>
    private void StartChartRefreshTimer()
    {
        _chartRefreshTimer?.Stop();
        _chartRefreshTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1),
        };
        _chartRefreshTimer.Tick += async (_, _) =>
        {
            // A tick pushes nothing while the pane is hidden or the document has not loaded.
            if (DataContext is not MainWindowViewModel viewModel ||
                !viewModel.ChartPaneVisible ||
                !_chartDocumentLoaded)
            {
                return;
            }

            await PushCurrentChartStateAsync();
        };
        _chartRefreshTimer.Start();
    }

    /// <summary>
    /// Stops the timer and drops it, so a later start creates a new one.
    /// </summary>
    private void StopChartRefreshTimer()
    {
        _chartRefreshTimer?.Stop();
        _chartRefreshTimer = null;
    }

    /// <summary>
    /// Forwards WebView diagnostics and applies native state after bridgeReady.
    /// </summary>
    private async Task HandleChartWebMessageAsync(string body)
    {
        ChartTrace("Chart WebView message: " + body);
        if (DataContext is MainWindowViewModel viewModel)
        {
            // A status is written only when it differs from the last one, so a message repeated
            // each tick doesn't rewrite StatusMessage each time.
            var status = FormatChartWebMessage(body);
            if (!string.IsNullOrWhiteSpace(status) &&
                !status.Equals(_lastChartStatusSignature, StringComparison.Ordinal))
            {
                _lastChartStatusSignature = status;
                viewModel.StatusMessage = status;
            }
        }

        // A message with no readable type stops here after tracing.
        if (!TryReadChartMessageType(body, out var messageType))
        {
            return;
        }

        if (messageType.Equals("bridgeReady", StringComparison.OrdinalIgnoreCase))
        {
            // bridgeReady also marks the document loaded, so state can be pushed even if the
            // navigation-completed signal has not been handled yet.
            _chartDocumentLoaded = true;
            await PushCurrentChartStateAsync();
        }
    }
}
