namespace TALRIVO.Domain;

/// <summary>Canvas rectangle of one card in a display profile.</summary>
public readonly record struct CardFrame(string Key, double X, double Y, double Width, double Height, int ZIndex);

/// <summary>Where a dragged card would land: the snapped free origin nearest the pointer.</summary>
public readonly record struct CardDropTarget(double X, double Y);

/// <summary>Stored placement of one card in a display profile.</summary>
public sealed record CardPlacement(double X, double Y, double Width, double Height, int ZIndex);

/// <summary>
/// A named card arrangement. Cards holds the shown cards; HiddenCards remembers where hidden cards
/// stood, so showing one again restores its place.
/// </summary>
public sealed record WorkspaceDisplayProfile
{
    public string Id { get; init; } = "default";
    public string Name { get; init; } = "Default";
    public string Icon { get; init; } = "";
    /// <summary>Paris time from which the automatic schedule selects this profile.</summary>
    public TimeOnly? AutoStart { get; init; }
    /// <summary>Display mode the profile switches to; null keeps the current one.</summary>
    public WorkspaceDisplayMode? Region { get; init; }
    public Dictionary<string, CardPlacement> Cards { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, CardPlacement> HiddenCards { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    public bool Shows(string key) => Cards.ContainsKey(key);
}

/// <summary>The display profiles of a workspace; the first one is the fallback.</summary>
public sealed record WorkspaceDisplayProfiles
{
    public const string Automatic = "auto";

    public IReadOnlyList<WorkspaceDisplayProfile> Profiles { get; init; } = [];

    public WorkspaceDisplayProfile? Find(string? id) =>
        Profiles.FirstOrDefault(profile => string.Equals(profile.Id, id, StringComparison.Ordinal));

    /// <summary>
    /// "auto" picks the profile with the latest start at or before the time, else the first
    /// profile; any other selection is that profile, else the first one.
    /// </summary>
    public WorkspaceDisplayProfile Resolve(string? selection, TimeOnly time) => selection == Automatic
        ? Profiles.Where(profile => profile.AutoStart is { } start && start <= time).MaxBy(profile => profile.AutoStart) ?? Profiles[0]
        : Find(selection) ?? Profiles[0];

    /// <summary>The profile id the legacy FR / US / Auto display modes select.</summary>
    public static string IdForRegion(WorkspaceDisplayMode mode) => mode switch
    {
        WorkspaceDisplayMode.FR => "fr",
        WorkspaceDisplayMode.US => "us",
        _ => Automatic
    };
}

/// <summary>The card frames of one profile, with the drag, resize and packing geometry.</summary>
public sealed record WorkspaceCardLayout(IReadOnlyList<CardFrame> Frames)
{
    public int Count => Frames.Count;

    /// <summary>Rows of base card height the frames reach down to.</summary>
    public int RowCount => (int)Math.Ceiling(Extent(Frames).Height / WorkspacePanelLayout.PanelHeight);

    public CardFrame? Find(string key) =>
        Frames.Where(frame => frame.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(frame => (CardFrame?)frame).FirstOrDefault();

    public bool Contains(string key) => Find(key) is not null;

    /// <summary>The snapped free origin nearest the pointer; the dragged card itself is ignored.</summary>
    public CardDropTarget DropTarget(string key, double left, double top, CardDropTarget? current)
    {
        var frame = Find(key) ?? throw new ArgumentException("The card is not in this layout.", nameof(key));
        var (x, y) = WorkspacePanelLayout.FindNearestFreePosition(key, left, top, frame.Width, frame.Height, Items(key));
        return new CardDropTarget(x, y);
    }

    /// <summary>The layout with the card moved to the target.</summary>
    public WorkspaceCardLayout Preview(string key, CardDropTarget target) =>
        new(Frames.Select(frame => frame.Key.Equals(key, StringComparison.OrdinalIgnoreCase)
            ? frame with { X = target.X, Y = target.Y } : frame).ToArray());

    public WorkspaceCardLayout Resize(string key, double width, double height) =>
        new(Frames.Select(frame => frame.Key.Equals(key, StringComparison.OrdinalIgnoreCase)
            ? frame with { Width = width, Height = height } : frame).ToArray());

    /// <summary>Places the frames in the given order, each in the first open slot within the scan width.</summary>
    public static WorkspaceCardLayout Pack(IEnumerable<CardFrame> ordered, double scanWidth)
    {
        var placed = new List<CardFrame>();
        foreach (var frame in ordered)
        {
            var (x, y) = WorkspacePanelLayout.FindFirstOpenSlot(ToItems(placed), frame.Width, frame.Height, scanWidth);
            placed.Add(frame with { X = x, Y = y });
        }
        return new(placed);
    }

    /// <summary>Right-most and bottom-most edges of the frames; zero for none.</summary>
    public static (double Width, double Height) Extent(IEnumerable<CardFrame> frames)
    {
        double width = 0, height = 0;
        foreach (var frame in frames)
        {
            width = Math.Max(width, frame.X + frame.Width);
            height = Math.Max(height, frame.Y + frame.Height);
        }
        return (width, height);
    }

    private WorkspaceItemLayout[] Items(string movingKey) =>
        ToItems(Frames.Where(frame => !frame.Key.Equals(movingKey, StringComparison.OrdinalIgnoreCase)));

    private static WorkspaceItemLayout[] ToItems(IEnumerable<CardFrame> frames) => frames.Select(frame => new WorkspaceItemLayout
    {
        ItemId = frame.Key, ReferenceKey = frame.Key, ItemKind = WorkspaceItemKind.DashboardCard,
        X = frame.X, Y = frame.Y, Width = frame.Width, Height = frame.Height
    }).ToArray();
}

/// <summary>
/// Card operations on a workspace layout. Canvas items (quote cards and the events panel) live in
/// Items; each display profile keeps its own placement of them. A layout saved before profiles
/// existed reads as one "default" profile showing its items where they stand, plus empty "fr" and
/// "us" region profiles.
/// </summary>
public static class WorkspaceLayouts
{
    public const string EventsKey = "panel:events";
    public const double EventsCardMinimumWidth = WorkspacePanelLayout.PanelWidth;
    public const double EventsCardMinimumHeight = WorkspacePanelLayout.PanelHeight;
    public const double EventsCardMaximumWidth = 1600;
    public const double EventsCardMaximumHeight = 1200;

    public static WorkspaceDisplayProfiles Profiles(WorkspaceLayoutDocument document) =>
        document.Window.DisplayProfiles is { Profiles.Count: > 0 } stored ? stored : new WorkspaceDisplayProfiles
        {
            Profiles =
            [
                new WorkspaceDisplayProfile
                {
                    Cards = document.Items.Where(item => item.ItemKind is WorkspaceItemKind.TwsPanel or WorkspaceItemKind.EventsPanel)
                        .DistinctBy(item => item.ReferenceKey, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(item => item.ReferenceKey, Placement, StringComparer.OrdinalIgnoreCase)
                },
                new WorkspaceDisplayProfile { Id = "fr", Name = "FR", Region = WorkspaceDisplayMode.FR },
                new WorkspaceDisplayProfile { Id = "us", Name = "US", Region = WorkspaceDisplayMode.US }
            ]
        };

    /// <summary>Stores the profiles explicitly and drops placements of cards the layout no longer holds.</summary>
    public static WorkspaceLayoutDocument Normalize(WorkspaceLayoutDocument document)
    {
        var keys = document.Items.Select(item => item.ReferenceKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var profiles = Profiles(document);
        return document with
        {
            Window = document.Window with
            {
                DisplayProfiles = profiles with
                {
                    Profiles = profiles.Profiles.Select(profile => profile with
                    {
                        Cards = Keep(profile.Cards, keys),
                        HiddenCards = Keep(profile.HiddenCards, keys)
                    }).ToArray()
                }
            }
        };
    }

    public static WorkspaceCardLayout Geometry(WorkspaceLayoutDocument document, string profileId)
    {
        var profiles = Profiles(document);
        var profile = profiles.Find(profileId) ?? profiles.Profiles[0];
        return new(profile.Cards.Select(pair => new CardFrame(pair.Key, pair.Value.X, pair.Value.Y, pair.Value.Width, pair.Value.Height, pair.Value.ZIndex)).ToArray());
    }

    public static bool Shows(WorkspaceLayoutDocument document, string profileId, string key) =>
        Profiles(document).Find(profileId)?.Shows(key) == true;

    public static bool IsCard(WorkspaceItemLayout item) => item.ItemKind == WorkspaceItemKind.TwsPanel;

    public static WorkspaceItemLayout? FindCard(WorkspaceLayoutDocument document, string key) =>
        document.Items.FirstOrDefault(item => IsCard(item) && item.ReferenceKey.Equals(key, StringComparison.OrdinalIgnoreCase));

    public static WorkspaceItemLayout? EventsCard(WorkspaceLayoutDocument document) =>
        document.Items.FirstOrDefault(item => item.ItemKind == WorkspaceItemKind.EventsPanel);

    /// <summary>Adds a quote card and shows it in the profile at the first open slot.</summary>
    public static WorkspaceLayoutDocument AddCard(WorkspaceLayoutDocument document, string key, double width, string profileId, double scanWidth)
    {
        var item = new WorkspaceItemLayout
        {
            ItemId = key, ItemKind = WorkspaceItemKind.TwsPanel, ReferenceKey = key,
            Width = width, Height = WorkspacePanelLayout.PanelHeight
        };
        return Show(document with { Items = [.. document.Items, item] }, profileId, key, scanWidth);
    }

    /// <summary>Sets a card's width everywhere; returns the same document when the width is unchanged.</summary>
    public static WorkspaceLayoutDocument ResizeCard(WorkspaceLayoutDocument document, string key, double width) =>
        FindCard(document, key) is not { } item || item.Width == width
            ? document
            : Resize(document, key, width, item.Height);

    /// <summary>Shows a card in a profile: at its remembered place when free, otherwise at the first open slot.</summary>
    public static WorkspaceLayoutDocument Show(WorkspaceLayoutDocument document, string profileId, string key, double scanWidth)
    {
        var item = document.Items.FirstOrDefault(candidate => candidate.ReferenceKey.Equals(key, StringComparison.OrdinalIgnoreCase));
        var profiles = Profiles(document);
        if (item is null || profiles.Find(profileId) is not { } profile || profile.Shows(key)) return document;
        var frames = Geometry(document, profileId).Frames;
        var others = frames.Select(frame => new WorkspaceItemLayout
        {
            ItemId = frame.Key, ReferenceKey = frame.Key, ItemKind = WorkspaceItemKind.DashboardCard,
            X = frame.X, Y = frame.Y, Width = frame.Width, Height = frame.Height
        }).ToArray();
        var remembered = profile.HiddenCards.GetValueOrDefault(key);
        var (x, y) = remembered is not null && WorkspacePanelLayout.IsPositionFree(key, remembered.X, remembered.Y, item.Width, item.Height, others)
            ? (remembered.X, remembered.Y)
            : WorkspacePanelLayout.FindFirstOpenSlot(others, item.Width, item.Height, scanWidth);
        var zIndex = frames.Count == 0 ? 0 : frames.Max(frame => frame.ZIndex) + 1;
        var cards = new Dictionary<string, CardPlacement>(profile.Cards, StringComparer.OrdinalIgnoreCase)
        {
            [key] = new CardPlacement(x, y, item.Width, item.Height, zIndex)
        };
        var hidden = new Dictionary<string, CardPlacement>(profile.HiddenCards, StringComparer.OrdinalIgnoreCase);
        hidden.Remove(key);
        return WithProfile(document, profiles, profile with { Cards = cards, HiddenCards = hidden });
    }

    /// <summary>Hides a card in a profile and remembers its place there.</summary>
    public static WorkspaceLayoutDocument Hide(WorkspaceLayoutDocument document, string profileId, string key)
    {
        var profiles = Profiles(document);
        if (profiles.Find(profileId) is not { } profile || !profile.Cards.TryGetValue(key, out var placement)) return document;
        var cards = new Dictionary<string, CardPlacement>(profile.Cards, StringComparer.OrdinalIgnoreCase);
        cards.Remove(key);
        var hidden = new Dictionary<string, CardPlacement>(profile.HiddenCards, StringComparer.OrdinalIgnoreCase) { [key] = placement };
        return WithProfile(document, profiles, profile with { Cards = cards, HiddenCards = hidden });
    }

    /// <summary>Removes a card from the layout and from every profile.</summary>
    public static WorkspaceLayoutDocument RemoveCard(WorkspaceLayoutDocument document, string key) => Normalize(document with
    {
        Items = document.Items.Where(item => !item.ReferenceKey.Equals(key, StringComparison.OrdinalIgnoreCase)).ToList(),
        Window = document.Window with { DisplayProfiles = Profiles(document) }
    });

    public static WorkspaceLayoutDocument SetAutoHide(WorkspaceLayoutDocument document, string key, bool enabled) => document with
    {
        Items = document.Items.Select(item => IsCard(item) && item.ReferenceKey.Equals(key, StringComparison.OrdinalIgnoreCase)
            ? item with { AutoHideEnabled = enabled } : item).ToList()
    };

    public static WorkspaceLayoutDocument Move(WorkspaceLayoutDocument document, string profileId, string key, CardDropTarget target) =>
        WithGeometry(document, profileId, Geometry(document, profileId).Preview(key, target));

    public static WorkspaceLayoutDocument Arrange(WorkspaceLayoutDocument document, string profileId, Func<WorkspaceCardLayout, WorkspaceCardLayout> arrange) =>
        WithGeometry(document, profileId, arrange(Geometry(document, profileId)));

    /// <summary>Stores the frames' positions for the cards the profile shows.</summary>
    public static WorkspaceLayoutDocument WithGeometry(WorkspaceLayoutDocument document, string profileId, WorkspaceCardLayout layout)
    {
        var profiles = Profiles(document);
        if (profiles.Find(profileId) is not { } profile) return document;
        var cards = new Dictionary<string, CardPlacement>(profile.Cards, StringComparer.OrdinalIgnoreCase);
        foreach (var frame in layout.Frames.Where(frame => cards.ContainsKey(frame.Key)))
            cards[frame.Key] = new CardPlacement(frame.X, frame.Y, frame.Width, frame.Height, frame.ZIndex);
        return WithProfile(document, profiles, profile with { Cards = cards });
    }

    /// <summary>Adds the events panel when missing and shows it in the profile.</summary>
    public static WorkspaceLayoutDocument ShowEventsCard(WorkspaceLayoutDocument document, string profileId, double scanWidth) =>
        Show(EventsCard(document) is not null ? document : document with
        {
            Items =
            [
                .. document.Items,
                new WorkspaceItemLayout
                {
                    ItemId = EventsKey, ItemKind = WorkspaceItemKind.EventsPanel, ReferenceKey = EventsKey,
                    Width = EventsCardMinimumWidth, Height = 2 * WorkspacePanelLayout.PanelHeight
                }
            ]
        }, profileId, EventsKey, scanWidth);

    public static WorkspaceLayoutDocument ResizeEventsCard(WorkspaceLayoutDocument document, double width, double height)
    {
        (width, height) = ClampEventsCardSize(width, height);
        return EventsCard(document) is null ? document : Resize(document, EventsKey, width, height);
    }

    /// <summary>Keeps the events panel between one base card and 1600 × 1200; a non-finite size becomes the minimum.</summary>
    public static (double Width, double Height) ClampEventsCardSize(double width, double height) =>
        (double.IsFinite(width) ? Math.Clamp(width, EventsCardMinimumWidth, EventsCardMaximumWidth) : EventsCardMinimumWidth,
         double.IsFinite(height) ? Math.Clamp(height, EventsCardMinimumHeight, EventsCardMaximumHeight) : EventsCardMinimumHeight);

    private static WorkspaceLayoutDocument Resize(WorkspaceLayoutDocument document, string key, double width, double height)
    {
        var profiles = Profiles(document);
        CardPlacement Sized(CardPlacement placement) => placement with { Width = width, Height = height };
        return document with
        {
            Items = document.Items.Select(item => item.ReferenceKey.Equals(key, StringComparison.OrdinalIgnoreCase)
                ? item with { Width = width, Height = height } : item).ToList(),
            Window = document.Window with
            {
                DisplayProfiles = profiles with
                {
                    Profiles = profiles.Profiles.Select(profile => profile with
                    {
                        Cards = profile.Cards.ToDictionary(pair => pair.Key,
                            pair => pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase) ? Sized(pair.Value) : pair.Value, StringComparer.OrdinalIgnoreCase),
                        HiddenCards = profile.HiddenCards.ToDictionary(pair => pair.Key,
                            pair => pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase) ? Sized(pair.Value) : pair.Value, StringComparer.OrdinalIgnoreCase)
                    }).ToArray()
                }
            }
        };
    }

    private static WorkspaceLayoutDocument WithProfile(WorkspaceLayoutDocument document, WorkspaceDisplayProfiles profiles, WorkspaceDisplayProfile profile) =>
        document with
        {
            Window = document.Window with
            {
                DisplayProfiles = profiles with { Profiles = profiles.Profiles.Select(existing => existing.Id == profile.Id ? profile : existing).ToArray() }
            }
        };

    private static CardPlacement Placement(WorkspaceItemLayout item) => new(item.X, item.Y, item.Width, item.Height, 0);

    private static Dictionary<string, CardPlacement> Keep(Dictionary<string, CardPlacement> cards, HashSet<string> keys) =>
        cards.Where(pair => keys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
}
