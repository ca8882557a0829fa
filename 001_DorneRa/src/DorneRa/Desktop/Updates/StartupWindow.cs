/*
 * Runs an optional update check behind a startup progress overlay, then either continues to access
 * or exits so an update can be applied, depending on the final status. Progress snapshots reach
 * Present through WindowProgress, which moves them onto the UI thread. The host then calls
 * ShowAccess, ShowWorkspace, ShowStartupFailure and HandOff to move the overlay through later
 * steps. Closing the window cancels the shared lifetime token and stops the current activation
 * panel, and _busy and _closed keep runs from overlapping or presenting after close.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRIVO.Application.Updates;
using DorneRa.Desktop.Commercial;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop.Updates;

internal sealed partial class StartupWindow : Window
{
    private readonly StartupUpdateController? _updates;
    private readonly Action _continueToAccess;
    private readonly Action _exitForUpdate;
    private readonly CancellationTokenSource _lifetime = new();
    private ActivationPanel? _access;
    private readonly Button QuitButton, RetryButton;
    /// <summary>
    /// _includeTws starts true, is replaced by the saved AutoConnect setting, and is passed to
    /// every overlay step call.
    /// </summary>
    private bool _busy, _closed, _includeTws = true;
    public StartupWindow(StartupUpdateController? updates, Action continueToAccess, Action exitForUpdate)
    {
        _updates=updates; _continueToAccess=continueToAccess; _exitForUpdate=exitForUpdate; InitializeComponent();
        // The buttons are built in code and reach the overlay only through SetActions when an
        // update fails.
        QuitButton=new Button{MinWidth=90}; RetryButton=new Button{MinWidth=110,IsVisible=false}; Loc.Bind(QuitButton, ContentControl.ContentProperty, "Shell_Quit_1a2285d"); Loc.Bind(RetryButton, ContentControl.ContentProperty, "Shell_Retry_9f5cd8a"); QuitButton.Click+=OnQuitClick; RetryButton.Click+=OnRetryClick;
        StartupOverlay.ShowStartupStep(StartupProgressStep.Version, _includeTws);
        // Setting _closed here lets an in-flight RunAsync skip presenting or continuing once its
        // await returns.
        Closed+=(_,_)=>{_closed=true;_lifetime.Cancel();_access?.Stop();};
    }
    /// <summary>
    /// Set only by HandOff, so closing via HandOff can be told apart from the user closing the
    /// window.
    /// </summary>
    internal bool HandedOff { get; private set; }
    internal LifecycleProgressOverlay Overlay { get { return StartupOverlay; } }
    internal void ApplySavedPlacement(string workspaceLayoutPath)
    {
        WorkspaceLayoutDocument? document=null;
        // A missing file leaves document null and the method returns unchanged; any read or parse
        // error is traced and placement is skipped.
        try { if(File.Exists(workspaceLayoutPath))document=JsonSerializer.Deserialize<WorkspaceLayoutDocument>(File.ReadAllText(workspaceLayoutPath),new JsonSerializerOptions{PropertyNamingPolicy=JsonNamingPolicy.CamelCase}); }
        catch(Exception ex){ System.Diagnostics.Trace.WriteLine("Startup placement unavailable: "+ex.Message); return; }
        if(document is null)return; _includeTws=document.Connection.AutoConnect;
        // Shown again because _includeTws may have just changed.
        StartupOverlay.ShowStartupStep(StartupProgressStep.Version, _includeTws);
        var placement=new WorkspaceWindowPlacementWorkflow().Apply(document.Window,Screens.All.Select(screen=>new WorkspaceScreenArea(screen.WorkingArea.X,screen.WorkingArea.Y,screen.WorkingArea.Width,screen.WorkingArea.Height,screen.Scaling,screen.IsPrimary)).ToArray(),MinWidth,MinHeight);
        if(placement.Width is double width)Width=width; if(placement.Height is double height)Height=height;
        // Manual start location is needed so the explicit Position is used instead of a computed
        // one.
        if(placement.Position is {} position){WindowStartupLocation=WindowStartupLocation.Manual;Position=new Avalonia.PixelPoint(position.X,position.Y);}
        if(placement.ShouldMaximize)WindowState=WindowState.Maximized;
    }
    public Task StartAsync() { return RunAsync(false); }
    private async Task RunAsync(bool explicitRetry)
    {
        // Retry clicks during a run, or any call after close, do nothing.
        if(_busy||_closed)return;
        // With no update controller the update step is skipped entirely.
        if(_updates is null){ _continueToAccess(); return; }
        // Clears Quit and Retry left over from an earlier failure while the check reruns.
        _busy=true;StartupOverlay.SetActions(Array.Empty<Control>());
        try
        {
            var result=await _updates.RunAsync(new WindowProgress(this),explicitRetry,_lifetime.Token);
            if(_closed)return; Present(result);
            // Any other status leaves the window open with the message Present showed.
            if(result.Status==DesktopUpdateStatus.NotInstalled) _continueToAccess();
            else if(result.Status==DesktopUpdateStatus.Applying) _exitForUpdate();
        }
        catch(OperationCanceledException) when(_lifetime.IsCancellationRequested)
        { }
        finally { _busy=false; }
    }
    private void Present(DesktopUpdateSnapshot snapshot)
    {
        // NotInstalled snapshots are not displayed because RunAsync moves straight on to access.
        if(_closed||snapshot.Status==DesktopUpdateStatus.NotInstalled)return;
        bool failed=snapshot.Status==DesktopUpdateStatus.Failed;
        StartupOverlay.ShowStartupMessage(StartupProgressStep.Version,_includeTws,snapshot.UserMessage,failed);
        RetryButton.IsVisible=failed;
        if(failed)StartupOverlay.SetActions(new Control[]{QuitButton,RetryButton});
    }
    /// <summary>
    /// async void because it is an event handler; RunAsync handles its own token's cancellation.
    /// </summary>
    private async void OnRetryClick(object? sender, RoutedEventArgs e)=>await RunAsync(true);
    private void OnQuitClick(object? sender, RoutedEventArgs e)=>Close();
    internal void ShowAccess(ActivationPanel access)
    {
        // The previous panel is stopped before being replaced.
        _access?.Stop(); _access=access; AccessHost.Content=access;
        access.AttentionChanged+=attention=>
        {
            // Ignores attention changes from a panel that has since been replaced but still has
            // this handler attached.
            if(!ReferenceEquals(access,_access))return;
            AccessHost.IsVisible=attention;StartupOverlay.IsVisible=!attention;
        };
        StartupOverlay.SetActions(Array.Empty<Control>());
        StartupOverlay.ShowStartupStep(StartupProgressStep.Access,_includeTws);
        // The panel stays hidden until it signals attention; until then the overlay shows the
        // access step.
        AccessHost.IsVisible=false;
        // Starting after close would leave the panel running, because the Closed handler has
        // already run.
        if(!_closed)access.Start();
    }
    internal void ShowWorkspace()
    {
        AccessHost.IsVisible=false;
        StartupOverlay.SetActions(Array.Empty<Control>());
        StartupOverlay.ShowStartupStep(StartupProgressStep.Workspace,_includeTws);
    }
    internal void ShowStartupFailure(string message)
    {
        // Does nothing until an access panel has been shown.
        if(_access is null)return;
        _access.ShowStartupFailure(message);
        AccessHost.IsVisible=true;StartupOverlay.IsVisible=false;
    }
    internal void HandOff()
    {
        // The flag is set before Close so Closed listeners can read it.
        HandedOff=true; Close();
    }
    private sealed class WindowProgress : IProgress<DesktopUpdateSnapshot>
    {
        private readonly StartupWindow _window;
        public WindowProgress(StartupWindow window){_window=window;}
        public void Report(DesktopUpdateSnapshot value)
        {
            // Reports may arrive off the UI thread, so they are posted there; Present rechecks
            // _closed when it runs.
            if(Dispatcher.UIThread.CheckAccess()) _window.Present(value);
            else Dispatcher.UIThread.Post(()=>_window.Present(value));
        }
    }
}
