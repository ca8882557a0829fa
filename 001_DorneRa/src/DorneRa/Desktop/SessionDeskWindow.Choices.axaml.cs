/*
 * Holds the display records that the window's choice lists bind to, plus two asynchronous actions:
 * applying a confirmed saved set of window positions and picking a session backup file. The apply
 * path checks the confirmation and the captured preset id and fingerprint, locks the preset
 * controls, awaits the controller, then reports the result and unlocks. The backup path clears the
 * previous package, asks for one local file and passes it to OpenBackupAsync.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Domain;
using TALRIVO.Updater;

using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;

public partial class SessionDeskWindow : Window
{
    public sealed record CloseChoice(OrderIntent Parent)
    {
        /// <summary>
        /// Joins account, display symbol, strategy and the intent id with middle dots into one
        /// line.
        /// </summary>
        public string Label => $"{Parent.Plan.Draft.Account} · {Parent.Plan.Draft.Instrument.DisplaySymbol} · {Parent.Plan.Draft.Strategy} · {Parent.Id}";
    }

    private sealed record RunChoice(SessionOccurrence Run, string? Computer = null)
    {
        public override string ToString()
        {
            var runText = $"{Loc.Format("Replay_0_yyyy_MM_dd_HH_mm_ss_UTC_1_2_3_f48d318", Run.PlannedUtc, Run.Name, Run.State, ReplayLocalization.Text(Run.Message))}";
            // Without a computer name the run text is shown alone; otherwise it is wrapped with
            // the computer name.
            return Computer is null ? runText : Loc.Format("Execution_RunOnComputer", Computer, runText);
        }
    }

    public sealed record ActionOption(SessionTaskAction Value, string Label);
    public sealed record TriggerOption(SessionTaskTrigger Value, string Label);
    private sealed record TaskChoice(SessionTaskDefinition Definition)
    {
        /// <summary>
        /// A review requirement takes precedence over the enabled flag: a filled circle marks
        /// enabled tasks and a hollow circle marks disabled ones.
        /// </summary>
        public string Label => (Definition.RequiresReview ? Loc.Text("Replay_Review_19acf02") : Definition.Enabled ? "● " : "○ ") + Definition.Name;
    }

    private async Task ApplyConfirmedPresetPositionsAsync()
    {
        // Throws unless the confirmation box is checked, a controller exists and both a preset id
        // and a fingerprint are captured.
        if (PresetPositionsConfirmed.IsChecked != true
            || _controller is null
            || _presetPositionsId is not { } id
            || _presetPositionsFingerprint is not { } fingerprint)
            throw new InvalidOperationException(Loc.Text("Replay_Review_and_confirm_the_selected_saved_positio_11d4618"));
        _applyingPresetPositions = true;
        // The confirmation is consumed up front, so a later apply needs a fresh confirmation even
        // if this one fails.
        PresetPositionsConfirmed.IsChecked = false;
        PresetsList.IsEnabled = PresetEditor.IsEnabled = false;
        UpdatePresetPositionsButtons();
        try
        {
            // The apply is cancelled when either the controller's token or the export lifetime
            // token is cancelled.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(_controller.Cancellation, _exportLifetime.Token);
            var result = await _controller.ApplyPresetWindowPositionsAsync(id, fingerprint, linked.Token);
            if (!_closed)
            {
                StatusLabel.Text = result;
                // The preset status is written only if the same id and fingerprint are still
                // selected after the await.
                if (_presetPositionsId == id && _presetPositionsFingerprint == fingerprint)
                    PresetPositionsStatusLabel.Text = result;
            }
        }
        catch (Exception error)
        {
            // A cancellation gets its own message. The error is still rethrown so that the caller
            // sees the failure.
            if (!_closed && _presetPositionsId == id && _presetPositionsFingerprint == fingerprint)
                Loc.BindExpression(PresetPositionsStatusLabel, TextBlock.TextProperty,
                    () => error is OperationCanceledException
                        ? Loc.Text("Replay_Window_position_application_cancelled_e56effc")
                        : ReplayLocalization.Text(error.Message), "Replay_");
            throw;
        }
        finally
        {
            // Runs on success and on failure, so the controls are never left disabled.
            _applyingPresetPositions = false;
            PresetsList.IsEnabled = PresetEditor.IsEnabled = true;
            UpdatePresetPositionsButtons();
        }
    }

    private async Task SelectBackupAsync(CancellationToken token)
    {
        // A different package is never inherited from the previous review.
        _backup = null;
        RecoveryConfirmed.IsChecked = false;
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Text("Replay_Open_and_verify_session_backup_5777176"),
            AllowMultiple = false
        });
        // If the picker is dismissed, the method returns with no backup loaded.
        if (files.Count == 0) return;
        // A picked item without a local path is rejected.
        var path = files[0].TryGetLocalPath() ?? throw new InvalidOperationException(Loc.Text("Replay_Choose_a_local_session_backup_b938cdc"));
        await OpenBackupAsync(path, token);
    }
}
