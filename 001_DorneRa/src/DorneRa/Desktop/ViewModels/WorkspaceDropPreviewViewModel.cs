/*
 * Holds the observable position, size and row count of the placeholder shown where a dragged card
 * would drop.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>Drop-zone placeholder state.</summary>
public sealed partial class WorkspaceDropPreviewViewModel : ObservableObject
{
    [ObservableProperty]
    private bool active;

    [ObservableProperty]
    private int rowCount;

    [ObservableProperty]
    private double placeholderLeft;

    [ObservableProperty]
    private double placeholderTop;

    [ObservableProperty]
    private double placeholderWidth;

    [ObservableProperty]
    private double placeholderHeight;

    /// <summary>
    /// Active is set last, so the placeholder turns on with its new geometry already applied.
    /// </summary>
    public void Show(CardFrame placeholder, int rowCount)
    {
        PlaceholderLeft = placeholder.X;
        PlaceholderTop = placeholder.Y;
        PlaceholderWidth = placeholder.Width;
        PlaceholderHeight = placeholder.Height;
        RowCount = rowCount;
        Active = true;
    }

    /// <summary>
    /// Hiding keeps the last geometry, and only Active changes.
    /// </summary>
    public void Hide() => Active = false;
}
