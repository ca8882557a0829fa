/*
 * Shows the Base100 series held in _selectedBase100 for the selected instrument as header labels,
 * two charts and a table of 100 points per page, and exports it to CSV. RenderBase100 fills the
 * labels and charts, then calls RenderBase100Page, which slices the table and calls
 * UpdateBase100Buttons. The page index is kept between renders only while the series identity
 * stays the same. Export goes through RunAction and the daily CSV publisher.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.Controls;
public partial class MarketAnalysisView
{
    /// Freezes the observed visible points, their current anchor and the identities used on screen.
    public MarketBase100Readout CaptureBase100()
    {
        RequireCurrentProjection();
        var current=(RowsList.SelectedItem as MarketRowPresentation)?.Row;
        var observed=_selectedBase100;
        // The stored observation is returned only if it belongs to the instrument selected now;
        // otherwise a series for a previous selection could be exported under the wrong row.
        if(observed is null||current is null||observed.SourceKey!=current.InstrumentKey)
            throw new InvalidOperationException("Wait for the selected Base100 observation to finish.");
        return observed;
    }

    private void ClearBase100(string message)
    {
        // An empty identity never equals one built in RenderBase100, because that one always
        // contains '|' separators, so the next render always starts at page 0.
        _base100Identity="";
        _base100Page=0;
        Base100SourceLabel.Text=message;
        Base100CurrentLabel.Text="";
        Base100Rows.ItemsSource=null;
        Base100PriceChart.SetPoints(Array.Empty<RelativeStrengthPoint>());
        Base100DeltaChart.SetPoints(Array.Empty<RelativeStrengthPoint>());
        Base100PageLabel.Text="No observed common minutes";
        UpdateBase100Buttons();
    }

    private void RenderBase100()
    {
        var observed=_selectedBase100;
        if(observed is null)
        {
            ClearBase100("No captured Base100 series for this instrument.");
            return;
        }
        // Source, benchmark, anchor and date define the series. A re-render with more points for
        // the same identity keeps the reader's page, and any change of these values sends the
        // table back to the first page.
        var identity=$"{observed.SourceKey}|{observed.BenchmarkKey}|{observed.AnchorId}|{observed.MarketDate}";
        if(identity!=_base100Identity)
            _base100Page=0;
        _base100Identity=identity;
        Base100SourceLabel.Text=
            $"{observed.SourceSymbol} ({observed.SourceKey}) vs {observed.BenchmarkSymbol} ({observed.BenchmarkKey}) · {observed.MarketDate:yyyy-MM-dd} Paris · anchor {observed.AnchorId} · {observed.Points.Count:N0} common recorded minutes\n{observed.RuntimeStatus}";
        Base100CurrentLabel.Text=
            $"Current Trend {WeekViewReadout.Signed(observed.CurrentTrend.Value)} pp · {observed.CurrentTrend.Status}. {observed.CurrentTrend.Description}";
        Base100PriceChart.SetPoints(observed.Points);
        Base100DeltaChart.SetPoints(observed.Points);
        RenderBase100Page();
    }

    private void RenderBase100Page()
    {
        var points=_selectedBase100?.Points??Array.Empty<RelativeStrengthPoint>();
        const int pageSize=100;
        // The page is clamped to the last full or partial page. With 250 points the highest page
        // is 249/100 = 2, starting at 200 and labelled 201–250 of 250. With 0 points, (0-1)/100 is
        // 0 in integer division, so page 0 is shown.
        _base100Page=Math.Clamp(_base100Page,0,Math.Max(0,(points.Count-1)/pageSize));
        var start=_base100Page*pageSize;
        Base100Rows.ItemsSource=points.Skip(start).Take(pageSize).Select(point=>new Base100RowPresentation(point)).ToArray();
        Base100PageLabel.Text=points.Count==0
            ? "No observed common minutes"
            : $"{start+1:N0}–{Math.Min(start+pageSize,points.Count):N0} of {points.Count:N0}";
        UpdateBase100Buttons();
    }

    private void UpdateBase100Buttons()
    {
        if(Base100PreviousButton is null)return;
        var available=IsProjectionReady&&!_busy;
        Base100PreviousButton.IsEnabled=available&&_base100Page>0;
        // Next is enabled while a later page exists: with 250 points, page 1 gives 200 < 250
        // (enabled) and page 2 gives 300 (disabled). Both buttons stay off while an action runs or
        // the projection is not ready.
        Base100NextButton.IsEnabled=available&&(_base100Page+1)*100<(_selectedBase100?.Points.Count??0);
    }

    private void Base100Previous(object? sender,RoutedEventArgs e)
    {
        if(_base100Page<=0)return;
        _base100Page--;
        RenderBase100Page();
    }

    private void Base100Next(object? sender,RoutedEventArgs e)
    {
        if((_base100Page+1)*100>=(_selectedBase100?.Points.Count??0))return;
        _base100Page++;
        RenderBase100Page();
    }

    private async void ExportBase100(object sender,RoutedEventArgs e)=>await RunAction(async()=>{
        var capture=CaptureBase100();
        if(capture.Points.Count==0)
            throw new InvalidOperationException("There are no recorded common Base100 minutes to export.");
        // The CSV is built before the save dialog opens, so it reflects the capture taken at the
        // click.
        var csv=MarketBase100Csv.Write(capture);
        var provider=TopLevel.GetTopLevel(this)?.StorageProvider;
        if(provider is null)return;
        var destination=await provider.SaveFilePickerAsync(new FilePickerSaveOptions{
            Title="Export observed Base100 series",SuggestedFileName="dornera-base100.csv",DefaultExtension="csv"});
        if(destination is null)return;
        // This reuses the daily publisher, so the .csv extension check and the UTF-8 byte order
        // mark apply here as well.
        await PublishDailyCsvAsync(destination.TryGetLocalPath()??throw new System.IO.IOException("Choose a local export destination."),csv);
        StatusLabel.Text=$"Exported {capture.Points.Count:N0} observed Base100 minutes for {capture.SourceSymbol} vs {capture.BenchmarkSymbol}.";
    });
}
