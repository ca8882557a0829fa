/*
 * Pairs a price display mode with a label and the vector path text for its icon.
 */
using TALRIVO.Domain;
using System.Runtime.CompilerServices;
using Avalonia.Media;

namespace DorneRa.Desktop.ViewModels;

public sealed record PriceDisplayModeOption(QuotePriceDisplayMode Mode, string Label, string Path)
{
    /// <summary>
    /// Parses Path again on every read, so each access returns a new Geometry.
    /// </summary>
    public Geometry? Icon => Geometry.Parse(Path);
}
