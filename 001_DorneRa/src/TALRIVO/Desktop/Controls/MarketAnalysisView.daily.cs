/*
 * Exports the computed daily sessions of the selected instrument, together with its configured
 * comparison benchmark, as a CSV file. CaptureDailyExport takes a snapshot, ExportDaily asks for a
 * destination, and PublishDailyCsvAsync checks the extension, encodes the text and writes it.
 * DailyExportPublisher, when set, replaces the default atomic file writer.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using System.IO;
using System.Text;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.Controls;
public partial class MarketAnalysisView
{
    /// <summary>
    /// Takes the destination path, a callback that writes the encoded bytes to a stream, and a
    /// cancellation token.
    /// </summary>
    public Func<string,Func<Stream,CancellationToken,Task>,CancellationToken,Task>? DailyExportPublisher{get;set;}
    /// Freezes the already computed selected daily series and its comparison benchmark.
    public DailySessionsExport CaptureDailyExport()
    {
        RequireCurrentProjection();
        var current=(RowsList.SelectedItem as MarketRowPresentation)?.Row
            ?? throw new InvalidOperationException("Select an instrument first.");
        // Matched on the benchmark key from the instrument's preferences, ignoring case; when no
        // state matches, the export carries a null benchmark.
        var benchmark=_states.FirstOrDefault(item=>item.Instrument.StableKey.Equals(current.State.Preferences.DailyBenchmarkInstrumentKey,StringComparison.OrdinalIgnoreCase));
        // The daily result is used only when it was computed for the instrument that is selected
        // now.
        var daily=_selectedDailyKey==current.InstrumentKey?_selectedDaily:null;
        if(daily is null)throw new InvalidOperationException("Wait for the selected daily analysis to finish.");
        // Copying the sessions into an array keeps the export unchanged if the analysis is
        // recomputed while the save dialog is open.
        return new DailySessionsExport(_now,current.State.Instrument,benchmark?.Instrument,Array.AsReadOnly(daily.Sessions.ToArray()));
    }
    private async void ExportDaily(object sender,RoutedEventArgs e)=>await RunAction(async()=>{
        var capture=CaptureDailyExport();
        var csv=DailySessionsCsv.Write(capture);
        var provider=TopLevel.GetTopLevel(this)?.StorageProvider;
        if(provider is null)return;
        var destination=await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {Title="Export recorded daily sessions",SuggestedFileName="dornera-daily-sessions.csv",DefaultExtension="csv"});
        if(destination is null)return;
        await PublishDailyCsvAsync(destination.TryGetLocalPath()??throw new IOException("Choose a local export destination."),csv);
        StatusLabel.Text=$"Exported {capture.Sessions.Count} daily rows for {capture.Instrument.DisplaySymbol} at {capture.CapturedAtUtc.UtcDateTime:yyyy-MM-dd HH:mm:ss} UTC, including comparison dates and availability.";
    });
    public Task PublishDailyCsvAsync(string path,string csv,CancellationToken token=default)
    {
        if(!Path.GetExtension(path).Equals(".csv",StringComparison.OrdinalIgnoreCase))
            throw new IOException("Choose a .csv destination for daily sessions.");
        // The bytes start with the UTF-8 byte order mark.
        var bytes=new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(csv)).ToArray();
        return DailyExportPublisher is null
            ? TALRIVO.Persistence.AtomicFileExport.PublishAsync(path,(final,cancel)=>WriteAsync(final,bytes,cancel),Array.Empty<string>(),true,token)
            : DailyExportPublisher(path,(stream,cancel)=>WriteAsync(stream,bytes,cancel),token);
    }
}
