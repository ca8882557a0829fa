/*
 * Lets the user enter source and target origins and scales for a trade screen mapping, asks an
 * injected factory for a parameter review, and shows the resulting coordinate rows in a paged
 * grid. A revision counter ties each asynchronous preview to the inputs it was started from, so a
 * result that arrives after an edit is dropped. The Use button only unlocks once a preview has
 * mapped at least one position and the user has ticked the confirmation box. The window then
 * closes with the reviewed draft as its result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using TALRIVO.Persistence;
using System;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
namespace TALRIVO.Desktop;
public partial class LegacyTradePositionsWindow:Window{
 /// <summary>
 /// _revision rises on every input edit; _page is zero-based and counts pages of PageSize rows.
 /// </summary>
 Func<LegacyTradeScreenMapping,CancellationToken,Task<LegacyParameterReview>> _reviewFactory=null!; readonly CancellationTokenSource _lifetime=new(); CancellationTokenRegistration _parentCancellation; LegacyParameterReview? _draft; bool _busy,_closed; int _revision,_page; const int PageSize=50;
 static bool IsPosition(LegacyParameterReviewRow row)=>row.Parameter.Contains("_FORM_TWSTRADE_LOCATION_",StringComparison.Ordinal);
 /// <summary>
 /// Closing cancels any running preview through _lifetime and detaches from the parent token. The
 /// scroll handler shifts every row-0 cell down by the vertical offset, which keeps the header
 /// visible.
 /// </summary>
 public LegacyTradePositionsWindow(){InitializeComponent();Closed+=(_,_)=>{_closed=true;_lifetime.Cancel();_parentCancellation.Dispose();};ScreenPositionsScroll.ScrollChanged+=(_,_)=>{foreach(var child in ScreenPositionsGrid.Children.Where(child=>Grid.GetRow(child)==0))child.RenderTransform=new TranslateTransform{Y=ScreenPositionsScroll.Offset.Y};};}
 public LegacyTradePositionsWindow(LegacyParameterReview review,Func<LegacyTradeScreenMapping,CancellationToken,Task<LegacyParameterReview>> factory,CancellationToken parentToken):this(){
  _reviewFactory=factory;
  if(review.TradeScreenMapping is{} m){
   SourceOriginXInput.Value=m.SourceX;SourceOriginYInput.Value=m.SourceY;SourceScaleInput.Value=(decimal)m.SourceScale;
   TargetOriginXInput.Value=m.TargetX;TargetOriginYInput.Value=m.TargetY;TargetScaleInput.Value=(decimal)m.TargetScale;
  }
  // The token callback can run off the UI thread, so Close is posted to the dispatcher; _closed
  // skips a window that is already closed.
  _parentCancellation=parentToken.Register(()=>Avalonia.Threading.Dispatcher.UIThread.Post(()=>{if(!_closed)Close();}));
 }
 /// <summary>
 /// Clears the draft and bumps the revision before the null check, so even an early call makes any
 /// pending preview stale.
 /// </summary>
 void InputsChanged(object? sender,RoutedEventArgs e){_revision++;_draft=null;if(ConfirmScreenPositionsInput is null)return;ConfirmScreenPositionsInput.IsChecked=false;ScreenPositionsGrid.Children.Clear();ScreenPositionsSummaryLabel.Text="Inputs changed. Review the proposed positions again.";ScreenPositionPageLabel.Text="";PreviousScreenRowsButton.IsEnabled=NextScreenRowsButton.IsEnabled=false;UpdateUse();}
 /// <summary>
 /// Only whole values pass: 12.0 gives 12, while 12.5 or an empty box throws, and PreviewPositions
 /// shows that message as its status.
 /// </summary>
 static int Origin(NumericUpDown input)=>input.Value is{}v&&decimal.Truncate(v)==v?(int)v:throw new ArgumentException("Enter both integer origins.");
 static double Scale(NumericUpDown input)=>input.Value is{}v?(double)v:throw new ArgumentException("Enter both display scales.");
 /// <summary>
 /// The revision is captured before awaiting, so the result can be compared with it afterwards.
 /// </summary>
 async void PreviewPositions(object? sender,RoutedEventArgs e){if(_busy||_closed||_reviewFactory is null)return;_draft=null;ConfirmScreenPositionsInput.IsChecked=false;_busy=true;PreviewScreenPositionsButton.IsEnabled=false;UpdateUse();var revision=_revision;
  // A result is discarded if the window closed or the inputs changed while the factory ran.
  // Validate errors go to the general catch.
  try{var mapping=new LegacyTradeScreenMapping(Origin(SourceOriginXInput),Origin(SourceOriginYInput),Scale(SourceScaleInput),Origin(TargetOriginXInput),Origin(TargetOriginYInput),Scale(TargetScaleInput));mapping.Validate();var review=await _reviewFactory(mapping,_lifetime.Token);if(_closed||revision!=_revision)return;_draft=review;_page=0;ShowPage();var positions=review.Rows.Where(IsPosition).ToArray();ScreenPositionsSummaryLabel.Text=$"{positions.Length} source coordinate rows · {positions.Count(row=>row.Disposition==LegacyParameterDisposition.Mapping)} mapped · {positions.Count(row=>row.Disposition==LegacyParameterDisposition.SourcePreserved)} preserved · {review.Invalid} errors in full parameter review";ScreenPositionsStatusLabel.Text=CanUse?"Review all converted positions and preserved rows, then confirm. This updates only the proposal; creating and applying the preset are separate steps.":"No complete positions mapped, or errors block the parameter preset. Review both origins, scales and source rows. Nothing is applied.";}
  catch(OperationCanceledException)when(_closed){}catch(Exception ex){if(!_closed){ScreenPositionsGrid.Children.Clear();ScreenPositionsStatusLabel.Text=ex.Message;}}finally{_busy=false;if(!_closed){PreviewScreenPositionsButton.IsEnabled=true;UpdateUse();}}}
 /// <summary>
 /// Requires a creatable draft and at least one position row whose disposition is Mapping.
 /// </summary>
 bool CanUse=>_draft?.CanCreate==true&&_draft.Rows.Any(row=>IsPosition(row)&&row.Disposition==LegacyParameterDisposition.Mapping);
 void UpdateUse(){if(UseScreenPositionsButton is not null)UseScreenPositionsButton.IsEnabled=!_busy&&CanUse&&ConfirmScreenPositionsInput.IsChecked==true;}
 void ConfirmationChanged(object? sender,RoutedEventArgs e)=>UpdateUse();
 /// <summary>
 /// Rebuilds the grid with the header in row 0 and data rows from 1. For example, with 120 position
 /// rows and _page=2 the label reads "Rows 101–120 of 120". Next stays disabled because 3*50=150 is
 /// not below 120.
 /// </summary>
 void ShowPage(){if(_draft is null)return;ScreenPositionsGrid.Children.Clear();ScreenPositionsGrid.RowDefinitions.Clear();ScreenPositionsGrid.ColumnDefinitions.Clear();foreach(var width in new[]{55,90,240,110,110,110,360})ScreenPositionsGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(width)});ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));Header("#","Review","Source coordinate","Source value","Captured","Proposed","Reason");var rows=_draft.Rows.Where(IsPosition).ToArray();var page=rows.Skip(_page*PageSize).Take(PageSize).ToArray();for(var i=0;i<page.Length;i++){var row=page[i];ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));foreach(var(text,column)in new[]{(row.Row.ToString(CultureInfo.InvariantCulture),0),(row.Disposition.ToString(),1),(row.Parameter,2),(row.SourceValue,3),(row.Before,4),(row.After,5),(row.Note,6)})Cell(i+1,column,text);}ScreenPositionPageLabel.Text=$"Rows {(page.Length==0?0:_page*PageSize+1)}–{_page*PageSize+page.Length} of {rows.Length}";PreviousScreenRowsButton.IsEnabled=_page>0;NextScreenRowsButton.IsEnabled=(_page+1)*PageSize<rows.Length;}
 /// <summary>
 /// Header cells sit in an opaque Border with ZIndex 1, so data rows scrolling beneath the
 /// translated header are hidden.
 /// </summary>
 void Header(params string[] values){for(var i=0;i<values.Length;i++)Cell(0,i,values[i],true);} void Cell(int row,int column,string text,bool header=false){Control control=new TextBlock{Text=text,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(5,8),FontWeight=header?FontWeight.SemiBold:FontWeight.Normal};ToolTip.SetTip(control,text);if(header){control.Margin=new Thickness();control=new Border{Child=control,Padding=new Thickness(5,8),Background=Background,ZIndex=1};}Grid.SetRow(control,row);Grid.SetColumn(control,column);ScreenPositionsGrid.Children.Add(control);}
 void PreviousRows(object? sender,RoutedEventArgs e){if(_page>0){_page--;ShowPage();ScreenPositionsScroll.Offset=new Avalonia.Vector();}}
 /// <summary>
 /// The enabled state of the button doubles as the bound check; the scroll resets to the top of the
 /// new page.
 /// </summary>
 void NextRows(object? sender,RoutedEventArgs e){if(NextScreenRowsButton.IsEnabled){_page++;ShowPage();ScreenPositionsScroll.Offset=new Avalonia.Vector();}}
 /// <summary>
 /// Returns the draft as the dialog result only when Use is enabled; CloseReview closes with no
 /// result.
 /// </summary>
 void UsePositions(object? sender,RoutedEventArgs e){if(UseScreenPositionsButton.IsEnabled)Close(_draft);} void CloseReview(object? sender,RoutedEventArgs e)=>Close();
}
