using System;
using Avalonia.Controls;
using Avalonia.Threading;
using System.Threading.Tasks;
using TALRIVO.Desktop.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace TALRIVO.Desktop;

public partial class SessionDeskWindow : Window
{
    public SessionDeskWindow()
    {
        InitializeComponent();

        // Do NOT load the WebView here; LoadChartOnce runs on the first window open.
        // Re-loading on subsequent ticker changes is unnecessary — the JS cascadeUpdate
        // function handles everything in-place. Loading TradingView while the window is
        // still hidden causes "TradingView library failed to load within 20 seconds"
        // because the hidden window is a low-priority WebView2 target.
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        StartOrderTimer();
        LoadChartOnce();

        // Force the Trade tab (first tab) to be selected so the user always lands there — not
        // on the Chart tab, which can appear active when the window is restored from the
        // taskbar after a strategy minimise/restore cycle drops the previous tab selection.
        if (SessionTabs != null)
        {
            foreach (var item in SessionTabs.Items)
            {
                // The tab is matched by its exact header text, so renaming "Trade" in the XAML
                // silently stops this selection.
                if (item is TabItem { Header: "Trade" } tab)
                {
                    tab.IsSelected = true;
                    break;
                }
            }
        }

        // Without a SessionDeskViewModel, no requery, front requests or order-result listening are
        // set up.
        if (DataContext is SessionDeskViewModel vm)
        {
            // Not awaited; OnOpened returns before executions are requeried.
            _ = vm.RequeryExecutionsAsync();
            vm.RequestWindowToFront += BringToFront;
            vm.PropertyChanged += OnViewModelPropertyChanged;

            // Listen for order-result notifications from the strategy form so the window
            // pops to the front when a server error or rejection arrives.
            WeakReferenceMessenger.Default.Register<SessionOrderResultMsg>(this, static (recipient, msg) =>
            {
                // The lambda is static and gets the window back as the registered recipient, so
                // the cast always succeeds and no closure holds this window.
                var self = (SessionDeskWindow)recipient;
                var deskVm = self.DataContext as SessionDeskViewModel;
                // DataContext is read when the message arrives, so only results for this desk's
                // current instrument raise the window.
                if (deskVm != null && deskVm.InstrumentId == msg.InstrumentId)
                    self.BringToFront();
            });
        }
    }

    /// <summary>
    /// Brings the window to the front: shows it if hidden, restores it if minimised,
    /// activates it and briefly pulses <see cref="Window.Topmost"/> so it rises above
    /// other applications.
    /// </summary>
    private void BringToFront()
    {
        if (!IsVisible)
        {
            Show();
        }

        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
        Topmost = true;

        _ = Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Give Windows time to finalise z-order before we drop Topmost again.
            Topmost = false;
        },
        DispatcherPriority.Background);
    }

    /// <summary>
    /// Holding the bridge in a field keeps it reachable for the window's lifetime.
    /// </summary>
    private TALRIVO.Desktop.Charting.TradingViewChartBridge? _tvBridge;
    // One-time WebView initialisation guard, set on the first window open.
    // Subsequent ticker changes use XHR cascade, not NavigateToString.
    private bool _chartInitialized;

    /// <summary>Guards against the overlay removal animation being triggered more than once
    /// (e.g. when both TvReady and the 15-second timeout fire in sequence).</summary>
    private bool _chartReady;

    /// <summary>
    /// Loads the TradingView chart exactly once — on first window open when the WebView2
    /// infrastructure is already warm from market selection. No-ops on subsequent calls.
    /// This avoids the "library failed to load within 20 seconds" race where WebView2's
    /// renderer was cold and CDN script load completed after the timeout.
    /// </summary>
    private void LoadChartOnce()
    {
        // The flag is set only after the DataContext check, so an open without a
        // SessionDeskViewModel leaves the chart unloaded and a later open retries.
        if (_chartInitialized) return;
        if (DataContext is not SessionDeskViewModel vm) return;
        _chartInitialized = true;
        // Subscribe to ready event BEFORE invoking so we never miss the signal.
        ChartBridge.TvReady += OnTvChartReady;
        // The external price feed handles updates after the initial load, so the bridge
        // is created with PythonFeedActive set.
        _tvBridge = new TALRIVO.Desktop.Charting.TradingViewChartBridge(vm) { PythonFeedActive = true };
        _ = vm.ChartViewModel.OnSessionOpenedAsync();

        // 15-second safety net: if TradingView still hasn't signalled ready, remove the
        // overlay anyway and let the WebView show whatever state TradingView reached.
        // This prevents the overlay from being permanently stuck on slow connections
        // while still being well within the 20s C# JS timeout window.
        _ = Task.Delay(TimeSpan.FromSeconds(15)).ContinueWith(_ =>
            Avalonia.Threading.Dispatcher.UIThread.Post(RemoveOverlayWithAnimation));
    }

    /// <summary>
    /// Both the ready signal and the 15-second timeout post to the UI thread, so _chartReady is
    /// only read and written there and the one-shot guard cannot race.
    /// </summary>
    private void OnTvChartReady() => Avalonia.Threading.Dispatcher.UIThread.Post(RemoveOverlayWithAnimation);

    /// <summary>
    /// One-shot removal of the loading overlay. Guarded by <see cref="_chartReady"/>
    /// so the 15-second timeout and the TvReady signal can't both trigger it.
    ///
    /// <para>Class sequence:
    ///   <c>ready</c>    — replaces <c>loading</c> immediately.
    ///   (520ms later)  — <c>hiding</c> + <c>hidden</c> added: faded and removed from layout.</para>
    /// </summary>
    private void RemoveOverlayWithAnimation()
    {
        if (_chartReady) return;
        // Set before the overlay lookup, so a missing overlay still counts as done and is never
        // retried.
        _chartReady = true;
        // This name must match the overlay's x:Name and the style selectors in the XAML.
        var overlay = this.FindControl<Grid>("Trade_tabChart_overlay");
        if (overlay == null || !overlay.Classes.Contains("loading"))
        {
            // Overlay already gone. Nothing to do.
            return;
        }
        overlay.Classes.Remove("loading");
        overlay.Classes.Add("ready");
        _ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await Task.Delay(520); // slightly longer than 480ms animation duration
            overlay.Classes.Add("hiding"); // starts opacity fade alongside 'hidden'
            overlay.Classes.Add("hidden");
        });
    }
}
