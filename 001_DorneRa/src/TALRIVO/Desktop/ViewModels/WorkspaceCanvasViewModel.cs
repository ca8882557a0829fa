/*
 * Keeps the list of workspace item layouts behind the desktop canvas and manages the
 * per-instrument panels of kind Tws in it: placing, resizing, moving, removing and rebuilding them
 * from instrument cards. Positions are snapped and widths normalized through WorkspacePanelLayout
 * on most paths into the list. Callers pass a placement scan width, normally from
 * GetPlacementScanWidth. That width comes from the measured viewport once SetViewportSize has
 * reported a positive width, and otherwise from the saved window width divided by zoom.
 * UpdateBounds then grows the observable canvas size so every card fits.
 */
using TALRIVO.Domain;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TALRIVO.Desktop.ViewModels;

public sealed partial class WorkspaceCanvasViewModel : ObservableObject
{
    public const double DefaultViewportWidth = 1200;
    public const double DefaultViewportHeight = 520;

    /// <summary>
    /// Entries added through ApplyItems, ReplaceItems or CreateTwsItem are normalized on the way
    /// in.
    /// </summary>
    private readonly List<WorkspaceItemLayout> _items = [];
    private double _viewportWidth = DefaultViewportWidth;
    private double _viewportHeight = DefaultViewportHeight;
    /// <summary>
    /// Set only once a positive width is reported; until then GetPlacementScanWidth ignores
    /// _viewportWidth and uses the fallback.
    /// </summary>
    private bool _viewportMeasured;

    [ObservableProperty]
    private double canvasWidth = DefaultViewportWidth;

    [ObservableProperty]
    private double canvasHeight = DefaultViewportHeight;

    /// <summary>
    /// Returns a copy, so callers cannot change the internal list, and later edits do not show up
    /// in a list they already hold.
    /// </summary>
    public IReadOnlyList<WorkspaceItemLayout> Items => _items.ToArray();

    /// <summary>
    /// Discards every current item before adding the normalized new ones.
    /// </summary>
    public void ApplyItems(IEnumerable<WorkspaceItemLayout> items)
    {
        _items.Clear();
        _items.AddRange(items.Select(NormalizeItem));
    }

    /// <summary>
    /// Same effect as ApplyItems; the rebuild methods below use it to store their results.
    /// </summary>
    public void ReplaceItems(IEnumerable<WorkspaceItemLayout> items)
    {
        _items.Clear();
        _items.AddRange(items.Select(NormalizeItem));
    }

    /// <summary>
    /// Each dimension is checked on its own: a zero height keeps the previous height while a
    /// positive width is still taken and marks the viewport as measured.
    /// </summary>
    public void SetViewportSize(double width, double height)
    {
        if (width > 0)
        {
            _viewportWidth = width;
            _viewportMeasured = true;
        }

        if (height > 0)
        {
            _viewportHeight = height;
        }
    }

    /// <summary>
    /// Uses the standard panel size and drops the resized flag.
    /// </summary>
    public WorkspaceItemLayout EnsureTwsItem(string instrumentKey, double placementScanWidth, out bool created)
    {
        return EnsureTwsItem(instrumentKey, WorkspacePanelLayout.StandardPanelWidth, WorkspacePanelLayout.StandardPanelHeight, placementScanWidth, out created, out _);
    }

