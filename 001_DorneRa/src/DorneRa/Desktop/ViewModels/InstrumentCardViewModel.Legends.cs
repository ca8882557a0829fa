/*
 * Holds three legend visibility flags, each starting true; the toolkit's ObservableProperty
 * generator implements the partial properties so changes raise property-change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{

    [ObservableProperty]
    public partial bool TapeLegendVisible { get; set; } = true;

    [ObservableProperty]
    public partial bool TrendLegendVisible { get; set; } = true;

    [ObservableProperty]
    public partial bool ChartLegendVisible { get; set; } = true;
}
