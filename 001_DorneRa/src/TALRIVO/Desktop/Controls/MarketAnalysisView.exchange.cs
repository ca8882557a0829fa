/*
 * Exports the market table as CSV and hosts the helpers shared by the view's partial files.
 * CaptureTableExport turns the current rows into one CSV text, stamped with a single capture time.
 * PublishTableCsvAsync writes it through TableExportPublisher or the snapshot file exporter.
 * RunAction wraps every user action: it rejects re-entry, disables the editing controls, and turns
 * failures into a status message. Csv quotes each cell and Number formats decimals for display.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using System.IO;
using System.Text;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.Controls;
public partial class MarketAnalysisView
{
    public (DateTimeOffset CapturedAtUtc, int Rows, string Csv) CaptureTableExport()
    {
        RequireCurrentProjection();
        // The rows are copied to an array first, so the row count and the CSV describe the same
        // set of rows.
        var exported = _rows.Select(item => item.Row).ToArray();
        var captured=_now;
        var header = "TimeUtc,InstrumentKey,Symbol,Currency,Industry,Activity,Subactivity,ChangePercent,RelativeStrength,SpreadPercent,ObservedVolumePerMinute,Fresh,Candidate,Exclusions,RegularGapState,RegularGapStartUtc,RegularGapReferenceDate,RegularGapReferenceClose,RegularGapPoints,RegularGapRemainingPoints,RegularGapObservedFillPercent,RegularGapFillBarUtc,RegularGapObservedBars,RegularGapExpectedBars,RegularGapDetail";
        var csv=new StringBuilder();
        csv.AppendLine(header);
        // Every row gets the same timestamp. Numbers use the invariant culture, instants use the
        // round-trip "O" format, missing values are empty cells, and booleans appear as True or
        // False.
        foreach(var row in exported)
            csv.AppendLine(string.Join(',',
                Csv(captured.ToString("O")), Csv(row.InstrumentKey), Csv(row.Symbol), Csv(row.State.Instrument.Currency),
                Csv(row.Classification.Industry), Csv(row.Classification.Activity), Csv(row.Classification.Subactivity),
                Csv(row.ChangePercent?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""), Csv(row.RelativeStrength?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""),
                Csv(row.SpreadPercent?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""), Csv(row.VolumePerMinute?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""),
                Csv(row.IsFresh.ToString()), Csv(row.IsEligible.ToString()), Csv(string.Join("; ",row.Exclusions)),
                Csv(row.Daily.OpeningGap.State.ToString()), Csv(row.Daily.OpeningGap.SessionStartUtc?.ToString("O")??""),
                Csv(row.Daily.OpeningGap.ReferenceDate?.ToString("yyyy-MM-dd")??""), Csv(row.Daily.OpeningGap.ReferenceClose?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""),
                Csv(row.Daily.OpeningGap.SignedPoints?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""), Csv(row.Daily.OpeningGap.RemainingPoints?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""),
                Csv(row.Daily.OpeningGap.FilledPercent?.ToString(System.Globalization.CultureInfo.InvariantCulture)??""), Csv(row.Daily.OpeningGap.FirstObservedFillBarUtc?.ToString("O")??""),
                Csv(row.Daily.OpeningGap.ObservedBars.ToString(System.Globalization.CultureInfo.InvariantCulture)), Csv(row.Daily.OpeningGap.ExpectedBars.ToString(System.Globalization.CultureInfo.InvariantCulture)), Csv(row.Daily.OpeningGap.Detail)));
        return (captured, exported.Length, csv.ToString());
    }
    private async void ExportTable(object sender, RoutedEventArgs e)=>await RunAction(async()=>{
        // The capture is taken before the dialog opens, so the file holds the table as it was at
        // the click.
        var capture=CaptureTableExport();
        var provider = TopLevel.GetTopLevel(this)?.StorageProvider;
        if(provider is null) return;
        var file=await provider.SaveFilePickerAsync(new FilePickerSaveOptions{Title="Export market table",SuggestedFileName="dornera-markets.csv",DefaultExtension="csv"});
        if(file is null) return;
        await PublishTableCsvAsync(file.TryGetLocalPath()??throw new IOException("Choose a local export destination."),capture.Csv);
        StatusLabel.Text=$"Exported {capture.Rows} rows at {capture.CapturedAtUtc:HH:mm:ss} UTC.";
    });
    public Task PublishTableCsvAsync(string path,string csv,CancellationToken token=default)
    {
        if(!Path.GetExtension(path).Equals(".csv",StringComparison.OrdinalIgnoreCase)) throw new IOException("Choose a .csv export destination.");
        var bytes=new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(csv)).ToArray();
        if(TableExportPublisher is not null)return TableExportPublisher(path,(stream,cancel)=>stream.WriteAsync(bytes,cancel).AsTask(),token);
        return TALRIVO.Persistence.SnapshotFileExport.PublishAsync(path,".csv",(stream,cancel)=>stream.WriteAsync(bytes,cancel).AsTask(),Array.Empty<string>(),null,token);}
    /// <summary>
    /// Text that starts with =, + or @ after trimming is prefixed with an apostrophe, and so is
    /// text starting with - unless the whole text parses as an invariant number. Quotes are then
    /// doubled and the result is always quoted. So "=A1" becomes "'=A1", while "-1.5" stays "-1.5".
    /// </summary>
    private static string Csv(string text)=>
        (text.TrimStart().StartsWith('=')||text.TrimStart().StartsWith('+')||text.TrimStart().StartsWith('@')||text.TrimStart().StartsWith('-')&&!decimal.TryParse(text,System.Globalization.NumberStyles.Number,System.Globalization.CultureInfo.InvariantCulture,out _)?"'"+text:text).Replace("\"","\"\"") is var escaped?"\""+escaped+"\"":"";
    private async Task RunAction(Func<Task> action)
    {
        // A click while another action runs is dropped with no message.
        if(_busy)return; _busy=true;IntradayBenchmarkEditor.IsEnabled=FetchButton.IsEnabled=DailyBenchmarkSave.IsEnabled=ClassificationActions.IsEnabled=false;
        // The projection is checked again here because it may have gone stale before the queued
        // click ran.
        try{RequireCurrentProjection();await action();}
        catch(OperationCanceledException)
        {StatusLabel.Text="Operation cancelled.";}
        catch(Exception exception){StatusLabel.Text=exception.Message;}
        finally{_busy=false;if(IsProjectionReady)RefreshSelection();SetProjectionControls();}
    }
    /// <summary>
    /// Keeps up to four decimals and drops trailing zeros: 12.50000 becomes "12.5" and 1.23456
    /// becomes "1.2346". A null value shows as an em dash.
    /// </summary>
    internal static string Number(decimal? value)=>value?.ToString("0.####",System.Globalization.CultureInfo.InvariantCulture)??"—";
}
