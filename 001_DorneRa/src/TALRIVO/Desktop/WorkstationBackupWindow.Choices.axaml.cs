/*
 * Supplies the list items the backup window shows for bundle files, archived legacy source copies
 * and workspace position sources, and checks a saved backup before displaying it. Legacy choices
 * call a shared callback whenever selection or recovery changes, so the window can refresh.
 * InspectAsync inspects the bundle, compares it with its execution receipt, and only on a full
 * match shows the result and updates the buttons.
 */
namespace TALRIVO.Desktop;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public partial class WorkstationBackupWindow:Avalonia.Controls.Window{
sealed record FileChoice(WorkstationBundleFile File){
public string DisplayName=>File.SourceName;
public string SizeLabel=>FormatBytes(File.Bytes);
/// <summary>
/// A data file is labelled legacy only if its name, after the five-character "data/" prefix is
/// removed, is a legacy library member path. For example, "data/x/receipt.json" checks
/// "x/receipt.json" and is shown as a copy receipt.
/// </summary>
public string KindLabel=>File.Kind switch{
    WorkstationBundleFileKind.Session=>"Session settings and history",
    WorkstationBundleFileKind.Market or WorkstationBundleFileKind.CapturedRecording=>"Recorded market or account history",
    WorkstationBundleFileKind.RecordingInventory=>"Recording inventory",
    WorkstationBundleFileKind.Observation=>"Strategy observation",
    WorkstationBundleFileKind.WorkspaceLayout=>"Workspace layout",
    WorkstationBundleFileKind.StrategyProfiles=>"Strategy profiles",
    WorkstationBundleFileKind.Sound=>"Sound file",
    WorkstationBundleFileKind.Backtest=>"Backtest campaign",
    WorkstationBundleFileKind.ApplicationData=>"Stored workstation data",
    WorkstationBundleFileKind.DataFile when File.Name.StartsWith("data/",StringComparison.Ordinal)&&LegacyExchangeLibrary.IsMemberPath(File.Name.Substring(5))
        =>File.Name.EndsWith("receipt.json",StringComparison.Ordinal)?"Legacy source-copy receipt":"Imported legacy source file",
    _=>"Stored file"};
public override string ToString()=>$"{KindLabel} · {DisplayName} · {SizeLabel}";
}

/// <summary>
/// Wraps one archived legacy entry. Once Recovered supplies a local copy, the entry can no longer
/// be selected.
/// </summary>
sealed class LegacySourceChoice:INotifyPropertyChanged{
readonly System.Action _changed;
bool _selected;
public LegacySourceChoice(LegacyExchangeEntry entry,System.Action changed){_changed=changed;Entry=entry;}
public LegacyExchangeEntry Entry{get;}
public LegacyExchangeEntry? Local{get;private set;}
public string Name=>Entry.Receipt.OriginalName;
public string Description=>$"{Entry.Receipt.Family} · {Entry.Receipt.Rows:N0} rows · {FormatBytes(Entry.Receipt.Bytes)} · archived copy {Entry.Receipt.Id.ToString("N").Substring(0,8)}";
public string Provenance=>$"Archived copy {Entry.Receipt.Id:N}\nImported {Entry.Receipt.ImportedUtc:u}\nSHA-256 {Entry.Receipt.Sha256}"
    +(Local is null?"":$"\nLocal copy {Local.Receipt.Id:N}\nRecovered {Local.Receipt.ImportedUtc:u}");
public string Status=>Local is not null?"Recovered · local copy "+Local.Receipt.Id.ToString("N").Substring(0,8):"Not recovered in this preview";
public bool CanSelect=>Local is null;
public bool Selected{
get=>_selected;
// Assigning the current value returns early, so neither PropertyChanged nor the callback fires.
set{if(_selected==value)return;_selected=value;PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(Selected)));_changed();}
}
public void Recovered(LegacyExchangeEntry local){
Local=local;Selected=false;
// A null property name marks every property as changed, which refreshes Status, Provenance and
// CanSelect because all of them read Local.
PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(null));
_changed();
}
public event PropertyChangedEventHandler? PropertyChanged;
}

sealed record PositionSourceChoice(bool IsCurrent,WorkspacePreset Preset){
public string Label=>(IsCurrent?"Captured workspace · ":"Saved preset · ")+Preset.Name;
public override string ToString()=>Label;
}

async Task InspectAsync(WorkstationBackupReceipt receipt,CancellationToken token){
// Task.Run moves the inspection off the calling thread, and the token can cancel both the
// scheduling and the inspection.
var inspection=await Task.Run(()=>_bundles.InspectAsync(receipt.Directory,token),token);
// Recording events are summed across recordings, and a missing inventory counts as zero. A
// manifest with no scheduled occurrence is rejected, as is a receipt completed before the
// manifest.
if(inspection.ManifestSha256!=receipt.ManifestSha256
    ||inspection.Manifest.ScheduledOccurrence is null
    ||receipt.CompletedUtc<inspection.Manifest.CompletedUtc
    ||receipt.Files!=inspection.Manifest.Files.Count
    ||receipt.RecordingEvents!=(inspection.Recordings?.Recordings.Sum(r=>r.EventCount)??0)
    ||receipt.ObservationEvents!=inspection.ObservationEvents
    ||receipt.BacktestRuns!=inspection.BacktestRuns
    ||receipt.MissingAudio!=inspection.Manifest.MissingAudio.Count)throw new IOException("The backup differs from its recorded execution receipt. Open the saved bundle manually to inspect it.");
await ShowInspectionAsync(inspection,token);UpdateButtons();
}
}
