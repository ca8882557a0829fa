/*
 * A window that previews which published workstation backup copies under a chosen parent folder
 * may be deleted, lets the user select and acknowledge some of them, and deletes them through a
 * `WorkstationBackupRetention` instance. Every action runs through `Work`, which allows only one
 * operation at a time and owns the cancellation source that Cancel and closing the window both
 * trigger. A preview lasts until a policy change, a delete or a recovery inspection clears it.
 * Delete is enabled only while a preview exists, copies are selected and the confirmation box is
 * checked. Interrupted copies can be opened in `BackupRecoveryWindow`.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using TALRIVO.Persistence;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class BackupRetentionWindow:Window{
 /// <summary>
 /// Null when the parameterless constructor is used; `Work` then does nothing and `UpdateButtons`
 /// keeps every action disabled.
 /// </summary>
 private readonly WorkstationBackupRetention? _retention;
 private BackupRetentionPreview? _preview;
 private CancellationTokenSource? _operation;
 private bool _closed;
 public BackupRetentionResult? LastResult{get;private set;}
 public BackupRetentionPreview? Preview=>_preview;
 public BackupRetentionWindow(){
  InitializeComponent();
  // Closing the window cancels any running operation, and `_closed` stops late continuations from
  // touching the controls.
  Closed+=(_,_)=>{_closed=true;_operation?.Cancel();};
  UpdateButtons();
 }
 public BackupRetentionWindow(string activeDirectory,System.Collections.Generic.IReadOnlyList<string>? protectedDirectories=null):this(){
  _retention=new WorkstationBackupRetention(activeDirectory,null,protectedDirectories);
  UpdateButtons();
 }
 private async void ChooseParent(object? sender,RoutedEventArgs e){
  await Work(async token=>{
   var folders=await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions{Title=Loc.Text("Replay_Parent_folder_of_published_workstation_backup_ac21c9e"),AllowMultiple=false});
   // The picker returns an empty list when the user dismisses it. The window may also have closed
   // while the picker was open.
   if(folders.Count==0||_closed)return;
   // Storage without a local path makes this throw, and `Work` shows the exception message in the
   // status line.
   await PreviewCore(folders[0].TryGetLocalPath()??throw new IOException(Loc.Text("Replay_Choose_a_local_folder_3e0dca4")),token);
  });
 }
 public Task PreviewDirectoryAsync(string parent){
  return Work(token=>PreviewCore(parent,token));
 }
 private async Task PreviewCore(string parent,CancellationToken token){
  InvalidatePreview();LastResult=null;ResultLabel.Text="";
  // Rejects fractional values before the casts below: 2.5 truncates to 2, so it fails, while 2.0
  // passes and becomes 2.
  if(KeepInput.Value is not decimal keepNewest||AgeInput.Value is not decimal age||keepNewest!=decimal.Truncate(keepNewest)||age!=decimal.Truncate(age))throw new InvalidOperationException(Loc.Text("Replay_Newest_count_and_age_must_be_whole_numbers_71fccbf"));Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Verifying_all_published_copies_and_their_reco_03e992a"),"Replay_");
  var result=await _retention!.PreviewAsync(parent,new BackupRetentionPolicy((int)keepNewest,(int)age),token);
  if(_closed)return;_preview=result;
  // Entries are split by `CanDelete`: deletable ones are offered for selection, and the rest are
  // listed as retained.
  var eligible=result.Entries.Where(e=>e.CanDelete).ToArray();
  CandidatesList.ItemsSource=eligible.Select(e=>new Choice(e)).ToArray();
  RetainedList.ItemsSource=result.Entries.Where(e=>!e.CanDelete).Select(e=>new Choice(e)).ToArray();
  FolderLabel.Text=result.Parent;
  Loc.BindExpression(SummaryLabel,TextBlock.TextProperty,()=>Loc.Format("Replay_Preview_0_u_keep_newest_1_including_timestamp_c3812c5",result.CreatedUtc,result.Policy.KeepNewest,result.Policy.MinimumAgeDays)+Loc.Format("Replay_0_N0_eligible_copies_1_N0_bytes_2_N0_retained_53fc9ad",eligible.Length,eligible.Sum(e=>e.Bytes),result.Entries.Count-eligible.Length),"Replay_");
  Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Preview_ready_for_30_minutes_Select_copies_ex_b555796"),"Replay_");
 }
 private void PolicyChanged(object? sender,NumericUpDownValueChangedEventArgs e){
  // `CandidatesList` is null if this fires while `InitializeComponent` is still applying initial
  // values.
  if(CandidatesList is not null){InvalidatePreview();Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Policy_changed_Preview_the_folder_again_7dc1c31"),"Replay_");UpdateButtons();}
 }
 private void InvalidatePreview(){
  // Clearing the preview and unchecking the confirmation together make `UpdateButtons` disable
  // Delete until a new preview exists.
  _preview=null;DeleteConfirmed!.IsChecked=false;CandidatesList.ItemsSource=null;RetainedList.ItemsSource=null;
  Loc.BindExpression(SelectionLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_No_copies_selected_0fd5ac2"),"Replay_");Loc.BindExpression(SummaryLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_No_current_preview_0f497b7"),"Replay_");
 }
 private Choice[] Selection()=>CandidatesList.SelectedItems?.OfType<Choice>().ToArray()??Array.Empty<Choice>();
 private void SelectionChanged(object? sender,SelectionChangedEventArgs e){
  if(DeleteConfirmed is null)return;
  // Any change to the selection requires a fresh acknowledgement, so the user cannot confirm one
  // set of copies and then delete another.
  DeleteConfirmed.IsChecked=false;
  var selected=Selection();
  Loc.BindExpression(SelectionLabel,TextBlock.TextProperty,()=>selected.Length==0
   ?Loc.Text("Replay_No_copies_selected_0fd5ac2")
   :Loc.Format("Replay_Selected_0_N0_copies_1_N0_bytes_366b1b6",selected.Length,selected.Sum(c=>c.Entry.Bytes))+string.Join("\n",selected.Select(c=>Loc.Format("Replay_0_SHA_256_1_85cf4be",c.Entry.Name,c.Entry.ManifestSha256))),"Replay_");
  UpdateButtons();
 }
 private void ConfirmationChanged(object? sender,RoutedEventArgs e){
  if(DeleteButton is not null)UpdateButtons();
 }
 private async void DeleteSelected(object? sender,RoutedEventArgs e){
  await Work(async token=>{
   // Both the preview and the names are captured before `InvalidatePreview` clears them. A preview
   // is used for at most one delete.
   var preview=_preview??throw new InvalidOperationException(Loc.Text("Replay_Preview_the_folder_again_c526cd5"));
   if(DeleteConfirmed.IsChecked!=true)throw new InvalidOperationException(Loc.Text("Replay_Review_and_acknowledge_the_selected_copies_fi_c958433"));
   var selected=Selection().Select(c=>c.Entry.Name).ToArray();
   InvalidatePreview();Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Rechecking_the_preview_then_deleting_the_sele_e139774"),"Replay_");
   var operation=_operation;
   // `Progress<T>` posts reports to the context it was created on, which is the UI thread here.
   LastResult=await _retention!.DeleteAsync(preview,selected,token,new Progress<BackupRetentionProgress>(p=>{
    // Reports that arrive after this operation ended, or after a later operation replaced it, are
    // dropped by the reference comparison.
    if(!_closed&&ReferenceEquals(operation,_operation))Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Format("Replay_0_1_2_copies_c03aead",p.Activity,p.CompletedCopies,p.SelectedCopies),"Replay_");
   }));
   // The result text lists the full path of each deleted copy. It adds the interruption reason and
   // the pending directory when the delete call returned them.
   if(!_closed){Loc.BindExpression(ResultLabel,TextBlock.TextProperty,()=>Loc.Format("Replay_Deleted_0_N0_complete_copies_1_N0_bytes_in_th_97247ad",LastResult!.Deleted.Count,LastResult.BytesDeleted)+string.Join("\n",LastResult.Deleted.Select(n=>Path.Combine(preview.Parent,n)))+(LastResult.Deleted.Count==0?"":Loc.Text("Replay_Deletion_receipts_are_retained_in_dornera_rete_90eef99"))+(LastResult.Interrupted is null?"":Loc.Text("Replay_Stopped_9445c6d")+LastResult.Interrupted)+(LastResult.PendingDirectory is null?"":Loc.Text("Replay_Partial_operation_retained_at_7af56eb")+LastResult.PendingDirectory+Loc.Text("Replay_Use_Inspect_last_interrupted_operation_to_rev_177b2d4")),"Replay_");Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Preview_consumed_Preview_the_folder_again_bef_a259f71"),"Replay_");}
  });
 }
 private void CancelOperation(object? sender,RoutedEventArgs e){_operation?.Cancel();}
 private void RetainedChanged(object? sender,SelectionChangedEventArgs e){if(InspectRecoveryButton is not null)UpdateButtons();}
 private async void InspectSelectedRecovery(object? sender,RoutedEventArgs e){
  // Only retained entries whose names are interrupted-directory names can be inspected, and only
  // while a preview supplies the parent path.
  if(_preview is not null&&RetainedList.SelectedItem is Choice c&&WorkstationBackupRetention.IsInterruptedDirectoryName(c.Entry.Name))
   await OpenRecovery(Path.Combine(_preview.Parent,c.Entry.Name));
 }
 private async void InspectLastRecovery(object? sender,RoutedEventArgs e){
  if(LastResult?.PendingDirectory is string directory)await OpenRecovery(directory);
 }
 private Task OpenRecovery(string directory){
  return Work(async _=>{
   var window=new BackupRecoveryWindow(_retention!,directory);
   // The dialog is shown first so that `InspectAsync` fills it while it is visible. The task then
   // waits until the user closes it.
   var dialog=window.ShowDialog(this);
   await window.InspectAsync();await dialog;
   // Preview and last result are both cleared, so nothing shown before the inspection can be
   // deleted or reopened until the folder is previewed again.
   if(!_closed){InvalidatePreview();LastResult=null;Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Inspect_the_parent_folder_again_after_reviewi_40ac275"),"Replay_");}
  });
 }
 private async Task Work(Func<CancellationToken,Task> action){
  // Returns without running the action while another operation is active. This is how operations
  // are kept to one at a time.
  if(_closed||_operation is not null||_retention is null)return;
  // The source is disposed when the action ends. `_operation` is reset in `finally` first, so
  // `CancelOperation` no longer reaches it.
  using var operation=new CancellationTokenSource();
  _operation=operation;UpdateButtons();
  try{await action(operation.Token);}
  catch(OperationCanceledException){if(!_closed)Loc.BindExpression(StatusLabel,TextBlock.TextProperty,()=>Loc.Text("Replay_Cancelled_before_deletion_started_Preview_aga_0a1b639"),"Replay_");}
  catch(Exception ex){if(!_closed)ReplayLocalization.BindText(StatusLabel,TextBlock.TextProperty,ReplayLocalization.Text(ex.Message));}
  finally{_operation=null;if(!_closed)UpdateButtons();}
 }
 private void UpdateButtons(){
  // "ready" means the window is open, idle and has a retention instance. Every editing control
  // depends on it.
  bool ready=!_closed&&_operation is null&&_retention is not null;
  KeepInput.IsEnabled=ready;AgeInput.IsEnabled=ready;PreviewButton.IsEnabled=ready;CandidatesList.IsEnabled=ready;
  // For example, with a preview present and two candidates selected, the box becomes enabled.
  // Delete still stays disabled until the box is checked.
  DeleteConfirmed!.IsEnabled=ready&&_preview is not null&&Selection().Length>0;
  DeleteButton!.IsEnabled=DeleteConfirmed.IsEnabled&&DeleteConfirmed.IsChecked==true;
  CancelButton!.IsEnabled=!_closed&&_operation is not null;InspectRecoveryButton!.IsEnabled=ready&&_preview is not null&&RetainedList.SelectedItem is Choice r&&WorkstationBackupRetention.IsInterruptedDirectoryName(r.Entry.Name);InspectLastRecoveryButton!.IsEnabled=ready&&LastResult?.PendingDirectory is not null;
 }
 /// <summary>
 /// The lists display entries through `ToString`. An entry without a manifest hash shows only its
 /// name and reason.
 /// </summary>
 private sealed record Choice(BackupRetentionEntry Entry){
  public override string ToString()=>Entry.ManifestSha256 is null
   ?Entry.Name+" · "+ReplayLocalization.Text(Entry.Reason)
   :Loc.Format("Replay_0_1_u_2_N0_bytes_3_N0_replay_events_4_ddf77a0",Entry.Name,Entry.CompletedUtc,Entry.Bytes,Entry.ReplayEvents,ReplayLocalization.Text(Entry.Reason));
 }
}
