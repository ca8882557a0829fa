/*
 * Nested helper classes of MainWindow that hold the state that event handlers and delegates need,
 * plus a shared instance of stateless selectors and converters. The trackers keep references to
 * the owner window, the child window and the view model. Their lifecycle handlers read window
 * geometry, write layouts into the view model, and either queue a save or pass the save task to
 * the owner's Track methods. Two owner flags control persistence: _deskWindowLayoutsFrozen makes
 * desk handlers skip their layout writes, and _recoveringBackupPositions makes floating-window
 * saves return early. Closing handlers take a layout snapshot that the matching Closed handler
 * saves.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
        /// <summary>
        /// Holds parameterless-state helpers as instance methods on one shared object, so they can
        /// be passed as delegates without capturing locals.
        /// </summary>
        [Serializable]
        private sealed class StaticLambdas
        {
            /// <summary>
            /// The methods read no fields, so this single instance serves every caller.
            /// </summary>
            public static readonly StaticLambdas Instance = new StaticLambdas();
            
            /// <summary>
            /// Predicate that passes the control and the "chart-interaction" class name to
            /// HasClass.
            /// </summary>
            internal bool IsChartInteraction(Control ancestor) => HasClass(ancestor, "chart-interaction");
            
            /// <summary>
            /// Selects the window from a (window, placement) pair like the values held in
            /// _deskWindows.
            /// </summary>
            internal Window WindowOf((Window, DeskWindowPlacementState) value) => value.Item1;
            
            /// <summary>
            /// Pairs a window with its IsEnabled value as read at the moment of the call.
            /// </summary>
            internal (Window, bool) CaptureEnabledState(Window window) => (window, window.IsEnabled);
            
            /// <summary>
            /// Builds a screen area from the working area, not the full bounds, together with the
            /// scaling factor and the primary flag.
            /// </summary>
            internal WorkspaceScreenArea ToScreenArea(Avalonia.Platform.Screen screen) => new WorkspaceScreenArea(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary);
            
            /// <summary>
            /// Same conversion as ToScreenArea.
            /// </summary>
            internal WorkspaceScreenArea ToScreenAreaForLayout(Avalonia.Platform.Screen screen) => new WorkspaceScreenArea(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary);
            
            /// <summary>
            /// Forwards a key press to the given window's OnCardDragKeyDown.
            /// </summary>
            internal void ForwardCardDragKeyDown(MainWindow window, KeyEventArgs e) => window.OnCardDragKeyDown(e);
            
            /// <summary>
            /// Key selector returning a bar's UTC timestamp.
            /// </summary>
            internal DateTimeOffset TimestampOf(RealtimeBarSnapshot b) => b.TimestampUtc;
            
            internal DateTimeOffset TimestampOfBar(RealtimeBarSnapshot b) => b.TimestampUtc;
            
            /// <summary>
            /// Reads FirstReceivedAtUtc through Value, so every execution passed in must have that
            /// timestamp set.
            /// </summary>
            internal DateTimeOffset FirstReceivedOf(ObservedExecution e) => e.FirstReceivedAtUtc.Value;
            
            internal WorkspaceScreenArea ToScreenAreaForWindow(Avalonia.Platform.Screen screen) => new WorkspaceScreenArea(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary);
            
            /// <summary>
            /// Filter that keeps only layouts marked open.
            /// </summary>
            internal bool IsOpenLayout(KeyValuePair<string, DeskWindowLayout> pair) => pair.Value.IsOpen;
            
            internal string LayoutKey(KeyValuePair<string, DeskWindowLayout> pair) => pair.Key;
            
            /// <summary>
            /// Empty action for places that require a delegate but have nothing to do.
            /// </summary>
            internal void NoOp()
            {
            }
        }
        
        /// <summary>
        /// State shared by the steps of one shutdown: the owner, the phase timing list, the start
        /// of the current phase and whether the local save succeeded.
        /// </summary>
        private sealed class ShutdownTimingScope
        {
            public MainWindow owner;
            
            public List<(string Phase, string Outcome, double Milliseconds)> timings;
            
            /// <summary>
            /// Stopwatch timestamp marking the start of the phase being timed; it must be set
            /// before the first RecordPhase call.
            /// </summary>
            public long phaseStarted;
            
            public bool localSaved;
            
            /// <summary>
            /// Records the time since phaseStarted and then moves phaseStarted to now, so
            /// consecutive phases tile without gaps. Example: a phase ending 120 ms after the
            /// previous call is stored as 120, and the next phase is timed from that same
            /// timestamp.
            /// </summary>
            internal void RecordPhase(string phase, string outcome = "completed")
            {
                var now = Stopwatch.GetTimestamp();
                timings.Add((phase, outcome, Stopwatch.GetElapsedTime(phaseStarted, now).TotalMilliseconds));
                phaseStarted = now;
            }
            
            /// <summary>
            /// Hands the localSaved flag to the market cloud shutdown; the resulting upload may be
            /// null.
            /// </summary>
            internal Task<MarketClosingUpload?> StopMarketCloud() => owner._marketCloud.StopForShutdownAsync(localSaved);
        }
        
        /// <summary>
        /// Card and view model shared by every item built for one interval menu.
        /// </summary>
        private sealed class IntervalMenuScope
        {
            public InstrumentCardViewModel card;
            
            public MainWindowViewModel vm;
            
            internal MenuItem CreateIntervalMenuItem(ChartBarIntervalOptionViewModel option)
            {
                    // The auto item is checked when native auto interval is on. A fixed item is
                    // checked only when auto is off and its interval equals the card's, so the
                    // auto item and a fixed item are never checked together. Example: auto off and
                    // a card interval of 5 minutes checks only the 5-minute item.
                    var selected = option.IsAuto
                        ? card.LatestState.Preferences.Chart.NativeAutoInterval
                        : !card.LatestState.Preferences.Chart.NativeAutoInterval
                            && card.ChartBarInterval == option.Interval;
                    var item = new MenuItem { Header = option.Label, Icon = selected ? "✓" : null };
                    // Choosing auto sends a null interval; any other item sends its own interval.
                    item.Click += async (_, _) => await vm.SetNativeChartIntervalAsync(card, option.IsAuto ? null : option.Interval);
                    return item;
            }
        }
        
        /// <summary>
        /// Pairs one acquisition-hours choice with the card and view model of the menu that shows
        /// it.
        /// </summary>
        private sealed class AcquisitionHoursScope
        {
            public bool extended;
            
            public MainWindow.IntervalMenuScope menuScope;
            
            /// <summary>
            /// Passes this item's extended flag for the menu's card to the view model.
            /// </summary>
            internal async void OnAcquisitionHoursClick(object? sender, RoutedEventArgs e) => await menuScope.vm.SetInstrumentAcquisitionHoursAsync(menuScope.card, extended);
        }
        
        /// <summary>
        /// Matches floating trade positions by instrument key, ignoring case.
        /// </summary>
        private sealed class TradePositionKeyMatch
        {
            public string key;
            
            internal bool Matches(FloatingTradeWindowPosition position) => position.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Keeps executions first received strictly after now; equal timestamps and a null
        /// FirstReceivedAtUtc both fail the comparison.
        /// </summary>
        private sealed class ExecutionsAfter
        {
            public DateTimeOffset now;
            
            internal bool IsAfter(ObservedExecution e) => e.FirstReceivedAtUtc > now;
        }
        
        /// <summary>
        /// Tracks one desk window under its key. It restores the saved placement on open and writes
        /// placement changes into the workspace, and on close it records the window as closed
        /// unless layouts are frozen.
        /// </summary>
        private sealed class DeskWindowTracker
        {
            public string key;
            
            /// <summary>
            /// False until the first Opened event; RefreshSavedLayout reads it to decide whether to
            /// reload the saved layout.
            /// </summary>
            public bool hasOpened;
            
            public DeskWindowLayout saved;
            
            public MainWindowViewModel workspace;
            
            public Window window;
            
            public MainWindow owner;
            
            public DeskWindowPlacementState placement;
            
            /// <summary>
            /// Updates the saved layout from the workspace just before the window is placed.
            /// </summary>
            internal void RefreshSavedLayout()
            {
                // For Debug and Events the layout is reloaded only after the window has opened
                // before, so the first open keeps the layout held at creation. A missing workspace
                // entry keeps the current one.
                if ((key == "Debug" || key == "Events"))
                {
                    if (hasOpened)
                    {
                        saved = workspace.SavedDeskWindows.GetValueOrDefault(key) ?? saved;
                    }
                    
                    return;
                }
                
                // Other keys keep their saved layout unchanged. The exception is HeatMap when the
                // saved heat map layout has regional positions.
                if ((key != "HeatMap" || (HeatMapRegionalPositions.Read(workspace.SavedHeatMapLayout).Count == 0)))
                {
                    return;
                }
                
                var map = workspace.HeatMapLayout;
                // The base layout is the workspace entry, then the held layout, then the window's
                // current geometry. Position and size are then replaced by the heat map layout's
                // values while other properties stay.
                saved = (workspace.SavedDeskWindows.GetValueOrDefault(key) ?? saved ?? Geometry(window)) with
                {
                    X = map.X,
                    Y = map.Y,
                    Width = map.Width,
                    Height = map.Height
                };
            }
            
            /// <summary>
            /// Skipped while layouts are frozen or the window is hidden. Otherwise it records the
            /// current geometry and state as a visible layout and queues a save.
            /// </summary>
            internal void CapturePlacement()
            {
                if (((owner._deskWindowLayoutsFrozen || !window.IsVisible)))
                {
                    return;
                }
                
                placement.Observe(Geometry(window), window.WindowState);
                workspace.UpdateDeskWindowLayout(key, placement.Capture(true));
                owner.QueueDeskWindowSave();
            }
            
            /// <summary>
            /// Marks the window as opened, then fits any saved layout to the current screens and
            /// minimum size before applying it. The geometry capture is posted to the dispatcher
            /// instead of running inline.
            /// </summary>
            internal void OnOpened(object? sender, EventArgs e)
            {
                RefreshSavedLayout();
                hasOpened = true;
                if ((saved != null))
                {
                    // X and Y pass through int?, which drops fractions: 120.7 becomes 120 and null
                    // stays null. Missing width or height falls back to the window's current size.
                    var startupResult = new WorkspaceWindowPlacementWorkflow().Apply(
                        new WindowLayoutDocument
                        {
                            Width = saved.Width ?? window.Width,
                            Height = saved.Height ?? window.Height,
                            X = (double?)((int?)saved.X),
                            Y = (double?)((int?)saved.Y),
                            IsMaximized = saved.IsMaximized
                        },
                        window.Screens.All.Select(screen => new WorkspaceScreenArea(screen.WorkingArea.X,
                            screen.WorkingArea.Y,
                            screen.WorkingArea.Width,
                            screen.WorkingArea.Height,
                            screen.Scaling,
                            screen.IsPrimary)).ToArray(),
                        window.MinWidth,
                        window.MinHeight);
                    // Width, height and position are applied only when the workflow returns them;
                    // otherwise the window keeps its current value.
                    if ((startupResult.Width is double width))
                    {
                        window.Width = width;
                    }
                    
                    if ((startupResult.Height is double height))
                    {
                        window.Height = height;
                    }
                    
                    if ((startupResult.Position is { } position))
                    {
                        window.Position = new PixelPoint(position.X, position.Y);
                    }
                    
                    // The size and position are recorded as Normal-state geometry before any
                    // maximize, so placement holds restore bounds and not the maximized ones.
                    placement.Observe(new DeskWindowLayout
                    {
                        Width = window.Width,
                        Height = window.Height,
                        X = window.Position.X,
                        Y = window.Position.Y
                    }, WindowState.Normal);
                    if (startupResult.ShouldMaximize)
                    {
                        window.WindowState = WindowState.Maximized;
                    }
                }
                
                Dispatcher.UIThread.Post(() =>
                {
                    CapturePlacement();
                }, DispatcherPriority.Loaded);
            }
            
            /// <summary>
            /// A window state change triggers a deferred capture.
            /// </summary>
            internal void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
            {
                if ((e.Property == Window.WindowStateProperty))
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        CapturePlacement();
                    }, DispatcherPriority.Loaded);
                }
                
                // Visibility changes are written directly with the new visible flag, because
                // CapturePlacement skips hidden windows. Without this, hiding a window would never
                // be recorded.
                if (((e.Property == Visual.IsVisibleProperty) && !owner._deskWindowLayoutsFrozen))
                {
                    workspace.UpdateDeskWindowLayout(key, placement.Capture(window.IsVisible));
                    owner.QueueDeskWindowSave();
                }
            }
            
            internal void OnPositionChanged(object? sender, PixelPointEventArgs e)
            {
                CapturePlacement();
            }
            
            /// <summary>
            /// Same guard as CapturePlacement, but the width and height come from the event's
            /// ClientSize instead of from Geometry.
            /// </summary>
            internal void OnResized(object? sender, WindowResizedEventArgs e)
            {
                if ((owner._deskWindowLayoutsFrozen || !window.IsVisible))
                {
                    return;
                }
                
                placement.Observe(Geometry(window) with { Width = e.ClientSize.Width, Height = e.ClientSize.Height }, window.WindowState);
                workspace.UpdateDeskWindowLayout(key, placement.Capture(true));
                owner.QueueDeskWindowSave();
            }
            
            /// <summary>
            /// Detaches all five handlers this tracker attached.
            /// </summary>
            internal void OnClosed(object? sender, EventArgs e)
            {
                window.Opened -= OnOpened;
                window.PropertyChanged -= OnPropertyChanged;
                window.PositionChanged -= OnPositionChanged;
                window.Resized -= OnResized;
                window.Closed -= OnClosed;
                // Continues only when _deskWindows still maps the key to this exact window, so
                // closing a window that was replaced under the same key leaves the newer entry
                // alone.
                if (((!owner._deskWindows.TryGetValue(key, out var current) || (current.Item1 != window))))
                {
                    return;
                }
                
                owner._deskWindows.Remove(key);
                // While frozen, the key is remembered in _deskWindowsClosedWhileFrozen and nothing
                // is saved.
                if (owner._deskWindowLayoutsFrozen)
                {
                    owner._deskWindowsClosedWhileFrozen.Add(key);
                    return;
                }
                
                // Records the last placement with the window marked closed.
                workspace.UpdateDeskWindowLayout(key, placement.Capture(false));
                owner.QueueDeskWindowSave();
            }
        }
        
        /// <summary>
        /// Connects the floating dashboard window to layout saving and supplies the trading
        /// window's observation and capacity.
        /// </summary>
        private sealed class DashboardWindowTracker
        {
            public MainWindow owner;
            
            public FloatingDashboardLayoutDocument closingLayout;
            
            public DashboardWindow window;
            
            /// <summary>
            /// Null when there is no trading window.
            /// </summary>
            internal AutoTradeLegacySignalProjection.DashboardObservation? DashboardObservation() => owner._tradingWindow?.DashboardObservation;
            
            internal AutoTradeLegacySignalProjection.DashboardCapacity? DashboardCapacity() => owner._tradingWindow?.DashboardCapacity;
            
            /// <summary>
            /// Locked when floating positions are frozen or the view model's layout is locked.
            /// Without a MainWindowViewModel data context, only the freeze counts.
            /// </summary>
            internal bool IsPositionLocked()
            {
                return this.owner.FloatingPositionsFrozen || (this.owner.DataContext as MainWindowViewModel)?.LayoutLocked == true;
            }
            
            /// <summary>
            /// Snapshots the layout while the window is closing, for the save that runs after
            /// Closed.
            /// </summary>
            internal void OnClosing(object? sender, WindowClosingEventArgs e)
            {
                if ((owner.DataContext is MainWindowViewModel viewModel))
                {
                    closingLayout = window.CaptureLayout(viewModel.FloatingDashboardLayout);
                }
            }
            
            /// <summary>
            /// Returns without saving when there is no MainWindowViewModel or backup positions are
            /// being recovered. A closing save uses the snapshot when one exists, otherwise a live
            /// capture. Failures become a status message rather than propagating to the tracked
            /// task.
            /// </summary>
            internal async Task SaveLayoutAsync(bool closing = false)
            {
                if ((!(owner.DataContext is MainWindowViewModel viewModel) || owner._recoveringBackupPositions))
                {
                    return;
                }
                
                try
                {
                    await viewModel.SaveFloatingDashboardLayoutAsync((((closing && (closingLayout != null))) ? closingLayout : window.CaptureLayout(viewModel.FloatingDashboardLayout)));
                }
                catch (Exception ex)
                {
                    viewModel.StatusMessage = Loc.Format("Core_DashboardLayoutCouldNotBe_f762b2", ex.Message);
                }
            }
            
            /// <summary>
            /// Each move or resize starts a save; nothing here merges them.
            /// </summary>
            internal void OnMovedOrResized(object? sender, EventArgs e)
            {
                owner.TrackFloatingWindowTaskAsync(SaveLayoutAsync());
            }
            
            /// <summary>
            /// Clears the owner's reference before saving with the closing snapshot.
            /// </summary>
            internal void OnClosed(object? sender, EventArgs e)
            {
                owner._dashboardWindow = null;
                owner.TrackFloatingWindowTaskAsync(SaveLayoutAsync(true));
            }
        }
        
        /// <summary>
        /// Supplies the clock window with live view model values through delegates and saves its
        /// layout. Each getter reads the view model when it is called, not when the tracker is
        /// built.
        /// </summary>
        private sealed class ClockWindowTracker
        {
            public MainWindowViewModel viewModel;
            
            public MainWindow owner;
            
            public FloatingClockLayoutDocument closingLayout;
            
            public ClockWindow window;
            
            internal IReadOnlyList<MarketPulseItemViewModel> MarketPulseItems() => viewModel.MarketPulseItems;
            
            internal BrokerSessionSnapshot? ClockSession() => viewModel.ClockSession;
            
            internal decimal? ClockTrendValue() => viewModel.ClockTrendValue;
            
            /// <summary>
            /// Falls back to Both when no highlight mode is selected.
            /// </summary>
            internal QuoteHighlightMode HighlightMode() => viewModel.QuoteHighlightMode?.Mode ?? QuoteHighlightMode.Both;
            
            internal int HighlightDurationMs() => viewModel.QuoteHighlightDurationMs;
            
            internal AppearanceThemeOption? AppearanceTheme() => viewModel.SelectedAppearanceTheme;
            
            internal bool IsPositionLocked() => (owner.FloatingPositionsFrozen || viewModel.LayoutLocked);
            
            /// <summary>
            /// Snapshot of the clock layout taken during closing.
            /// </summary>
            internal void OnClosing(object? sender, WindowClosingEventArgs e)
            {
                closingLayout = window.CaptureLayout(viewModel.FloatingClockLayout);
            }
            
            /// <summary>
            /// Same save pattern as the dashboard: skipped during backup recovery, with the
            /// snapshot used on close and errors shown as status.
            /// </summary>
            internal async Task SaveLayoutAsync(bool closing = false)
            {
                if (owner._recoveringBackupPositions)
                {
                    return;
                }
                
                try
                {
                    await viewModel.SaveFloatingClockLayoutAsync((((closing && (closingLayout != null))) ? closingLayout : window.CaptureLayout(viewModel.FloatingClockLayout)));
                }
                catch (Exception ex)
                {
                    viewModel.StatusMessage = Loc.Format("Core_ClockLayoutCouldNotBe_d4fbd5", ex.Message);
                }
            }
            
            internal void OnPositionChanged(object? sender, EventArgs e)
            {
                owner.TrackFloatingWindowTaskAsync(SaveLayoutAsync());
            }
            
            /// <summary>
            /// Clears the owner's reference, then saves the closing layout.
            /// </summary>
            internal void OnClosed(object? sender, EventArgs e)
            {
                owner._clockWindow = null;
                owner.TrackFloatingWindowTaskAsync(SaveLayoutAsync(true));
            }
        }
        
        /// <summary>
        /// Feeds the week view window the state of one card and saves its layout.
        /// </summary>
        private sealed class WeekViewWindowTracker
        {
            public MainWindowViewModel viewModel;
            
            public InstrumentCardViewModel card;
            
            public MainWindow owner;
            
            public FloatingWeekViewLayoutDocument closingLayout;
            
            public WeekViewWindow window;
            
            /// <summary>
            /// Returns null once the card is no longer in Instruments, so the window stops
            /// receiving state for a removed card.
            /// </summary>
            internal InstrumentRuntimeState? CurrentState()
            {
                return viewModel.Instruments.Contains(card) ? card.LatestState : null;
            }
            
            internal bool IsPositionLocked() => (owner.FloatingPositionsFrozen || viewModel.LayoutLocked);
            
            internal InstrumentRuntimeState? CurrentChartState()
            {
                return viewModel.Instruments.Contains(card) ? card.LatestState : null;
            }
            
            /// <summary>
            /// Snapshot of the week view layout taken during closing.
            /// </summary>
            internal void OnClosing(object? sender, WindowClosingEventArgs e)
            {
                closingLayout = window.CaptureLayout(viewModel.FloatingWeekViewLayout);
            }
            
            /// <summary>
            /// Skipped during backup recovery. A closing save uses the snapshot when present, and
            /// errors become a status message.
            /// </summary>
            internal async Task SaveLayoutAsync(bool closing = false)
            {
                if (owner._recoveringBackupPositions)
                {
                    return;
                }
                
                try
                {
                    await viewModel.SaveFloatingWeekViewLayoutAsync((((closing && (closingLayout != null))) ? closingLayout : window.CaptureLayout(viewModel.FloatingWeekViewLayout)));
                }
                catch (Exception ex)
                {
                    viewModel.StatusMessage = Loc.Format("Core_WeekviewLayoutCouldNotBe_5be253", ex.Message);
                }
            }
            
            internal void OnPositionChanged(object? sender, EventArgs e)
            {
                owner.TrackFloatingWindowTaskAsync(SaveLayoutAsync());
            }
            
            internal void OnClosed(object? sender, EventArgs e)
            {
                owner._weekViewWindow = null;
                owner.TrackFloatingWindowTaskAsync(SaveLayoutAsync(true));
            }
        }
        
        /// <summary>
        /// Serves one manual trade window identified by instrument key. It looks the card up by key
        /// on every call, so it follows whichever card currently carries that key.
        /// </summary>
        private sealed class ManualTradeWindowTracker
        {
            public MainWindowViewModel viewModel;
            
            public string key;
            
            public MainWindow owner;
            
            public ManualTradeWindow window;
            
            /// <summary>
            /// Case-insensitive key match; returns null when no card has the key.
            /// </summary>
            internal InstrumentCardViewModel? FindCard() => viewModel.Instruments.FirstOrDefault(item => item.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase));
            
            /// <summary>
            /// Gives the window delegates for current state, whether a paper draft can open, and
            /// opening one. All three resolve the card afresh on each call.
            /// </summary>
            internal void BindInstrument(ManualTradeWindow target)
            {
                target.SetInstrument(() =>
                {
                    return FindCard()?.LatestState;
                }, CanOpenDraft, OpenDraft);
            }
            
            internal bool CanOpenDraft()
            {
                return FindCard() is { } card && owner.CanOpenPaperDraft(viewModel, card);
            }
            
            /// <summary>
            /// False when the card is missing or the owner declines to open the draft.
            /// </summary>
            internal bool OpenDraft(OrderDirection direction)
            {
                return FindCard() is { } card && owner.OpenPaperDraftFromCard(viewModel, card, key, direction);
            }
            
            internal bool IsLayoutLocked() => viewModel.LayoutLocked;
            
            /// <summary>
            /// Captures this window's layout and applies the same presentation to every other open
            /// trade window before saving, so all trade windows share one presentation. Returns
            /// early during backup recovery, and errors become a status message.
            /// </summary>
            internal async Task SaveLayoutAsync()
            {
                try
                {
                    if (owner._recoveringBackupPositions)
                    {
                        return;
                    }
                    
                    var capturedPresentation = window.CaptureLayout(viewModel.FloatingTradeLayout, key);
                    foreach (var otherTradeWindow in owner._manualTradeWindows.Values.Where(other => !ReferenceEquals(other, window)))
                    {
                        otherTradeWindow.ApplyPresentation(capturedPresentation);
                    }
                    
                    await viewModel.SaveFloatingTradeLayoutAsync(capturedPresentation);
                }
                catch (Exception exc)
                {
                    viewModel.StatusMessage = Loc.Format("Core_TradeLayoutCouldNotBe_b7f906", exc.Message);
                }
            }
            
            internal void OnLayoutChanged(object? sender, EventArgs e)
            {
                owner.TrackTradeWindowTaskAsync(SaveLayoutAsync());
            }
            
            /// <summary>
            /// Sends the depth visibility for this key; a failure reports whether depth was being
            /// started or stopped.
            /// </summary>
            internal async Task SetDepthVisibleAsync(bool visible)
            {
                try
                {
                    await viewModel.SetTradeDepthVisibleAsync(key, visible);
                }
                catch (Exception exc)
                {
                    viewModel.StatusMessage = Loc.Format("Core_TradeDepthCouldNotBe_975e28", visible ? Loc.Text("Core_Started_03494a") : Loc.Text("Core_Stopped_8322e8"), exc.Message);
                }
            }
            
            /// <summary>
            /// Showing the window starts depth and hiding it stops it.
            /// </summary>
            internal void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs args)
            {
                if ((args.Property == Visual.IsVisibleProperty))
                {
                    _ = owner.TrackTradeWindowTaskAsync(SetDepthVisibleAsync(window.IsVisible));
                }
            }
            
            /// <summary>
            /// Removes the registry entry only if it still points to this window. Depth is then
            /// stopped and the layout saved whether or not the entry was removed.
            /// </summary>
            internal void OnClosed(object? sender, EventArgs e)
            {
                if ((owner._manualTradeWindows.TryGetValue(key, out var current) && ReferenceEquals(current, window)))
                {
                    owner._manualTradeWindows.Remove(key);
                }
                
                owner.TrackTradeWindowTaskAsync(SetDepthVisibleAsync(false));
                owner.TrackTradeWindowTaskAsync(SaveLayoutAsync());
            }
        }
        
        private sealed partial class HeatMapWindowTracker
        {
            /// <summary>
            /// Owner window used for the freeze flag and data context in the heat map handlers.
            /// </summary>
            public MainWindow owner;
            
            public HeatMapLayoutDocument closingLayout;
            
            public HeatMapWindow window;
            
            /// <summary>
            /// Same locking rule as the dashboard tracker: frozen positions, or a locked layout
            /// when the data context is a MainWindowViewModel.
            /// </summary>
            internal bool IsPositionLocked()
            {
                return this.owner.FloatingPositionsFrozen || (this.owner.DataContext as MainWindowViewModel)?.LayoutLocked == true;
            }
            
            /// <summary>
            /// Snapshots the heat map layout during closing when a MainWindowViewModel is present;
            /// otherwise closingLayout keeps its earlier value.
            /// </summary>
            internal void OnClosing(object? sender, WindowClosingEventArgs e)
            {
                if ((this.owner.DataContext is MainWindowViewModel viewModel))
                {
                    this.closingLayout = this.window.CaptureLayout(viewModel.HeatMapLayout);
                }
            }
        }
}
