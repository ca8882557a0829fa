/*
 * Copies the open recordings into a new timestamped subfolder, reopens such a copy as a
 * replacement replay session, drops configured stocks that the loaded data lacks, and loads
 * backtest settings from profiles, files or saved runs. The event handlers pass their work to
 * ExecuteAsync as lambdas that take a cancellation token. Most handlers pause the current session
 * before changing state. Opening a copy builds and loads a new archive and session before the old
 * session is disposed and the shared fields are swapped. The settings handlers all end in
 * ApplyBacktestSettings.
 */
using System;
using System.Linq;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class ReplayWindow
{
    // Duplicating an authoritative archive while it remains visible is much safer than trying
    // to move the original out from under a live reader on Windows.
    private async void CopyRecordings(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await ExecuteAsync(async token =>
        {
            if (_session.Archive is not { } recording)
                throw new InvalidOperationException("Open recordings before copying them.");
            await _session.PauseAsync();
            var folders = await StorageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
            {
                Title = "Save complete recording copies in a new subfolder", AllowMultiple = false
            });
            // Cancelling the picker, or choosing a folder with no local file system path, returns
            // quietly instead of raising an error.
            if (folders.Count == 0 || folders[0].TryGetLocalPath() is not { } destination) return;
            await CopyToDirectoryAsync(destination, token);
        });

    private async System.Threading.Tasks.Task CopyToDirectoryAsync(string parent, System.Threading.CancellationToken token)
    {
        // The archive check and the pause are repeated here, so this method keeps its own
        // preconditions rather than relying on its caller.
        if (_session.Archive is not { } recording)
            throw new InvalidOperationException("Open recordings before copying them.");
        await _session.PauseAsync();
        // A multi-part recording copies every part's file in order, and a recording with no parts
        // copies only its own path.
        var paths = recording.Parts.Count > 0
            ? recording.Parts.Select(p => p.Path).ToArray()
            : [recording.Path];
        // The folder name pairs a UTC second-resolution timestamp with eight hex digits of a new
        // GUID, so two copies made in the same second still land in distinct subfolders, e.g.
        // DorneRa-recordings-20250101-093000-1a2b3c4d.
        var destination = System.IO.Path.Combine(
            parent, $"DorneRa-recordings-{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..8]}");
        // When a bundle library exists, the destination and the bundle directory go to
        // ValidateOutsideDirectory before any copy work starts, so a failure there stops the copy.
        if (_bundleLibrary is not null)
            Persistence.AtomicFileExport.ValidateOutsideDirectory(destination, _bundleLibrary.BundleDirectory);
        // Copying and inspection run on the thread pool under the same token, using the session's
        // initial definitions and the build version.
        var inspection = await System.Threading.Tasks.Task.Run(()
            => new TALRIVO.Persistence.RecordingCopyStore(_initialDefinitions)
                .CreateAsync(paths, destination, BuildIdentity.Version, token), token);
        // The open replay is not switched to the copy; the label only reports the file count and
        // the summed events with thousands separators.
        RecordingCopyLabel.Text =
            $"Verified copy saved: {inspection.Directory} · {inspection.Recordings.Count} files · {inspection.Recordings.Sum(r => r.EventCount):N0} events. The open replay keeps its existing boundaries.";
    }

    private async void OpenRecordingCopy(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await ExecuteAsync(async token =>
        {
            var files = await StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Open a verified DorneRa recording copy", AllowMultiple = false,
                FileTypeFilter = [new Avalonia.Platform.Storage.FilePickerFileType(
                    "DorneRa recording copy manifest") { Patterns = new[] { "dornera-recordings.json" } }]
            });
            if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path) return;
            // The picker filter names the manifest, but the file name is checked again here, so
            // any other file the picker returns is rejected before its directory is inspected.
            if (System.IO.Path.GetFileName(path) != "dornera-recordings.json")
                throw new System.IO.InvalidDataException("Select the DorneRa recording manifest.");
            await OpenCopyDirectoryAsync(System.IO.Path.GetDirectoryName(path)!, token);
        });

    private async System.Threading.Tasks.Task OpenCopyDirectoryAsync(
        string directory, System.Threading.CancellationToken token)
    {
        // A copy's manifest embeds its instruments so replaying it does not depend on a
        // catalog cache.
        var inspection = await System.Threading.Tasks.Task.Run(() => new TALRIVO.Persistence.RecordingCopyStore(null).InspectAsync(directory, token), token);
        // The new archive is built from the definitions embedded in the manifest rather than from
        // the current session's.
        var archive = new TALRIVO.Persistence.V4ReplayArchive(inspection.Manifest.InitialDefinitions);
        var replacement = new TALRIVO.Application.Services.ReplaySession(archive);
        // The replacement loads before the current session is disposed. If loading or disposal
        // throws, only the replacement is disposed and the error is rethrown, and none of the
        // fields below are reassigned.
        try
        {
            await System.Threading.Tasks.Task.Run(() => replacement.LoadDescriptorAsync(inspection.Archive, token), token);
            await DisposeSessionAsync();
        }
        catch
        {
            await replacement.DisposeAsync();
            throw;
        }
        // The backtest result and session plan are cleared so nothing from the previous session
        // carries over to the new data.
        _session = replacement;
        _archive = archive;
        _initialDefinitions = inspection.Manifest.InitialDefinitions;
        _backtest = null;
        _backtestSessionPlan = null;
        BacktestSessionPlanLabel.IsVisible = false;
        await LoadBacktestChoicesAsync(token);
        FileLabel.Text = string.Join(" · ", inspection.Manifest.Files.Select(f => f.SourceName));
        QualityLabel.Text = _session.Archive!.QualityMessage;
        RecordingCopyLabel.Text =
            $"Verified copy opened: {inspection.Directory} · created {inspection.Manifest.CreatedUtc:yyyy-MM-dd HH:mm:ss} UTC. Files were captured separately; accounts and executions remain in these copies.";
        // After the swap, playback is positioned at the archive's start on the thread pool before
        // the backtest view refreshes.
        await System.Threading.Tasks.Task.Run(() => _session.SeekAsync(_session.Archive.StartUtc, token), token);
        UpdateBacktestPresentation();
    }

    private void ShowMissingSettingsStocks()
    {
        // The label names at most the first 20 missing stocks but counts all of them; an empty
        // list clears the label and hides the remove button.
        MissingSettingsStocksLabel.Text = _missingSettingsStocks.Length == 0 ? "" :
            $"{_missingSettingsStocks.Length} configured stocks unavailable here: {string.Join(", ", _missingSettingsStocks.Take(20))}. Load their recording or explicitly remove them before running.";
        RemoveMissingSettingsStocksButton.IsVisible = _missingSettingsStocks.Length > 0;
    }

    private void RemoveMissingSettingsStocks(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Nothing changes while another operation is running or the window is closing.
        if (_busy || _closing) return;
        // Except compares ordinally and also drops duplicates, e.g. order [A, B, A, C] with
        // missing [B] becomes [A, C].
        _settingsStockOrder = _settingsStockOrder.Except(_missingSettingsStocks, StringComparer.Ordinal).ToArray();
        // The same keys are removed from the auto-trade enabled list through nested record copies;
        // without a template, only the stock order changes.
        if (_settingsTemplate is { } settings)
            _settingsTemplate = settings with { AutoTrade = settings.AutoTrade with
            {
                EnabledInstrumentKeys = settings.AutoTrade.EnabledInstrumentKeys.Except(_missingSettingsStocks, StringComparer.Ordinal).ToArray()
            } };
        // The missing list is emptied after removal, so the refresh below hides the label and the
        // button.
        _missingSettingsStocks = Array.Empty<string>();
        ShowMissingSettingsStocks();
    }

    private async System.Threading.Tasks.Task ReloadSettingsProfilesAsync(System.Threading.CancellationToken token)
    {
        // Nothing is reloaded when no profile store is available.
        if (_settingsProfiles is null) return;
        // The selected profile is remembered by Id and found again in the new list; if that
        // profile is gone, the selection becomes null.
        var selected = (SettingsProfileInput.SelectedItem as SettingsProfileChoice)?.Profile.Id;
        var profiles = await _settingsProfiles.ListAsync(token);
        SettingsProfileInput.ItemsSource = profiles.Select(p => new SettingsProfileChoice(p)).ToArray();
        SettingsProfileInput.SelectedItem = SettingsProfileInput.Items.OfType<SettingsProfileChoice>()
            .FirstOrDefault(p => p.Profile.Id == selected);
    }

    private async void ReloadSettingsProfiles(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(ReloadSettingsProfilesAsync);
    }

    private async void LoadSettingsProfile(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async _ =>
        {
            var profile = (SettingsProfileInput.SelectedItem as SettingsProfileChoice)?.Profile
                ?? throw new InvalidOperationException("Select a profile first.");
            await _session.PauseAsync();
            ApplySettingsProfile(profile);
        });
    }

    private async void LoadSettingsFile(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var files = await StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Load backtest settings from a v4 strategy profile", AllowMultiple = false,
                FileTypeFilter = [new Avalonia.Platform.Storage.FilePickerFileType("Strategy profile") { Patterns = new[] { "*.json" } }]
            });
            if (files.Count == 0 || files[0].TryGetLocalPath() is not { } path) return;
            // The file is read before the session is paused, so a read that throws leaves playback
            // untouched.
            var profile = await Persistence.SqliteStrategyProfileStore.ReadDocumentAsync(path, token);
            await _session.PauseAsync();
            ApplySettingsProfile(profile);
        });
    }

    private void ApplySettingsProfile(StrategyProfile profile)
    {
        // Validation runs before any setting is applied, so a profile that fails it changes
        // nothing. Only the signal settings are passed on.
        Application.Services.StrategyProfileContract.Validate(profile);
        var signalSettings = profile.Settings.Signals;
        ApplyBacktestSettings(
            signalSettings,
            $"Profile {profile.Name} · r{profile.Revision} · saved {profile.UpdatedUtc.ToUniversalTime():yyyy-MM-dd HH:mm} UTC. Signal/simulation settings copied; broker risk policy is not simulated. Review limits before running.");
    }

    private async void LoadSavedRunSettings(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var choice = SavedLeftInput.SelectedItem as SavedRunChoice
                ?? throw new InvalidOperationException("Choose run A first.");
            // The configuration is read from the run's own library before pausing; once it is
            // applied, the view switches to the tab at index 4.
            var settings = await choice.Library.ReadConfigurationAsync(choice.Run, token);
            await _session.PauseAsync();
            ApplyBacktestSettings(settings,
                $"Saved run {choice.Run.Label} · DorneRa {choice.Run.ProductVersion}. Settings copied from the verified full result. Open the same recordings for reproduction; new runs use this installed engine.");
            MainTabs.SelectedIndex = 4;
        });
    }
}
