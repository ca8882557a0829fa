/*
 * Collects origin and scale values for the FR and US screen frames and passes them to the supplied
 * factory, which returns a parameter review. The form-location rows of that review are then shown
 * in a paged grid. Each input edit increments a revision counter and drops the draft, so a preview
 * that finishes after an edit is discarded. Use closes the window with the draft as its result.
 * Closing the window, or cancelling the parent token, cancels the lifetime token that is handed to
 * the factory.
 */
using TALRIVO.Persistence;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop;

public partial class LegacyQuotePositionsWindow : Window
{
    Func<LegacyQuoteScreenMapping,CancellationToken,Task<LegacyParameterReview>>? _reviewFactory;
    readonly CancellationTokenSource _lifetime = new();
    CancellationTokenRegistration _parentCancellation;
    LegacyParameterReview? _draft;
    /// <summary>
    /// _revision counts input edits; _page is the zero-based index of the 50-row page being shown.
    /// </summary>
    bool _busy,_closed=false;int _revision,_page;
    const int PageSize=50;
    public LegacyQuotePositionsWindow()
    {
        InitializeComponent();
        // Cancelling here makes a pending factory call see cancellation, and disposing the
        // registration detaches this window from the parent token.
        Closed+=(_,_)=>{_closed=true;_lifetime.Cancel();_parentCancellation.Dispose();};
        // Header cells sit in row 0, so translating them by the vertical offset keeps them pinned
        // at the top while the data rows scroll under them.
        ScreenPositionsScroll.ScrollChanged+=(_,_)=>{foreach(var child in ScreenPositionsGrid.Children.Where(child=>Grid.GetRow(child)==0))
            child.RenderTransform=new TranslateTransform(0,ScreenPositionsScroll.Offset.Y);};
    }
    public LegacyQuotePositionsWindow(LegacyParameterReview review,
        Func<LegacyQuoteScreenMapping,CancellationToken,Task<LegacyParameterReview>> factory,
        CancellationToken parentToken):this()
    {
        _reviewFactory=factory;
        // If the existing mapping has no frame for a region, that region's fields keep their
        // defaults and its checkbox is left as it is.
        SetFields(review.ScreenMapping?.FR,ConvertFrInput,FrOriginXInput,FrOriginYInput,FrScaleInput);
        SetFields(review.ScreenMapping?.US,ConvertUsInput,UsOriginXInput,UsOriginYInput,UsScaleInput);
        // The token callback may run off the UI thread, so Close is posted to the dispatcher; the
        // _closed check skips a window the user has already closed.
        _parentCancellation=parentToken.Register(()=>Dispatcher.UIThread.Post(()=>{if(!_closed)Close();}));
    }
    internal static void SetFields(LegacyQuoteScreenFrame? frame,CheckBox enabled,NumericUpDown x,NumericUpDown y,NumericUpDown scale)
    {
        if(frame is null)return;
        x.Value=(decimal)frame.OriginX;y.Value=(decimal)frame.OriginY;
        scale.Value=(decimal)frame.UnitsPerCanvasUnit;enabled.IsChecked=true;
    }

    void InputsChanged(object? sender,RoutedEventArgs e)
    {
        _revision++;_draft=null;
        // The early return covers calls that arrive before the named controls are assigned.
        if(ConfirmScreenPositionsInput is null)return;
        ConfirmScreenPositionsInput.IsChecked=false;ScreenPositionsGrid.Children.Clear();
        ScreenPositionsSummaryLabel.Text="Inputs changed. Review the proposed positions again.";
        ScreenPositionPageLabel.Text="";
        PreviousScreenRowsButton.IsEnabled=NextScreenRowsButton.IsEnabled=false;
        UpdateUse();
    }
    static LegacyQuoteScreenFrame Frame(NumericUpDown x,NumericUpDown y,NumericUpDown scale)
    {
        // Origins must be whole numbers: 12.0 passes because its truncation equals itself, while
        // 12.5 throws. The scale may be fractional, and an empty field gives a null Value, which
        // also throws.
        if(x.Value is not { } a||y.Value is not { } b||scale.Value is not { } c||
            decimal.Truncate(a)!=a||decimal.Truncate(b)!=b)
            throw new System.ArgumentException("Enter both integer origin coordinates and a scale.");
        // Any exception from Validate reaches the general catch in PreviewPositions, which shows
        // its message in the status label.
        var frame=new LegacyQuoteScreenFrame((int)a,(int)b,(double)c);frame.Validate();return frame;
    }
    async void PreviewPositions(object? sender,RoutedEventArgs e)
    {
        if(_busy||_closed||_reviewFactory is null)return;
        _draft=null;ConfirmScreenPositionsInput.IsChecked=false;
        // The revision is captured before the await so a stale result can be recognised
        // afterwards.
        _busy=true;PreviewScreenPositionsButton.IsEnabled=false;UpdateUse();int revision=_revision;
        try
        {
            if(ConvertFrInput.IsChecked!=true&&ConvertUsInput.IsChecked!=true)
                throw new System.ArgumentException("Choose FR, US or both before reviewing positions.");
            var mapping=new LegacyQuoteScreenMapping(
                ConvertFrInput.IsChecked==true?Frame(FrOriginXInput,FrOriginYInput,FrScaleInput):null,
                ConvertUsInput.IsChecked==true?Frame(UsOriginXInput,UsOriginYInput,UsScaleInput):null);
            var review=await _reviewFactory(mapping,_lifetime.Token);
            // Example: revision 3 is captured, the user edits an input so the counter becomes 4,
            // and the returned review is ignored.
            if(_closed||revision!=_revision)return;_draft=review;_page=0;ShowPage();
            var positions=review.Rows.Where(IsPosition).ToArray();
            ScreenPositionsSummaryLabel.Text=$"{positions.Length} source coordinate rows · {positions.Count(row=>row.Disposition==LegacyParameterDisposition.Mapped)} mapped · {positions.Count(row=>row.Disposition==LegacyParameterDisposition.Preserved)} preserved · {review.Invalid} errors in full parameter review";
            ScreenPositionsStatusLabel.Text=CanUse
                ? "Review all converted positions and preserved rows, then confirm. This updates only the proposal; creating and applying the preset are separate steps."
                : "No complete positions mapped, or errors block the parameter preset. Review the origin, scale and source rows. Nothing is applied.";
        }
        catch(System.OperationCanceledException) when(_closed){return;}
        catch(System.Exception ex)
        {
            if(!_closed){ScreenPositionsGrid.Children.Clear();ScreenPositionsStatusLabel.Text=ex.Message;}
        }
        finally{_busy=false;if(!_closed){PreviewScreenPositionsButton.IsEnabled=true;UpdateUse();}}
    }
    /// <summary>
    /// Use requires a creatable draft that contains at least one mapped position row. Preserved
    /// rows alone are not enough.
    /// </summary>
    bool CanUse=>_draft?.CanCreate==true&&_draft.Rows.Any(row=>IsPosition(row)&&
        row.Disposition==LegacyParameterDisposition.Mapped);

