using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia;
using DorneRa.Desktop.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorneRa.Desktop.Controls;

/// <summary>One overlay for every lifecycle boundary (entry, ADR 0179 §5 / 0186 §3).
/// Startup hosts it once, appearance never switches mid-sequence; the caller drives
/// <see cref="ShowStep"/> and the overlay only renders progress and the failure actions.</summary>
public sealed class LifecycleProgressOverlay : UserControl
{
    // ADR 0073 N2: keys are identifiers, never display text. SDD 0186 wording pass:
    // the user-facing nouns are update / restart / access, never upgrade / entitlement.
    // SDD 0233 §6.4: shutdown names what is visible, not lead times — options close in
    // view, and the closing cloud save is the one step that may take time.
    private static readonly (string Title, string Detail)[] ShutdownSteps =
    [
        ("Shell_ClosingStop", "Shell_ClosingStopDetail"),
        ("Shell_ClosingSave", "Shell_ClosingSaveDetail"),
        ("Shell_ClosingCapture", "Shell_ClosingCaptureDetail"),
        ("Shell_ClosingCloud", "Shell_ClosingCloudDetail"),
    ];
    /// <summary>
    /// Restart runs every shutdown step first and then adds its own final step. RestartSteps[^1]
    /// below depends on that final step coming last.
    /// </summary>
    private static readonly (string Title, string Detail)[] RestartSteps =
    [
        .. ShutdownSteps,
        ("Shell_Restart_IB_Desk_602b31a", "Shell_Starting_the_update_installer_IB_Desk_will_reope_819f2c1"),
    ];
    // No cloud save (ADR 0215): Restart names exactly the substeps it runs.
    private static readonly (string Title, string Detail)[] ShutdownStepsWithoutCloud =
        ShutdownSteps.Take(3).ToArray();
    /// <summary>
    /// This is the same as Restart but without the cloud save: the first three shutdown steps
    /// followed by the restart step.
    /// </summary>
    private static readonly (string Title, string Detail)[] RestartStepsWithoutCloud =
        [.. ShutdownStepsWithoutCloud, RestartSteps[^1]];

    // SDD 0186 wording pass: startup descriptions say what is checked now — the
    // required update and the user's IB Desk access — never a future "entitlement".
    private static readonly (string Title, string Detail)[] StartupSteps =
    [
        ("Shell_StartupVersion", "Shell_Checking_for_required_updates_edc7f98"),
        ("Shell_StartupAccess", "Shell_Checking_your_IB_Desk_access_c7ebfe6"),
        ("Shell_StartupWorkspace", "Shell_StartupWorkspaceDetail"),
        ("Shell_StartupTws", "Shell_StartupTwsConnecting"),
        ("Shell_StartupCards", "Shell_StartupCardsDetail"),
        ("Shell_StartupWindows", "Shell_StartupWindowsDetail"),
    ];
    // TWS disabled (ADR 0215): its substep, segment, row, and connection bar stay out.
    private static readonly (string Title, string Detail)[] StartupStepsWithoutTws =
    [
        StartupSteps[0], StartupSteps[1], StartupSteps[2], StartupSteps[4], StartupSteps[5],
    ];

    private readonly Avalonia.Controls.Primitives.UniformGrid _progressBar;
    private readonly TextBlock _startupCloud;
    private readonly StackPanel _actions;
    private bool _includeOptionalStep;
    private string? _startupDisplayMessage;
    private bool _startupFailed;
    private readonly Border _backdrop;
    /// <summary>
    /// The key is the displayed row index within the current closing sequence.
    /// </summary>
    private readonly Dictionary<int, (string Key, bool Failed)> _closingResults = [];
    // SDD substep-activity §2.4: the startup TWS substep's settled result. The key
    // ('startup_open_tws_connected' / 'blocked' / 'degraded') feeds both the row's
    // muted caption and the card wait's reason line; the keys match the desktop
    // tasks' published StatusKey (ADR 0073 N2 — keys, never display text).
    private string? _startupTwsResultKey;
    private string? _startupTwsError;
    private readonly List<(Border Card, Border Box, TextBlock Number, PathIcon Check, StepActivityBar Activity, TextBlock Title, TextBlock Detail)> _rows;
    private readonly TextBlock _summary;
    private readonly TextBlock _heading;
    private readonly TextBlock _title;
    private readonly TextBlock _description;
    private readonly TextBlock _footer;
    private string? _activeDetailKey;
    private object[] _activeDetailArgs = [];

