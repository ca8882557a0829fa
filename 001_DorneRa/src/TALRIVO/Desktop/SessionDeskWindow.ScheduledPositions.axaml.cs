/*
 * Drives two confirm-then-act workflows on the session desk: changing the quote card layout
 * (capture, apply or adopt a preset) and reviewing the window positions a scheduled task will
 * apply. Each quote layout operation needs its own confirmation box and a reviewed fingerprint. It
 * locks the related inputs while the controller works and unlocks them in a finally block.
 * Position review caches the preset id and fingerprint shown to the user, and
 * VerifyScheduledPositionReviewAsync later requires a rule to match that cache.
 * SchedulePresetPositions turns a confirmed preset into a disabled draft task and opens the
 * editor.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using TALRIVO.Domain;
using TALRIVO.Desktop.ViewModels;

namespace TALRIVO.Desktop;

public partial class SessionDeskWindow
{
    async Task ChangeQuoteSetAsync(bool capture, bool adopt = false) => await PerformAsync(async () =>
    {
        // Which checkbox is read depends on the mode, so confirming capture does not allow apply
        // or adoption.
        if (_controller == null || (adopt ? QuoteSetAdoptionConfirmed : capture ? QuoteSetCaptureConfirmed : QuoteSetApplyConfirmed).IsChecked != true)
            throw new InvalidOperationException("Confirm the selected quote layout operation first.");
        var region = QuoteSetRegion;
        var expected = adopt ? _quoteSetAdoptionFingerprint : _quoteSetFingerprint;
        var presetId = QuoteSetSource?.PresetId;
        // Adoption needs a preset source and its reviewed fingerprint, while capture and apply run
        // only when the local source, whose PresetId is null, is selected.
        if ((adopt && (presetId == null || expected == null)) || (!adopt && presetId != null))
            throw new InvalidOperationException("Review the appropriate local or preset layout first.");
        _changingQuoteSet = true;
        QuoteSetSourceInput.IsEnabled = RefreshQuoteSetsButton.IsEnabled = QuoteSetRegionInput.IsEnabled = false;
        // All confirmations are cleared before the call, so every later operation needs fresh
        // confirmation whether this one succeeds or fails.
        QuoteSetCaptureConfirmed.IsChecked = QuoteSetApplyConfirmed.IsChecked = QuoteSetAdoptionConfirmed.IsChecked = false;
        UpdateQuoteSetButtons();
        try
        {
            // The linked token cancels the operation if either the controller or the export
            // lifetime is cancelled.
            using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_controller.Cancellation, _exportLifetime.Token);
            var result = adopt
                ? await _controller.AdoptPresetQuoteCardSetAsync(presetId!, region, expected!, lifetime.Token)
                : await _controller.ChangeQuoteCardSetAsync(region, capture, expected, lifetime.Token);
            if (!_closed)
            {
                // After adoption the selector returns to the local entry; Single throws unless
                // exactly one choice has a null PresetId.
                if (adopt) QuoteSetSourceInput.SelectedItem = QuoteSetSourceInput.Items.OfType<QuoteSetSourceChoice>().Single(choice => choice.PresetId == null);
                RefreshQuoteSetReview();
                QuoteSetStatusLabel.Text = StatusLabel.Text = result;
            }
        }
        catch (Exception ex)
        {
            // The status text is set here and the exception rethrown, so PerformAsync also
            // receives the failure.
            if (!_closed) QuoteSetStatusLabel.Text = ex is OperationCanceledException ? "Quote layout operation cancelled." : ex.Message;
            throw;
        }
        finally
        {
            // The lock is released and the inputs re-enabled on success, failure and cancellation
            // alike.
            _changingQuoteSet = false;
            QuoteSetSourceInput.IsEnabled =
            RefreshQuoteSetsButton.IsEnabled = QuoteSetRegionInput.IsEnabled = true;
            UpdateQuoteSetButtons();
        }
    });

    void ResetScheduledPositionReview()
    {
        // Clearing the cached id and fingerprint also withdraws any earlier confirmation of the
        // shown rows.
        _scheduledPositionsId = _scheduledPositionsFingerprint = null;
        ScheduledPositionsRows.ItemsSource = null; ScheduledPositionsReviewScroll.Offset = default;
        ScheduledPositionsConfirmed.IsChecked = false;
    }

    void TaskPresetSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (!_ready) return;
        // A different preset invalidates the confirmed review before the preview is rebuilt.
        ResetScheduledPositionReview(); Preview();
    }

    void ReviewScheduledPositions()
    {
        var position = ActionInput.SelectedItem is ActionOption action && action.Value == SessionTaskAction.ApplyWindowPositions;
        ScheduledPositionsInputs.IsVisible = position;
        var preset = position ? PresetTaskInput.SelectedItem as WorkspacePreset : null;
        var fingerprint = preset == null ? null : PresetWindowPositionReadout.Fingerprint(preset.Layout.Window);
        if (_scheduledPositionsId != preset?.Id || _scheduledPositionsFingerprint != fingerprint)
        {
            // Clearing _ready for the duration of the rebuild keeps _ready-guarded handlers such
            // as TaskPresetSelected from running, and the previous value is restored afterwards.
            var ready = _ready; _ready = false; ResetScheduledPositionReview();
            _scheduledPositionsId = preset?.Id; _scheduledPositionsFingerprint = fingerprint;
            ScheduledPositionsRows.ItemsSource = preset == null ? null : PresetWindowPositionReadout.Rows(preset.Layout.Window, preset.Instruments);
            ScheduledPositionsReviewScroll.Offset = default; _ready = ready;
        }
        // Confirmation is only possible for the window-positions action, with a preset selected
        // and RecoverWindowPositions available.
        ScheduledPositionsConfirmed.IsEnabled = position && preset != null && _controller?.RecoverWindowPositions != null;
        ScheduledPositionsSourceLabel.Text = preset is { } saved
            ? $"{saved.Name} · saved {saved.SavedAtUtc.UtcDateTime:yyyy-MM-dd HH:mm:ss} UTC · sizes in logical units, coordinates in screen pixels; missing secondary values keep their local value." +
                (_editing.WindowPositionsFingerprint is { } selected && !string.Equals(selected, fingerprint, StringComparison.OrdinalIgnoreCase) ? " The saved action refers to different positions. Review this revision before saving." : "")
            : "Select a preset to review its positions.";
        if (position && _controller?.RecoverWindowPositions == null) ScheduledPositionsSourceLabel.Text += " Open Clock & session from the main desk to configure this action.";
    }

    async Task VerifyScheduledPositionReviewAsync(SessionTaskDefinition rule)
    {
        if (rule.Action != SessionTaskAction.ApplyWindowPositions) return;
        // For example, if the preset was saved again after review, its fingerprint no longer
        // matches the rule's and saving throws.
        if (ScheduledPositionsConfirmed.IsChecked != true || _scheduledPositionsId != rule.PresetId || _scheduledPositionsFingerprint == null ||
            rule.WindowPositionsFingerprint != _scheduledPositionsFingerprint)
            throw new InvalidOperationException("Review and confirm the selected preset's window positions for this action first.");
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_controller!.Cancellation, _exportLifetime.Token);
        await _controller.VerifyPresetWindowPositionsAsync(rule.PresetId, _scheduledPositionsFingerprint, lifetime.Token);
    }

    void SchedulePresetPositions(object? sender, RoutedEventArgs e)
    {
        if (_busy || _closed || _controller?.RecoverWindowPositions == null || PresetPositionsConfirmed.IsChecked != true ||
            PresetsList.SelectedItem is not WorkspacePreset preset) return;
        PresetPositionsConfirmed.IsChecked = false; TaskList.SelectedItem = null;
        // The draft takes its fingerprint from the presets tab review and starts disabled, so
        // nothing runs until the user saves and enables it.
        Edit(new SessionTaskDefinition { Name = "Window positions · " + preset.Name,
            Action = SessionTaskAction.ApplyWindowPositions, PresetId = preset.Id, WindowPositionsFingerprint = _presetPositionsFingerprint,
            LocalTime = "17:40", TimeZoneId = "Europe/Paris", RequireTradingDay = false, Enabled = false });
        // The confirmation is pre-checked because the user already confirmed these positions on
        // the presets tab.
        ScheduledPositionsConfirmed.IsChecked = true; DeskTabs.SelectedItem = EditorTab;
        StatusLabel.Text = "Draft only. Check the time, days and positions, then Save task. Enable it explicitly for automatic execution.";
    }

    /// <summary>
    /// A null IsChecked counts as unchecked, so only an explicitly checked weekday returns true.
    /// </summary>
    bool Day(int day) => _weekdays[day].IsChecked == true;
}
