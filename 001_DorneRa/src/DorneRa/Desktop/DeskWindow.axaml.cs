/*
 * Drives two review panels that list a preset's saved window positions before they are applied now
 * or scheduled as a task. Each review keeps the preset id and a fingerprint of its window layout.
 * Buttons are enabled only while that pair is set, the user has ticked confirmation and the
 * controller exposes RecoverWindowPositions. Scheduling copies the reviewed fingerprint into a
 * disabled draft task. VerifyScheduledPositionReviewAsync later rereads stored presets and rejects
 * the task if the preset is gone or its positions no longer match that fingerprint.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class SessionDeskWindow : Window
{
    void ReviewPresetPositions(WorkspacePreset? preset)
    {
        // Clearing the confirmation first means a newly selected preset never inherits approval
        // given for the previous one.
        PresetPositionsConfirmed.IsChecked = false;
        _presetPositionsId = preset?.Id;
        // SchedulePresetPositions stores this fingerprint on the draft task, so the task names
        // exactly the layout the user reviewed.
        _presetPositionsFingerprint = preset is null ? null : PresetWindowPositionReadout.Fingerprint(preset.Layout.Window);
        PresetPositionsRows.ItemsSource = preset is null ? null : PresetWindowPositionReadout.Rows(preset.Layout.Window, preset.Instruments);
        Loc.BindExpression(PresetPositionsSourceLabel, TextBlock.TextProperty, () => preset is null ? Loc.Text("Replay_Select_a_preset_to_review_its_saved_window_po_e33f09d") : Loc.Format("Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_sizes_in_lo_45183cb", preset.Name, preset.SavedAtUtc.UtcDateTime), "Replay_");
        Loc.BindExpression(PresetPositionsStatusLabel, TextBlock.TextProperty, () => preset is not null && _controller?.RecoverWindowPositions is not null ? Loc.Text("Replay_Review_the_positions_then_confirm_to_apply_th_434fe5a")
            : preset is not null ? Loc.Text("Replay_Open_Presets_from_the_main_desk_to_apply_thes_17b4b73") : "", "Replay_");
        PresetPositionsReviewScroll.Offset = new();
        UpdatePresetPositionsButtons();
    }

    void PresetPositionsConfirmationChanged(object? sender, RoutedEventArgs e) => UpdatePresetPositionsButtons();

    void UpdatePresetPositionsButtons()
    {
        if (PresetPositionsConfirmed is null) return;
        // All five conditions must hold, so a closed window or an apply already in progress
        // disables confirmation even when a preset is selected.
        bool enabled = !_closed && !_applyingPresetPositions && _presetPositionsId is not null && _presetPositionsFingerprint is not null
            && _controller?.RecoverWindowPositions is not null;
        PresetPositionsConfirmed.IsEnabled = enabled;
        ApplyPresetPositionsButton.IsEnabled = enabled && PresetPositionsConfirmed.IsChecked == true;
        // Scheduling needs the same confirmed state as applying immediately.
        SchedulePresetPositionsButton.IsEnabled = ApplyPresetPositionsButton.IsEnabled;
    }

    async void ApplyPresetPositions(object? sender, RoutedEventArgs e) => await PerformAsync(ApplyConfirmedPresetPositionsAsync);

    void ResetScheduledPositionReview()
    {
        // Clearing the id and fingerprint makes the next ReviewScheduledPositions call see a
        // mismatch and rebuild the rows.
        _scheduledPositionsId = _scheduledPositionsFingerprint = null;
        ScheduledPositionsRows.ItemsSource = null;
        ScheduledPositionsReviewScroll.Offset = new();
        ScheduledPositionsConfirmed.IsChecked = false;
    }
    void TaskPresetSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Skips selection events raised while _ready is false, including those raised during setup
        // or by the reset inside ReviewScheduledPositions.
        if (!_ready) return;
        ResetScheduledPositionReview();
        Preview();
    }

    void ReviewScheduledPositions()
    {
        bool scheduled = ActionInput.SelectedItem is ActionOption { Value: SessionTaskAction.ApplyWindowPositions };
        ScheduledPositionsInputs.IsVisible = scheduled;
        var preset = scheduled ? PresetTaskInput.SelectedItem as WorkspacePreset : null;
        string? fingerprint = preset is null ? null : PresetWindowPositionReadout.Fingerprint(preset.Layout.Window);
        // Rows are rebuilt only when the preset or its fingerprint differs from the last review.
        // Re-previewing an unchanged preset therefore keeps the user's confirmation.
        if (_scheduledPositionsId != preset?.Id || _scheduledPositionsFingerprint != fingerprint)
        {
            bool wasReady = _ready;
            // Lowering _ready stops handlers that check it, such as TaskPresetSelected, from
            // resetting and previewing again while the controls change; the earlier value is
            // restored afterwards.
            _ready = false;
            ResetScheduledPositionReview();
            _scheduledPositionsId = preset?.Id;
            _scheduledPositionsFingerprint = fingerprint;
            ScheduledPositionsRows.ItemsSource = preset is null ? null : PresetWindowPositionReadout.Rows(preset.Layout.Window, preset.Instruments);
            ScheduledPositionsReviewScroll.Offset = new();
            _ready = wasReady;
        }

        ScheduledPositionsConfirmed.IsEnabled = scheduled && preset is not null && _controller?.RecoverWindowPositions is not null;
        // The warning is added when the task being edited already carries a fingerprint that
        // differs, ignoring case, from the preset's current layout.
        ReplayLocalization.SetText(ScheduledPositionsSourceLabel, TextBlock.TextProperty, () => preset is null ? Loc.Text("Replay_Select_a_preset_to_review_its_positions_81f16d1")
            : Loc.Format("Replay_0_saved_1_yyyy_MM_dd_HH_mm_ss_UTC_sizes_in_lo_9086f8a", preset.Name, preset.SavedAtUtc.UtcDateTime)
                + (_editing.WindowPositionsFingerprint is { } first && !string.Equals(first, fingerprint, StringComparison.OrdinalIgnoreCase)
                    ? Loc.Text("Replay_The_saved_action_refers_to_different_position_a23ceba") : ""), "Replay_");
        if (scheduled && _controller?.RecoverWindowPositions is null)
            ReplayLocalization.AppendText(ScheduledPositionsSourceLabel, () => Loc.Text("Replay_Open_Clock_session_from_the_main_desk_to_conf_c3b274a"));
    }

    async Task VerifyScheduledPositionReviewAsync(SessionTaskDefinition rule)
    {
        // Returns without checking for other actions, for a rule that is not the one in the
        // editor, for an unticked confirmation, or when window recovery is unavailable.
        if (rule.Action != SessionTaskAction.ApplyWindowPositions || !Equals(_editing, rule)
            || ScheduledPositionsConfirmed.IsChecked != true || _controller.RecoverWindowPositions is null) return;
        if (_scheduledPositionsId != rule.PresetId || rule.WindowPositionsFingerprint is null)
            throw new InvalidOperationException(Loc.Text("Replay_The_preset_review_no_longer_matches_the_task_f96bdec"));
        // Reads presets again from the store instead of using the selected item. The editor and
        // confirmation checks are repeated because they may have changed during the await.
        var current = (await _controller.Store.ReadPresetsAsync(_controller.Cancellation)).FirstOrDefault(x => x.Id == rule.PresetId);
        if (current is null || !Equals(_editing, rule) || ScheduledPositionsConfirmed.IsChecked != true
            || !string.Equals(PresetWindowPositionReadout.Fingerprint(current.Layout.Window), rule.WindowPositionsFingerprint, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException(Loc.Text("Replay_The_preset_changed_or_was_deleted_before_sc_5ff1791"));
    }

    void SchedulePresetPositions(object? sender, RoutedEventArgs e)
    {
        if (_busy || _closed || _controller?.RecoverWindowPositions is null || PresetPositionsConfirmed.IsChecked is not true
            || PresetsList.SelectedItem is not WorkspacePreset preset) return;
        // Unticking uses up the confirmation, so one review cannot be used for a second schedule.
        PresetPositionsConfirmed.IsChecked = false;
        TaskList.SelectedItem = null;
        // The draft is created disabled. Ticking ScheduledPositionsConfirmed afterwards carries
        // the review that was just confirmed over to the editor.
        Edit(new()
        {
            Name = Loc.Text("Replay_Window_positions_a3120e0") + preset.Name,
            Action = SessionTaskAction.ApplyWindowPositions,
            PresetId = preset.Id,
            WindowPositionsFingerprint = _presetPositionsFingerprint,
            LocalTime = "17:40",
            TimeZoneId = "Europe/Paris",
            RequireTradingDay = false,
            Enabled = false
        });
        ScheduledPositionsConfirmed.IsChecked = true;
        DeskTabs.SelectedItem = EditorTab;
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Draft_only_Check_the_time_days_and_positions__4c523ba"), "Replay_");
    }

    /// <summary>
    /// _weekdays is indexed directly by day, so day must be a valid index into it.
    /// </summary>
    bool WeekdaySelected(int day) => _weekdays[day].IsChecked == true;
}
