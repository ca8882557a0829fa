/*
 * Bindable position, size and visibility for a card that lists a shared collection of market
 * analysis rows.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;
public sealed partial class EventsCardViewModel(ObservableCollection<MarketAnalysisEntryViewModel> rows):ObservableObject{
 [ObservableProperty] bool visible;[ObservableProperty] double canvasLeft;[ObservableProperty] double canvasTop;[ObservableProperty] double width=525;[ObservableProperty] double height=184;
 public ObservableCollection<MarketAnalysisEntryViewModel> Rows{get;}=rows;
 /// <summary>
 /// Copies a CardFrame's position and size into the bindable properties; until this is called, the
 /// card is 525 by 184.
 /// </summary>
 public void SetFrame(CardFrame frame){CanvasLeft=frame.X;CanvasTop=frame.Y;Width=frame.Width;Height=frame.Height;}
}
