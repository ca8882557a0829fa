/*
 * Lets the user queue backtest cases, then build, open, import, rerun or resume backtest campaigns
 * and compare two runs of the campaign on screen. Every button action runs through ExecuteAsync,
 * which allows one operation at a time, gives it a fresh cancellation token and turns exceptions
 * into status text. Heavy store and library calls run on the thread pool, and progress is posted
 * back to the UI thread. The campaign or draft shown last is kept in _opened and _draft. Later
 * reruns, imports, replays and path guards read from those two fields. Closing the window waits
 * for any running operation to finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class BacktestCampaignWindow : Window
{
    /// <summary>
    /// Shared with the caller, so removing or clearing cases here also changes the caller's queue.
    /// </summary>
    private readonly ObservableCollection<BacktestCampaignCase> _cases;
    private readonly IReadOnlyList<string> _sources;
    private readonly IReadOnlyList<ReplayInstrument> _definitions;
    private readonly bool _acceptEstimated;
    private readonly string _archiveDirectory;
    private readonly string? _protectedBundle;
    private readonly SqliteStrategyProfileStore? _settingsProfiles;
    private readonly BacktestCampaignLibrary _localLibrary;
    private readonly BacktestCampaignLibrary? _backupLibrary;
    /// <summary>
    /// The last campaign that was created, opened or verified. Rerun, import and replay read it,
    /// and new outputs must not be written inside its directory.
    /// </summary>
    private BacktestCampaignInspection? _opened;
    /// <summary>
    /// The last draft that was prepared or inspected. Resuming a draft needs it, and whether it is
    /// set decides which cancellation message is shown.
    /// </summary>
    private BacktestCampaignDraftInspection? _draft;
    /// <summary>
    /// Each operation gets a new source. The previous one is disposed only when the next operation
    /// starts or the window closes.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// Kept as a delegate rather than a string, so the status binding can rebuild the listing text
    /// each time it is evaluated.
    /// </summary>
    private Func<string> _librarySummary = () => "";
    /// <summary>
    /// A localization key appended under the listing summary. Each refresh resets it to null.
    /// </summary>
    private string? _libraryResultKey;
    /// <summary>
    /// _busy marks a running ExecuteAsync. _closing marks that a close is waiting for that
    /// operation. _closed lets the final Close call go through.
    /// </summary>
    private bool _busy, _closing, _closed;

    /// <summary>
    /// Index 1 means the backup library, but only when one was supplied. Any other index, or no
    /// backup, falls back to the local library.
    /// </summary>
    private BacktestCampaignLibrary SelectedLibrary =>
        LibrarySource.SelectedIndex == 1 && _backupLibrary is not null
            ? _backupLibrary : _localLibrary;

    /// <summary>
    /// Designer-friendly constructor: no cases, no recordings, no definitions and no archive
    /// directory, so the library sits under LocalDataDirectory.Root.
    /// </summary>
    public BacktestCampaignWindow() : this(
        new(), Array.Empty<string>(), Array.Empty<ReplayInstrument>(), false,
        "", null) { }

    public BacktestCampaignWindow(
        ObservableCollection<BacktestCampaignCase> cases,
        IReadOnlyList<string> sources,
        IReadOnlyList<ReplayInstrument> definitions,
        bool acceptEstimated,
        string archiveDirectory,
        string? protectedBundle,
        SqliteStrategyProfileStore? profiles = null,
        string? backupLibraryDirectory = null)
    {
        InitializeComponent();
        LibrarySource.ItemTemplate = Loc.ChoiceTemplate(item =>
            PresentationText.Translate(item?.ToString()));
        LibraryList.ItemTemplate = Loc.ChoiceTemplate();
        _cases = cases;
        _sources = sources;
        _definitions = definitions;
        _acceptEstimated = acceptEstimated;
        _archiveDirectory = archiveDirectory;
        _protectedBundle = protectedBundle;
        _settingsProfiles = profiles;
        // The local library goes next to the archive folder. For example, the archive
        // "/data/archive" gives the library "/data/campaigns".
        var root = string.IsNullOrWhiteSpace(archiveDirectory)
            ? LocalDataDirectory.Root
            : Path.GetDirectoryName(Path.GetFullPath(archiveDirectory))!;
        _localLibrary = new(Path.Combine(root, "campaigns"));
        _backupLibrary = backupLibraryDirectory is null ? null : new(backupLibraryDirectory);
        LibrarySource.ItemsSource = _backupLibrary is null
            ? new[] { Loc.Text("Core_ThisWorkstation_9b7a5c") }
            : new[] { Loc.Text("Core_ThisWorkstation_9b7a5c"), Loc.Text("Core_OpenedBackup_49c1bc") };
        // When a backup library exists it is selected first.
        LibrarySource.SelectedIndex = _backupLibrary is null ? 0 : 1;
        // The first library listing is loaded once the window opens, not while it is being built.
        Opened += async (_, _) => await ExecuteAsync(RefreshLibraryAsync);
        CasesList.DisplayMemberBinding = new Avalonia.Data.Binding("Name");
        CasesList.ItemsSource = cases;
        LeftInput.DisplayMemberBinding = RightInput.DisplayMemberBinding =
            new Avalonia.Data.Binding("Label");
        Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () =>
            sources.Count == 0
                ? Loc.Text("Core_NoRecordingSelectedOpenAn_aaf3b6")
                : Loc.Format(
                    "Core_CurrentSelectionFiles_ba679b", sources.Count,
                    string.Join(" · ", sources.Select(Path.GetFileName))));
        // Any action that captures the current queue needs at least one recording, so these
        // buttons start disabled when there are no sources.
        CreateButton.IsEnabled = CreateLocalButton.IsEnabled = PrepareDraftButton.IsEnabled =
            sources.Count > 0;
        // The first close request is cancelled, the running operation is asked to stop, and the
        // handler polls every 20 ms until _busy clears. Then it sets _closed and calls Close
        // again, which this handler lets through. Close requests made while waiting return at once
        // because _closing is already set.
        Closing += async (_, e) =>
        {
            if (_closed) return;
            e.Cancel = true;
            if (_closing) return;
            _closing = true;
            _operation?.Cancel();
            while (_busy) await Task.Delay(20);
            _closed = true;
            _operation?.Dispose();
            Close();
        };
    }

    /// <summary>
    /// Shows the selected case's strategy, priority, capital, keys and study window. With no
    /// selection it shows a prompt instead.
    /// </summary>
    private void CaseChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (CasesList.SelectedItem is not BacktestCampaignCase item)
        {
            Loc.BindExpression(CaseDetails, TextBlock.TextProperty, () =>
                Loc.Text("Core_SelectAQueuedCaseTo_51c7a7"));
            return;
        }
        var c = item.Configuration;
        var strategy = c.Strategy == BacktestStrategy.Both ? "FTF + AutoTrade"
            : c.Strategy == BacktestStrategy.AutomatedLimit ? "AutoTrade" : Loc.Text("Core_FutureTrendFollowing_92adb5");
        // A null priority adds no text to the strategy label.
        var priority = c.StrategyPriority is null ? ""
            : c.StrategyPriority == BacktestStrategyPriority.FtfFirst
                ? Loc.Text("Core_FtfFirst_625f95") : Loc.Text("Core_AutotradeFirst_e00d04");
        Loc.BindExpression(CaseDetails, TextBlock.TextProperty, () =>
            $"{PresentationText.Translate(strategy)}{PresentationText.Translate(priority)} · {c.InitialCash:N2} {c.AccountCurrency} · {c.SourceKey} / {c.BenchmarkKey}\n{FormatUtc(c.StudyStartUtc, Loc.Text("Core_FirstAvailableEvent_242e09"))} → {FormatUtc(c.StudyEndUtc, Loc.Text("Core_LastAvailableEvent_3ae60b"))}");
    }

    private void RemoveCase(object? sender, RoutedEventArgs e)
    {
        if (CasesList.SelectedItem is BacktestCampaignCase item) _cases.Remove(item);
    }

    private void ClearQueue(object? sender, RoutedEventArgs e) => _cases.Clear();
    private void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();

    /// <summary>
    /// Builds the campaign definition with schema version 1. A null name becomes an empty label,
    /// and the case queue is copied with ToArray so later edits to the queue do not change the
    /// captured definition.
    /// </summary>
    private BacktestCampaign CaptureCampaign() => BacktestCampaignValidation.Capture(new()
    {
        SchemaVersion = 1,
        Label = CampaignNameInput.Text ?? "", Recordings = _sources,
        InitialDefinitions = _definitions,
        AcceptEstimatedAvailability = _acceptEstimated, Cases = _cases.ToArray()
    });

    private async void RefreshLibrary(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(RefreshLibraryAsync);
    }

    /// <summary>
    /// Skipped until the window is visible, because the Opened handler already loads the first
    /// listing.
    /// </summary>
    private async void LibrarySourceChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!IsVisible) return;
        await ExecuteAsync(RefreshLibraryAsync);
    }

    /// <summary>
    /// Clears the list while loading, then lists the chosen library on the thread pool. It selects
    /// the first entry, or none when the library is empty. Unreadable entries are appended to the
    /// summary as one line each.
    /// </summary>
    private async Task RefreshLibraryAsync(CancellationToken token)
    {
        LibraryList.ItemsSource = null;
        var source = LibrarySource.SelectedIndex == 1 && _backupLibrary is not null
            ? _backupLibrary : _localLibrary;
        var listing = await Task.Run(() => source.ListAsync(token), token);
        LibraryList.ItemsSource = listing.Campaigns
            .Select(entry => new LibraryChoice(entry)).ToArray();
        LibraryList.SelectedIndex = listing.Campaigns.Count == 0 ? -1 : 0;
        _libraryResultKey = null;
        _librarySummary = () =>
            Loc.Format(
                "Core_CampaignsMetadataOnlyOpeningVerifies_ca2c03", source.DirectoryPath, listing.Campaigns.Count) +
            (listing.Issues.Count == 0 ? ""
                : Loc.Text("Core_UnreadableEntries_b9f73f") +
                string.Join("\n", listing.Issues));
        BindLibraryStatus();
    }

    private void BindLibraryStatus()
    {
        Loc.BindExpression(LibraryStatus, TextBlock.TextProperty,
            () => _librarySummary() +
                (_libraryResultKey is null ? "" : Loc.Text(_libraryResultKey)));
    }

    /// <summary>
    /// Opens the selected library entry through the library's verified open. With no selection,
    /// ExecuteAsync shows the prompt as the status.
    /// </summary>
    private async void OpenSelectedCampaign(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            if (LibraryList.SelectedItem is not LibraryChoice choice)
                throw new InvalidOperationException(
                    Loc.Text("Core_SelectACampaignFromThe_f4ccfc"));
            var source = LibrarySource.SelectedIndex == 1 && _backupLibrary is not null
                ? _backupLibrary : _localLibrary;
            ShowCampaign(await Task.Run(
                () => source.OpenVerifiedAsync(choice.Entry, token), token));
        });
    }

    /// <summary>
    /// Used before writing to the local library. It fails when the local library and the protected
    /// bundle path overlap, as ValidateOutsideDirectory checks.
    /// </summary>
    private void ValidateLocalDestination()
    {
        if (_protectedBundle is not null)
            AtomicFileExport.ValidateOutsideDirectory(_localLibrary.DirectoryPath, _protectedBundle);
    }

    /// <summary>
    /// Creates the campaign straight in the local library from the current queue and reports
    /// progress while it runs. It then switches to the local list and refreshes it.
    /// </summary>
    private async void CreateLocalCampaign(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var definition = CaptureCampaign();
            ValidateLocalDestination();
            var campaign = await Task.Run(() =>
                _localLibrary.CreateAsync(definition, BuildIdentity.Version,
                    ReportProgress, token), token);
            ShowCampaign(campaign);
            // This runs while _busy is still set, so a selection-change refresh started here would
            // return early. The listing is therefore refreshed explicitly just below.
            LibrarySource.SelectedIndex = 0;
            // Uses CancellationToken.None, so the listing refresh after a finished create is not
            // stopped by the Cancel button.
            await RefreshLibraryAsync(CancellationToken.None);
        });
    }

    /// <summary>
    /// Copies the opened campaign into the local library. The import is checked against the
    /// manifest hash recorded when the campaign was opened.
    /// </summary>
    private async void ImportCampaign(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var source = _opened ?? throw new InvalidOperationException(
                Loc.Text("Core_OpenAndVerifyACampaign_a3d934"));
            ValidateLocalDestination();
            var imported = await Task.Run(() =>
                _localLibrary.ImportAsync(source.Directory, source.ManifestSha256, token), token);
            ShowCampaign(imported.Campaign);
            LibrarySource.SelectedIndex = 0;
            await RefreshLibraryAsync(CancellationToken.None);
            // Set after the refresh, because RefreshLibraryAsync clears _libraryResultKey.
            _libraryResultKey = imported.AlreadyPresent
                ? "Core_AlreadyPresentVerifiedExistingCopy_0563cd"
                : "Core_CompleteCampaignCopiedIntoThis_0727c9";
            BindLibraryStatus();
        });
    }

    /// <summary>
    /// Called from background work, so the update is posted to the UI thread. Posts that arrive
    /// after the operation ended or during closing are dropped, so they do not overwrite Ready or
    /// the close path.
    /// </summary>
    private void ReportProgress(BacktestCampaignProgress progress) =>
        global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            if (!_busy || _closing) return;
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
                Loc.Format(
                    "Core_NEvents_6f4d52",
                    PresentationText.Translate(progress.Phase), progress.CompletedCases,
                    progress.TotalCases, progress.CaseName,
                    progress.Replay?.EventsProcessed));
        });

    /// <summary>
    /// Captures the queue and asks for a parent folder. Cancelling the picker ends the operation
    /// quietly, and it still reports Ready.
    /// </summary>
    private async void CreateCampaign(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var definition = CaptureCampaign();
            var destination = await PickDestinationAsync();
            if (destination is null) return;
            await CreateToDirectoryAsync(definition, destination, token);
        });
    }

    /// <summary>
    /// The picker filter is not the only check. The chosen file must be named exactly
    /// dornera-campaign.json (an ordinal, case-sensitive comparison), and then its containing
    /// folder is inspected.
    /// </summary>
    private async void OpenCampaign(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var selection = await StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    Title = Loc.Text("Core_OpenACompleteDorneRa_aae8db"), AllowMultiple = false,
                    FileTypeFilter = [new(Loc.Text("Core_DorneRaCampaign_b2c3b5"))
                        { Patterns = ["dornera-campaign.json"] }]
                });
            if (selection.Count == 0 || selection[0].TryGetLocalPath() is not { } file)
                return;
            if (Path.GetFileName(file) != "dornera-campaign.json")
                throw new InvalidDataException(
                    Loc.Text("Core_SelectDorneraCampaignJson_8cbbf1"));
            await OpenDirectoryAsync(Path.GetDirectoryName(file)!, token);
        });
    }

    private async Task OpenDirectoryAsync(string directory, CancellationToken token)
    {
        ShowCampaign(await Task.Run(() =>
            new BacktestCampaignStore().InspectAsync(directory, token), token));
    }

    /// <summary>
    /// Inspects the opened campaign again and rejects it if its manifest hash no longer matches the
    /// hash seen at opening. It then replays the stored definition, not the current queue, into a
    /// new folder outside the source campaign.
    /// </summary>
    private async void RerunCampaign(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            if (_opened is null)
                throw new InvalidOperationException(
                    Loc.Text("Core_OpenACampaignFirst_ab1414"));
            var source = await Task.Run(() =>
                new BacktestCampaignStore().InspectAsync(_opened.Directory, token), token);
            if (source.ManifestSha256 != _opened.ManifestSha256)
                throw new IOException(
                    Loc.Text("Core_TheCampaignChangedSinceOpening_d12ff1"));
            var destination = await PickDestinationAsync();
            if (destination is null) return;
            AtomicFileExport.ValidateOutsideDirectory(destination, source.Directory);
            await CreateToDirectoryAsync(source.ReplayDefinition, destination, token);
        });
    }

    /// <summary>
    /// Returns null when nothing or no local folder is picked. Otherwise it returns a new child
    /// path such as parent/DorneRa-campaign-&lt;UTC yyyyMMdd-HHmmss&gt;-&lt;first 8 hex digits of a
    /// new GUID&gt;, so two picks in the same second still differ.
    /// </summary>
    private async Task<string?> PickDestinationAsync()
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Loc.Text("Core_CreateCampaignInANew_14aa93"), AllowMultiple = false
        });
        if (folders.Count == 0 || folders[0].TryGetLocalPath() is not { } parent) return null;
        return Path.Combine(parent, "DorneRa-campaign-" +
            DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss",
                System.Globalization.CultureInfo.InvariantCulture) + "-" +
            Guid.NewGuid().ToString("N")[..8]);
    }

    /// <summary>
    /// The destination must lie outside the protected bundle and outside the campaign currently
    /// open. After that, the new campaign becomes the one that is opened.
    /// </summary>
    private async Task CreateToDirectoryAsync(
        BacktestCampaign definition, string destination, CancellationToken token)
    {
        if (_protectedBundle is not null)
            AtomicFileExport.ValidateOutsideDirectory(destination, _protectedBundle);
        if (_opened is not null)
            AtomicFileExport.ValidateOutsideDirectory(destination, _opened.Directory);
        ShowCampaign(await Task.Run(() => new BacktestCampaignStore().CreateAsync(
            definition, destination, BuildIdentity.Version, ReportProgress, token), token));
    }

    /// <summary>
    /// Makes this the current campaign and enables the replay, rerun and import buttons. Run A
    /// defaults to the first run. Run B defaults to the second run, or to the first again when
    /// there is only one.
    /// </summary>
    private void ShowCampaign(BacktestCampaignInspection campaign)
    {
        _opened = campaign;
        ReplayButton.IsEnabled = RerunButton.IsEnabled = ImportButton.IsEnabled = true;
        Loc.BindExpression(CampaignDetails, TextBlock.TextProperty, () =>
            Loc.Format(
                "Core_CompleteCasesDorneRaCopied_32d823",
                 campaign.Manifest.Definition.Label, campaign.Runs.Count,
                campaign.Manifest.ProductVersion, campaign.Inputs.Recordings.Count,
                campaign.Inputs.Archive.EventCount, campaign.Manifest.StartedUtc,
                campaign.Manifest.CompletedUtc, campaign.Directory));
        LeftInput.ItemsSource = RightInput.ItemsSource = campaign.Runs;
        LeftInput.SelectedIndex = 0;
        RightInput.SelectedIndex = campaign.Runs.Count > 1 ? 1 : 0;
        RefreshComparison();
    }

    private void ComparisonChanged(object? sender, SelectionChangedEventArgs e) => RefreshComparison();

    /// <summary>
    /// Does nothing until both sides hold a run summary, for example when the campaign has no runs.
    /// Warnings from both runs are merged and duplicates removed before the fixed assumptions text
    /// is added.
    /// </summary>
    private void RefreshComparison()
    {
        if (LeftInput.SelectedItem is not BacktestRunSummary left ||
            RightInput.SelectedItem is not BacktestRunSummary right) return;
        var result = BacktestRunComparison.Compare(left, right);
        Loc.BindExpression(ComparisonStatus, TextBlock.TextProperty,
            () => result.Comparable
                ? Loc.Text("Core_MatchingInputIdentityPeriodCapital_dbdaba")
                : Loc.Text("Core_NotDirectlyComparable_26746e") + string.Join(" ", result.Issues));
        Loc.BindExpression(MetricsLabel, TextBlock.TextProperty, () =>
            string.Join("\n", result.Metrics.Select(m => $"{PresentationText.Translate(m.Name)}: A {FormatMetric(m.Left, m.Unit)} · B {FormatMetric(m.Right, m.Unit)} · Δ {FormatMetric(m.Difference, m.Unit)} {PresentationText.Translate(m.Unit)}")));
        Loc.BindExpression(DifferencesLabel, TextBlock.TextProperty, () =>
            string.Join("\n", result.Parameters.Select(p => $"{p.Parameter}: {p.Left} → {p.Right}")) +
            "\n\n" + string.Join("\n", left.Warnings.Concat(right.Warnings).Distinct()
                .Select(warning => PresentationText.Translate(warning))) +
            "\n\n" + Loc.Text("Core_BacktestAssumptions"));
    }

    /// <summary>
    /// Checks the manifest hash again before replaying. The replay window reads the campaign's
    /// "runs" folder and loads the verified input copy before it is shown. The awaited ShowDialog
    /// keeps this window busy until the replay closes.
    /// </summary>
    private async void OpenReplay(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            if (_opened is null)
                throw new InvalidOperationException(
                    Loc.Text("Core_OpenACampaignFirst_ab1414"));
            var campaign = await Task.Run(() =>
                new BacktestCampaignStore().InspectAsync(_opened.Directory, token), token);
            if (campaign.ManifestSha256 != _opened.ManifestSha256)
                throw new IOException(
                    Loc.Text("Core_TheCampaignChangedSinceOpening_d12ff1"));
            var replay = new ReplayWindow(_archiveDirectory, campaign.Manifest.Definition.InitialDefinitions,
                new ReplayBundleLibrary(Path.Combine(campaign.Directory, "runs"), campaign.Directory, []),
                _settingsProfiles);
            await replay.LoadVerifiedCopyBeforeShowingAsync(campaign.Inputs.Directory, token);
            await replay.ShowDialog(this);
        });
    }

    /// <summary>
    /// Returns at once if another operation is running or the window is closing, so clicks never
    /// overlap. A cancellation shows wording that depends on whether a draft is loaded. Any other
    /// exception shows its message. The finally block always re-enables Actions.
    /// </summary>
    private async Task ExecuteAsync(Func<CancellationToken, Task> action)
    {
        if (_busy || _closing) return;
        _busy = true;
        Actions.IsEnabled = false;
        CancelButton.IsEnabled = true;
        _operation?.Dispose();
        _operation = new CancellationTokenSource();
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
            Loc.Text("Core_Working_5474ee"));
        try
        {
            await action(_operation.Token);
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
                Loc.Text("Core_Ready_5fa7aa"));
        }
        catch (OperationCanceledException)
        {
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                () => _draft is null
                    ? Loc.Text("Core_CancelledBeforePublicationNoPartial_edcf9d")
                    : Loc.Text("Core_CancelledCompletedCasesInThe_98f06a"));
        }
        catch (Exception exception)
        {
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => exception.Message);
        }
        finally
        {
            _busy = false;
            Actions.IsEnabled = true;
            CancelButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// Same flow as CreateCampaign, but writes a resumable draft instead of a finished campaign.
    /// </summary>
    private async void PrepareDraft(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var definition = CaptureCampaign();
            var destination = await PickDestinationAsync();
            if (destination is null) return;
            await PrepareDraftToDirectoryAsync(definition, destination, token);
        });
    }

    /// <summary>
    /// Accepts only a file named exactly dornera-campaign-draft.json and inspects the folder that
    /// holds it.
    /// </summary>
    private async void OpenDraft(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var selection = await StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    Title = Loc.Text("Core_OpenAResumableCampaignDraft_8de6c6"), AllowMultiple = false,
                    FileTypeFilter = [new(Loc.Text("Core_DorneRaCampaignDraft_99c342"))
                        { Patterns = ["dornera-campaign-draft.json"] }]
                });
            if (selection.Count == 0 || selection[0].TryGetLocalPath() is not { } file) return;
            if (Path.GetFileName(file) != "dornera-campaign-draft.json")
                throw new InvalidDataException(
                    Loc.Text("Core_SelectDorneraCampaignDraftJson_0e479d"));
            await OpenDraftDirectoryAsync(Path.GetDirectoryName(file)!, token);
        });
    }

    /// <summary>
    /// Needs a draft opened or prepared earlier. It publishes the draft into a new child folder of
    /// the folder the user picks.
    /// </summary>
    private async void ResumeDraft(object? sender, RoutedEventArgs e)
    {
        await ExecuteAsync(async token =>
        {
            var destination = await PickDestinationAsync();
            if (destination is null) return;
            await ResumeDraftToDirectoryAsync(destination, token);
        });
    }

    private async Task PrepareDraftToDirectoryAsync(
        BacktestCampaign definition, string destination, CancellationToken token)
    {
        GuardDraftPath(destination);
        ShowDraft(await Task.Run(() => new BacktestCampaignDraftStore().PrepareAsync(
            definition, destination, BuildIdentity.Version, token), token));
    }

    private async Task OpenDraftDirectoryAsync(string directory, CancellationToken token)
    {
        ShowDraft(await Task.Run(() =>
            new BacktestCampaignDraftStore().InspectAsync(directory, token), token));
    }

    /// <summary>
    /// Both the draft folder and the destination must pass GuardDraftPath. The store also receives
    /// the manifest hash seen at inspection time, together with progress reporting.
    /// </summary>
    private async Task ResumeDraftToDirectoryAsync(
        string destination, CancellationToken token)
    {
        var draft = _draft ?? throw new InvalidOperationException(
            Loc.Text("Core_OpenAndVerifyADraft_a9d73e"));
        GuardDraftPath(draft.Directory);
        GuardDraftPath(destination);
        var published = await Task.Run(() => new BacktestCampaignDraftStore().ResumeAsync(
            draft.Directory, destination, BuildIdentity.Version,
            draft.ManifestSha256, ReportProgress, token), token);
        ShowCampaign(published);
        Loc.BindExpression(DraftDetails, TextBlock.TextProperty, () =>
            Loc.Format(
                "Core_CampaignPublishedToTheOriginal_acec57",
                published.Directory, draft.Directory));
    }

    /// <summary>
    /// Rejects a path that overlaps the local library, the backup library (if any), the protected
    /// bundle (if any) or the opened campaign, as ValidateOutsideDirectory checks.
    /// </summary>
    private void GuardDraftPath(string path)
    {
        AtomicFileExport.ValidateOutsideDirectory(path, _localLibrary.DirectoryPath);
        if (_backupLibrary is not null)
            AtomicFileExport.ValidateOutsideDirectory(path, _backupLibrary.DirectoryPath);
        if (_protectedBundle is not null)
            AtomicFileExport.ValidateOutsideDirectory(path, _protectedBundle);
        if (_opened is not null)
            AtomicFileExport.ValidateOutsideDirectory(path, _opened.Directory);
    }

    /// <summary>
    /// Shows completed versus total cases, the captured input counts and where the draft lives. A
    /// note about preserved interrupted writes is added only when their count is above zero.
    /// </summary>
    private void ShowDraft(BacktestCampaignDraftInspection draft)
    {
        _draft = draft;
        ResumeDraftButton.IsEnabled = true;
        Loc.BindExpression(DraftDetails, TextBlock.TextProperty, () =>
            Loc.Format(
                "Core_CasesCompleteDorneRa_52f623",
                draft.Draft.Definition.Label,
                draft.CompletedRuns.Count, draft.Draft.Definition.Cases.Count,
                draft.Draft.ProductVersion) +
            Loc.Format(
                "Core_CapturedFilesNEventsPer_fd5d28",
                draft.Inputs.Recordings.Count, draft.Inputs.Archive.EventCount,
                draft.Directory) +
            Loc.Text("Core_CompletedCasesAreVerifiedAgain_0469c5") +
            (draft.InterruptedWrites == 0 ? ""
                : Loc.Format(
                    "Core_InterruptedResultWritesWerePreserved_5e6cdb",
                    draft.InterruptedWrites)));
    }

    /// <summary>
    /// A null value becomes the translated "unavailable". The unit "count" uses N0, units starting
    /// with '%' use N4, and all other units use N2. In the current culture, for example, 1234.5 as
    /// a count gives "1,235" with comma grouping, and 0.5 as "%" gives "0.5000".
    /// </summary>
    internal static string FormatMetric(decimal? value, string unit) =>
        (value?.ToString(unit == "count" ? "N0" :
            unit.StartsWith('%') ? "N4" : "N2")) ?? PresentationText.Translate("unavailable");

    /// <summary>
    /// Converts to UTC and formats with the invariant culture, for example "… 14:03:07 UTC". A null
    /// value returns the fallback text, such as "first available event".
    /// </summary>
    internal static string FormatUtc(DateTimeOffset? value, string fallback) =>
        value?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'",
            System.Globalization.CultureInfo.InvariantCulture) ?? fallback;

    /// <summary>
    /// Same wording rule as the cancellation branch in ExecuteAsync.
    /// </summary>
    private string Cancelled() => _draft is null
        ? Loc.Text("Core_CancelledBeforePublicationNoPartial_edcf9d")
        : Loc.Text("Core_CancelledCompletedCasesInThe_98f06a");

    /// <summary>
    /// Wraps a library entry for the list. Its text comes from ToString, which shows the first 8 of
    /// the 32 hex digits of the campaign ID.
    /// </summary>
    private sealed record LibraryChoice(BacktestCampaignLibraryEntry Entry)
    {
        public override string ToString() =>
            Loc.Format("Core_CasesFilesU_01aff7",
                Entry.Label, Entry.Cases, Entry.RecordingFiles, Entry.CompletedUtc,
                Entry.CampaignId.ToString("N")[..8]);
    }
}