    /// <summary>
    /// Three outcomes. A panel whose size already matches within 0.001 is returned unchanged. A
    /// panel with another size is resized, and later panels in its row shift. With no panel, a new
    /// one goes into the first open slot within the scan width.
    /// </summary>
    public WorkspaceItemLayout EnsureTwsItem(string instrumentKey, double itemWidth, double itemHeight, double placementScanWidth, out bool created, out bool resized)
    {
        var existing = FindTwsItem(instrumentKey);
        if (existing is not null)
        {
            created = false;
            var normalizedWidth = WorkspacePanelLayout.NormalizePanelWidth(itemWidth);
            // Non-positive heights fall back to the standard height, as in CreateTwsItem, so the
            // comparison matches what would be stored.
            var normalizedHeight = itemHeight > 0 ? itemHeight : WorkspacePanelLayout.StandardPanelHeight;
            if (Math.Abs(existing.Width - normalizedWidth) <= 0.001 && Math.Abs(existing.Height - normalizedHeight) <= 0.001)
            {
                resized = false;
                return existing;
            }

            var updated = existing with { Width = normalizedWidth, Height = normalizedHeight };
            // Must run while existing still holds the old width, because ApplySameRowResize
            // measures the width change from it.
            ApplySameRowResize(existing, normalizedWidth);
            ReplaceItem(updated);
            resized = true;
            return updated;
        }

        var position = WorkspacePanelLayout.FindFirstOpenSlot(_items, itemWidth, itemHeight, placementScanWidth);
        var item = CreateTwsItem(instrumentKey, position.X, position.Y, itemWidth, itemHeight, null);
        _items.Add(item);
        created = true;
        resized = false;
        return item;
    }

    public WorkspaceItemLayout? FindTwsItem(string instrumentKey)
    {
        return _items.FirstOrDefault(item => IsTwsItem(item, instrumentKey));
    }

    /// <summary>
    /// A missing panel is first created at the standard size and then moved. The search gets the
    /// panel's own id, and the result replaces the panel in place.
    /// </summary>
    public WorkspaceItemLayout MoveTwsItem(string instrumentKey, double targetX, double targetY, double placementScanWidth)
    {
        var existing = FindTwsItem(instrumentKey)
            ?? EnsureTwsItem(instrumentKey, WorkspacePanelLayout.StandardPanelWidth, WorkspacePanelLayout.StandardPanelHeight, placementScanWidth, out _, out _);
        var position = WorkspacePanelLayout.FindNearestFreePosition(
            existing.ItemId,
            targetX,
            targetY,
            existing.Width,
            existing.Height,
            _items);

        var updated = existing with { X = position.X, Y = position.Y };
        ReplaceItem(updated);
        return updated;
    }

    public void RemoveTwsItem(string instrumentKey)
    {
        // An unknown key removes nothing; every Tws entry whose key matches, ignoring case, is
        // removed.
        _items.RemoveAll(item => IsTwsItem(item, instrumentKey));
    }

    /// <summary>
    /// Lays out every card's panel again from scratch, in case-insensitive symbol order. Each card
    /// takes the first open slot among non-Tws items and the panels already placed in this pass. It
    /// keeps its existing id and z-index, and the new position is written back to the card.
    /// </summary>
    public IReadOnlyList<WorkspaceItemLayout> ResetTwsItems(IEnumerable<InstrumentCardViewModel> cards, double placementScanWidth)
    {
        var itemsWithoutTws = _items.Where(item => item.ItemKind != WorkspaceItemKind.Tws).ToList();
        foreach (var card in cards.OrderBy(card => card.Instrument.DisplaySymbol, StringComparer.OrdinalIgnoreCase))
        {
            // Looked up in the old _items, so ids survive even though the Tws panels are rebuilt.
            var existing = FindTwsItem(card.Instrument.StableKey);
            var position = WorkspacePanelLayout.FindFirstOpenSlot(itemsWithoutTws, card.CardWidth, WorkspacePanelLayout.StandardPanelHeight, placementScanWidth);
            var updated = CreateTwsItem(card.Instrument.StableKey, position.X, position.Y, card.CardWidth, WorkspacePanelLayout.StandardPanelHeight, existing);
            itemsWithoutTws.Add(updated);
            card.SetCanvasPosition(position.X, position.Y);
            card.ZIndex = 0;
        }

        // Tws panels whose instrument has no card are dropped here.
        ReplaceItems(itemsWithoutTws);
        return Items;
    }

