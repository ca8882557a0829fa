/*
 * Saves and restores workspace presentation state for the main window. CaptureWorkspacePresetAsync
 * snapshots the layout, the card watchlist and each instrument's quote preferences into a preset,
 * and starts over whenever a preset application is pending or has run during the snapshot.
 * PreparePresentationAsync loads and normalizes the stored layout and merges in catalog connection
 * profiles. It keeps that layout as its baseline and then pushes each setting into view-model
 * properties and services. The _presentationLoaded flag makes that loading happen only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    internal async Task<WorkspacePreset> CaptureWorkspacePresetAsync(string? id, string name)
    {
        // A capture that overlaps a preset application is thrown away and rebuilt from the start.
        while (true)
        {
            // Waits out each pending application in turn, because another one may begin while an
            // earlier one is awaited.
            while (_presetApplicationFinished is { } pendingApplication)
                await pendingApplication.Task;

            // Read before capturing and compared after the awaits below, so a change that is both
            // started and finished in that window is still detected.
            var generation = _presetApplicationGeneration;
            RefreshLayoutConfiguration();
            var layout = _layout;
            var instruments = _instrumentCards.BuildWatchlist().ToList();
            var preferences = new Dictionary<string, QuotePreferences>(StringComparer.OrdinalIgnoreCase);
            // Preferences load one instrument at a time with no cancellation. Each await is a
            // point where a preset application can start.
            foreach (var instrument in instruments)
                preferences[instrument.StableKey] =
                    await _workspaceService.LoadPreferencesAsync(instrument.StableKey, default);

            // A pending application or a changed generation means the snapshot may mix old and new
            // state, so the loop retries.
            if (_presetApplicationFinished is not null || generation != _presetApplicationGeneration)
                continue;

            return new WorkspacePreset
            {
                Id = id ?? Guid.NewGuid().ToString("N"),
                Name = name,
                Layout = layout,
                Instruments = instruments,
                Preferences = preferences
            };
        }
    }

    internal async Task PreparePresentationAsync(CancellationToken cancellationToken)
    {
        // The flag is set only at the very end, so a run that is cancelled or throws leaves it
        // false, and the next call loads again.
        if (_presentationLoaded)
            return;

        cancellationToken.ThrowIfCancellationRequested();
        _layout = WorkspaceLayouts.Normalize(await _workspaceService.LoadLayoutAsync(cancellationToken));
        if (ConnectionCatalog is not null)
        {
            // The profile list is replaced on a copy made with "with", so the normalized layout
            // object is not mutated.
            var catalogLayout = _layout with { };
            var profiles =
                await ConnectionCatalog.LoadLocalAsync(_layout.ConnectionProfiles, cancellationToken);
            catalogLayout.ConnectionProfiles = profiles.ToList();
            _layout = catalogLayout;
        }

        // The source layout and the shared baseline start out as the same loaded layout.
        _presentationSourceLayout = _layout;
        _sharedBaseline = _layout;
        // This is the last cancellation point. The settings below are applied without further
        // checks.
        cancellationToken.ThrowIfCancellationRequested();
        NotifyOperatorWindowSettingsChanged();
        OnPropertyChanged(nameof(ReopenWindowsOnStartup));
        OnPropertyChanged(nameof(AutoHideMinutes));

        LoadDisplayProfiles();
        _startupDisplayMarketsChanged = AlignDisplayMarketsAfterLoad();
        WorkspaceTitle = _initialization.ResolveWorkspaceTitle(_layout);
        _serverSession.ApplyOptions(_layout.Connection, _layout.ConnectionProfiles);
        OnPropertyChanged(nameof(AutoShutdownEnabled));
        OnPropertyChanged(nameof(AutoShutdownTime));
        AutoShutdownSettingsChanged?.Invoke(this, EventArgs.Empty);
        SelectedAppearanceTheme = AppearanceThemeOption.Resolve(_layout.Theme);
        LoadCardHeaderAppearance();
        QuoteLegendVisible = _layout.QuoteLegendVisible;
        OnPropertyChanged(nameof(PerformanceRuntimeLoggingEnabled));
        OnPropertyChanged(nameof(KeepLocalMarketArchives));
        OnPropertyChanged(nameof(LocalMarketRetentionDays));
        OnPropertyChanged(nameof(MarketSyncIntervalSeconds));
        _appearance.HighlightMode = _layout.QuoteHighlightMode;
        QuoteHighlightDurationMs = _layout.QuoteHighlightDurationMs;
        QuoteBidAskPriceHighlightEnabled = _layout.QuoteBidAskPriceHighlightEnabled;
        QuoteBidAskSizeHighlightEnabled = _layout.QuoteBidAskSizeHighlightEnabled;
        QuoteLastPriceHighlightEnabled = _layout.QuoteLastPriceHighlightEnabled;
        ApplyAudioSettings(_layout.Audio, false);
        _marketPulse.ApplyLayout(_layout.MarketPulse);
        RefreshHeaderLayout();
        WorkspaceZoom = _layout.Window.WorkspaceZoom;
        _toolPane.ApplyWindowLayout(_layout.Window);
        ApplyOperationSettingsToUi(_layout.Operations);
        SelectedTimeZone = TimeZoneOptionViewModel.Resolve(AvailableTimeZones, _layout.Window.DisplayTimeZoneId);
        // Marks loading complete only after every setting above has been applied.
        _presentationLoaded = true;
    }
}
