/*
 * Builds a filtered, ordered view of the workspace's market analysis rows and counts the error
 * diagnostics not yet acknowledged. Collection changes on the workspace, and some property changes
 * on each row, all lead to Refresh. Refresh reconciles the row subscriptions and edits Events in
 * place to match the filter. Dispose detaches every handler, and Refresh does nothing after that.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;
public sealed class EventsViewModel:ObservableObject,IDisposable{
 /// <summary>
 /// _observed holds exactly the rows whose PropertyChanged is subscribed, so they can be
 /// unsubscribed later; _cleared and _acknowledged match rows by reference.
 /// </summary>
 readonly HashSet<MarketAnalysisEntryViewModel> _cleared=[];readonly HashSet<MarketAnalysisEntryViewModel> _observed=[];readonly HashSet<DiagnosticEntryViewModel> _acknowledged=[];string _search="";MarketAnalysisEntryViewModel? _selected;bool _disposed;
 public MainWindowViewModel Workspace{get;}
 public ObservableCollection<MarketAnalysisEntryViewModel> Events{get;}=[];
 public DebugLogViewModel Logs{get;}
 public bool NewsVisible{get;set;}=true;
 public MarketAnalysisEntryViewModel? Selected{get=>_selected;set{if(SetProperty(ref _selected,value))OnPropertyChanged(nameof(Detail));}}
 public string Detail=>Selected?.Detail??"Select an event to read its captured values.";
 public string Summary=>$"{Events.Count} visible · {Workspace.MarketAnalyses.Count} recent market events";
 /// <summary>
 /// Errors added after AcknowledgeErrors are not in _acknowledged, so they raise the count again.
 /// </summary>
 public int UnacknowledgedErrors=>Workspace.Diagnostics.Count(row=>row.Entry.Severity==BrokerDiagnosticSeverity.Error&&!_acknowledged.Contains(row));
 public string LogsHeader=>UnacknowledgedErrors==0?"Logs":$"Logs ({UnacknowledgedErrors})";
 public bool CanAcknowledge=>UnacknowledgedErrors>0;
 public EventsViewModel(MainWindowViewModel workspace){Workspace=workspace;Logs=new(workspace.Diagnostics);workspace.MarketAnalyses.CollectionChanged+=EventsChanged;workspace.Diagnostics.CollectionChanged+=LogsChanged;Refresh();}
 /// <summary>
 /// Logs gets the untrimmed search and a predicate that hides News entries while NewsVisible is
 /// false; NewsVisible takes effect only at the next Filter call.
 /// </summary>
 public void Filter(string? search){_search=search?.Trim()??"";Logs.Filter(search,null,null,row=>NewsVisible||row.Entry.Kind!=BrokerDiagnosticKind.News);Refresh();}
 /// <summary>
 /// Only rows present now are hidden; rows that arrive later still show.
 /// </summary>
 public void ClearEvents(){_cleared.UnionWith(Workspace.MarketAnalyses);Refresh();}
 public void RestoreEvents(){_cleared.Clear();Refresh();}
 public void AcknowledgeErrors(){_acknowledged.UnionWith(Workspace.Diagnostics.Where(row=>row.Entry.Severity==BrokerDiagnosticSeverity.Error));NotifyLogs();}
 void EventsChanged(object? sender,System.Collections.Specialized.NotifyCollectionChangedEventArgs e)=>Refresh();
 /// <summary>
 /// Time or Message changes re-run the filter; a Detail change only refreshes Detail for the
 /// selected row.
 /// </summary>
 void EntryChanged(object? sender,PropertyChangedEventArgs e){if(e.PropertyName is nameof(MarketAnalysisEntryViewModel.Time) or nameof(MarketAnalysisEntryViewModel.Message))Refresh();if(e.PropertyName==nameof(MarketAnalysisEntryViewModel.Detail)&&ReferenceEquals(sender,Selected))OnPropertyChanged(nameof(Detail));}
 /// <summary>
 /// Drops acknowledgements for diagnostics that have left the workspace.
 /// </summary>
 void LogsChanged(object? sender,System.Collections.Specialized.NotifyCollectionChangedEventArgs e){_acknowledged.IntersectWith(Workspace.Diagnostics);NotifyLogs();}
 void NotifyLogs(){OnPropertyChanged(nameof(UnacknowledgedErrors));OnPropertyChanged(nameof(LogsHeader));OnPropertyChanged(nameof(CanAcknowledge));}
 /// <summary>
 /// Events is edited in place: stale items are removed back to front, then each index is fixed by a
 /// move or an insert. Example: Events [A,B,C] and rows [C,A] remove B, then move C from 1 to 0.
 /// </summary>
 void Refresh(){if(_disposed)return;var current=Workspace.MarketAnalyses.ToHashSet();foreach(var row in _observed.Except(current).ToArray()){row.PropertyChanged-=EntryChanged;_observed.Remove(row);}foreach(var row in current.Except(_observed).ToArray()){row.PropertyChanged+=EntryChanged;_observed.Add(row);}_cleared.IntersectWith(current);var rows=Workspace.MarketAnalyses.Where(row=>!_cleared.Contains(row)&&(_search.Length==0||row.Detail.Contains(_search,StringComparison.OrdinalIgnoreCase))).ToArray();for(int i=Events.Count-1;i>=0;i--)if(!rows.Contains(Events[i]))Events.RemoveAt(i);for(int i=0;i<rows.Length;i++)if(i>=Events.Count||!ReferenceEquals(Events[i],rows[i])){int existing=Events.IndexOf(rows[i]);if(existing>=0)Events.Move(existing,i);else Events.Insert(i,rows[i]);}if(Selected is not null&&!rows.Contains(Selected))Selected=null;OnPropertyChanged(nameof(Summary));OnPropertyChanged(nameof(Detail));}
 public void Dispose(){if(_disposed)return;_disposed=true;Workspace.MarketAnalyses.CollectionChanged-=EventsChanged;Workspace.Diagnostics.CollectionChanged-=LogsChanged;foreach(var row in _observed)row.PropertyChanged-=EntryChanged;_observed.Clear();Logs.Dispose();}
}
