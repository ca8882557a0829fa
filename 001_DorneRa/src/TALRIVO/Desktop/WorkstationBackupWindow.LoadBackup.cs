/*
 * Loads an inspected workstation backup into the window by reading the plan revision from the
 * controller's store when a controller exists, then reading legacy sources. After that it resets
 * the recovery and confirmation state and fills the summary, preview, file list and scope labels
 * from the inspection result. Each of the two awaits is followed by a check of _closed, so a
 * window closed mid-load is left untouched. File list rows are built in code by one shared static
 * template that binds to DisplayName, KindLabel and SizeLabel on each FileChoice.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class WorkstationBackupWindow : Window
{
    /// <summary>
    /// One template instance serves every row; the lambda ignores its arguments and builds a fresh
    /// row control per call, whose bindings resolve against that row's FileChoice data context.
    /// </summary>
    static readonly FuncDataTemplate<FileChoice> FileChoiceTemplate = new((_, _) => BuildFileChoiceRow());

    async Task LoadBackupAsync(WorkstationBundleInspection result, CancellationToken token)
    {
        // With no controller the revision is 0; it is only stored after both awaits complete, so
        // _revision and _inspection are assigned together.
        var revision = _controller is null ? 0L : (await _controller.Store.LoadPlanAsync(token)).Revision;
        // The window may close while the store or legacy sources are being read; returning here
        // leaves the earlier state and labels as they were.
        if (_closed) return;
        await ReadLegacySourcesAsync(result, token);
        if (_closed) return;
        _inspection = result;
        _revision = revision;
        // Both recovery flags and their confirmation checkboxes are cleared so a newly loaded
        // backup starts unconfirmed, whatever was done with a previous one.
        _recovered = false;
        _profilesImported = false;
        RecoveryConfirmed.IsChecked = false;
        BackupTabs.SelectedIndex = 0;
        _positionsRecovered = false;
        PositionsConfirmed.IsChecked = false;
        SetPositionSources(result);
        BackupSummaryLabel.Text = $"{result.Manifest.Files.Count:N0} files · {FormatBytes(result.Manifest.Files.Sum(@file => @file.Bytes))}";
        CapturedLabel.Text = $"Captured {result.Manifest.CompletedUtc:u} · DorneRa {result.Manifest.ProductVersion}";
        // A null Recordings result counts as zero recordings and zero events rather than failing.
        HistorySummaryLabel.Text = $"{Count(result.Recordings?.Recordings.Count ?? 0, "recording")} · {Count(result.Recordings?.Recordings.Sum(recording => recording.EventCount) ?? 0, "event")}\n{Count(result.BacktestRuns, "saved backtest")} · {Count(result.CampaignCount, "campaign")}\n{Count(result.Session.Runs, "session execution")}";
        // One is added to the preset count to include the current workspace, matching the preview
        // text below.
        SettingsSummaryLabel.Text = $"{Count(result.Session.Presets.Count + 1, "layout preset")}\n{Count(result.Session.Plan.Tasks.Count, "session task")}\n{Count(result.StrategyProfileCount, "strategy profile")}";
        BackupLocationLabel.Text = result.Directory;
        // The label shows if either list is non-empty; with no missing audio but two uncovered
        // references, its text is only the sentence appended below, starting with a space.
        MissingAudioLabel.IsVisible = result.Manifest.MissingAudio.Count > 0 || result.UncoveredInstrumentAudio.Count > 0;
        MissingAudioLabel.Text = result.Manifest.MissingAudio.Count == 0 ? "" : $"{Count(result.Manifest.MissingAudio.Count, "referenced sound")} {(result.Manifest.MissingAudio.Count == 1 ? "is" : "are")} unavailable. See Details → Scope before recovering settings.";
        if (result.UncoveredInstrumentAudio.Count > 0)
            MissingAudioLabel.Text += $" {Count(result.UncoveredInstrumentAudio.Count, "instrument sound reference")} {(result.UncoveredInstrumentAudio.Count == 1 ? "is" : "are")} not covered by this older backup.";
        ConfigurationRecoveryLabel.Text = "After recovery, choose a recovered layout in Parameters → Layout presets. Review tasks in Clock & session before enabling them.";
        ProfileRecoveryLabel.Text = "";
        PreviewLabel.Text = $"{result.Directory}\nDorneRa {result.Manifest.ProductVersion} · {result.Manifest.StartedUtc:u} → {result.Manifest.CompletedUtc:u}\n{result.Manifest.Files.Count:N0} files · {result.Manifest.Files.Sum(f => f.Bytes):N0} bytes\n{result.Recordings?.Recordings.Count ?? 0} replay recordings · {result.Recordings?.Recordings.Sum(r => r.EventCount) ?? 0:N0} replay events · {result.ObservationEvents:N0} observation frames · {result.BacktestRuns:N0} saved backtests · {result.StrategyProfileCount:N0} strategy profiles\n{result.CampaignCount:N0} campaigns · {result.CampaignCaseCount:N0} campaign cases · {result.CampaignRecordingEvents:N0} campaign input events\nSession: {result.Session.Events:N0} events · {result.Session.Runs:N0} executions · {result.Session.Plan.Tasks.Count} tasks · {result.Session.Presets.Count + 1} presets including current workspace\nManifest SHA-256: {result.ManifestSha256}";
        FilesList.ItemsSource = result.Manifest.Files.Select(f => new FileChoice(f)).ToArray();
        FilesList.SelectedIndex = 0;
        // The two audio sections print "None." when empty, while exclusions are joined as bullets
        // with no such fallback.
        ScopeLabel.Text = "Excluded:\n" + string.Join("\n", result.Manifest.Exclusions.Select(x => $"• {x}")) + "\n\nUnavailable referenced audio:\n" + (result.Manifest.MissingAudio.Count == 0 ? "None." : string.Join("\n", result.Manifest.MissingAudio)) + "\n\nInstrument sound references not covered by this older backup:\n" + (result.UncoveredInstrumentAudio.Count == 0 ? "None." : string.Join("\n", result.UncoveredInstrumentAudio));
        // Uncovered instrument audio takes priority over missing audio; the plain verified message
        // appears only when both lists are empty.
        StatusLabel.Text = result.UncoveredInstrumentAudio.Count > 0 ? "Backup verified. This older copy does not cover all instrument sounds. Review Details → Scope before recovery." : result.Manifest.MissingAudio.Count == 0 ? "Backup verified. Review its contents before recovery." : $"Backup verified with {Count(result.Manifest.MissingAudio.Count, "unavailable audio reference")}. Review Details → Scope before recovery.";
    }

    /// <summary>
    /// The name and a smaller, dimmed kind label stack in the star column, while the size sits
    /// vertically centred in the Auto column on the right.
    /// </summary>
    static Control BuildFileChoiceRow()
    {
        var nameText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayName"));
        var kindText = new TextBlock { Opacity = 0.7, FontSize = 12 };
        kindText.Bind(TextBlock.TextProperty, new ReflectionBinding("KindLabel"));
        var sizeText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        sizeText.Bind(TextBlock.TextProperty, new ReflectionBinding("SizeLabel"));
        Grid.SetColumn(sizeText, 1);
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 14,
            Margin = new Thickness(4, 5),
            Children =
            {
                new StackPanel { Spacing = 3, Children = { nameText, kindText } },
                sizeText
            }
        };
    }
}
