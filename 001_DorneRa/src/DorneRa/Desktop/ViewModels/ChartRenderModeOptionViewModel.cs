/*
 * Pairs a chart render mode with a label, which ToString returns for display.
 */
using TALRIVO.Domain;
using System.Runtime.CompilerServices;

namespace DorneRa.Desktop.ViewModels;

public sealed record ChartRenderModeOptionViewModel(QuoteChartRenderMode Mode, string Label)
{
    public override string ToString() => Label;
}