    /// <summary>Zero-based index of the active step. Ends at the step count — beyond
    /// every segment, which reads as "everything done" until the caller moves on.</summary>
    public int ActiveStep { get; private set; }

    public LifecycleProgressMode? Mode { get; private set; }

    /// <summary>
    /// Builds the hidden overlay with one bar segment and one row per step of the longest
    /// sequence; ShowStep shows the rows the current sequence uses.
    /// </summary>
    public LifecycleProgressOverlay()
    {
        IsVisible = false;
        var stepCount = Math.Max(StartupSteps.Length, RestartSteps.Length);
        _heading = new TextBlock { FontSize = 11, FontWeight = FontWeight.SemiBold };
        _title = new TextBlock { FontSize = 22, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        _description = new TextBlock { TextWrapping = TextWrapping.Wrap, IsVisible = false };
        _progressBar = new Avalonia.Controls.Primitives.UniformGrid { Rows = 1, Height = 6 };
        _summary = new TextBlock { FontSize = 12 };
        _rows = [];
        var rows = new StackPanel { Spacing = 6 };
        for (var i = 0; i < stepCount; i++)
        {
            _progressBar.Children.Add(new LifecycleProgressSegment { Margin = new Thickness(0, 0, 4, 0) });
            var number = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeight.SemiBold };
            var check = new PathIcon
            {
                Data = Geometry.Parse("M 2 8 L 6 12 L 14 4"),
                Width = 12,
                Height = 12,
                IsVisible = false,
                Opacity = 0,
                Transitions = [new Avalonia.Animation.DoubleTransition { Property = OpacityProperty, Duration = CheckFade }]
            };
            var box = new Border { Width = 24, Height = 24, CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1), Child = new Panel { Children = { number, check } } };
            var activity = new StepActivityBar { Height = 3, IsRunning = false };
            var title = new TextBlock { FontWeight = FontWeight.SemiBold };
            var detail = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            var text = new StackPanel { Spacing = 2, Children = { title, detail, activity } };
            Grid.SetColumn(text, 1);
            var card = new Border
            {
                Padding = new Thickness(10, 8),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(1),
                IsVisible = false,
                Child = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10, Children = { box, text } }
            };
            rows.Children.Add(card);
            _rows.Add((card, box, number, check, activity, title, detail));
        }
        _startupCloud = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, IsVisible = false };
        _footer = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, IsVisible = false };
        _actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, IsVisible = false };
        var panel = new Border
        {
            Width = 560,
            Padding = new Thickness(24),
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new StackPanel { Spacing = 8, Children = { _heading, _title, _description, _progressBar, _summary, rows, _startupCloud, _footer, _actions } }
        };
        panel.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ThemeSurface1Brush"));
        panel.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ThemeBorderSubtleBrush"));
        _backdrop = new Border { Child = panel };
        Content = _backdrop;
    }

    internal void ShowStartupStep(
        StartupProgressStep step,
        bool includeTws,
        string? detailKey = null,
        params object[] detailArgs)
    {
        // A detail key is a live caption, so any earlier display message and failure flag are
        // cleared here.
        ShowStartup(step, includeTws, null, false, detailKey, detailArgs);
    }

    internal void ShowStartupMessage(
        StartupProgressStep step,
        bool includeTws,
        string? displayMessage,
        bool failed = false)
        => ShowStartup(step, includeTws, displayMessage, failed, null, []);

    private void ShowStartup(
        StartupProgressStep step,
        bool includeTws,
        string? displayMessage,
        bool failed,
        string? detailKey,
        object[] detailArgs)
    {
        _startupDisplayMessage = displayMessage;
        _startupFailed = failed;
        // Without TWS the row list drops the fourth entry, so every later step moves up one row.
        // For example, the cards step lands on row 3 instead of row 4, and the windows step on row
        // 4 instead of row 5. Steps before TWS keep their value.
        var ordinal = !includeTws && (int)step >= (int)StartupProgressStep.Cards
            ? (int)step - 1
            : (int)step;
        ShowStep(ordinal, LifecycleProgressMode.Startup, includeTws, detailKey, detailArgs);
    }

    internal void SetActions(params Control[] actions)
    {
        _actions.Children.Clear();
        _actions.Children.AddRange(actions);
        // An empty call hides the action panel, so it never leaves an empty gap.
        _actions.IsVisible = actions.Length > 0;
    }

    internal void SetStartupCloudStatus(string key)
    {
        Loc.Bind(_startupCloud, TextBlock.TextProperty, key);
    }

    /// <summary>The startup TWS substep is the active row while the card wait runs
    /// (SDD substep-activity §2.4) — the shell's card wait checks this to render its
    /// stage-grounded reason line (SDD 0186 §6.3).</summary>
    internal bool IsStartupTwsActive =>
        Mode == LifecycleProgressMode.Startup
        && _includeOptionalStep
        && ActiveStep == (int)StartupProgressStep.Tws;

    /// <summary>True while a card wait is in flight (SDD substep-activity §2.4): it
    /// withholds the Restart action so the promised re-check always completes before
    /// the enforcement mode is evaluated. Set by the shell's card wait.</summary>
    internal bool StartupTwsPending { get; set; }

    /// <summary>Settles the startup TWS substep's title and muted result caption from
    /// the additive health the cards already carry (SDD substep-activity §2.4). It
    /// re-renders the active row so the reason line tracks it; the other rows settle
    /// silently until their next transition.</summary>
    internal void SetStartupTwsStatus(
        string key, string? error = null, bool inProgress = false)
    {
        // A pending card wait stays pending only while the caller still reports progress. Any
        // settled call clears it, even one that repeats the previous key and error.
        var wasPending = StartupTwsPending;
        StartupTwsPending = inProgress && wasPending;
        // An unchanged result is skipped only when no wait was pending. Clearing the pending flag
        // changes how the TWS row renders, so that case must still re-render.
        if (key == _startupTwsResultKey && error == _startupTwsError && !wasPending)
        {
            return;
        }

        _startupTwsResultKey = key;
        _startupTwsError = error;
        // Only a visible startup overlay that includes the TWS row re-renders here. Otherwise the
        // stored key and error are picked up by the next ShowStep.
        if (Mode == LifecycleProgressMode.Startup && IsVisible && _includeOptionalStep)
        {
            // Passing the stored detail key and arguments keeps the active row's live caption from
            // falling back to the step's default text.
            ShowStep(ActiveStep, LifecycleProgressMode.Startup, true, _activeDetailKey, _activeDetailArgs);
        }
    }

    internal void SetClosingResult(int step, string key, bool failed = false)
    {
        // The last result recorded for a step wins. It shows once that row renders as complete.
        _closingResults[step] = (key, failed);
    }

    internal void ShowClosingStep(
        int step,
        LifecycleProgressMode mode,
        bool includeCloud,
        string? detailKey = null)
    {
        // Step 0 starts a new closing sequence, so results from an earlier run are cleared.
        // Results recorded with SetClosingResult before step 0 are dropped.
        if (step == 0)
        {
            _closingResults.Clear();
        }
        // stepCount is defined with no cloud save (SDD 0215), so the cloud step maps
        // exactly when Restart ran without one.
        ShowStep(!includeCloud && step == RestartStepsWithoutCloud.Length ? ShutdownStepsWithoutCloud.Length : step,
            mode, includeCloud, detailKey);
    }

    // The entry sequence — startup or restart (ADR 0179 §5). ShowStep(stepCount)
    // leaves every segment filled: the explicit "everything done" state.
    public void ShowStep(int step, LifecycleProgressMode mode = LifecycleProgressMode.Restart)
        => ShowStep(step, mode, mode != LifecycleProgressMode.Startup, null);

    private void ShowStep(
        int step,
        LifecycleProgressMode mode,
        bool includeOptionalStep,
        string? detailKey = null,
        params object[] detailArgs)
    {
        var steps = mode switch
        {
            LifecycleProgressMode.Shutdown => includeOptionalStep ? ShutdownSteps : ShutdownStepsWithoutCloud,
            LifecycleProgressMode.Startup => includeOptionalStep ? StartupSteps : StartupStepsWithoutTws,
            _ => includeOptionalStep ? RestartSteps : RestartStepsWithoutCloud,
        };
        var startup = mode == LifecycleProgressMode.Startup;
        // Shutdown alone may pass stepCount: ownership has moved on before the
        // window closes, and it then reads as everything-done (SDD 0233 §6.4).
        if (step < 0 || step > steps.Length || step == steps.Length && mode != LifecycleProgressMode.Shutdown)
            throw new ArgumentOutOfRangeException(nameof(step));

        // Re-mode once: with the host's fixed overlay this is the entire
        // difference between the three entries.
        if (Mode != mode || _includeOptionalStep != includeOptionalStep)
        {
            ApplyMode(mode, steps);
        }
        // This is written after the comparison above so that toggling the optional step alone also
        // re-runs ApplyMode.
        _includeOptionalStep = includeOptionalStep;
        // SDD substep-activity §2.4: the activity bar runs while the card wait owns
        // the TWS segment — pending overrides any detail keyed to that row.
        bool WaitsForStartupTws(int i) =>
            startup && includeOptionalStep && StartupTwsPending
            && i == (int)StartupProgressStep.Tws && i < step;
        // A key paired with a blank caption falls back to the step's prose. The startup
        // TWS substep's detail is the blocked/degraded error or the connected caption
        // (SDD substep-activity §2.4); an explicit detail key is a live transition's.
        if (ActiveStep != step || detailKey is not null)
        {
            _activeDetailKey = detailKey;
            _activeDetailArgs = detailArgs;
        }
        ActiveStep = step;
        IsVisible = true;
        // While the card wait holds the TWS row (index 3) as current, the count must not claim
        // that step as done. With six steps and step 4, the caption shows 3 of 6.
        var displayStep = step - (WaitsForStartupTws(3) ? 1 : 0);
        Loc.Bind(
            _summary,
            TextBlock.TextProperty,
            "Shell_StartupCount",
            displayStep,
            steps.Length);
        _progressBar.Columns = steps.Length;
        for (var i = 0; i < _progressBar.Children.Count; i++)
        {
            var segment = (LifecycleProgressSegment)_progressBar.Children[i];
            segment.IsVisible = i < steps.Length;
            var waitsForTws = WaitsForStartupTws(i);
            // The wait running on a finished step reads the same Current treatment
            // as an active segment — the one accent-bordered row (SDD §2.3).
            var failed = startup
                ? _startupFailed && i == step
                : !startup && _closingResults.TryGetValue(i, out var result) && result.Failed;
            // A failure outranks every other state, so a failed segment shows the warning fill
            // even when it is the active or a finished segment.
            segment.Bind(LifecycleProgressSegment.FillProperty, new DynamicResourceExtension(failed
                ? "ThemeWarningBrush"
                : i < step && !waitsForTws ? "ThemeAccentBrush"
                : i == step || waitsForTws ? "ThemeSelectionBrush" : "ThemeSurface3Brush"));
            segment.Bind(
                LifecycleProgressSegment.StripeBrushProperty,
                new DynamicResourceExtension("ThemeAccentBrush"));
            // IsActive is a plain property and is not registered to affect rendering. The explicit
            // InvalidateVisual below is what makes the stripes appear or vanish.
            segment.IsActive = (i == step || waitsForTws) && !failed;
            segment.InvalidateVisual();
        }
        for (var i = 0; i < steps.Length; i++)
        {
            var (card, box, number, check, activity, title, detail) = _rows[i];
            var waitsForTws = WaitsForStartupTws(i);
            var active = i == step || waitsForTws;
            var complete = i < step && !waitsForTws;
            var current = active;
            var startupStep = startup && includeOptionalStep && i == (int)StartupProgressStep.Tws;
            // Closing results colour a row only once it is complete. A result recorded for the
            // current or a later step stays hidden until the sequence passes it.
            var stepResult = !startup && complete ? _closingResults.GetValueOrDefault(i) : default;
            var failed = stepResult.Failed || (startupStep && _startupTwsError is not null)
                || (startup && _startupFailed && i == step);
            card.Bind(Border.BackgroundProperty, new DynamicResourceExtension(current
                ? "ThemeSelectionBrush" : "ThemeSurface1Brush"));
            card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension(current
                ? "ThemeBorderStrongBrush" : "ThemeSurface1Brush"));
            box.Bind(Border.BackgroundProperty, new DynamicResourceExtension(complete || current
                ? "ThemeSelectionBrush" : "ThemeSurface2Brush"));
            box.Bind(Border.BorderBrushProperty, new DynamicResourceExtension(failed
                ? "ThemeWarningBrush" : complete || current
                    ? "ThemeAccentBrush" : "ThemeBorderSubtleBrush"));
            var liveActivity = current && !failed;
            activity.IsRunning = liveActivity;
            ShowCheck(check, complete && !failed);
            // The number and the check mark occupy the same place, and exactly one of them is
            // visible at a time.
            number.IsVisible = check.IsVisible is false;
            number.Text = failed ? "!" : (i + 1).ToString();
            // The caption settles to the step's real outcome once known (SDD
            // substep-activity §2.2); otherwise a non-current row keeps its plain step
            // description (SDD 0186 §5.1 — not a failed active detail).
            number.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(failed
                ? "ThemeWarningBrush" : current || complete
                    ? "ThemeAccentBrush" : "ThemeTextMutedBrush"));
            title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(current
                ? "ThemeTextPrimaryBrush" : complete
                    ? "ThemeTextSecondaryBrush" : "ThemeTextMutedBrush"));
            var result = startupStep ? _startupTwsResultKey : stepResult.Key;
            detail.IsVisible = current || result is not null;
            // Caption precedence is: the settled result key, then the live key (on the active row
            // only), then the step's own detail text.
            var detailKeyForStep = result
                ?? (i == step ? detailKey : null)
                ?? steps[i].Detail;
            var detailArgsForStep = startupStep && _startupTwsError is not null
                ? [_startupTwsError]
                : i == step && detailKey is not null
                    ? detailArgs
                    : [];
            // A raw display message replaces the localized caption only on the active startup row,
            // and only while no settled result exists for that row.
            if (startup && i == step && result is null && _startupDisplayMessage is not null)
            {
                Loc.BindDisplay(detail, TextBlock.TextProperty, _startupDisplayMessage, "Shell_,Core_");
            }
            else
            {
                Loc.Bind(detail, TextBlock.TextProperty, detailKeyForStep, detailArgsForStep);
            }

            // Each row names itself with its state for assistive tech — the per-row
            // Done / Now / Pending signal of SDD 0186 §5.1.
            var titleKey = steps[i].Title;
            var statusKey = failed ? "Shell_StartupStepFailed"
                : complete ? "Shell_ShutdownCompleted"
                : current ? "Shell_ShutdownProgress"
                : "Shell_ShutdownPending";
            Loc.BindExpression(card, AutomationProperties.NameProperty,
                () => Loc.Format("Shell_ShutdownState", Loc.Text(titleKey), Loc.Text(statusKey)), "Shell_");
        }
        // Only Shutdown reaches this branch, because the range check rejects step equal to the
        // step count in every other mode.
        if (step == steps.Length)
        {
            // Everything done: the overlay holds a moment before the caller drops it,
            // and the row states alone do not announce the moment (SDD 0186 §5.4). The
            // caption — the completion name, already current-frame — serves as the
            // live-region text.
            AutomationProperties.SetHelpText(this, _summary.Text);
            return;
        }
        // The help text pairs the step title with the raw message, translated by prefix, so it
        // matches what the active row shows.
        if (startup && _startupDisplayMessage is { } startupMessage)
        {
            var titleKey = steps[step].Title;
            Loc.BindExpression(
                this,
                AutomationProperties.HelpTextProperty,
                () => Loc.Text(titleKey) + ". "
                    + PresentationText.Translate(startupMessage, ["Shell_", "Core_"]),
                "Shell_");
            return;
        }
        var startupDetailKey = startup && includeOptionalStep && step == (int)StartupProgressStep.Tws
            ? _startupTwsResultKey
            : null;
        // This follows the same precedence as the row caption, so the help text and the active row
        // describe the same thing.
        var activeDetail = startupDetailKey ?? detailKey ?? steps[step].Detail;
        var activeArgs = startupDetailKey is not null && _startupTwsError is not null
            ? [_startupTwsError]
            : detailArgs;
        // The lambda captures the resolved key and arguments. A later change to the stored fields
        // does not alter this binding until ShowStep runs again.
        Loc.BindExpression(
            this,
            AutomationProperties.HelpTextProperty,
            () => Loc.Text(steps[step].Title) + ". "
                + Loc.Format(activeDetail, activeArgs),
            "Shell_");
    }

    /// <summary>SDD 0186 §4: the row marker fades in on its transition to complete —
    /// only a forward (visible) transition animates.</summary>
    private void ShowCheck(PathIcon check, bool show)
    {
        // The check only animates on a change of visibility. A repeat call with the same state
        // does nothing, so re-renders never replay the fade.
        if (show == check.IsVisible)
        {
            return;
        }
        check.IsVisible = show;
        if (!show)
        {
            // Hiding the check resets its opacity to 0 without a transition. The next time it is
            // shown, it fades in from zero.
            SetWithoutFade(check, 0);
            return;
        }
        // When the overlay is not on screen yet, the check appears at full opacity at once. A fade
        // nobody sees would only delay the final state.
        if (!IsEffectivelyVisible)
        {
            SetWithoutFade(check, 1);
            return;
        }
        // The opacity is raised a render pass after the check becomes visible, so an Opacity
        // transition such as CheckFade has a starting frame to animate from.
        Avalonia.Threading.Dispatcher.UIThread.Post(
            () =>
            {
                // The check may have been hidden again before this callback runs. In that case its
                // opacity stays at 0.
                if (check.IsVisible)
                {
                    check.Opacity = 1;
                }
            },
            Avalonia.Threading.DispatcherPriority.Render);
    }

    private static readonly TimeSpan CheckFade = TimeSpan.FromMilliseconds(220);

    private static void SetWithoutFade(PathIcon check, double opacity)
    {
        // The transitions are detached for the assignment and then restored, so the opacity jumps
        // straight to the value and later changes still animate.
        var transitions = check.Transitions;
        check.Transitions = null;
        check.Opacity = opacity;
        check.Transitions = transitions;
    }

    /// <summary>Startup is one process-wide shell: its full-window CanvasBrush
    /// backdrop would darken the splash already showing its own backdrop, so that
    /// path uses a fixed dim (ADR 0152 precedent) — the splash must read at
    /// the user's intensity, which the overlay cannot track once per process.</summary>
    private void ApplyMode(LifecycleProgressMode mode, (string Title, string Detail)[] steps)
    {
        Mode = mode;
        if (mode == LifecycleProgressMode.Startup)
        {
            // A fixed translucent black (alpha 0x48 of 0xFF, about 28%) is used instead of the
            // theme canvas brush, for the reason given in the summary.
            _backdrop.Background = new SolidColorBrush(Color.FromArgb(0x48, 0, 0, 0));
        }
        else
        {
            _backdrop.Bind(Border.BackgroundProperty,
                new DynamicResourceExtension("ThemeCanvasBrush"));
        }

        var (headingKey, titleKey, descriptionKey, nameKey) = mode switch
        {
            LifecycleProgressMode.Shutdown => ("Shell_ShutdownHeading", "Shell_ShutdownTitle",
                (string?)"Shell_ShutdownDescription", "Shell_ShutdownTitle"),
            LifecycleProgressMode.Startup => ("Shell_StartupHeading", "Shell_StartupTitle",
                (string?)null, "Shell_StartupTitle"),
            _ => ("Shell_IB_DESK_UPDATE_87082f5", "Shell_Preparing_to_restart_7d4413f",
                (string?)"Shell_Finishing_your_session_before_applying_the_updat_f33734c",
                "Shell_IB_Desk_update_preparation_1597bfd"),
        };
        Loc.Bind(_heading, TextBlock.TextProperty, headingKey);
        Loc.Bind(_title, TextBlock.TextProperty, titleKey);
        _description.IsVisible = descriptionKey is not null;
        // SDD 0239 §2.4: the intro sits above the bar with no heavy lower gap.
        _progressBar.Margin = descriptionKey is null
            ? new Avalonia.Thickness(0, 16, 0, 18)
            : new Avalonia.Thickness(0, 0, 0, 18);
        if (descriptionKey is not null)
        {
            Loc.Bind(_description, TextBlock.TextProperty, descriptionKey);
        }
        Loc.Bind(this, AutomationProperties.NameProperty, nameKey);
        _startupCloud.IsVisible = mode == LifecycleProgressMode.Startup;
        _footer.IsVisible = mode == LifecycleProgressMode.Restart;
        if (mode != LifecycleProgressMode.Startup)
        {
            // Only startup shows actions. Entering any other mode clears leftover startup actions
            // and hides their panel.
            SetActions();
        }
        if (_footer.IsVisible)
        {
            // SDD 0186 wording pass: auto-reopen is what actually happens after a
            // restart — the restart is silent by design.
            Loc.Bind(
                _footer,
                TextBlock.TextProperty,
                "Shell_IB_Desk_will_reopen_automatically_when_the_updat_36c8260");
        }
        for (var i = 0; i < _rows.Count; i++)
        {
            var (card, _, _, _, _, title, _) = _rows[i];
            // Rows beyond the current step list stay hidden. Titles are bound only on visible
            // rows, and ShowStep rebinds everything else on each call.
            card.IsVisible = i < steps.Length;
            if (card.IsVisible)
            {
                Loc.Bind(title, TextBlock.TextProperty, steps[i].Title);
            }
        }
    }

    /// <summary>The running-step indicator under a row: an indeterminate bar, shown only while
    /// its step runs.</summary>
    private sealed class StepActivityBar : ProgressBar
    {
        protected override Type StyleKeyOverride => typeof(ProgressBar);

        public bool IsRunning
        {
            get => IsVisible;
            set
            {
                IsVisible = value;
                IsIndeterminate = value;
            }
        }
    }

    /// <summary>One segment of the progress bar: a flat fill, with diagonal stripes
    /// drawn over it while the segment is active.</summary>
    private sealed class LifecycleProgressSegment : Control
    {
        public static readonly StyledProperty<IBrush?> FillProperty =
            AvaloniaProperty.Register<LifecycleProgressSegment, IBrush?>("Fill");

        public static readonly StyledProperty<IBrush?> StripeBrushProperty =
            AvaloniaProperty.Register<LifecycleProgressSegment, IBrush?>("StripeBrush");

        static LifecycleProgressSegment()
        {
            AffectsRender<LifecycleProgressSegment>(FillProperty, StripeBrushProperty);
        }

        public bool IsActive { get; set; }

        public override void Render(DrawingContext context)
        {
            var fill = GetValue(FillProperty);
            if (fill is not null)
            {
                context.FillRectangle(fill, new Rect(Bounds.Size));
            }
            if (!IsActive || GetValue(StripeBrushProperty) is not { } stripe)
            {
                return;
            }

            var pen = new Pen(stripe, 2);
            // Stripes start one segment height to the left of the segment. That way, the 45° lines
            // spaced 7 px apart also cover the left edge.
            for (var x = -Bounds.Height; x < Bounds.Width; x += 7)
            {
                context.DrawLine(pen, new Point(x, Bounds.Height), new Point(x + Bounds.Height, 0));
            }
        }
    }
}