    /// <summary>
    /// Writes the cards' current positions back into the layout. Non-Tws items are kept, and each
    /// Tws item is rebuilt from a card with snapped left and top, the card width, the standard
    /// height and the card's z-index. The list returned is the one built here, before ReplaceItems
    /// normalizes the stored copy.
    /// </summary>
    public List<WorkspaceItemLayout> BuildItems(IEnumerable<InstrumentCardViewModel> cards)
    {
        var updated = _items.Where(item => item.ItemKind != WorkspaceItemKind.Tws).ToList();
        var twsItems = cards.Select(card =>
        {
            var existing = FindTwsItem(card.Instrument.StableKey);
            return new WorkspaceItemLayout
            {
                ItemId = existing?.ItemId ?? CreateTwsItemId(card.Instrument.StableKey),
                ItemKind = WorkspaceItemKind.Tws,
                ReferenceKey = card.Instrument.StableKey,
                X = WorkspacePanelLayout.Snap(card.CanvasLeft),
                Y = WorkspacePanelLayout.Snap(card.CanvasTop),
                Width = card.CardWidth,
                Height = WorkspacePanelLayout.StandardPanelHeight,
                ZIndex = card.ZIndex
            };
        }).ToList();

        updated.AddRange(twsItems);
        ReplaceItems(updated);
        return updated;
    }

    /// <summary>
    /// Example: not yet measured, saved width 1500 and zoom 1.5 give 1000. CanvasPadding is
    /// subtracted from that, and the result is never below MinPanelWidth.
    /// </summary>
    public double GetPlacementScanWidth(double savedWindowWidth, double workspaceZoom)
    {
        var viewportWidth = _viewportMeasured && _viewportWidth > 0
            ? _viewportWidth
            : ResolveFallbackViewportWidth(savedWindowWidth, workspaceZoom);

        return Math.Max(WorkspacePanelLayout.MinPanelWidth, viewportWidth - WorkspacePanelLayout.CanvasPadding);
    }

    public void UpdateBounds(IReadOnlyCollection<InstrumentCardViewModel> cards)
    {
        // The viewport floor is one panel plus padding in each direction.
        var viewportCanvasWidth = Math.Max(_viewportWidth, WorkspacePanelLayout.MinPanelWidth + WorkspacePanelLayout.CanvasPadding);
        var viewportCanvasHeight = Math.Max(_viewportHeight, WorkspacePanelLayout.StandardPanelHeight + WorkspacePanelLayout.CanvasPadding);

        if (cards.Count == 0)
        {
            CanvasWidth = viewportCanvasWidth;
            CanvasHeight = viewportCanvasHeight;
            return;
        }

        var maxRight = cards.Max(card => card.CanvasLeft + card.CardWidth) + WorkspacePanelLayout.CanvasPadding;
        // Card heights are taken as the standard panel height.
        var maxBottom = cards.Max(card => card.CanvasTop) + WorkspacePanelLayout.StandardPanelHeight + WorkspacePanelLayout.CanvasPadding;
        CanvasWidth = Math.Max(viewportCanvasWidth, maxRight);
        CanvasHeight = Math.Max(viewportCanvasHeight, maxBottom);
    }

    private static double ResolveFallbackViewportWidth(double savedWindowWidth, double workspaceZoom)
    {
        var width = savedWindowWidth > 0 ? savedWindowWidth : DefaultViewportWidth;
        // A non-positive zoom counts as 1, so the division never uses zero or flips the sign.
        var zoom = workspaceZoom > 0 ? workspaceZoom : 1;
        return width / zoom;
    }

