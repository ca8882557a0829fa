/*
 * Window code for inspecting a workstation backup bundle and recovering configuration from it.
 * ShowInspectionAsync loads an inspection result into shared fields (_inspection, _revision and
 * the recovered and confirmed flags) and fills the summary labels and file list.
 * RecoverConfiguration later reads those fields, so an inspection must be shown before recovery
 * can run. PreviewReceiptAsync inspects the receipt's directory again and shows it only if it
 * still matches the receipt. File list rows are built in code, and SetDisplayText accepts either a
 * binding or a plain value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class WorkstationBackupWindow : Window
{
    /// <summary>
    /// The inspection runs on the thread pool, and the same token cancels both the queued task and
    /// the inspection itself.
    /// </summary>
    public async Task PreviewReceiptAsync(WorkstationBackupReceipt receipt,
                                           CancellationToken token)
    {
        // A receipt is only evidence while it still describes the same
        // completed manifest.
        WorkstationBundleInspection current = await Task.Run(
            () => _bundles.InspectAsync(receipt.Directory, token), token);
        // Every field must match exactly, except the completion time: a receipt completed at or
        // after the manifest's CompletedUtc passes, and an earlier one fails. A bundle with no
        // Recordings counts as 0 events, so it matches a receipt with 0 recording events. A
        // manifest without a ScheduledOccurrence is always rejected.
        if (current.ManifestSha256 != receipt.ManifestSha256 ||
            current.Manifest.ScheduledOccurrence is null ||
            receipt.CompletedUtc < current.Manifest.CompletedUtc ||
            receipt.Files != current.Manifest.Files.Count ||
            receipt.RecordingEvents !=
                (current.Recordings?.Recordings.Sum(r => r.EventCount) ?? 0L) ||
            receipt.ObservationEvents != current.ObservationEvents ||
            receipt.BacktestRuns != current.BacktestRuns ||
            receipt.MissingAudio != current.Manifest.MissingAudio.Count)
            throw new IOException(Loc.Text(
                "Replay_The_backup_differs_from_its_recorded_executio_dcb7c9c"));
        // Reached only when every check passed, so a mismatched bundle is never shown and the
        // buttons are not refreshed.
        await ShowInspectionAsync(current, token);
        UpdateButtons();
    }

    /// <summary>
    /// The guards throw inside the delegate passed to Work, and the token t given by Work is passed
    /// on to the recovery call.
    /// </summary>
    private async void RecoverConfiguration()
    {
        await Work(async t =>
        {
            // Recovery needs a shown inspection and a checked confirmation box, and it refuses to
            // run twice for the same inspection.
            if (_inspection is null || RecoveryConfirmed.IsChecked != true || _recovered)
                throw new InvalidOperationException(Loc.Text("Replay_Verify_and_acknowledge_the_configuration_reco_fcfe9e3"));
            if (_controller?.Store is not SqliteSessionPlanStore store)
                throw new InvalidOperationException(Loc.Text("Replay_Recovery_needs_this_installation_s_session_st_427375b"));
            // _revision is the plan revision read when the inspection was shown, not a fresh read,
            // and recovered audio is written under "recovered-audio" in _root.
            SessionDeskRecoveryResult recovered = await _bundles.RecoverConfigurationAsync(_inspection.Directory, _inspection.ManifestSha256, store, _revision, Path.Combine(_root, "recovered-audio"), t);
            // Setting _recovered and unchecking the box mean a second recovery needs a new
            // inspection and a new acknowledgement.
            _recovered = true;
            RecoveryConfirmed.IsChecked = false;
            Loc.BindExpression(ConfigurationRecoveryLabel, TextBlock.TextProperty, () => recovered.LayoutReplaced
                    ? Loc.Text("Replay_Recovery_replaced_the_selected_installation_s_SQLite_plan_and_verifie_ad37f86")
                    : Loc.Text("Replay_Recovery_kept_the_current_persisted_session_plan_and_the_layo_ba795d9"),
                "Replay_");
            // Only the status text is skipped once the window is closed; the recovery label above
            // is still bound.
            if (!_closed)
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => recovered.LayoutReplaced
                        ? Loc.Text("Replay_Configuration_recovered_Choose_a_recovered_layout_to_apply_b250a70")
                        : Loc.Text("Replay_Configuration_recovery_was_not_needed_The_existing_configurat_aa235dd"),
                    "Replay_");
        });
    }

    private async Task ShowInspectionAsync(WorkstationBundleInspection result,
                                           CancellationToken token = default)
    {
        // With no controller there is no plan to read, so the revision stays 0.
        long revision;
        if (_controller is null) revision = 0;
        else
        {
            SessionPlanDocument plan = await _controller.Store.LoadPlanAsync(token);
            revision = plan.Revision;
        }
        // The window can close during either await; returning here leaves the earlier inspection
        // and flags as they were.
        if (_closed) return;
        await ReadLegacySourcesAsync(result, token);
        if (_closed) return;
        // The new result replaces all per-inspection state, so recovery and position flags from an
        // earlier bundle do not carry over.
        _inspection = result;
        _revision = revision;
        _recovered = false;
        _profilesImported = false;
        RecoveryConfirmed.IsChecked = false;
        BackupTabs.SelectedIndex = 0;
        _positionsRecovered = false;
        PositionsConfirmed.IsChecked = false;
        SetPositionSources(result);
        Loc.BindExpression(BackupSummaryLabel, TextBlock.TextProperty, () => Loc.Format(
            "Replay_0_backup_from_1_former_installation_replay_integrity_2_performan_c581c9f",
                result.Manifest.ProductVersion,
                result.Manifest.StartedUtc, Loc.Text("Replay_verified_3e5761c")),
            "Replay_");
        Loc.BindExpression(CapturedLabel, TextBlock.TextProperty, () => Loc.Format("Replay_Recovered_backup_files_have_been_0_4508d98",
            result.Manifest.CompletedUtc.ToLocalTime()), "Replay_");
        Loc.BindExpression(HistorySummaryLabel, TextBlock.TextProperty, () => Loc.Format(
            "Replay_0_digest_verified_recoveries_from_1_replay_archives_2_complete_event_eca3ec4",
            result.BacktestRuns,
            result.Recordings?.Recordings.Count ?? 0,
            result.Recordings?.Recordings.Sum(r => r.EventCount) ?? 0L), "Replay_");
        Loc.BindExpression(SettingsSummaryLabel, TextBlock.TextProperty, () => Loc.Format(
            "Replay_0_session_layouts_are_applicable_the_saved_reconciliation_and_security_0e51b9b", result.Session.Presets.Count), "Replay_");
        BackupLocationLabel.Text = result.Directory;
        // The label shows when either the manifest lists missing audio or some instrument audio is
        // uncovered.
        MissingAudioLabel.IsVisible = result.Manifest.MissingAudio.Count > 0 || result.UncoveredInstrumentAudio.Count > 0;
        Loc.BindExpression(MissingAudioLabel, TextBlock.TextProperty, () => Loc.Format(Loc.Text("Replay_0_recorded_audio_recordings_0_audio_files_and_0_instruments_in_ddb2a13"),
            result.Manifest.MissingAudio.Count,
            result.Manifest.MissingAudio.Count,
            result.UncoveredInstrumentAudio.Count), "Replay_");
        Loc.BindExpression(ConfigurationRecoveryLabel, TextBlock.TextProperty, () => Loc.Text(
            "Replay_After_recovery_choose_a_recovered_layout_in_P_f64af6c"),
            "Replay_");
        ProfileRecoveryLabel.Text = "";
        // The total is the sum of the file sizes, so files of 1, 2 and 3 bytes give FormatBytes a
        // value of 6.
        Loc.BindExpression(PreviewLabel, TextBlock.TextProperty, () => Loc.Format(Loc.Text("Replay_0_workstation_files_totalling_1"), result.Manifest.Files.Count, FormatBytes(result.Manifest.Files.Sum(f => f.Bytes))), "Replay_");
        // Each manifest file is wrapped in a FileChoice, and the first one is selected.
        FilesList.ItemsSource = result.Manifest.Files.Select(f => new FileChoice(f)).ToArray();
        FilesList.SelectedIndex = 0;
        Loc.BindExpression(ScopeLabel, TextBlock.TextProperty, () => _controller is null
                ? Loc.Text("Replay_No_current_session_plan_is_available_yet_Reopen_this_warbb96a")
                : Loc.Text("Replay_The_verified_archive_is_copied_atomically_beside_its_e5c415f"),
            "Replay_");
        // With a controller, the status sums all component counts (3, 2 and 5 give 10) and shows
        // them with the revision just loaded.
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => _controller is null
                ? Loc.Text("Replay_The_verified_archive_will_be_copied_atomically_beside_itd0151f6")
                : Loc.Format("Replay_0_its_plans_layouts_reconciliation_security_and_comme_ef73afd",
                    result.ComponentCounts.Values.Sum(), _revision),
            "Replay_");
    }

    /// <summary>
    /// Builds one file row: the name and the kind stacked in the star column, and the size in the
    /// Auto column on the right.
    /// </summary>
    private static Control BuildFileChoiceRow(IServiceProvider services)
    {
        var name = new TextBlock { TextWrapping = TextWrapping.Wrap };
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayName"));
        var kind = new TextBlock { Opacity = 0.7, FontSize = 12 };
        // DisplayExtension may yield either a binding or a ready value, so SetDisplayText handles
        // both.
        SetDisplayText(kind, new DisplayExtension { Path = "KindLabel", Prefix = "Replay_" }.ProvideValue(services));
        var size = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(size, 1);
        SetDisplayText(size, new DisplayExtension { Path = "SizeLabel", Prefix = "Replay_" }.ProvideValue(services));
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 14,
            Margin = new Thickness(4, 5, 4, 5)
        };
        grid.Children.Add(new StackPanel { Spacing = 3, Children = { name, kind } });
        grid.Children.Add(size);
        return grid;
    }

    private static void SetDisplayText(TextBlock target, object? value)
    {
        // A null value sets Text to null.
        if (value is BindingBase binding) target.Bind(TextBlock.TextProperty, binding);
        else target.Text = value?.ToString();
    }
}
