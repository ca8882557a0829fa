/*
 * Backup recovery for the session desk window. A browse click runs through BackupWorkAsync, which
 * links a cancellation source to the controller's token and disables the recover and history
 * buttons while the work runs. OpenBackupAsync inspects an archive off the UI thread, keeps the
 * result with the store's current plan revision, and shows a localized preview. RecoverBackupAsync
 * requires that inspected backup and a ticked confirmation, then restores configuration and
 * reloads. InstallScheduledPositionsAsync checks a window-positions task against the confirmed
 * preset and fingerprint before verifying them.
 */
using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Commercial;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class SessionDeskWindow : Window
{
    private static readonly FuncDataTemplate<object> IdItemTemplate = new((_, _) =>
    {
        var block = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        // The Id property is resolved by name at runtime, so any item type that has an Id property
        // displays.
        block.Bind(TextBlock.TextProperty, new ReflectionBinding("Id"));
        return block;
    });

    private async void BrowseBackupClicked(object? sender, RoutedEventArgs e) => await BackupWorkAsync(SelectBackupAsync);

    private async Task BackupWorkAsync(Func<CancellationToken, Task> action) => await PerformAsync(async () =>
    {
        // Cancelling the controller also cancels this work; the source is exposed through
        // _backupWork only while the action runs.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_controller.Cancellation);
        _backupWork = cts;
        RecoverButton.IsEnabled = BrowseHistoryButton.IsEnabled = false;
        // The finally block clears _backupWork before recomputing button state, so the buttons are
        // restored even when the action throws.
        try { await action(cts.Token); }
        finally { _backupWork = null; UpdateRecoveryButton(); }
    });

    private async Task OpenBackupAsync(string path, CancellationToken token)
    {
        // The previous result and confirmation are cleared before any await, so a failed or
        // cancelled inspection leaves nothing recoverable.
        _backup = null; RecoveryConfirmed.IsChecked = false; UpdateRecoveryButton();
        Loc.BindExpression(BackupPreview, TextBlock.TextProperty, () => Loc.Text("Replay_Verifying_every_saved_event_and_execution_183389e"), "Replay_");
        SessionDeskArchiveInspection result = await Task.Run(() => SqliteSessionPlanStore.InspectArchiveAsync(path, token), token);
        // This revision is later passed to RecoverArchiveConfigurationAsync together with the
        // archive hash.
        SessionPlanDocument plan = await BackupStore.LoadPlanAsync(token);
        // The window may have closed during the awaits; nothing is stored or shown then.
        if (_closed) return;
        _backup = result; _backupRevision = plan.Revision;
        Loc.BindExpression(BackupPreview, TextBlock.TextProperty, () =>
        {
            // Each task becomes one bullet line, for example "• Name · Action".
            string tasks = string.Join('\n', result.Plan.Tasks.Select(t => $"• {t.Name} · {t.Action}"));
            string workspaces = string.Join('\n', result.Presets.Select(p => Loc.Format("Replay_0_1_instruments_5c98fe6", p.Name, p.Instruments.Count)));
            return Loc.Format("Replay_Verified_session_backup_IB_Desk_0_Captured_1__ad2b7d7", result.ProductVersion, result.CapturedUtc, result.Events, result.Runs, result.Plan.Tasks.Count, result.Presets.Count, result.CurrentWorkspace.Name, result.CurrentWorkspace.Instruments.Count, result.Plan.Tasks.Count, result.Presets.Count + 1, tasks, workspaces, result.Sha256);
        }, "Replay_");
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Backup_verified_Review_its_contents_before_re_1e2f39c"), "Replay_");
    }

    private async Task RecoverBackupAsync(CancellationToken token)
    {
        var backup = _backup ?? throw new InvalidOperationException(Loc.Text("Replay_Open_and_verify_a_backup_first_2c98ca9"));
        if (RecoveryConfirmed.IsChecked != true) throw new InvalidOperationException(Loc.Text("Replay_Confirm_recovery_of_configuration_copies_firs_d2bbcd4"));
        var recovered = await Task.Run(() => BackupStore.RecoverArchiveConfigurationAsync(backup.Path, backup.Sha256, _backupRevision, token, null), token);
        // Recovery consumes the inspected backup, so another recovery needs a fresh open and
        // confirmation; this runs even if the window closed.
        _backup = null; RecoveryConfirmed.IsChecked = false;
        if (_closed) return;
        await ReloadAsync();
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Format("Replay_Recovered_0_disabled_tasks_requiring_review_a_23cc0c7", recovered.Tasks, recovered.Presets), "Replay_");
    }

    private async Task InstallScheduledPositionsAsync(SessionTaskDefinition rule)
    {
        if (rule.Action != SessionTaskAction.ApplyWindowPositions) return;
        // Every check must pass: the box is ticked, the rule targets the reviewed preset, a
        // fingerprint was recorded, and the rule's fingerprint equals it.
        if (ScheduledPositionsConfirmed.IsChecked != true || _scheduledPositionsId != rule.PresetId || _scheduledPositionsFingerprint is null || rule.WindowPositionsFingerprint != _scheduledPositionsFingerprint) throw new InvalidOperationException(Loc.Text("Replay_Review_and_confirm_the_selected_preset_s_wind_ad4a441"));
        // Verification stops if either the controller or the export lifetime is cancelled.
        using var work = CancellationTokenSource.CreateLinkedTokenSource(_controller.Cancellation, _exportLifetime.Token);
        await _controller.VerifyPresetWindowPositionsAsync(rule.PresetId, _scheduledPositionsFingerprint, work.Token);
    }
}
