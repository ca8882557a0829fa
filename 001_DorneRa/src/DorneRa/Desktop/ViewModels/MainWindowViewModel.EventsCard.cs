/*
 * Shows, hides, moves and resizes the Events card, stored under the key "panel:events" in the
 * active display profile's layout. Visibility comes from the saved layout, and `ProjectEventsCard`
 * copies the card's frame into the card view model. While `LayoutLocked` is set, every edit is
 * refused or cancelled. Previews change only the projection; completions save through
 * `CompleteLayoutDragAsync` or `ChangeLayoutsAsync`, and cancelling re-projects the saved layout.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel
{
    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public EventsCardViewModel EventsCard =>
        _eventsCard ??= new EventsCardViewModel(MarketAnalyses);

    /// <summary>
    /// True only when a card layout exists and the active profile shows the key.
    /// </summary>
    public bool EventsCardShown =>
        WorkspaceLayouts.EventsCard(_layout) != null
        && WorkspaceLayouts.Shows(_layout, _activeDisplayProfileId, "panel:events");

    private void ProjectEventsCard(WorkspaceCardLayout layout)
    {
        var card = EventsCard;
        // A missing frame hides the card; either way bindings to `EventsCardShown` are refreshed.
        if (layout.Find("panel:events") is { } frame)
        {
            card.SetFrame(frame);
            card.Visible = true;
        }
        else
        {
            card.Visible = false;
        }
        OnPropertyChanged(nameof(EventsCardShown));
    }

    private bool CanToggleEventsCard() => !LayoutLocked;

    [RelayCommand(CanExecute = nameof(CanToggleEventsCard))]
    private async Task ToggleEventsCardAsync()
    {
        // Rechecked here because the lock can change after the command's `CanExecute` was last
        // evaluated.
        if (LayoutLocked)
        {
            StatusMessage = "Unlock the layout to show or hide the Events card.";
            return;
        }
        var show = !EventsCardShown;
        // Showing places the card using the scan width; hiding removes it from the active profile
        // only.
        await ChangeLayoutsAsync(layout => show
            ? WorkspaceLayouts.ShowEventsCard(layout, _activeDisplayProfileId, GetPlacementScanWidth())
            : WorkspaceLayouts.Hide(layout, _activeDisplayProfileId, "panel:events")).ConfigureAwait(true);
        StatusMessage = show ? "Events card shown in this layout." : "Events card hidden in this layout.";
    }

    public bool BeginEventsCardEdit()
    {
        // Only answers whether editing may start; no drag state is created here.
        return !LayoutLocked && EventsCard.Visible;
    }

    public void PreviewEventsCardPosition(double x, double y)
    {
        if (LayoutLocked)
        {
            CancelEventsCardEdit();
            return;
        }
        // The drag starts on the first preview for this card and is reused by later previews.
        if (_layoutDrag?.Key != "panel:events") BeginLayoutDrag("panel:events");
        EventsCard.CanvasLeft = Math.Max(0, x);
        // x is clamped at 0, and y may go at most `MaximumDragAbove` above the top edge.
        EventsCard.CanvasTop = Math.Max(-MaximumDragAbove, y);
        PreviewLayoutDrag(EventsCard.CanvasLeft, EventsCard.CanvasTop);
    }

    public void PreviewEventsCardSize(double width, double height)
    {
        if (LayoutLocked)
        {
            CancelEventsCardEdit();
            return;
        }
        (width, height) = WorkspaceLayouts.ClampEventsCardSize(width, height);
        // Projects a resized copy of the active layout; nothing is saved until the resize
        // completes.
        ProjectPreview(ActiveLayout.Resize("panel:events", width, height));
    }

    public void CancelEventsCardEdit()
    {
        CancelLayoutDrag();
        ProjectActiveLayout();
    }

    public async Task CompleteEventsCardMoveAsync(double x, double y)
    {
        // A card hidden or locked mid-drag has its edit cancelled instead of saved.
        if (LayoutLocked || !EventsCardShown)
        {
            CancelEventsCardEdit();
            return;
        }
        var saved = await CompleteLayoutDragAsync("panel:events", x, y).ConfigureAwait(true);
        // The status changes only when the drag was actually saved.
        if (saved) StatusMessage = "Events card moved in workspace.";
    }

    public async Task CompleteEventsCardResizeAsync(double width, double height)
    {
        if (LayoutLocked || !EventsCardShown)
        {
            CancelEventsCardEdit();
            return;
        }
        await ChangeLayoutsAsync(layout => WorkspaceLayouts.ResizeEventsCard(layout, width, height)).ConfigureAwait(true);
        StatusMessage = "Events card resized.";
    }
}
