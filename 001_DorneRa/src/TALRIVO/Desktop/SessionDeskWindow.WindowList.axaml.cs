using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application;

namespace TALRIVO.Desktop;

public partial class SessionDeskWindow : Window
{
    private const double MaximizedZoneChangeThresholdPx = 80d;

    public SessionDeskWindow()
    {
        AvaloniaXamlLoader.Load(this);

        Loaded += (_, _) => Activated();
        Closing += (_, e) => CanceledHandler(e);
        Closed += (_, _) => ClosedHandler();
        Opened += (_, _) =>
        {
            // Removing before adding keeps one handler if Opened fires again.
            ViewModel.PropertyChanged -= OnViewModelChanged;
            ViewModel.PropertyChanged += OnViewModelChanged;
            if (ViewModel.Windows is INotifyCollectionChanged coll)
            {
                coll.CollectionChanged -= OnWindowsCollectionChanged;
                coll.CollectionChanged += OnWindowsCollectionChanged;
            }
            ReconnectSessionWindowIdleHandler();
        };
        Closing += (_, e) =>
        {
            if (e.Cancel)
                return;
            ViewModel.PropertyChanged -= OnViewModelChanged;
            if (ViewModel.Windows is INotifyCollectionChanged coll)
                coll.CollectionChanged -= OnWindowsCollectionChanged;
            UnsubscribeSessionWindowIdleHandler();
        };
    }


    private void OnWindowsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (ViewModel.Windows is INotifyCollectionChanged coll)
        {
            coll.CollectionChanged -= OnWindowsCollectionChanged;
            coll.CollectionChanged += OnWindowsCollectionChanged;
        }
        // Reconnecting here hooks Idle on items added to the collection.
        ReconnectSessionWindowIdleHandler();
    }

    private void SessionDeskWindowIdleHandler(object? sender, EventArgs e) => IdleHandler(sender, e);

    private void Activated()
    {
        CoverPanel.IsVisible = false;
        CaptureForegroundWindow();
    }

    private void CanceledHandler(CancelEventArgs e)
    {
        const int minutes = 5;

        UserPreferenceStore prefStore = new UserPreferenceStore();
        var pref = prefStore.LoadOrCreateDefault();
        // With the preference off, the window closes without a prompt.
        if (pref.SaveSessionWindowWarning == false)
            return;

        var result = MessageDialog.ConfirmSessionWarning(
            this,
            $"Saving the session will load Velo session into memory. Retaining SW for {minutes} minutes.",
            pref);

        // Any answer other than Yes keeps the window open.
        e.Cancel = result != MessageDialog.Result.Yes;
    }

    private void SessionDeskWindow_PreviewMouseMove(object? sender, PointerEventArgs e)
    {
        // The pointer check runs only while maximized, with the cover window created but hidden.
        if (WindowState != WindowState.Maximized || _coverWindow is null || _coverWindow.IsVisible)
            return;

        var point = e.GetPosition(this);
        const double bandPx = 8;
        // The band is the last 8 px. At height 700 it is Y from 692 up to, but not including, 700.
        bool inBottomBand =
            bandPx > 0
            && point.X >= 0
            && point.X <= Bounds.Width
            && point.Y >= Bounds.Height - bandPx
            && point.Y < Bounds.Height;

        if (inBottomBand)
        {
            // The zone check runs first so that the last point stays current before the forced
            // warning returns.
            WarnIfMaximizedZoneChanged(e);
            ImmediateWarningInputSeen(forceWarning: true);
            return;
        }

        WarnIfMaximizedZoneChanged(e);
    }

    private void Window_KeyDown(object? sender, KeyEventArgs e)
    {
        if (_coverWindow is not null && _coverWindow.IsVisible)
            return;

        ImmediateWarningInputSeen(forceWarning: false);
    }

    private void WarnIfMaximizedZoneChanged(Avalonia.Input.PointerEventArgs e)
    {
        var point = e.GetPosition(this);
        // The point is stored before the early returns, so the first event after maximizing only
        // records a baseline.
        var last = _lastMaximizedEventPoint;
        _lastMaximizedEventPoint = point;

        if (WindowState != WindowState.Maximized
            || last is not { } previous
            || _coverWindow is null
            || _coverWindow.IsVisible)
            return;

        // This warns only for a downward jump of more than 80 px that ends in the bottom 80 px. At
        // height 700, Y 530 to 630 warns, and 530 to 600 does not.
        if (point.Y < Bounds.Height - MaximizedZoneChangeThresholdPx)
            return;

        if (point.Y > Bounds.Height / 2.0 && point.Y - previous.Y > MaximizedZoneChangeThresholdPx)
            WarnImmediatelyAbandoned();
    }

    private void Window_PreviewPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (_coverWindow is null || !_coverWindow.IsVisible)
            return;

        var pointInHost = e.GetPosition(CoverWindowHost);
        bool insideWarningBox =
            pointInHost.X >= 0
            && pointInHost.X <= CoverWindowHost.Bounds.Width
            && pointInHost.Y >= 0
            && pointInHost.Y <= CoverWindowHost.Bounds.Height;

        // Clicks inside the warning box reach it. Any other click restores the window from
        // maximized and shows the termination dialog.
        if (insideWarningBox)
            return;

        if (WindowState == WindowState.Maximized)
            WindowState = WindowState.Normal;

        ShowImmediateTerminationDialog();
        e.Handled = true;
    }

    private void ClosedHandler()
    {
        ResetWarningState();
        _frequentEscCount = 0;
        _lastEscLabel = null;
        KeyDown -= Window_KeyDown;
        PointerPressed -= Window_PreviewPointerPressed;
        PointerMoved -= SessionDeskWindow_PreviewMouseMove;
        UnsubscribeSessionWindowIdleHandler();

        if (ViewModel.Windows is INotifyCollectionChanged coll)
            coll.CollectionChanged -= OnWindowsCollectionChanged;

        if (_coverWindow is null)
            return;

        _coverWindow.Close();
        _coverWindow = null;
    }

    /// <summary>
    /// Only cancellation, disposal and dispatcher-operation errors are swallowed. Any other
    /// exception still propagates.
    /// </summary>
    private static IDisposable SafeSubscribe(Action a)
        => InputStateMonitor.Subscribe(ev =>
        {
            try
            {
                a();
            }
            catch (OperationCanceledException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException ex) when (ex.Message.Contains("DispatcherOperation", StringComparison.Ordinal)) { }
        });

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SessionDeskViewModel.IsExpanded))
            ReconnectSessionWindowIdleHandler();
    }

    private void UnsubscribeSessionWindowIdleHandler()
    {
        foreach (var item in ViewModel.Windows ?? Enumerable.Empty<SessionWindowViewModel>())
            item.Idle -= SessionDeskWindowIdleHandler;
        _monitor?.Dispose();
        _monitor = null;
    }

    private void ReconnectSessionWindowIdleHandler()
    {
        // Unsubscribing first keeps at most one monitor and one Idle handler per item.
        UnsubscribeSessionWindowIdleHandler();

        // No input monitor runs while the view is collapsed.
        if (!ViewModel.IsExpanded)
            return;

        _monitor = SafeSubscribe(() =>
        {
            // While the cover is visible, input counts as warning input. Otherwise it clears the
            // warning state.
            if (_coverWindow is not null && _coverWindow.IsVisible)
            {
                ImmediateWarningInputSeen(forceWarning: false);
                return;
            }

            ResetWarningState();
        });

        foreach (var item in ViewModel.Windows ?? Enumerable.Empty<SessionWindowViewModel>())
            item.Idle += SessionDeskWindowIdleHandler;
    }
}
