/*
 * Edits scheduled session tasks and workspace presets in one window. Picking a task copies its
 * fields into the input controls. Draft builds a new definition from those controls on top of the
 * task being edited, and Preview checks that draft and shows its next run. Saving, deleting,
 * running and preset actions each go through PerformAsync, write through the controller's Store,
 * then reload or refresh the history. The _ready flag keeps change handlers quiet while Edit fills
 * controls, _editing holds the base for every draft, and _plan holds the stored task list.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using System.Text.Json;
using System.Threading.Tasks;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class SessionDeskWindow : Window
{
    private void TaskSelected(object? sender, SelectionChangedEventArgs e)
    {
        // A cleared selection, or any item that is not a TaskChoice, leaves the editor as it is.
        if (TaskList.SelectedItem is TaskChoice choice)
        {
            Edit(choice.Definition);
        }
    }

    private void Edit(SessionTaskDefinition rule)
    {
        // Change handlers check _ready, so turning it off first stops each control assignment
        // below from starting its own preview or close-target reset. Preview then runs once at the
        // end, after every control has been set.
        _ready = false;
        // Draft copies this definition with `with`, so fields that have no control, such as the
        // Id, pass unchanged into every draft and save.
        _editing = rule;
        ResetScheduledPositionReview();
        NameInput.Text = rule.Name;
        EnabledInput.IsChecked = rule.Enabled;
        // First throws when no option matches the stored action or trigger. The instrument, preset
        // and close-target lookups use FirstOrDefault, so an unknown key simply clears that
        // picker.
        ActionInput.SelectedItem = ActionInput.Items.OfType<ActionOption>().First(item => item.Value == rule.Action);
        TriggerInput.SelectedItem = TriggerInput.Items.OfType<TriggerOption>().First(item => item.Value == rule.Trigger);
        InstrumentInput.SelectedItem = InstrumentInput.Items.OfType<ResolvedInstrument>()
            .FirstOrDefault(item => item.StableKey == rule.InstrumentKey);
        PresetTaskInput.SelectedItem = PresetTaskInput.Items.OfType<WorkspacePreset>().FirstOrDefault(item => item.Id == rule.PresetId);
        TradingDayInput.IsChecked = rule.RequireTradingDay;
        CloseTargetInput.SelectedItem = CloseTargetInput.Items.OfType<CloseChoice>()
            .FirstOrDefault(choice => choice.Parent.Id == rule.CloseTarget?.ParentIntentId);
        BackupParentInput.Text = rule.BackupTarget?.ParentDirectory ?? "";
        CloseRiskInput.IsChecked = rule.CloseTarget?.CancellationAndMarketRiskAcknowledged == true;
        TimeInput.Text = rule.LocalTime;
        ZoneInput.Text = rule.TimeZoneId;
        OffsetInput.Value = rule.OffsetMinutes;
        LatenessInput.Value = rule.MaximumLatenessMinutes;
        MessageInput.Text = rule.Message;
        for (var day = 0; day < 7; day++)
        {
            // Checkbox i mirrors bit i of the mask, and Draft rebuilds the mask with the same
            // mapping. For example, Weekdays 10 (2 + 8) ticks boxes 1 and 3 only.
            _weekdays[day].IsChecked = (rule.Weekdays & (1 << day)) != 0;
        }
        _ready = true;
        Preview();
    }

    private SessionTaskDefinition Draft()
    {
        // For a close task with a chosen target, the instrument key comes from that target's plan.
        // Otherwise it comes from the instrument picker, or stays as _editing's key when nothing
        // is picked. CloseTarget and BackupTarget are filled only for their own action and are
        // null for every other action. For window positions, a ticked confirmation takes the
        // fingerprint just computed, an unticked one keeps the stored fingerprint, and any other
        // action clears it. Empty numeric boxes become offset 0 and lateness 5, and the int casts
        // truncate fractions.
        var rule = _editing with
        {
            Name = NameInput.Text?.Trim() ?? "",
            Enabled = EnabledInput.IsChecked == true,
            Action = ActionInput.SelectedItem is ActionOption action ? action.Value : SessionTaskAction.Notification,
            Trigger = TriggerInput.SelectedItem is TriggerOption trigger ? trigger.Value : SessionTaskTrigger.LocalTime,
            InstrumentKey = ActionInput.SelectedItem is ActionOption { Value: SessionTaskAction.CloseBracket }
                && CloseTargetInput.SelectedItem is CloseChoice targetChoice
                    ? targetChoice.Parent.Plan.Draft.Instrument.StableKey
                    : (InstrumentInput.SelectedItem as ResolvedInstrument)?.StableKey ?? _editing.InstrumentKey,
            CloseTarget = ActionInput.SelectedItem is ActionOption { Value: SessionTaskAction.CloseBracket }
                && CloseTargetInput.SelectedItem is CloseChoice closeChoice
                    ? new ScheduledCloseTarget(
                        closeChoice.Parent.Id,
                        closeChoice.Parent.Plan.Draft.Account,
                        closeChoice.Parent.Plan.Connection.Key,
                        closeChoice.Parent.Plan.Draft.Instrument.StableKey,
                        CloseRiskInput.IsChecked == true)
                    : null,
            BackupTarget = ActionInput.SelectedItem is ActionOption { Value: SessionTaskAction.BackupWorkstation }
                ? new WorkstationBackupTarget(BackupParentInput.Text?.Trim() ?? "")
                : null,
            PresetId = (PresetTaskInput.SelectedItem as WorkspacePreset)?.Id ?? _editing.PresetId,
            WindowPositionsFingerprint = ActionInput.SelectedItem is ActionOption { Value: SessionTaskAction.ApplyWindowPositions }
                ? ScheduledPositionsConfirmed.IsChecked == true
                    ? _scheduledPositionsFingerprint
                    : _editing.WindowPositionsFingerprint
                : null,
            RequireTradingDay = TradingDayInput.IsChecked == true,
            LocalTime = TimeInput.Text?.Trim() ?? "",
            TimeZoneId = ZoneInput.Text?.Trim() ?? "",
            Weekdays = Enumerable.Range(0, 7).Where(day => _weekdays[day].IsChecked == true).Sum(day => 1 << day),
            OffsetMinutes = (int)(OffsetInput.Value ?? 0),
            MaximumLatenessMinutes = (int)(LatenessInput.Value ?? 5),
            Message = MessageInput.Text?.Trim() ?? ""
        };
        return rule;
    }

    private void PreviewChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Skipped while Edit is filling controls, so a half-loaded task is never previewed.
        if (_ready)
        {
            Preview();
        }
    }

    private void Preview()
    {
        try
        {
            // Runs before Draft, so the draft is built after the scheduled-position review has
            // run.
            ReviewScheduledPositions();
            var rule = Draft();
            // The control states are set before validation, so they follow the current action and
            // trigger even when validation throws and the catch shows an error.
            TimeInput.IsEnabled = ZoneInput.IsEnabled = rule.Trigger == SessionTaskTrigger.LocalTime;
            CloseInputs.IsVisible = rule.Action == SessionTaskAction.CloseBracket;
            BackupInputs.IsVisible = rule.Action == SessionTaskAction.BackupWorkstation;
            var closing = rule.Action == SessionTaskAction.CloseBracket;
            InstrumentInput.IsEnabled = !closing;
            ZoneInput.IsEnabled = rule.Trigger == SessionTaskTrigger.LocalTime;
            // Any exception thrown here goes to the catch below, and its message takes the place
            // of the preview text.
            SessionTaskScheduler.ValidateTask(rule);
            var selectedInstrument = InstrumentInput.SelectedItem as ResolvedInstrument;
            // A close task always takes its instrument from the key of the chosen close target and
            // never from the instrument picker. Every other case falls back to the picker when the
            // key matches no loaded instrument.
            var instrument = closing
                ? _controller?.Instruments.FirstOrDefault(state => state.Instrument.StableKey == rule.InstrumentKey)?.Instrument
                : _controller?.Instruments.FirstOrDefault(state => state.Instrument.StableKey == rule.InstrumentKey)?.Instrument
                      ?? selectedInstrument;
            // A local-time trigger uses the typed zone. Other triggers use the instrument's zone,
            // or an empty id when no instrument was found, and that id is then passed to
            // ResolveTimeZone.
            var zoneId = rule.Trigger == SessionTaskTrigger.LocalTime
                ? rule.TimeZoneId
                : instrument?.TimeZoneId ?? "";
            var zone = MarketSessionResolver.ResolveTimeZone(zoneId);
            // An unresolved zone shows a prompt and stops before any dates are computed.
            if (zone is null)
            {
                PreviewLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_Select_a_contract_with_a_known_time_zone_and__fa9aaee"), "Replay_");
                return;
            }
            var now = DateTimeOffset.UtcNow;
            // "Today" is the date in the task's zone, not on this machine, so a run near midnight
            // falls on the zone's calendar day.
            var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, zone).Date);
            // The next run is found by scanning from yesterday
            // through fourteen days ahead, 16 dates in all. Yesterday is included because an
            // offset can move a planned time into today. A date counts only if its weekday bit is
            // set in Weekdays, with bit 0 being Sunday, so 0b0111110 means Monday to Friday. The
            // earliest planned time that is not already past is used. If none falls in the window,
            // the result is the default value and the "no upcoming occurrence" text is shown.
            var next = Enumerable.Range(-1, 16).Select(offset => today.AddDays(offset))
                .Where(date => (rule.Weekdays & (1 << (int)date.DayOfWeek)) != 0)
                .Select(date => SessionTaskScheduler.PlannedTime(rule, date, instrument))
                .Where(time => time >= now)
                .OrderBy(time => time)
                .FirstOrDefault();
            // The bound lambda captures next, rule and zone, so refreshing the localized text
            // reformats the same result without running the search again.
            PreviewLabel.BindExpression(TextBlock.TextProperty, () =>
                    next is { } value
                        ? Loc.Format("Replay_0_1_yyyy_MM_dd_HH_mm_ss_UTC_2_yyyy_MM_dd_HH_m_9a8d2e2",
                            rule.Enabled ? Loc.Text("Replay_Next_scheduled_occurrence_55626d5") : Loc.Text("Replay_Preview_task_disabled_fc1f2af"),
                            value, TimeZoneInfo.ConvertTime(value, zone), zone.Id)
                        : Loc.Text("Replay_No_upcoming_occurrence_in_the_available_calen_9e38424"));
        }
        catch (Exception exception)
        {
            // The raw exception message is shown as it is, not through a localization key.
            PreviewLabel.BindText(TextBlock.TextProperty, exception.Message);
        }
    }

    private async void SaveTask(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await PerformAsync(async () =>
        {
            if (_controller is null)
            {
                return;
            }
            // A save clears RequiresReview, so saving the task counts as reviewing it.
            var rule = Draft() with { RequiresReview = false };
            // This check runs before the plan is written, so an exception here leaves the stored
            // plan unchanged.
            await VerifyScheduledPositionReviewAsync(rule);
            // Any stored task with the same Id is removed and the draft is appended. An edited
            // task therefore moves to the end of the list, and a draft whose Id is not stored yet
            // is added as new.
            var tasks = _plan.Tasks.Where(item => item.Id != rule.Id).Append(rule).ToList();
            await _controller.Store.SavePlanAsync(_plan with { Tasks = tasks }, _controller.Cancellation);
            // _editing is updated before reloading, so later drafts build on what was just saved.
            _editing = rule;
            await ReloadAsync();
            StatusLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_Task_saved_df0aa72"), "Replay_");
        });

    private void CloseTargetSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (!_ready)
        {
            return;
        }
        // A new target clears the risk acknowledgement, so it has to be ticked again for that
        // target.
        CloseRiskInput.IsChecked = false;
        if (CloseTargetInput.SelectedItem is CloseChoice choice)
        {
            // The picker is kept in step with the target's instrument. Draft still takes the key
            // from the target, so this affects only what the picker shows.
            InstrumentInput.SelectedItem = InstrumentInput.Items.OfType<ResolvedInstrument>()
                .FirstOrDefault(instrument => instrument.StableKey == choice.Parent.Plan.Draft.Instrument.StableKey);
        }
        Preview();
    }

    private async void DeleteTask(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await PerformAsync(async () =>
        {
            // The task removed is the one selected in the list, not _editing, so an unsaved draft
            // has no effect on what gets deleted.
            if (_controller is null || TaskList.SelectedItem is not TaskChoice choice)
            {
                return;
            }
            await _controller.Store.SavePlanAsync(_plan with { Tasks = _plan.Tasks.Where(item => item.Id != choice.Definition.Id).ToList() }, _controller.Cancellation);
            // The editor is reset to a blank definition before reload.
            Edit(new SessionTaskDefinition());
            await ReloadAsync();
            StatusLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_Task_deleted_Its_execution_history_is_retaine_b5a4f8b"), "Replay_");
        });

    private async void RunNow(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await PerformAsync(async () =>
        {
            if (_controller is null)
            {
                return;
            }
            // The unsaved draft runs as it is, with RequiresReview untouched, and the stored plan
            // is not changed.
            var rule = Draft();
            await VerifyScheduledPositionReviewAsync(rule);
            await _controller.Scheduler.RunNowAsync(rule, _controller.Cancellation);
            await RefreshHistoryAsync();
            StatusLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_Execution_finished_Its_result_is_recorded_in__fa27fd0"), "Replay_");
        });

    private void PresetSelected(object? sender, SelectionChangedEventArgs e)
    {
        // This is called even when nothing is selected, with null passed in.
        ReviewPresetPositions(PresetsList.SelectedItem as WorkspacePreset);
        if (PresetsList.SelectedItem is not WorkspacePreset preset)
        {
            PresetDescription.SetText(TextBlock.TextProperty, () => Loc.Text("Replay_Select_a_preset_or_save_the_current_workspace_6d61e9a"), "Replay_");
            return;
        }
        PresetNameInput.Text = preset.Name;
        PresetDescription.SetText(TextBlock.TextProperty, () => Loc.Format("Replay_0_instruments_saved_1_yyyy_MM_dd_HH_mm_UTC_7bd5c88", preset.Instruments.Count, preset.SavedAtUtc), "Replay_");
        // The tooltip is cleared before either legacy block can set it, so a plain preset shows no
        // stale tooltip from the previous selection.
        ToolTip.SetTip(PresetDescription, null);
        if (preset.LegacyContracts is { } origin)
        {
            // At most ten source rows are listed, with an ellipsis added when there are more. A
            // FutureChoice adds its expiry and exchange, plus one of two labels chosen by whether
            // ConId is positive.
            PresetDescription.AppendText(() => Loc.Format("Replay_Imported_from_a_verified_legacy_Contracts_cop_271bf4c", origin.SelectedRows.Count, origin.AvailableRows) +
                string.Join(", ", origin.SelectedRows.Take(10)
                    .Select(row => row.Stock + (row.Group.Length > 0 ? " (" + row.Group + ")" : "") +
                        (row.FutureChoice is { } choice ? " · " + choice.ChosenExpiry + " · " + choice.ChosenExchange +
                        (choice.ConId > 0 ? Loc.Text("Replay_IB_identified_85654f3") : Loc.Text("Replay_lookup_6370d52")) : ""))) +
                (origin.SelectedRows.Count > 10 ? "…" : "") + Loc.Text("Replay_Connected_application_verifies_broker_identit_4a11721"));
            PresetDescription.BindExpression(ToolTip.TipProperty,
                () => Loc.Text("Replay_Source_copy_8931736") + origin.SourceCopyId +
                      Loc.Text("Replay_SHA_256_31d9ddd") + origin.SourceSha256, "Replay_");
        }
        if (preset.LegacyParameters is { } parameters)
        {
            // Only the "Mapped" and "Preserved" dispositions are counted, and rows with any other
            // value are left out of both numbers.
            PresetDescription.AppendText(() => Loc.Format("Replay_Legacy_Parameters_0_mapped_rows_1_preserved_i_8b94565",
                parameters.Rows.Count(row => row.Disposition == "Mapped"),
                parameters.Rows.Count(row => row.Disposition == "Preserved")));
            // When a preset has both legacy blocks, this binding replaces the contracts tooltip
            // set above. Its list shows at most 100 mapped rows.
            PresetDescription.BindExpression(ToolTip.TipProperty,
                () => Loc.Text("Replay_Parameters_source_copy_3d3f74b") + parameters.SourceCopyId +
                      Loc.Text("Replay_SHA_256_31d9ddd") + parameters.SourceSha256 + "\n" +
                      string.Join("\n", parameters.Rows.Where(row => row.Disposition == "Mapped").Take(100)
                          .Select(row => row.Parameter + " → " + LegacyParameterReviewWindow.DescribeTarget(preset, row.Target) + ": " +
                              row.Before + " → " + row.After)), "Replay_");
        }
    }

    private async void CapturePreset(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await SavePresetAsync(false);

    private async void ReplacePreset(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await SavePresetAsync(true);

    private async Task SavePresetAsync(bool replace)
        => await PerformAsync(async () =>
        {
            if (_controller is null)
            {
                return;
            }
            // Replacing needs a selected preset, whose Id is passed to the capture so the new
            // snapshot keeps it. A plain capture passes null.
            if (replace && PresetsList.SelectedItem is not WorkspacePreset)
            {
                throw new InvalidOperationException(Loc.Text("Replay_Select_a_preset_to_replace_77d101c"));
            }
            var preset = await _controller.CapturePresetAsync(PresetNameInput.Text?.Trim() ?? "",
                replace ? (PresetsList.SelectedItem as WorkspacePreset)!.Id : null);
            await _controller.Store.SavePresetAsync(preset, _controller.Cancellation);
            // The event is written only after the preset has been saved, so a failed save records
            // no event.
            await _controller.Store.AppendEventAsync(new DeskEvent
            {
                Category = DeskEventCategory.Session,
                Source = Loc.Text("Replay_Presets_e709e76"),
                Message = Loc.Text("Replay_Saved_workspace_preset_50bb2cf") + preset.Name
            }, _controller.Cancellation);
            await ReloadAsync();
            // ReloadAsync fills the list again, so the saved preset is looked up by Id. First
            // throws if the reload did not return it.
            PresetsList.SelectedItem = PresetsList.Items.OfType<WorkspacePreset>()
                .First(item => item.Id == preset.Id);
            StatusLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_Preset_saved_bb39183"), "Replay_");
        });

    private async void ApplyPreset(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await PerformAsync(async () =>
        {
            if (_controller is null || PresetsList.SelectedItem is not WorkspacePreset preset)
            {
                return;
            }
            // Only the history is refreshed afterwards, and the preset list is not reloaded.
            await _controller.ApplyPresetAsync(preset);
            await RefreshHistoryAsync();
            StatusLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_Preset_execution_finished_Check_Execution_his_bb5595d"), "Replay_");
        });

    private async void DeletePreset(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await PerformAsync(async () =>
        {
            if (_controller is null || PresetsList.SelectedItem is not WorkspacePreset preset)
            {
                return;
            }
            // Deleting goes through the Store by Id, and ReloadAsync then drops the preset from
            // the list.
            await _controller.Store.DeletePresetAsync(preset.Id, _controller.Cancellation);
            await ReloadAsync();
            StatusLabel.BindExpression(TextBlock.TextProperty, () => Loc.Text("Replay_Preset_deleted_3da8b10"), "Replay_");
        });

    private async void EventFilterChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Filter changes while Edit is filling controls do not trigger a history refresh.
        if (_ready)
        {
            await RefreshHistoryAsync();
        }
    }
}
