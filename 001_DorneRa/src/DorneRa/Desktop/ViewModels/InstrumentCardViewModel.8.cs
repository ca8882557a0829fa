using CommunityToolkit.Mvvm.ComponentModel;
using DorneRa.Desktop.Models;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// Colours are held as strings, with each cell starting on the neutral background and text;
    /// border brushes differ only by cell kind (change, bid, ask, size).
    /// </summary>
    [ObservableProperty]
    public partial string LastValueBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string DeltaBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string DeltaBorderBrush { get; set; } = PriceCellColours.ChgCellBorder;

    [ObservableProperty]
    public partial string DeltaForeground { get; set; } = PriceCellColours.NeutralTextBlue;

    [ObservableProperty]
    public partial string DeltaValueBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string BidBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string BidBorderBrush { get; set; } = PriceCellColours.BidCellBorder;

    [ObservableProperty]
    public partial string BidForeground { get; set; } = PriceCellColours.NeutralTextBlue;

    [ObservableProperty]
    public partial string BidValueBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string AskBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string AskBorderBrush { get; set; } = PriceCellColours.AskCellBorder;

    [ObservableProperty]
    public partial string AskForeground { get; set; } = PriceCellColours.NeutralTextBlue;

    [ObservableProperty]
    public partial string AskValueBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string BidSizeBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string BidSizeBorderBrush { get; set; } = PriceCellColours.SizeCellBorder;

    [ObservableProperty]
    public partial string BidSizeForeground { get; set; } = PriceCellColours.NeutralTextBlue;

    [ObservableProperty]
    public partial string BidSizeValueBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string AskSizeBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial string AskSizeBorderBrush { get; set; } = PriceCellColours.SizeCellBorder;

    [ObservableProperty]
    public partial string AskSizeForeground { get; set; } = PriceCellColours.NeutralTextBlue;

    [ObservableProperty]
    public partial string AskSizeValueBackground { get; set; } = PriceCellColours.NeutralCell;

    [ObservableProperty]
    public partial bool LegendVisible { get; set; } = true;

    [ObservableProperty]
    public partial bool TapeLegendVisible { get; set; } = true;

    /// <summary>
    /// Position of the card on the parent canvas, bound to the attached Canvas.Left and Canvas.Top
    /// values.
    /// </summary>
    [ObservableProperty]
    public partial double CanvasLeft { get; set; }

    [ObservableProperty]
    public partial double CanvasTop { get; set; }

    /// <summary>
    /// Stacking order among cards on the shared canvas; a higher value draws above a lower one.
    /// </summary>
    [ObservableProperty]
    public partial int ZIndex { get; set; }

    /// <summary>
    /// Setting TapeVisible also raises change notifications for HistoryRetrievalVisible,
    /// HistorySpinnerVisible, HistoryProgressVisible and PrecisionBadgeVisible, so bindings to
    /// those computed flags refresh when the tape is shown or hidden. Any new property derived from
    /// TapeVisible needs its own NotifyPropertyChangedFor here, or its binding goes stale.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HistoryRetrievalVisible))]
    [NotifyPropertyChangedFor(nameof(HistorySpinnerVisible))]
    [NotifyPropertyChangedFor(nameof(HistoryProgressVisible))]
    [NotifyPropertyChangedFor(nameof(PrecisionBadgeVisible))]
    public partial bool TapeVisible { get; set; }

    /// <summary>
    /// Default horizontal offsets place the tape panel at 480 and the trend panel at 680 within the
    /// card, leaving them 200 apart.
    /// </summary>
    [ObservableProperty]
    public partial double TapePanelLeft { get; set; } = 480;

    /// <summary>
    /// The tape panel starts exactly as wide as the tick panel's viewport, so the initial layout
    /// shows the whole viewport without clipping or slack.
    /// </summary>
    [ObservableProperty]
    public partial double TapePanelWidth { get; set; } = TapeTickPanelViewModel.ViewportWidthPx;

    [ObservableProperty]
    public partial bool TrendPanelVisible { get; set; }

    [ObservableProperty]
    public partial bool TrendLegendVisible { get; set; } = true;

    [ObservableProperty]
    public partial double TrendPanelLeft { get; set; } = 680;

    [ObservableProperty]
    public partial bool ChartPanelVisible { get; set; }

    [ObservableProperty]
    public partial bool ChartLegendVisible { get; set; } = true;
}
