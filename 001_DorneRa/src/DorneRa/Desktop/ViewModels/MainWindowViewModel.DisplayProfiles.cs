/*
 * Manages display profiles: named sets of card placements, each with an optional daily start time,
 * where the selection "auto" picks a profile by clock. The active profile is resolved from the
 * selection and the current Paris time, and the broker clock is used when it can be resolved. The
 * editor fields mirror one profile, identified by `_editingDisplayProfileId`. Saving validates the
 * name and start time, builds a fresh profile record and replaces or appends it in `_layout`. It
 * then either requests a display-mode change, when the resolved profile differs, or only persists
 * the layout. Activation goes through `RequestDisplayModeChange` and awaits
 * `_displayModeChangeTask`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Commercial;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel
{
    public bool DisplayProfileHasMessage => DisplayProfileEditorMessage.Length > 0;

    public bool CanManageEditedDisplayProfile => _editingDisplayProfileId != null;

    public string ActiveDisplayProfileId => _activeDisplayProfileId;

    public string ActiveDisplayIcon => ActiveDisplayProfile.Icon;

    public bool AutomaticDisplayProfile => SelectedDisplayProfileId == "auto";

    public string EditingDisplayProfileId => _editingDisplayProfileId;

    public string SelectedDisplayProfileId => _layout.Window.DisplayProfileSelection;

    /// <summary>
    /// Falls back to the first profile when the active id is not found, so it relies on the profile
    /// list never being empty.
    /// </summary>
    private WorkspaceDisplayProfile ActiveDisplayProfile =>
        WorkspaceLayouts.Profiles(_layout).Find(_activeDisplayProfileId)
        ?? WorkspaceLayouts.Profiles(_layout).Profiles[0];

    /// <summary>
    /// Each choice carries three independent flags (active, selected, being edited), so one profile
    /// can be all three at once.
    /// </summary>
    public IReadOnlyList<DisplayProfileChoice> DisplayProfileChoices =>
        WorkspaceLayouts.Profiles(_layout).Profiles
            .Select(profile => new DisplayProfileChoice(
                profile.Id,
                profile.Name,
                profile.Icon,
                profile.AutoStart,
                profile.Id == _activeDisplayProfileId,
                profile.Id == SelectedDisplayProfileId,
                profile.Id == _editingDisplayProfileId))
            .ToArray();

    public string NextAutomaticDisplayProfile
    {
        get
        {
            var now = DisplayParisTime();
            var profiles = WorkspaceLayouts.Profiles(_layout);
            // Picks the earliest start strictly later than now; with starts at 08:00 and 15:30 and
            // a time of 10:00, the 15:30 profile is announced.
            var next = profiles.Profiles
                .Where(profile => profile.AutoStart is { } start && start > now)
                .OrderBy(profile => profile.AutoStart)
                .FirstOrDefault();
            if (next != null) return DorneRa.Desktop.Localization.Loc.Format(
                "Shell_DisplayProfileNext",
                next.Name,
                next.AutoStart!.Value.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture));
            // With no scheduled profiles at all there is nothing to announce.
            if (!profiles.Profiles.Any(profile => profile.AutoStart is not null)) return "";

            // After the last clock point the automatic plan intentionally returns to Default
            // at midnight. This is a calendar transition, not a market-event dependency.
            var first = profiles.Resolve("auto", TimeOnly.MinValue);
            // No text is shown when the profile that "auto" gives at midnight is the one already
            // resolved for the current selection.
            return first.Id == profiles.Resolve(SelectedDisplayProfileId, now).Id
                ? ""
                : DorneRa.Desktop.Localization.Loc.Format("Shell_DisplayProfileNext", first.Name, "00:00");
        }
    }

    /// <summary>
    /// The date is dropped; only the Paris wall-clock time of day is returned, taken from the
    /// broker clock when resolvable and from system UTC otherwise.
    /// </summary>
    private TimeOnly DisplayParisTime()
    {
        var now = DateTimeOffset.UtcNow;
        if (BrokerClockProjection.TryResolve(_workspaceService.Session, now, out var clock))
            now = clock.TimeUtc;
        return TimeOnly.FromTimeSpan(TimeZoneInfo.ConvertTime(now, ParisTimeZone.Value).TimeOfDay);
    }

    private string ResolveDisplayProfileId() =>
        WorkspaceLayouts.Profiles(_layout).Resolve(SelectedDisplayProfileId, DisplayParisTime()).Id;

    private void LoadDisplayProfiles()
    {
        var resolvedId = ResolveDisplayProfileId();
        _activeDisplayProfileId = resolvedId;
        // A profile with no region keeps the previous display mode.
        _activeDisplayMode = ActiveDisplayProfile.Region ?? _activeDisplayMode;
        SetLegacyDisplayMode(_layout.Window.DisplayMode);

        // `&&` binds tighter than `||`: the editor is reloaded on the first load, or when the
        // profile being edited no longer exists; otherwise unsaved editor input stays.
        if (!_presentationLoaded || _editingDisplayProfileId is { } editingId
            && WorkspaceLayouts.Profiles(_layout).Find(editingId) == null)
            LoadDisplayProfileEditor(WorkspaceLayouts.Profiles(_layout).Find(resolvedId));
        NotifyDisplayProfiles();
    }

    private void SetLegacyDisplayMode(WorkspaceDisplayMode mode)
    {
        // The flag is set only around the assignment and is cleared in `finally` even if the
        // setter throws.
        _loadingDisplayMode = true;
        try { DisplayMode = mode; }
        finally { _loadingDisplayMode = false; }
    }

    private void NotifyDisplayProfiles()
    {
        OnPropertyChanged(nameof(ActiveDisplayProfileId));
        OnPropertyChanged(nameof(ActiveDisplayLabel));
        OnPropertyChanged(nameof(ActiveDisplayIcon));
        OnPropertyChanged(nameof(AutomaticDisplayProfile));
        OnPropertyChanged(nameof(SelectedDisplayProfileId));
        OnPropertyChanged(nameof(DisplayProfileChoices));
        OnPropertyChanged(nameof(NextAutomaticDisplayProfile));
        NotifySelectedInstrumentLayouts();
    }

    /// <summary>
    /// A null profile empties every field, which is how a new profile starts, and disables the
    /// manage actions because the editing id becomes null.
    /// </summary>
    private void LoadDisplayProfileEditor(WorkspaceDisplayProfile? profile)
    {
        _editingDisplayProfileId = profile?.Id;
        DisplayProfileName = profile?.Name ?? "";
        DisplayProfileIcon = profile?.Icon ?? "";
        DisplayProfileScheduled = profile?.AutoStart.HasValue == true;
        DisplayProfileStartTime = profile?.AutoStart?.ToTimeSpan();
        DisplayProfileEditorMessage = "";
        OnPropertyChanged(nameof(EditingDisplayProfileId));
        OnPropertyChanged(nameof(CanManageEditedDisplayProfile));
        OnPropertyChanged(nameof(DisplayProfileChoices));
    }

    [RelayCommand]
    private void EditDisplayProfile(string? id)
    {
        // Null or unknown ids leave the editor untouched.
        if (id == null) return;
        var profile = WorkspaceLayouts.Profiles(_layout).Find(id);
        if (profile != null) LoadDisplayProfileEditor(profile);
    }

    [RelayCommand]
    private void SetDisplayProfileIcon(string? icon) =>
        DisplayProfileIcon = icon ?? "";

    [RelayCommand]
    private void NewDisplayProfile() => LoadDisplayProfileEditor(null);

    [RelayCommand]
    private Task DuplicateDisplayProfileAsync() => SaveDisplayProfileAsync(duplicate: true);

    [RelayCommand]
    private Task SaveDisplayProfileEditorAsync() => SaveDisplayProfileAsync(duplicate: false);

    [RelayCommand]
    private Task ActivateEditedDisplayProfileAsync() =>
        ActivateDisplayProfileAsync(_editingDisplayProfileId);

    [RelayCommand]
    internal async Task ActivateDisplayProfileAsync(string? id)
    {
        // Only "auto" or an existing profile id is accepted; anything else returns silently
        // without a message.
        if (id == null || id != "auto"
            && WorkspaceLayouts.Profiles(_layout).Find(id) == null) return;
        _requestedDisplayProfileId = id;
        RequestDisplayModeChange();
        // Awaits the change only when `RequestDisplayModeChange` left a task to wait on.
        if (_displayModeChangeTask is { } change) await change.ConfigureAwait(true);
    }

    private async Task SaveDisplayProfileAsync(bool duplicate)
    {
        await WaitForDeskLayoutOperationsAsync().ConfigureAwait(true);
        // Loops because another mode change may start while awaiting; saving must not interleave
        // with one.
        while (_displayModeChangeTask is { IsCompleted: false } pendingChange)
            await pendingChange.ConfigureAwait(true);
        // Bails out silently during disposal, workspace sync or a running rollover, leaving the
        // editor as is.
        if (_disposing || _synchronizingWorkspace || _workspaceService.RolloverState.IsRunning) return;

        var profiles = WorkspaceLayouts.Profiles(_layout);
        var source = _editingDisplayProfileId is { } editingId ? profiles.Find(editingId) : null;
        // Duplicating needs an existing edited profile; a new, unsaved editor has nothing to copy.
        if (duplicate && source == null) return;
        // Duplicates and new profiles get a fresh 32-hex-digit GUID; an edit keeps the profile's
        // id.
        var id = duplicate || source == null ? Guid.NewGuid().ToString("N") : source.Id;
        var name = duplicate
            ? DorneRa.Desktop.Localization.Loc.Format("Shell_DisplayProfileCopyName", source!.Name)
            : DisplayProfileName.Trim();
        if (duplicate)
        {
            var baseName = name;
            var suffix = 2;
            // Names compare case-insensitively; if the copy name and that name with " 2" are both
            // taken, the loop yields the name with " 3".
            while (profiles.Profiles.Any(profile => profile.Name.Equals(
                name,
                StringComparison.OrdinalIgnoreCase)))
            {
                name = $"{baseName} {suffix}";
                suffix++;
            }
        }
        // An empty name and a name used by another profile both show the same name-required
        // message; the profile's own current name is allowed.
        if (name.Length == 0 || profiles.Profiles.Any(profile =>
                profile.Id != id && profile.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
        {
            DisplayProfileEditorMessage = DorneRa.Desktop.Localization.Loc.Text("Shell_DisplayProfileNameRequired");
            return;
        }
        // Duplicates are never scheduled, so their start stays null.
        TimeOnly? start = null;
        if (!duplicate && DisplayProfileScheduled)
        {
            // The time must fall in [00:00, 24:00); seconds are then dropped, so 09:30:45 becomes
            // 09:30.
            if (DisplayProfileStartTime is not { } time || time < TimeSpan.Zero || time >= TimeSpan.FromDays(1))
            {
                DisplayProfileEditorMessage = DorneRa.Desktop.Localization.Loc.Text("Shell_DisplayProfileTimeRequired");
                return;
            }
            start = new TimeOnly(time.Hours, time.Minutes);
            // Two profiles may not share a start time, since that start decides which profile
            // "auto" picks.
            if (profiles.Profiles.Any(profile => profile.Id != id && profile.AutoStart == start))
            {
                DisplayProfileEditorMessage = DorneRa.Desktop.Localization.Loc.Text("Shell_DisplayProfileTimeTaken");
                return;
            }
        }

        // An edit keeps its own placements, a duplicate copies the source's, and a new profile
        // copies the active profile's current cards.
        var placementSource = source?.Id == id ? source : duplicate ? source : ActiveDisplayProfile;
        var edited = new WorkspaceDisplayProfile
        {
            Id = id,
            Name = name,
            Icon = duplicate ? source!.Icon : DisplayProfileIcon.Trim(),
            AutoStart = start,
            Cards = new Dictionary<string, CardPlacement>(placementSource.Cards, StringComparer.OrdinalIgnoreCase),
            HiddenCards = new Dictionary<string, CardPlacement>(placementSource.HiddenCards, StringComparer.OrdinalIgnoreCase)
        };
        var updated = profiles.Profiles.ToList();
        // An edit replaces the profile at its index so list order is kept; a new profile is
        // appended.
        if (source?.Id == id) updated[updated.FindIndex(profile => profile.Id == id)] = edited;
        else updated.Add(edited);
        _layout = _layout with
        {
            Window = _layout.Window with
            {
                DisplayProfiles = profiles with { Profiles = updated }
            }
        };
        // Reloading from the saved record clears any earlier validation message.
        LoadDisplayProfileEditor(edited);
        NotifyDisplayProfiles();
        // A save can change which profile resolves now, for example a new start earlier than the
        // current time under "auto"; that case goes through a mode change, which is awaited, and
        // otherwise only the layout is written.
        if (ResolveDisplayProfileId() != _activeDisplayProfileId)
        {
            RequestDisplayModeChange();
            if (_displayModeChangeTask is { } change) await change.ConfigureAwait(true);
        }
        else await PersistLayoutOnlyAsync();
    }
}
