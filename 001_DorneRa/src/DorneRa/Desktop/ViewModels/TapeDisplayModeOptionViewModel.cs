/*
 * Pairs a tape display mode with the label a list shows.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record TapeDisplayModeOptionViewModel(QuoteTapeDisplayMode Mode, string Label)
{
    public override string ToString() => Label;
}
