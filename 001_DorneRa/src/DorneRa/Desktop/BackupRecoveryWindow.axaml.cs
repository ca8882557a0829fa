/*
 * A window for inspecting the leftover files of a staged backup operation and then running one
 * recovery action that the user has explicitly confirmed. InspectAsync asks the retention service
 * for a preview, then fills in the summary, the file list and the actions that preview allows.
 * Execute passes that preview and the chosen action to RecoverAsync and shows the result, and
 * OpenCopy opens the restored directory and checks it against the preview's manifest hash. All
 * asynchronous work runs through Work, which allows one operation at a time through _operation.
 * UpdateButtons derives every control's enabled state from that field, _closed, the preview, the
 * confirmation box and the last result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;
using System.Linq;

namespace DorneRa.Desktop;

public partial class BackupRecoveryWindow : Window
{
    /// <summary>
    /// Null only when the parameterless constructor is used on its own; Work then does nothing and
    /// UpdateButtons keeps every action disabled.
    /// </summary>
    readonly WorkstationBackupRetention? _retention;
    readonly string _directory = "";
    BackupRecoveryPreview? _preview;
    /// <summary>
    /// Token source of the single running Work call; non-null means busy.
    /// </summary>
    CancellationTokenSource? _operation;
    /// <summary>
    /// Set once the window closes; checked after awaits so late results stop updating controls.
    /// </summary>
    bool _closed;
    /// <summary>
    /// Manifest hash of the preview that produced LastResult, passed to OpenCopy so the restored
    /// directory is verified against that manifest.
    /// </summary>
    string? _restoredHash;
    public BackupRecoveryPreview? Preview => _preview;
    public BackupRecoveryResult? LastResult { get; private set; }

    public BackupRecoveryWindow()
    {
        InitializeComponent();
        FilesList.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        ActionInput.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        // Closing cancels whatever Work is running, so the awaited retention call can end with
        // OperationCanceledException.
        Closed += (_, _) =>
        {
            _closed = true;
            _operation?.Cancel();
        };
        // At this point _retention is still null, so every control starts disabled.
        UpdateButtons();
    }

    /// <summary>
    /// Chains to the parameterless constructor for control setup, then re-evaluates the buttons now
    /// that a retention service is present.
    /// </summary>
    public BackupRecoveryWindow(WorkstationBackupRetention retention, string directory) : this()
    {
        _retention = retention;
        _directory = directory;
        FolderLabel.Text = directory;
        UpdateButtons();
    }

    public Task InspectAsync() => Work(async token =>
    {
        // Clearing first means a failed or cancelled inspection leaves no stale preview that
        // Execute could act on.
        ClearPreview();
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
            () => Loc.Text("Replay_Checking_receipts_every_remaining_file_and_re_d74347d"), "Replay_");
        // Work returns before running this body when _retention is null.
        var inspected = await _retention!.InspectRecoveryAsync(_directory, token);
        // A preview that arrives after the window closed is discarded.
        if (_closed) return;
        _preview = inspected;
        // Any state other than the three named ones falls through to the "no staged files remain"
        // text.
        var state = inspected.State switch
        {
            BackupRecoveryState.Intact => Loc.Text("Replay_Complete_staged_copy_verified_d582e69"),
            BackupRecoveryState.Partial => Loc.Text("Replay_Partially_missing_copy_1a29af6"),
            BackupRecoveryState.RestoredCopyVerified => Loc.Text("Replay_Recovered_copy_verified_receipt_still_pending_6df5de0"),
            _ => Loc.Text("Replay_No_staged_files_remain_a8394f2"),
        };
        // Present and missing files are counted separately, and bytes are summed over present
        // files only. For example, three files with two present at 100 and 50 bytes give 2
        // present, 1 missing, 150 bytes.
        Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Format(
            "Replay_0_Original_copy_1_2_N0_present_files_3_N0_mis_1a4994b",
            ReplayLocalization.Text(state), inspected.OriginalName,
            inspected.Files.Count(f => f.Present), inspected.Files.Count(f => !f.Present),
            inspected.Files.Where(f => f.Present).Sum(f => f.Bytes), inspected.ManifestSha256), "Replay_");
        ReplayLocalization.BindText(ExplanationLabel, TextBlock.TextProperty, inspected.Explanation);
        FilesList.ItemsSource = inspected.Files.Select(f => new FileChoice(f)).ToArray();
        Loc.BindExpression(RestorePathLabel, TextBlock.TextProperty, () =>
            Loc.Text("Replay_Recovery_destination_existing_data_is_never_r_284b37b")
            + inspected.RestoreDirectory, "Replay_");
        // The destination is shown only for the two states that have a complete copy to restore.
        RestorePathLabel.IsVisible = inspected.State is BackupRecoveryState.Intact
            or BackupRecoveryState.RestoredCopyVerified;
        // Only the actions the preview flags permit are offered. An empty list leaves confirmation
        // and Execute disabled.
        var actions = new List<ActionChoice>();
        if (inspected.CanRestore) actions.Add(new(BackupRecoveryAction.RestoreCopy,
            Loc.Text("Replay_Restore_complete_copy_b8dae7d"),
            Loc.Text("Replay_Move_this_complete_verified_copy_into_the_dis_88534da")));
        if (inspected.CanFinishDeletion) actions.Add(new(BackupRecoveryAction.FinishDeletion,
            Loc.Text("Replay_Finish_deleting_remaining_files_68e294d"),
            Loc.Text("Replay_Permanently_remove_only_the_remaining_files_v_7ca9f89")));
        if (inspected.CanFinalize) actions.Add(new(BackupRecoveryAction.FinalizeReceipt,
            Loc.Text("Replay_Finalize_receipt_only_ff01419"),
            Loc.Text("Replay_Keep_the_receipt_as_resolved_No_backup_payloa_ce388d7")));
        ActionInput.ItemsSource = actions;
        // No preselection, so the user must choose explicitly.
        ActionInput.SelectedIndex = -1;
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () =>
            actions.Count == 0 ? Loc.Text("Replay_No_action_is_currently_available_Read_the_exp_3832e24")
            : Loc.Text("Replay_Preview_valid_for_30_minutes_Choose_and_revie_dad635b"), "Replay_");
    });

    /// <summary>
    /// Also unticks Confirmed so an acknowledgement never carries over to a different preview.
    /// </summary>
    void ClearPreview()
    {
        _preview = null;
        Confirmed.IsChecked = false;
        ActionInput.ItemsSource = null;
        FilesList.ItemsSource = null;
        Loc.BindExpression(SummaryLabel, TextBlock.TextProperty,
            () => Loc.Text("Replay_No_current_recovery_preview_fc0e935"), "Replay_");
        ExplanationLabel.Text = "";
        RestorePathLabel.Text = "";
    }

    void ActionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Guards against the handler firing before the named controls are available.
        if (Confirmed is null) return;
        // Changing the action withdraws any earlier acknowledgement, so the new action's
        // consequences must be confirmed again.
        Confirmed.IsChecked = false;
        var choice = ActionInput.SelectedItem as ActionChoice;
        Loc.BindExpression(ActionExplanation, TextBlock.TextProperty,
            () => choice?.Explanation ?? Loc.Text("Replay_Choose_an_available_action_explicitly_b0c1e6e"), "Replay_");
        Loc.BindExpression(ConfirmationLabel, TextBlock.TextProperty,
            () => choice?.Action switch
            {
                BackupRecoveryAction.RestoreCopy => Loc.Text("Replay_I_reviewed_the_destination_and_want_to_restor_272d414"),
                BackupRecoveryAction.FinishDeletion => Loc.Text("Replay_I_accept_permanently_deleting_these_remaining_72a0ee6"),
                BackupRecoveryAction.FinalizeReceipt => Loc.Text("Replay_I_want_to_mark_this_reviewed_operation_as_res_8e7def7"),
                _ => Loc.Text("Replay_Choose_an_action_to_review_its_consequences_1439502")
            }, "Replay_");
        Loc.BindExpression(ExecuteButton, ContentProperty, () => choice?.Label ?? Loc.Text("Replay_Execute_reviewed_action_b779395"), "Replay_");
        UpdateButtons();
    }

    void ConfirmationChanged(object? sender, RoutedEventArgs e)
    {
        if (ExecuteButton is not null) UpdateButtons();
    }

    /// <summary>
    /// Ignored while another operation runs, because Work returns early.
    /// </summary>
    async void InspectAgain(object? sender, RoutedEventArgs e) => await InspectAsync();

    async void Execute(object? sender, RoutedEventArgs e)
        => await Work(async token =>
    {
        // The thrown message is caught by Work and shown in StatusLabel.
        var preview = _preview ?? throw new InvalidOperationException(
            Loc.Text("Replay_Inspect_this_operation_again_3561c82"));
        if (ActionInput.SelectedItem is not ActionChoice choice || Confirmed.IsChecked != true)
            throw new InvalidOperationException(Loc.Text("Replay_Choose_and_acknowledge_a_recovery_action_firs_7502d11"));
        // The preview is cleared before recovering, so the same preview cannot be executed twice;
        // a fresh inspection is needed afterwards.
        ClearPreview();
        LastResult = null;
        ResultLabel.Text = "";
        _restoredHash = null;
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
            () => Loc.Text("Replay_Rechecking_the_preview_before_recovery_8302d7e"), "Replay_");
        // Captures this attempt's token source, so progress reports delivered after Work has reset
        // _operation are dropped.
        var operation = _operation;
        var progress = new Progress<BackupRetentionProgress>(p =>
        {
            if (!_closed && ReferenceEquals(operation, _operation))
                ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty, p.Activity);
        });
        var result = await _retention!.RecoverAsync(preview, choice.Action, token, progress);
        LastResult = result;
        // Records the hash of the preview that was actually used for this recovery.
        _restoredHash = preview.ManifestSha256;
        // LastResult is kept even if the window closed during recovery, so it stays readable from
        // outside.
        if (_closed) return;
        // Builds either a completion or a "stopped" prefix with the interruption, followed by
        // bytes removed and the receipt folder, plus the recovered folder when one exists.
        Loc.BindExpression(ResultLabel, TextBlock.TextProperty, () =>
            Loc.Format("Replay_0_1_N0_bytes_removed_during_this_attempt_Rece_5daa7b9",
                LastResult.Interrupted is null ? Loc.Text("Replay_Action_complete_f813a2f")
                    : Loc.Text("Replay_Stopped_1b90f60") + LastResult.Interrupted,
                LastResult.BytesRemovedThisAttempt, LastResult.ReceiptDirectory)
            + (LastResult.RestoredDirectory is null ? "" : Loc.Text("Replay_Recovered_copy_316e8b0")
                + LastResult.RestoredDirectory), "Replay_");
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
            () => LastResult.Interrupted is null
                ? Loc.Text("Replay_Recovery_complete_its_receipts_are_retained_ab4aca5")
                : Loc.Text("Replay_Inspect_the_remaining_state_before_another_ac_4155336"), "Replay_");
    });

    async void OpenCopy(object? sender, RoutedEventArgs e)
        => await Work(async token =>
    {
        // Does nothing unless the last recovery produced a restored directory and its hash is
        // known.
        if (LastResult?.RestoredDirectory is not { } directory || _restoredHash is null) return;
        var window = new WorkstationBackupWindow();
        await window.LoadVerifiedDirectoryAsync(directory, _restoredHash, token);
        // The dialog is shown only if this window is still open after loading finishes.
        if (!_closed) await window.ShowDialog(this);
    });

    /// <summary>
    /// Cancels only the running operation; the window stays open.
    /// </summary>
    void Cancel(object? sender, RoutedEventArgs e) => _operation?.Cancel();

    /// <summary>
    /// Returns immediately if the window is closed, busy or has no retention service, so repeated
    /// clicks are dropped rather than queued. The token source is disposed when the method ends,
    /// after finally has cleared _operation.
    /// </summary>
    async Task Work(Func<CancellationToken, Task> action)
    {
        if (_closed || _operation is not null || _retention is null) return;
        using var operation = new CancellationTokenSource();
        try
        {
            _operation = operation;
            UpdateButtons();
            await action(operation.Token);
        }
        catch (OperationCanceledException)
        {
            // Cancellation gets a fixed message; any other exception shows its own message through
            // localization.
            if (!_closed) Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                () => Loc.Text("Replay_Inspection_or_preflight_cancelled_inspect_aga_976541b"), "Replay_");
        }
        catch (Exception exception)
        {
            if (!_closed) ReplayLocalization.BindText(StatusLabel, TextBlock.TextProperty,
                ReplayLocalization.Text(exception.Message));
        }
        finally
        {
            // Cleared in finally so the window becomes idle again after success, failure or
            // cancellation.
            _operation = null;
            if (!_closed) UpdateButtons();
        }
    }

    /// <summary>
    /// Each control depends on the one before it: actions need an idle window with a preview,
    /// confirmation needs a chosen action, and Execute needs the box ticked. Inspect stays enabled
    /// before any result or after an interrupted one, and is disabled after an uninterrupted
    /// recovery.
    /// </summary>
    void UpdateButtons()
    {
        var idle = _operation is null && !_closed && _retention is not null;
        ActionInput.IsEnabled = idle && _preview is not null;
        Confirmed.IsEnabled = ActionInput.IsEnabled && ActionInput.SelectedItem is ActionChoice;
        ExecuteButton.IsEnabled = Confirmed.IsEnabled && Confirmed.IsChecked == true;
        InspectButton.IsEnabled = idle && (LastResult is null || LastResult.Interrupted is not null);
        OpenCopyButton.IsEnabled = idle && LastResult?.RestoredDirectory is not null && _restoredHash is not null;
        // Cancel is available only while an operation runs.
        CancelButton.IsEnabled = !_closed && _operation is not null;
    }

    /// <summary>
    /// The display text shows whether the file is present or missing, along with its name and byte
    /// count.
    /// </summary>
    sealed record FileChoice(BackupRecoveryFile File)
    {
        public override string ToString() => Loc.Format(
            "Replay_0_1_2_N0_bytes_02371ed",
            File.Present ? Loc.Text("Replay_Present_verified_4ac7326") : Loc.Text("Replay_Missing_92185dc"),
            File.Name, File.Bytes);
    }

    /// <summary>
    /// Label serves both as the list entry text and as the Execute button's caption.
    /// </summary>
    sealed record ActionChoice(BackupRecoveryAction Action, string Label, string Explanation)
    {
        public override string ToString() => Label;
    }
}
