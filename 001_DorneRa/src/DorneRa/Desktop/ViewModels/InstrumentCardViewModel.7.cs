using CommunityToolkit.Mvvm.ComponentModel;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// Each field becomes a generated public property that raises PropertyChanged only when the new
    /// value differs from the old one; write through the property, not the field, or the view never
    /// hears of it.
    /// </summary>
    [ObservableProperty] private string dayVolumeText = "—";
    [ObservableProperty] private string bidSizeText = "—";
    [ObservableProperty] private string bidPriceText = "—";
    [ObservableProperty] private string askPriceText = "—";
    [ObservableProperty] private string askSizeText = "—";
    /// <summary>
    /// Counts start at "0" rather than the dash, so they show zero before any data arrives.
    /// </summary>
    [ObservableProperty] private string fiveSecondBarsText = "0";
    [ObservableProperty] private string tapeText = "0 / 0";
    [ObservableProperty] private string lowText = "—";
    [ObservableProperty] private string highText = "—";
    [ObservableProperty] private string rangeStripText = "";
    [ObservableProperty] private string spreadText = "—";
    [ObservableProperty] private string trendText = "—";
    [ObservableProperty] private string volumeRateText = "—";
    [ObservableProperty] private string benchmarkText = "";

    /// <summary>
    /// No initializer, so these three stay null until assigned; a binding to them gets null rather
    /// than a colour string.
    /// </summary>
    [ObservableProperty] private string lastBackground;
    [ObservableProperty] private string lastForeground;
    [ObservableProperty] private string lastBorderBrush;

    [ObservableProperty] private string cardBackground = AppColors.PanelBackground;
    [ObservableProperty] private string accentBrush = AppColors.Cyan;

    [ObservableProperty] private string outerBackground = AppColors.PanelBackground;
    [ObservableProperty] private string topBandBackground = AppColors.BidPanel;
    [ObservableProperty] private string cardHeaderPrimaryText = "";
    /// <summary>
    /// Changing the secondary header also raises a change notice for HasCardHeaderSecondaryText, so
    /// a view bound to that flag updates without a separate notice.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCardHeaderSecondaryText))]
    private string cardHeaderSecondaryText = "";
    [ObservableProperty] private bool cardHeaderUsesName;
    [ObservableProperty] private string cardHeaderPrimaryForeground = AppColors.SecondaryText;
    [ObservableProperty] private string cardHeaderSecondaryForeground = AppColors.MutedText;
    [ObservableProperty] private string groupBackground = AppColors.PanelBackground;
    [ObservableProperty] private string fieldBackground = AppColors.WindowBackground;
    [ObservableProperty] private string groupBorderBrush = AppColors.EdgeBrush;
    [ObservableProperty] private string captionForeground = AppColors.SecondaryText;
    [ObservableProperty] private string valueForeground = AppColors.PrimaryText;
    [ObservableProperty] private string secondaryForeground = AppColors.MutedText;
    [ObservableProperty] private string tapeForeground = AppColors.TapeOrange;
    [ObservableProperty] private string footerForeground = AppColors.MutedText;
}
