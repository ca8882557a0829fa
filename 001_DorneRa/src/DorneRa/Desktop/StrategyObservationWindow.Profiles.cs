/*
 * Handles saved strategy profiles, recording export and shutdown for the observation window. The
 * routed-event handlers, apart from selection and closing, run their work through Perform, which
 * uses a busy flag, the controller and the closing flag to decide whether to run and turns
 * exceptions into the displayed error. Profile actions first pass RequireProfileEditing, then call
 * the profile store and reload the list so the selection follows the profile Id. Closing happens
 * in two phases: the first close request is cancelled, cleanup runs once through a shared task,
 * and then the window closes itself. RenderSessionOverview projects lifecycle and interruption
 * state into the header labels.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

/// <summary>
/// Native, evidence-first observation surface. It performs no trading action and never
/// accepts the connected account identity from display text.
/// </summary>
public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// True when at least one decision in the report carries an AutoTrade value.
    /// </summary>
    private static bool ContainsAutoTradeDecision(StrategyObservationReport report) =>
        report.Decisions.Any(static f => f.Decision.AutoTrade is not null);

    /// <summary>
    /// Cancelling the picker returns quietly, but a destination without a local path throws, and
    /// Perform shows that as the error text.
    /// </summary>
    private async void ExportRecording(object? sender, RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            var destination = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_complete_portable_observation_recording_2347de"),
                SuggestedFileName = "dornera-observation.sqlite",
                DefaultExtension = "sqlite"
            });
            if (destination is null) return;
            string path = destination.TryGetLocalPath() ??
                          throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_local_destination_to_publish_a_comple_c74bf0"));
            await _controller.ExportRecordingAsync(path, true, _lifetime.Token);
        });
    }

    /// <summary>
    /// Does not run the action when there is no controller, another action is in flight, or the
    /// window is closing. A second click while busy is dropped, not queued. The first Refresh shows
    /// the busy state before the await. The finally block clears the flag even when the action
    /// fails.
    /// </summary>
    private async Task Perform(Func<Task> action)
    {
        if (_controller is null || _uiBusy || _closing) return;
        _uiBusy = true;
        _error = null;
        Refresh();
        try { await action(); }
        catch (OperationCanceledException) { _error = Loc.Text("Trade_CS_Operation_cancelled_05f945"); }
        catch (Exception exception) { _error = exception.Message; }
        finally
        {
            _uiBusy = false;
            Refresh();
        }
    }

    /// <summary>
    /// Stops the run, publishes any continuity gap and releases both acquisition paths
    /// before the native window is permitted to close.
    /// </summary>
    public async Task StopAndCloseAsync()
    {
        // The ??= makes repeated or concurrent calls share one cleanup task. A later call awaits
        // the same task and, if that task faulted, gets the same exception again.
        _closeTask ??= CloseResourcesAsync();
        await _closeTask;
        // This must be set before Close so ClosingWindow lets this close through instead of
        // cancelling it again.
        _allowClose = true;
        if (IsVisible) Close();
    }

    private async Task CloseResourcesAsync()
    {
        // This is set first so Perform and ReloadProfilesAsync stop starting or applying work
        // while teardown runs.
        _closing = true;
        _timer?.Stop();
        // The token is cancelled before the controller is disposed so that in-flight operations
        // see the cancellation.
        _lifetime.Cancel();
        try
        {
            if (_controller is not null) await _controller.DisposeAsync();
        }
        finally
        {
            // In finally so the token source is disposed even when controller disposal throws.
            _lifetime.Dispose();
        }
    }

    /// <summary>
    /// The Closing event is synchronous, so the first request is cancelled while the async cleanup
    /// runs. StopAndCloseAsync then calls Close again, and the _allowClose check passes that second
    /// request. On failure the window stays open and the status label shows the message.
    /// </summary>
    private async void ClosingWindow(object? sender, WindowClosingEventArgs e)
    {
        if (_allowClose) return;
        e.Cancel = true;
        try { await StopAndCloseAsync(); }
        catch (Exception exception) { Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Trade_CS_Closing_stopped_bc4efb") + exception.Message, "Trade_"); }
    }

    /// <summary>
    /// Throws when nothing is selected. Callers run inside Perform, which shows the message as the
    /// error.
    /// </summary>
    private StrategyProfile SelectedProfile =>
        (ProfileInput.SelectedItem as ProfileChoice)?.Profile ??
        throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_saved_profile_first_e4d1d7"));

    /// <summary>
    /// Editing is refused when there is no profile store, during closing, or while the controller
    /// is running or busy. A null controller counts as neither running nor busy.
    /// </summary>
    private void RequireProfileEditing()
    {
        if (_profiles is null || _closing || (_controller?.Running ?? false) || (_controller?.Busy ?? false))
            throw new InvalidOperationException(Loc.Text("Trade_CS_End_the_observation_before_changing_saved_sett_f0d3ed"));
    }

    /// <summary>
    /// Remembers the selected Id, fetches the list again and reselects by Id. If that profile is
    /// gone or nothing was selected, the selection becomes null.
    /// </summary>
    private async Task ReloadProfilesAsync()
    {
        if (_profiles is null) return;
        var selected = (ProfileInput.SelectedItem as ProfileChoice)?.Profile.Id;
        var profiles = await _profiles.ListAsync(_lifetime.Token);
        // The window may have started closing during the awaited list call, so the controls are
        // left alone.
        if (_closing) return;
        ProfileInput.ItemsSource = profiles.Select(static p => new ProfileChoice(p)).ToArray();
        ProfileInput.SelectedItem = ProfileInput.Items.OfType<ProfileChoice>()
            .FirstOrDefault(p => selected.HasValue && p.Profile.Id == selected.Value);
    }

    /// <summary>
    /// Only fills the name field and the status line and does not apply settings; LoadProfile does
    /// that. A null selection, as after a reload loses it, leaves both as they were.
    /// </summary>
    private void ProfileSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (ProfileInput.SelectedItem is ProfileChoice choice)
        {
            ProfileNameInput.Text = choice.Profile.Name;
            Loc.Bind(ProfileStatusLabel, TextBlock.TextProperty, "Trade_CS_Selected_r_0_saved_1_yyyy_MM_dd_HH_mm_UTC_Load_51f74f", choice.Profile.Revision, choice.Profile.UpdatedUtc);
        }
    }

    private async void ReloadProfiles(object? sender, RoutedEventArgs e) =>
        await Perform(ReloadProfilesAsync);

    private async void LoadProfile(object? sender, RoutedEventArgs e)
    {
        await Perform(() =>
        {
            RequireProfileEditing();
            var profile = SelectedProfile;
            // Validation comes before ApplyProfileSettings so an invalid stored profile never
            // partly overwrites the form.
            StrategyProfileContract.Validate(profile);
            ApplyProfileSettings(profile.Settings);
            Loc.Bind(ProfileStatusLabel, TextBlock.TextProperty, "Trade_CS_Loaded_0_r_1_Review_instruments_and_limits_cho_7a49e2", profile.Name, profile.Revision);
            return Task.CompletedTask;
        });
    }

    private async void SaveNewProfile(object? sender, RoutedEventArgs e) =>
        await Perform(() => SaveProfileAsync(false));

    private async void UpdateProfile(object? sender, RoutedEventArgs e) =>
        await Perform(() => SaveProfileAsync(true));

    /// <summary>
    /// An update passes the selected profile as the base and a new save passes null. An empty name
    /// field is sent as an empty string.
    /// </summary>
    private async Task SaveProfileAsync(bool update)
    {
        RequireProfileEditing();
        var saved = await _profiles!.SaveAsync(ProfileNameInput.Text ?? "", ReadProfileSettings(),
            update ? SelectedProfile : null, _lifetime.Token);
        await ReloadProfilesAsync();
        // Single needs exactly one reloaded item with the saved Id and throws otherwise.
        ProfileInput.SelectedItem = ProfileInput.Items.OfType<ProfileChoice>().Single(c => c.Profile.Id == saved.Id);
        Loc.Bind(ProfileStatusLabel, TextBlock.TextProperty, "Trade_CS_Saved_0_r_1_Existing_observations_retain_their_bdb5c3", saved.Name, saved.Revision);
    }

    private async void DeleteProfile(object? sender, RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            RequireProfileEditing();
            var profile = SelectedProfile;
            await _profiles!.DeleteAsync(profile, _lifetime.Token);
            await ReloadProfilesAsync();
            Loc.Bind(ProfileStatusLabel, TextBlock.TextProperty, "Trade_CS_Deleted_0_r_1_The_form_and_recorded_observatio_a6dde0", profile.Name, profile.Revision);
        });
    }

    private async void ExportProfile(object? sender, RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            RequireProfileEditing();
            var profile = SelectedProfile;
            var destination = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_this_profile_revision_to_a_new_file_ce4081"),
                SuggestedFileName = "strategy-profile.json",
                DefaultExtension = "json",
                ShowOverwritePrompt = false
            });
            // Unlike the recording export, a destination without a local path ends here quietly.
            // The _controller! relies on Perform having already rejected a null controller.
            var path = destination?.TryGetLocalPath();
            if (path is null) return;
            _controller!.ValidateExportDestination(path);
            await _profiles!.ExportAsync(profile, path, _lifetime.Token);
            Loc.Bind(ProfileStatusLabel, TextBlock.TextProperty, "Trade_CS_Exported_0_r_1_5fde0a", profile.Name, profile.Revision);
        });
    }

    private async void ImportProfile(object? sender, RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            RequireProfileEditing();
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Text("Trade_CS_Import_a_strategy_profile_as_a_new_local_profi_787886"),
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType(Loc.Text("Trade_Readout_Strategy_profile_dac28d03")) { Patterns = ["*.json"] }]
            });
            // A cancelled picker or a file without a local path ends quietly.
            if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path) return;
            var document = await SqliteStrategyProfileStore.ReadDocumentAsync(path, _lifetime.Token);
            // A non-blank name field overrides the document's own name. If the field is blank, the
            // name comes from the document.
            var name = string.IsNullOrWhiteSpace(ProfileNameInput.Text) ? document.Name : ProfileNameInput.Text;
            // Passing a null base saves the imported settings as a new profile and never
            // overwrites an existing one.
            var imported = await _profiles!.SaveAsync(name, document.Settings, null, _lifetime.Token);
            await ReloadProfilesAsync();
            ProfileInput.SelectedItem = ProfileInput.Items.OfType<ProfileChoice>().Single(c => c.Profile.Id == imported.Id);
            Loc.Bind(ProfileStatusLabel, TextBlock.TextProperty, "Trade_CS_Imported_0_as_a_new_profile_Load_it_explicitly_c283a0", imported.Name);
        });
    }

    private async void ImportProfileLibrary(object? sender, RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            RequireProfileEditing();
            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Text("Trade_CS_Import_profiles_from_a_copied_library_existing_621bad"),
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType(Loc.Text("Trade_Readout_Strategy_profile_library_fd2559be")) { Patterns = ["strategy-profiles.sqlite"] }]
            });
            if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path) return;
            // The returned collection's Count gives the number reported in the status line.
            var imported = await _profiles!.ImportLibraryAsync(path, _lifetime.Token);
            await ReloadProfilesAsync();
            Loc.Bind(ProfileStatusLabel, TextBlock.TextProperty, "Trade_CS_Imported_0_new_profiles_Conflicting_names_rece_c19a96", imported.Count);
        });
    }

    private void RenderSessionOverview(StrategyObservationLifecycleView? lifecycle,
        StrategyObservationInterruptionView? interruption,
        StrategyObservationConfiguration configuration,
        bool ownedCapturePaused = false)
    {
        var view = DorneRa.Desktop.ViewModels.ObservationSessionReadout.Project(
            lifecycle, interruption, configuration, ownedCapturePaused);

        SessionIdentityLabel.Text = view.Identity;
        SessionAuthorityLabel.Text = view.Authority;
        PositionsHeadlineLabel.Text = view.Positions;
        // The headline labels appear only when there is an interruption.
        PositionsHeadlineLabel.IsVisible = interruption is not null;
        ToolTip.SetTip(PositionsHeadlineLabel, interruption?.PositionsNotice);
        // Takes the first line of InterruptionLabel's text, so that label must already be filled
        // before this runs. For example, "Gap detected\nDetails" gives "Gap detected".
        Loc.BindExpression(InterruptionHeadlineLabel, TextBlock.TextProperty, () => view.OwnedCapturePaused
            ? Loc.Text("Trade_CS_Owned_account_capture_automatic_entries_paused_865bfc")
            : InterruptionLabel.Text?.Split('\n')[0] ?? "", "Trade_");
        InterruptionHeadlineLabel.IsVisible = interruption is not null;
        OwnedCaptureNotice.IsVisible = view.OwnedCapturePaused;
        // While owned capture is paused, the tooltip shows the notice first, then the full
        // interruption text.
        ToolTip.SetTip(InterruptionHeadlineLabel, view.OwnedCapturePaused ? OwnedCaptureNotice.Text + "\n" + InterruptionLabel.Text : InterruptionLabel.Text);
    }
}
