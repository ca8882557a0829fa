/*
 * Holds the dashboard layout model behind the analysis view and opens the modal editor, either
 * from the current model or from a JSON file. It also saves the model as a reusable file. The
 * model works in one of two modes. With a save delegate it is the workspace dashboard, which may
 * be edited only while its loaded revision matches the workspace revision. Without one, applying
 * an edit replaces this view's model in place. ConfigureDashboard is where both modes install a
 * layout and trigger a refresh.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using System.IO;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.Controls;

public partial class MarketAnalysisView
{
    /// <summary>
    /// Has the same shape as DailyExportPublisher: a path, a stream writer callback and a token.
    /// </summary>
    public Func<string,Func<Stream,CancellationToken,Task>,CancellationToken,Task>? DashboardExportPublisher{get;set;}

    public void ConfigureDashboard(DashboardLayoutDocument layout,string description,long revision=0)
    {
        _dashboardLayout=layout;
        _dashboardTemplate=description;
        _dashboardLoadedRevision=revision;
        // Before the view is ready, the layout is only stored and nothing is refreshed.
        if(_ready)Refresh();
    }

    public void ConfigureDashboardEditing(Func<DashboardLayoutDocument,long,Task<DashboardLayoutDocument>> save)=>
        _saveDashboard=save;

    private bool DashboardModelReady=>
        _dashboardLayout is not null&&(_saveDashboard is null||!_configurationChanging&&_dashboardLoadedRevision==_workspaceRevision);

    private async void EditDashboard(object sender,RoutedEventArgs e)=>
        await RunAction(()=>OpenDashboardEditorAsync(null));

    /// Opens the modal dashboard builder. An imported document is only the initial model; it is never published by opening.
    public async Task OpenDashboardEditorAsync(DashboardLayoutDocument? imported)
    {
        if(TopLevel.GetTopLevel(this) is not Window owner)
            throw new InvalidOperationException("Open the dashboard in a window first.");
        // The revision is fixed when the editor opens, and every save sends it. A stale check
        // therefore compares against the revision the editor started from.
        var revision=_dashboardLoadedRevision;
        // Passed to the editor as well, so the editor can ask for the current model again later.
        // When the model becomes stale it throws; opened at revision 4, the message reads "Resync
        // 5 first".
        DashboardLayoutDocument Current()=>
            _saveDashboard is null||DashboardModelReady
                ? _dashboardLayout!
                : throw new InvalidOperationException($"Resync {revision+1} first");
        var current=Current();
        // Saves send the opening revision. Without a save delegate, applying updates this view's model
        // at once and persists nothing.
        var editor=new DashboardEditorWindow(
            imported??current,_states,
            _saveDashboard is null
                ?"Analysis model for this replay window. It changes calculations, not the recording or live workspace."
                :"Workspace dashboard. Saving replaces only its model; market and trading settings are preserved.",
            _saveDashboard is null?"Apply analysis model":"Save workspace dashboard",
            layout=>{
                if(_saveDashboard is not null)return _saveDashboard(layout,revision);
                // Reapplies the current description and revision, so the only change is the
                // layout, followed by a refresh when the view is ready.
                ConfigureDashboard(layout,_dashboardTemplate,_dashboardLoadedRevision);
                return Task.CompletedTask;
            },
            Current);
        await editor.ShowDialog(owner);
    }

    private async void LoadDashboardModel(object sender,RoutedEventArgs e)=>await RunAction(async()=>{
        var provider=TopLevel.GetTopLevel(this)?.StorageProvider;
        if(provider is null)return;
        var selected=await provider.OpenFilePickerAsync(new FilePickerOpenOptions{
            Title="Load dashboard model or dashboard export",AllowMultiple=false,
            FileTypeFilter=new[]{new FilePickerFileType("DorneRa dashboard JSON"){Patterns=new[]{"*.json"}}}});
        if(selected.Count==0)return;
        var imported=await ReadDashboardModelAsync(selected[0].TryGetLocalPath()
            ??throw new IOException("Choose a local dashboard file."));
        await OpenDashboardEditorAsync(imported);
    });

    /// Reads at most a megabyte of the file.
    public static async Task<DashboardLayoutDocument> ReadDashboardModelAsync(string path,CancellationToken token=default)
    {
        using var reader=File.OpenText(path);
        // The buffer is one character larger than a mebibyte. ReadJson receives only the
        // characters actually read, so an empty file gives an empty string.
        var buffer=new char[1024*1024+1];
        var read=await reader.ReadBlockAsync(buffer.AsMemory(),token);
        return DashboardConfiguration.ReadJson(new string(buffer,0,read));
    }

    private async void SaveDashboardModel(object sender,RoutedEventArgs e)=>await RunAction(async()=>{
        if(!DashboardModelReady)throw new InvalidOperationException("Wait for the dashboard configuration to load.");
        // The JSON is serialized before the dialog opens, so the saved model is the one that was
        // current at the click.
        var json=DashboardConfiguration.WriteJson(_dashboardLayout!);
        var provider=TopLevel.GetTopLevel(this)?.StorageProvider;
        if(provider is null)return;
        var destination=await provider.SaveFilePickerAsync(new FilePickerSaveOptions{
            Title="Save reusable dashboard model",SuggestedFileName="dornera-dashboard-model.json",DefaultExtension="json"});
        if(destination is null)return;
        await PublishDashboardJsonAsync(destination.TryGetLocalPath()??throw new IOException("Choose a local destination."),json);
        StatusLabel.Text="Saved a reusable dashboard model. Market observations are not included.";
    });

    private void DashboardTabChanged(object? sender,SelectionChangedEventArgs e)
    {
        // Only selection changes from AnalysisTabs itself trigger a refresh; selection events from
        // other controls inside the tabs are ignored.
        if(_ready&&ReferenceEquals(e.Source,AnalysisTabs))
        {
            RefreshDashboard();
            Refresh();
        }
    }
}
