/*
 * Lets the operator list, select, load, save, update, delete, export and import saved strategy
 * profiles, and renders the session overview labels. Each button handler runs its work through
 * Perform, and every action except reload first calls RequireProfileEditing, so settings cannot
 * change while an observation runs, the controller is busy, or the window is closing. Saves,
 * imports and deletes end with ReloadProfilesAsync, which rebuilds the list from _profiles and
 * restores the selection by id. Selecting a profile only shows its details; Load is the only step
 * here that writes settings into the form.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.IB.Session;
using TALRIVO.Commercial;

namespace TALRIVO.Desktop;

/// <summary>Native operator surface: start, monitor, and end one observation.</summary>
public partial class StrategyObservationWindow : Window
{
    private void RequireProfileEditing()
    {
        // The `== true` comparisons let a null controller count as not running and not busy, so
        // only a missing store or a closing window blocks editing in that case.
        if (_profiles is null || _closing || _controller?.Running == true || _controller?.Busy == true)
            throw new InvalidOperationException("End the observation before changing saved settings.");
    }

    private async Task ReloadProfilesAsync()
    {
        if (_profiles is null) return;
        // The selected id is captured before ItemsSource is replaced, because the new
        // ProfileChoice objects would drop the old selection; a deleted id matches nothing and
        // leaves no selection.
        var selected = (ProfileInput.SelectedItem as ProfileChoice)?.Profile.Id;
        var profiles = await _profiles.ListAsync(_lifetime.Token);
        // The window may have begun closing during the await, so the controls are left untouched.
        if (_closing) return;
        ProfileInput.ItemsSource = profiles.Select(p => new ProfileChoice(p)).ToArray();
        ProfileInput.SelectedItem = ProfileInput.Items.OfType<ProfileChoice>()
            .FirstOrDefault(p => p.Profile.Id == selected);
    }

    private void ProfileSelected(object? sender, SelectionChangedEventArgs e)
    {
        // The selection is null while the list is being rebuilt, so only a real choice updates the
        // name box and status text.
        if (ProfileInput.SelectedItem is ProfileChoice choice)
        {
            ProfileNameInput.Text = choice.Profile.Name;
            ProfileStatusLabel.Text =
                $"Selected r{choice.Profile.Revision}, saved {choice.Profile.UpdatedUtc:yyyy-MM-dd HH:mm} UTC. " +
                "Load explicitly to fill the form. No account or paper authority is saved.";
        }
    }

    private async void ReloadProfiles(object? sender, RoutedEventArgs e) =>
        await Perform(ReloadProfilesAsync);

    private async void LoadProfile(object? sender, RoutedEventArgs e) => await Perform(() =>
    {
        RequireProfileEditing();
        var profile = SelectedProfile;
        // Validation runs before ApplyProfileSettings, so a profile that fails the contract never
        // reaches the form.
        StrategyProfileContract.Validate(profile);
        ApplyProfileSettings(profile.Settings);
        ProfileStatusLabel.Text =
            $"Loaded {profile.Name} r{profile.Revision}. Review instruments and limits, choose the current account, then start an observation.";
        return Task.CompletedTask;
    });

    private async void SaveNewProfile(object? sender, RoutedEventArgs e) =>
        await Perform(() => SaveProfileAsync(false));

    private async void UpdateProfile(object? sender, RoutedEventArgs e) =>
        await Perform(() => SaveProfileAsync(true));

    private async Task SaveProfileAsync(bool update)
    {
        RequireProfileEditing();
        // An update passes the selected profile to SaveAsync, and a new save passes null; an empty
        // name box is sent as "" and SaveAsync decides whether that is acceptable.
        var saved = await _profiles!.SaveAsync(ProfileNameInput.Text ?? "", ReadProfileSettings(),
            update ? SelectedProfile : null, _lifetime.Token);
        await ReloadProfilesAsync();
        // Single expects exactly one entry in the reloaded list with the saved id, which then
        // becomes the selection.
        ProfileInput.SelectedItem = ProfileInput.Items.OfType<ProfileChoice>().Single(c => c.Profile.Id == saved.Id);
        ProfileStatusLabel.Text = $"Saved {saved.Name} r{saved.Revision}. Existing observations retain their original settings.";
    }

    private async void DeleteProfile(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        RequireProfileEditing();
        // The profile is held in a local so its name and revision can still be reported after it
        // is deleted and the list is reloaded.
        var profile = SelectedProfile;
        await _profiles!.DeleteAsync(profile, _lifetime.Token);
        await ReloadProfilesAsync();
        ProfileStatusLabel.Text = $"Deleted {profile.Name} r{profile.Revision}. The form and recorded observations are unchanged.";
    });

    private async void ExportProfile(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        RequireProfileEditing();
        var profile = SelectedProfile;
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export this profile revision to a new file",
            SuggestedFileName = "strategy-profile.json",
            DefaultExtension = "json",
            ShowOverwritePrompt = false,
        });
        // A cancelled picker, or a file with no local path, gives null and the export ends without
        // a message.
        var path = file?.TryGetLocalPath();
        if (path is null) return;
        // The controller checks the destination path before the store writes anything.
        _controller.ValidateExportDestination(path);
        await _profiles!.ExportAsync(profile, path, _lifetime.Token);
        ProfileStatusLabel.Text = $"Exported {profile.Name} r{profile.Revision}.";
    });

    private async void ImportProfile(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        RequireProfileEditing();
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Import a strategy profile as a new local profile",
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("Strategy profile") { Patterns = ["*.json"] }],
        });
        if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path) return;
        // The file is parsed as a profile document before anything is stored.
        var profile = await SqliteStrategyProfileStore.ReadDocumentAsync(path, _lifetime.Token);
        // A non-blank name in the form takes precedence; otherwise the name stored in the document
        // is kept.
        var name = string.IsNullOrWhiteSpace(ProfileNameInput.Text) ? profile.Name : ProfileNameInput.Text!;
        // Passing null as the base profile makes the import a new profile rather than a revision
        // of the selected one.
        var imported = await _profiles!.SaveAsync(name, profile.Settings, null, _lifetime.Token);
        await ReloadProfilesAsync();
        ProfileInput.SelectedItem = ProfileInput.Items.OfType<ProfileChoice>().Single(c => c.Profile.Id == imported.Id);
        ProfileStatusLabel.Text = $"Imported {imported.Name} as a new profile. Load it explicitly to review the form.";
    });

    private async void ImportProfileLibrary(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        RequireProfileEditing();
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Import profiles from a copied library (existing profiles are kept)",
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("Strategy profile library") { Patterns = ["strategy-profiles.sqlite"] }],
        });
        if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path) return;
        // The count of profiles returned is the number shown in the status text.
        var imported = await _profiles!.ImportLibraryAsync(path, _lifetime.Token);
        await ReloadProfilesAsync();
        ProfileStatusLabel.Text =
            $"Imported {imported.Count} new profiles. Conflicting names receive a suffix. The form and execution state are unchanged.";
    });

    private void RenderSessionOverview(
        StrategyObservationLifecycleView lifecycle,
        StrategyObservationInterruptionView? interruption,
        StrategyObservationConfiguration configuration,
        bool ownedCapturePaused = false)
    {
        // Project builds every label text from the lifecycle, the interruption and the pause flag.
        var readout = ObservationSessionReadout.Project(lifecycle, interruption, configuration, ownedCapturePaused);
        SessionIdentityLabel.Text = readout.Identity;
        SessionAuthorityLabel.Text = readout.Authority;
        PositionsHeadlineLabel.Text = readout.Positions;
        PositionsHeadlineLabel.IsVisible = interruption is not null;
        ToolTip.SetTip(PositionsHeadlineLabel, interruption?.PositionsNotice);
        // The headline is the first line of InterruptionLabel, so that label must already hold its
        // current text; while owned capture is paused, a fixed notice replaces it.
        InterruptionHeadlineLabel.Text = readout.OwnedCapturePaused
            ? "Owned account capture · automatic entries paused"
            : InterruptionLabel.Text?.Split('\n')[0] ?? "";
        InterruptionHeadlineLabel.IsVisible = interruption is not null;
        OwnedCaptureNotice.IsVisible = readout.OwnedCapturePaused;
        // The tooltip carries the full interruption text, with the owned-capture notice placed
        // first while capture is paused.
        ToolTip.SetTip(InterruptionHeadlineLabel,
            readout.OwnedCapturePaused ? OwnedCaptureNotice.Text + "\n" + InterruptionLabel.Text : InterruptionLabel.Text);
    }
}
