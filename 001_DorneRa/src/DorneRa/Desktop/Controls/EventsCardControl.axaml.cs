/*
 * Classifies pointer-event sources by walking up the visual tree from the source, checking whether
 * it lies inside the ResizeGrip element or inside a ScrollBar within this card.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

public partial class EventsCardControl : UserControl
{
    public EventsCardControl()
    {
        InitializeComponent();
    }

    public bool IsResizeGrip(object? source)
    {
        // A non-Visual source, including null, yields false.
        return source is Visual visual && Within(visual, ResizeGrip);
    }

    public bool IsInteractive(object? source)
    {
        // TakeWhile stops the walk at this control, so a ScrollBar enclosing the card does not
        // count.
        return source is Visual visual &&
            visual.GetSelfAndVisualAncestors().TakeWhile(ancestor => ancestor != this).Any(ancestor => ancestor is ScrollBar);
    }

    private static bool Within(Visual visual, Visual container)
    {
        // The walk includes the visual itself, so the container given as source counts as within.
        return visual.GetSelfAndVisualAncestors().Any(ancestor => ancestor == container);
    }
}
