/*
 * Stores one dot's offset, brush and size as observable properties generated from these fields;
 * size starts at 4.0.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

public sealed partial class RangeDotViewModel(double offset, string brush) : ObservableObject
{
    [ObservableProperty] private double offset = offset;
    [ObservableProperty] private string brush = brush;
    [ObservableProperty] private double size = 4.0;
}
