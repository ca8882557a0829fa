/*
 * Holds small view-model types for card display: a session band given as start and end fractions,
 * a highlight-mode option whose ToString returns its label for list display, and an observable dot
 * with an offset, a brush name and a size that starts at 5.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using QuoteHighlightMode = TALRIVO.Domain.QuoteHighlightMode;

namespace DorneRa.Desktop.ViewModels;

public readonly record struct ChartSessionBand(double StartFraction, double EndFraction);

public sealed record QuoteHighlightModeOptionViewModel(QuoteHighlightMode Mode, string Label)
{
    public override string ToString() => Label;
}

public sealed partial class RangeDotViewModel : ObservableObject
{
    public RangeDotViewModel(double offset, string brush)
    {
        // Setting the backing fields directly skips the generated setters, so constructing a dot
        // raises no property-change notifications.
        this.offset = offset;
        this.brush = brush;
    }

    [ObservableProperty]
    private double offset;

    [ObservableProperty]
    private string brush;

    [ObservableProperty]
    private double size = 5;
}