    /// <summary>
    /// The match is an ordinal, case-sensitive substring test on the parameter name.
    /// </summary>
    static bool IsPosition(LegacyParameterReviewRow row)=>
        row.Parameter.Contains("_FORM_LOCATION_",System.StringComparison.Ordinal)||
        row.Parameter.Contains("_FORM_ALTERNATIVE_LOCATION_",System.StringComparison.Ordinal);
    void UpdateUse(){if(UseScreenPositionsButton is not null)
            UseScreenPositionsButton.IsEnabled=!_busy&&CanUse&&ConfirmScreenPositionsInput.IsChecked==true;}
    void ConfirmationChanged(object? sender,RoutedEventArgs e)=>UpdateUse();

    void ShowPage()
    {
        if(_draft is null)return;
        ScreenPositionsGrid.Children.Clear();ScreenPositionsGrid.RowDefinitions.Clear();
        ScreenPositionsGrid.ColumnDefinitions.Clear();
        foreach(int width in new[]{55,90,240,110,110,110,360})
            ScreenPositionsGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(width)});
        ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        string[] headers={"#","Review","Source coordinate","Source value","Captured","Proposed","Reason"};
        for(int i=0;i<headers.Length;i++)Cell(0,i,headers[i],true);
        var positions=_draft.Rows.Where(IsPosition).ToArray();
        // Example: with 120 positions, page 2 skips 100 and takes 20. The label then reads "Rows
        // 101–120 of 120", and Next is disabled because 150 is not below 120.
        var shown=positions.Skip(_page*PageSize).Take(PageSize).ToArray();
        for(int r=0;r<shown.Length;r++)
        {
            var row=shown[r];ScreenPositionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            string[] values={row.Row.ToString(System.Globalization.CultureInfo.InvariantCulture),
                row.Disposition.ToString(),row.Parameter,row.SourceValue,row.Before,row.After,row.Note};
            for(int c=0;c<values.Length;c++)Cell(r+1,c,values[c]);
        }
        // An empty page shows "Rows 0–0 of 0" instead of starting the range at 1.
        ScreenPositionPageLabel.Text=$"Rows {(shown.Length==0?0:_page*PageSize+1)}–{_page*PageSize+shown.Length} of {positions.Length}";
        PreviousScreenRowsButton.IsEnabled=_page>0;
        NextScreenRowsButton.IsEnabled=(_page+1)*PageSize<positions.Length;
    }
    void Cell(int row,int column,string text,bool header=false)
    {
        var content=new TextBlock{Text=text,TextWrapping=Avalonia.Media.TextWrapping.Wrap,
            Margin=new Avalonia.Thickness(5,8),FontWeight=header?FontWeight.SemiBold:FontWeight.Normal};
        ToolTip.SetTip(content,text);Control cell=content;
        if(header){content.Margin=default;
            // Headers get a Border with the window background and ZIndex 1 so the rows scrolling
            // beneath them stay hidden. The margin becomes padding so the background fills the
            // whole cell.
            cell=new Border{Child=content,Padding=new Avalonia.Thickness(5,8),Background=Background,ZIndex=1};}
        Grid.SetRow(cell,row);Grid.SetColumn(cell,column);ScreenPositionsGrid.Children.Add(cell);
    }
    void PreviousRows(object? sender,RoutedEventArgs e)
    {if(_page>0){_page--;ShowPage();ScreenPositionsScroll.Offset=default;}}
    void NextRows(object? sender,RoutedEventArgs e)
    {if(NextScreenRowsButton.IsEnabled){_page++;ShowPage();ScreenPositionsScroll.Offset=default;}}
    /// <summary>
    /// Checking IsEnabled repeats the full Use condition before the draft is returned as the dialog
    /// result.
    /// </summary>
    void UsePositions(object? sender,RoutedEventArgs e){if(UseScreenPositionsButton.IsEnabled)Close(_draft);}
    void CloseReview(object? sender,RoutedEventArgs e)=>Close();
}