    private void ReplaceItem(WorkspaceItemLayout updated)
    {
        // Ids match ignoring case; an unknown id is appended rather than dropped.
        var index = _items.FindIndex(existing => existing.ItemId.Equals(updated.ItemId, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            _items.Add(updated);
            return;
        }

        _items[index] = updated;
    }

    /// <summary>
    /// Keeps the row's spacing when a Tws panel changes width. Other Tws panels on the same snapped
    /// row that start at or past the old right edge shift in left-to-right order. Each keeps its
    /// gap to the panel before it. Example: old width 300 at x 0, neighbour at 320; at new width
    /// 400 the neighbour moves to Snap(420).
    /// </summary>
    private void ApplySameRowResize(WorkspaceItemLayout resizedItem, double newWidth)
    {
        var oldWidth = WorkspacePanelLayout.NormalizePanelWidth(resizedItem.Width);
        var normalizedWidth = WorkspacePanelLayout.NormalizePanelWidth(newWidth);
        var delta = normalizedWidth - oldWidth;
        if (Math.Abs(delta) <= 0.001 || resizedItem.ItemKind != WorkspaceItemKind.Tws)
        {
            return;
        }

        var oldX = WorkspacePanelLayout.Snap(resizedItem.X);
        var oldRight = oldX + oldWidth;
        var newRight = oldX + normalizedWidth;
        // The index is kept so moved entries can be written back into _items in place.
        var sameRow = _items
            .Select((item, index) => new { Item = item, Index = index })
            .Where(entry => entry.Item.ItemKind == WorkspaceItemKind.Tws
                && !entry.Item.ItemId.Equals(resizedItem.ItemId, StringComparison.OrdinalIgnoreCase)
                && Math.Abs(WorkspacePanelLayout.Snap(entry.Item.Y) - WorkspacePanelLayout.Snap(resizedItem.Y)) <= 0.001
                && WorkspacePanelLayout.Snap(entry.Item.X) >= oldRight - 0.001)
            .OrderBy(entry => WorkspacePanelLayout.Snap(entry.Item.X))
            .ThenBy(entry => entry.Item.ItemId, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        var oldLeftEdge = oldRight;
        var newLeftEdge = newRight;
        foreach (var entry in sameRow)
        {
            var currentX = WorkspacePanelLayout.Snap(entry.Item.X);
            var currentWidth = WorkspacePanelLayout.NormalizePanelWidth(entry.Item.Width);
            // An overlapping neighbour gets a zero gap and is placed flush.
            var gap = Math.Max(0, currentX - oldLeftEdge);
            var movedItem = entry.Item with { X = WorkspacePanelLayout.Snap(newLeftEdge + gap) };
            _items[entry.Index] = movedItem;
            // Both edges advance per neighbour, so each gap is measured from the previous panel in
            // the row, not from the resized one.
            oldLeftEdge = currentX + currentWidth;
            newLeftEdge = movedItem.X + currentWidth;
        }
    }

    /// <summary>
    /// Passing an existing layout keeps its id and z-index. Otherwise the id comes from the key and
    /// the z-index is 0.
    /// </summary>
    private static WorkspaceItemLayout CreateTwsItem(
        string instrumentKey,
        double x,
        double y,
        double itemWidth,
        double itemHeight,
        WorkspaceItemLayout? existing)
    {
        return new WorkspaceItemLayout
        {
            ItemId = existing?.ItemId ?? CreateTwsItemId(instrumentKey),
            ItemKind = WorkspaceItemKind.Tws,
            ReferenceKey = instrumentKey,
            X = WorkspacePanelLayout.Snap(x),
            Y = WorkspacePanelLayout.Snap(y),
            Width = WorkspacePanelLayout.NormalizePanelWidth(itemWidth),
            Height = itemHeight > 0 ? itemHeight : WorkspacePanelLayout.StandardPanelHeight,
            ZIndex = existing?.ZIndex ?? 0
        };
    }

    private static bool IsTwsItem(WorkspaceItemLayout item, string instrumentKey)
    {
        return item.ItemKind == WorkspaceItemKind.Tws
            && item.ReferenceKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase);
    }

    private static string CreateTwsItemId(string instrumentKey)
    {
        // Ids take the trimmed key; ReplaceItem compares them ignoring case.
        return $"tws::{instrumentKey.Trim()}";
    }

    /// <summary>
    /// Tws items always get the standard height, whatever was stored. Other kinds keep positive
    /// sizes or fall back to the standard ones.
    /// </summary>
    private static WorkspaceItemLayout NormalizeItem(WorkspaceItemLayout item)
    {
        var width = item.ItemKind == WorkspaceItemKind.Tws
            ? WorkspacePanelLayout.NormalizePanelWidth(item.Width)
            : item.Width > 0 ? item.Width : WorkspacePanelLayout.StandardPanelWidth;
        var height = item.ItemKind == WorkspaceItemKind.Tws
            ? WorkspacePanelLayout.StandardPanelHeight
            : item.Height > 0 ? item.Height : WorkspacePanelLayout.StandardPanelHeight;
        return item with
        {
            X = WorkspacePanelLayout.Snap(item.X),
            Y = WorkspacePanelLayout.Snap(item.Y),
            Width = width,
            Height = height
        };
    }
}
