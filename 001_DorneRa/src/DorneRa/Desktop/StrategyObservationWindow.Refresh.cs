/*
 * Rebuilds every part of the observation window from the controller's current state on each call.
 * The account list, button enablement, interruption diagnosis, lifecycle and paper status labels,
 * warmup progress, latest decision and verification report are all covered. Snapshots, flags and
 * the account context are read into locals early, so later enablement rules and bound lambdas work
 * from the same captured values. Three costlier renders are rebuilt only when a cached field shows
 * the source changed: the account picker through _accountSignature, the decision through _lastFile
 * and _lastDecision, and the report through _renderedReport. ResultTabChanged re-runs the refresh
 * when the result tab changes.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using System.Text.Json;

namespace DorneRa.Desktop;
public partial class StrategyObservationWindow:Window
{
    /// <summary>
    /// Returns at once when there is no controller or the window is closing, so no control is
    /// updated after closing has begun.
    /// </summary>
    private void RefreshCore ()
    {   if (_controller is null||_closing)return;
        _controller.CheckAccountBinding ();
        TALRIVO.Domain.OrderRiskContext current = _controller.CaptureAccount ();
        // Accounts are listed only for a connected session; ManagedAccounts is comma-separated, so
        // "A1, A2,," yields ["A1","A2"], while a disconnected session yields an empty array, which
        // also keeps Start disabled.
        string[] currentAccounts = current.Session.State == BrokerConnectionState.Connected?current.Session.ManagedAccounts.Split (',',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries):[];
        // The joined list, e.g. "A1|A2", is compared with the cached signature to detect a changed
        // account set.
        string signature = string.Join ('|',currentAccounts);
        // The picker is replaced only while nothing is running or busy, so the bound account
        // cannot change mid-session; the cached signature is not updated otherwise, so a change
        // seen during a run is applied on the first idle refresh.
        if (!_controller.Running&&!_controller.Busy&&signature!=_accountSignature)
        {   _accountSignature = signature;string? previous = AccountInput.SelectedItem as string;AccountInput.ItemsSource = currentAccounts;
            // Keeps the previous selection if it is still listed, else picks the first account, or
            // null when the list is empty.
            AccountInput.SelectedItem = currentAccounts.FirstOrDefault (a=>a==previous)??currentAccounts.FirstOrDefault ();
        }
        // Most rules use the combined busy flag that includes the window's own _uiBusy, but End
        // and Cancel below read only the controller's Busy.
        StrategyObservationSnapshot? state = _controller.Snapshot;bool running = _controller.Running;bool busy = _controller.Busy||_uiBusy;
        // Start needs an idle window, at least one connected account and loaded contracts.
        ConfigurationPanel.IsEnabled=!running&&!busy;StartButton.IsEnabled=!running&&!busy&&currentAccounts.Length>0&&_contractsReady;
        EnableButton.IsEnabled=!busy&&running&&state is not null&&state.State==StrategyObservationState.Observing&&state.WarmupComplete&&!state.ProposalsEnabled;
        // Disable depends only on proposals being on, not on busy or running.
        DisableButton.IsEnabled=state?.ProposalsEnabled==true;
        EndButton.IsEnabled=running||_controller.Busy;CancelButton.IsEnabled=_controller.Busy;PrepareProposalButton.IsVisible=_controller.SupportsPreparation;
        // Manual preparation is offered only when automatic paper is off and the latest decision
        // is Eligible.
        PrepareProposalButton.IsEnabled=!_controller.AutomaticPaperEnabled&&!busy&&running&&state?.ProposalsEnabled==true&&state.LastDecision?.Disposition==StrategyObservationDisposition.Eligible;
        StrategyPaperProgress? paper = _controller.PaperSnapshot;bool paperActive = paper?.State==StrategyPaperState.Active;
        // A null result means no diagnosis is available and hides the interruption controls.
        StrategyObservationInterruptionView? interruption = _controller.ProjectInterruption (current);
        // The null-coalescing default means a missing interruption does not block Enable, while an
        // unhealthy one does.
        EnableButton.IsEnabled&=interruption?.IsHealthy??true;
        InterruptionLabel.IsVisible=PositionsSummaryLabel.IsVisible=RemainingPositionsDetails.IsVisible=interruption is not null;
        if (interruption is null)
        {   Loc.Bind (InterruptionLabel,TextBlock.TextProperty,"Trade_CS_No_interruption_diagnosis_is_available_until_a_b76bfd");PositionsSummaryLabel.Text="";RemainingPositionsDetails.Text="";
        }
        else
        {   bool paperTerminal = paper is not null&&paper.State is StrategyPaperState.Completed or StrategyPaperState.Stopped&&!String.IsNullOrWhiteSpace (paper.Message);
            // True only for Completed or Stopped; a null snapshot gives false.
            bool sessionTerminal = state?.State is StrategyObservationState.Completed or StrategyObservationState.Stopped;
            // When healthy, the text priority is a terminal paper message (non-blank), then a
            // faulted observation, then a terminal session, then label and reason; when unhealthy
            // it is always label and reason. Example: healthy, paper Stopped with a message, state
            // Faulted shows the paper message.
            Loc.BindExpression (InterruptionLabel,TextBlock.TextProperty,()=>interruption.IsHealthy?paperTerminal?Loc.Format ("Trade_CS_Paper_mandate_stopped_0_No_automatic_authority_091fde",new object?[]{TradingLocalization.Display(paper!.Message)})
                :state?.State==StrategyObservationState.Faulted?Loc.Format ("Trade_CS_Observation_error_0_New_entries_remain_blocked_ec99be",new object?[]{TradingLocalization.Display(state.Message)}
                ):sessionTerminal?Loc.Format ("Trade_CS_Observation_session_stopped_0_No_automatic_aut_f9d3fa",new object?[]{TradingLocalization.Display(state!.Message)}
                ):interruption.Label+"\n"+interruption.Reason:interruption.Label+"\n"+interruption.Reason,"Trade_");
            Loc.BindDisplay (PositionsSummaryLabel,TextBlock.TextProperty,interruption.PositionsNotice,"Trade_");
            // Each position is two formatted parts; quantity uses invariant format with up to four
            // decimals, so 12.5 gives "12.5" and 3.00001 gives "3"; positions are separated by a
            // blank line.
            Loc.BindExpression (RemainingPositionsDetails,TextBox.TextProperty,()=>interruption.Positions.Count==0?Loc.Text("Trade_CS_No_non_zero_position_is_present_in_the_current_fc73a9"):String.Join (
                "\n\n",interruption.Positions.Select (position=>Loc.Format ("Trade_CS_0_1_2_quantity_3_36ff9f",new object?[]{position.DisplaySymbol,position.SecurityType,position.Currency,position.Quantity.ToString ("0.####",CultureInfo.InvariantCulture)})+Loc.Format ("Trade_CS_average_0_unrealized_P_L_1_2_3_4fc18d",new object?[]{Format(position.AverageCost),Format(position.UnrealizedPnl),position.PnlStatus,position.Status})
            )),"Trade_");
        }
        // The projected Phase, Label, Summary, effects and RequiresRecovery drive the labels,
        // progress bar and Arm button below.
        StrategyObservationLifecycleView lifecycle = StrategyObservationLifecycleProjection.Project (
            state,paper,running,busy,_controller.ProposalsWereEnabled,_controller.RecoveryRequired,_controller.AutomaticPaperEnabled,
            _controller.RefreshingPaperSnapshots);
        Loc.BindDisplay (StateLabel,TextBlock.TextProperty,lifecycle.Label,"Trade_,Shell_");
        Loc.BindDisplay (LifecycleSummaryLabel,TextBlock.TextProperty,lifecycle.Summary,"Trade_");
        Loc.BindExpression (LifecycleEffectsLabel,TextBlock.TextProperty,()=>Loc.Format ("Trade_CS_New_entries_0_Pending_orders_1_Open_positions__8df331",new object?[]{
            TradingLocalization.Display(lifecycle.NewEntriesEffect),TradingLocalization.Display(lifecycle.PendingOrdersEffect),TradingLocalization.Display(lifecycle.OpenPositionsEffect)}),"Trade_");
        // The effects line is hidden only when there is no observation, no paper progress and
        // nothing busy.
        LifecycleEffectsLabel.IsVisible=state is not null||paper is not null||busy;
        RenderSessionOverview (lifecycle,interruption,_controller.Configuration,_controller.OwnedPaperCapturePaused);
        AutomaticPaperTab.IsVisible=_controller.SupportsAutomaticPaper;
        TALRIVO.Domain.StrategyObservationConfiguration? paperConfig = _controller.Configuration;
        // Requires a configuration whose bound account BrokerAccountAccess reports as a detected
        // demo account for the captured session.
        bool detectedPaper = paperConfig is not null&&BrokerAccountAccess.IsDetectedDemoAccount (current.Session,paperConfig.Account);
        // Arming needs a detected account, an idle running session, no active paper, no required
        // recovery, a healthy or absent interruption, proposals on and completed warmup.
        ArmPaperButton.IsEnabled=detectedPaper&&!busy&&running&&!paperActive&&!lifecycle.RequiresRecovery
            &&(interruption?.IsHealthy??true)&&state?.ProposalsEnabled==true&&state.WarmupComplete;
        Loc.BindExpression (ArmPaperButton,ToolTip.TipProperty,()=>detectedPaper?Loc.Text("Trade_CS_Authorize_this_detected_Demo_account_only_34b399")
            :Loc.Text("Trade_CS_Automatic_paper_requires_a_connected_account_d_288af0"),"Trade_");
        // Since && binds tighter than ||, Stop is enabled when paper is active, or when busy with
        // automatic paper supported.
        StopPaperButton.IsEnabled=paperActive||busy&&_controller.SupportsAutomaticPaper;StopPaperButton.IsVisible=_controller.SupportsAutomaticPaper&&(paper is not null||busy);
        // The mandate inputs stay locked while busy or while a mandate is active, so its terms
        // cannot change mid-mandate.
        PaperAttemptsInput.IsEnabled=PaperDurationInput.IsEnabled=PaperTypedAccountInput.IsEnabled=PaperConfirmedInput.IsEnabled=!busy&&!paperActive;
        // Issued before the AppendText calls for the same label that follow; without a
        // configuration, a prompt to start an observation is shown.
        TradingLocalization.SetText (PaperLimitsLabel,TextBlock.TextProperty,() => {
            TALRIVO.Domain.StrategyObservationConfiguration? active = _controller.Configuration;
            if (active is null) return Loc.Text("Trade_CS_Start_an_observation_to_bind_its_account_and_l_637793");
            // The optional account stop-risk cap is shown with two decimals or as a not-configured
            // text; the durations are passed as total hours and total minutes.
            return Loc.Format ("Trade_CS_Bound_account_0_1_2_connected_3_yyyy_MM_dd_HH__039998",new object?[]{
                active.Account,active.StrategyLabel,active.Connection.Key,active.Connection.ConnectedAtUtc,active.Risk.Currency,active.Risk.MaxOrderNotional,active.Risk.MaxAccountGrossNotional,active.Risk.MaxStopRisk,
                active.Risk.MaxAccountStopRisk?.ToString("N2")??Loc.Text("Trade_CS_not_configured_67f214"),active.Risk.MaxPositionSlots,
                active.Risk.MaxDailyLoss,1,100,StrategyPaperAuthorityContract.MaximumDuration.TotalHours,
                StrategyPaperAuthorityContract.DefaultDuration.TotalMinutes
            });
        },"Trade_");
        TradingLocalization.AppendText (PaperLimitsLabel,TextBlock.TextProperty,() => _controller.SupportsOwnedPaperSnapshots
            ?Loc.Text("Trade_CS_Account_order_snapshots_refresh_periodically_e_5f9dc6")
            :Loc.Text("Trade_CS_Automatic_account_order_refresh_is_not_configu_cbe74b"),"Trade_");
        TALRIVO.Domain.StrategyObservationConfiguration? combinedConfig = _controller.Configuration;
        // The property pattern matches only a non-null Signals whose strategy is Combined.
        if (combinedConfig?.Signals is { Strategy:BacktestStrategy.Combined })
            TradingLocalization.AppendText (PaperLimitsLabel,TextBlock.TextProperty,() => Loc.Format ("Trade_CS_Combined_priority_0_Members_1_2_The_attempt_li_cec8ce",new object?[]{
                combinedConfig.Signals.StrategyPriority,combinedConfig.CombinedLabels.FutureTrend,combinedConfig.CombinedLabels.AutoTrade}),"Trade_");
        // Snapshot capture counts as paused while owned snapshots are refreshing, or while the
        // outcome is a started refresh. The status label then reports PAUSED
        // instead of ACTIVE.
        bool snapshotsPaused = _controller.RefreshingPaperSnapshots||paper?.Outcome is StrategyPaperOutcome.RefreshStarted or StrategyPaperOutcome.IdleRefreshStarted;
        // The status word is PAUSED when capture is paused and automatic paper is on, ACTIVE when
        // it is on, "stopping" when it is off but the mandate is still Active, otherwise the paper
        // state's label.
        TradingLocalization.SetText (PaperStatusLabel,TextBlock.TextProperty,()=>paper is null?Loc.Text("Trade_CS_No_automatic_paper_mandate_f3fdba"):
            Loc.Format ("Trade_CS_0_1_Attempts_2_3_expires_4_HH_mm_ss_UTC_Last_d_353cf2",new object?[]{
                snapshotsPaused&&_controller.AutomaticPaperEnabled?Loc.Text("Trade_CS_Automatic_paper_PAUSED_for_owned_snapshots_e950bc")
                    :_controller.AutomaticPaperEnabled?Loc.Text("Trade_CS_Automatic_paper_ACTIVE_35aa48")
                    :paperActive?Loc.Text("Trade_CS_Stopping_automatic_paper_e117d8")
                    :TradingLocalization.ChoiceLabel(paper.State),paper.Outcome,paper.Attempts,paper.Mandate.MaximumAttempts,
                paper.Mandate.ExpiresAtUtc,paper.LastFrameIndex,paper.IntentId??Loc.Text("Trade_CS_none_71f8e7"),TradingLocalization.Display(paper.Message)}),"Trade_");
        if (paper is not null) TradingLocalization.AppendText (PaperStatusLabel,TextBlock.TextProperty,()=>Loc.Format ("Trade_CS_Next_entry_boundary_committed_frame_index_0_de_610b8a",new object?[]{paper.Mandate.AfterFrameIndex,paper.Mandate.ActivatedAtUtc}),"Trade_");
        CombinedPaperBatchEvidence? batch = paper?.CombinedBatch;
        // Shows the first twelve characters of the batch id, its member, dispatch count and
        // priority.
        if (batch is not null) TradingLocalization.AppendText (PaperStatusLabel,TextBlock.TextProperty,()=>Loc.Format ("Trade_CS_Batch_0_member_1_2_3_c2ffef",new object?[]{batch.Id[..12],batch.Member,batch.Frame.Decision.Combined.Dispatches.Count,batch.Frame.Decision.Combined.Priority}),"Trade_");
        if (paper?.ResumeAfterUtc is { } resume) TradingLocalization.AppendText (PaperStatusLabel,TextBlock.TextProperty,() => Loc.Format ("Trade_CS_New_entry_decisions_must_become_available_afte_c56ff0",new object?[]{resume}),"Trade_");
        // The next due time is ResumeAfterUtc, or ActivatedAtUtc if absent, plus the interval:
        // activated 10:00:00 with a 30 s interval gives 10:00:30; inactive paper reports no
        // further snapshot, paused capture reports one in progress.
        if (paper?.Mandate.RefreshInterval is { } refreshInterval) TradingLocalization.AppendText (PaperStatusLabel,TextBlock.TextProperty,() => Loc.Format ("Trade_CS_Periodic_snapshot_interval_0_N1_s_140f50",new object?[]{refreshInterval.TotalSeconds})+(!paperActive?Loc.Text("Trade_CS_No_further_snapshot_is_scheduled_7d8eb9")
            :!snapshotsPaused?Loc.Format ("Trade_CS_Next_due_0_HH_mm_ss_fff_UTC_bd71e6",new object?[]{(paper.ResumeAfterUtc??paper.Mandate.ActivatedAtUtc)+refreshInterval})
            :Loc.Text("Trade_CS_Capture_in_progress_776e52")),"Trade_");
        if (paper?.IdleRefresh is { } idle) TradingLocalization.AppendText (PaperStatusLabel,TextBlock.TextProperty,()=>Loc.Format ("Trade_CS_Periodic_capture_0_HH_mm_ss_fff_1_HH_mm_ss_fff_33e5e4",new object?[]{
            idle.RequestedAtUtc,idle.Context.NowUtc,idle.Context.Portfolio.Generation,idle.Context.Ledger.Generation}),"Trade_");
        // Warmup count is clamped: 1500 committed events with a warmup of 1000 reads 1000 of 1000,
        // total 1500; a zero warmup appends a note.
        Loc.BindExpression (ProgressLabel,TextBlock.TextProperty,() => state is not null
            ?Loc.Format ("Trade_CS_History_0_N0_1_N0_Total_2_N0_events_3_N0_decis_e105c4",new object?[]{Math.Min(state.EventsCommitted,state.WarmupEventCount),state.WarmupEventCount,state.EventsCommitted,state.DecisionsCommitted})+(state.WarmupEventCount==0?Loc.Text("Trade_CS_No_recorded_history_was_selected_Indicators_mu_643a2f"):"")
            :Loc.Text("Trade_CS_Start_to_capture_an_uninterrupted_history_and__63746b"),"Trade_");
        // The bar spins only before any snapshot exists while work is under way.
        WarmupProgress.IsIndeterminate=state is null&&busy;
        WarmupProgress.IsVisible=WarmupHeadline.IsVisible=lifecycle.Phase==StrategyObservationLifecyclePhase.Preloading||lifecycle.Phase==StrategyObservationLifecyclePhase.Preparing;
        // Null state gives 0, zero warmup gives 100 and avoids dividing by zero, otherwise the
        // share is capped at 100; 250 of 1000 gives 25.
        WarmupProgress.Value=state is null?0:state.WarmupEventCount==0?100:Math.Min(100,100.0*state.EventsCommitted/state.WarmupEventCount);
        Loc.BindExpression (BoundLabel,TextBlock.TextProperty,() => {
            TALRIVO.Domain.StrategyObservationConfiguration? active = _controller.Configuration;
            return active is null?"":Loc.Format("Trade_CS_0_1_2_3_Order_stop_risk_cap_4_N2_Account_stop__c541ee",new object?[]{
                active.Account,active.StrategyLabel,active.Signals.SourceKey,active.Signals.BenchmarkKey,
                active.Risk.MaxStopRisk,active.Risk.MaxAccountStopRisk?.ToString("N2")??Loc.Text("Trade_CS_not_configured_67f214"),active.Risk.Currency,active.Risk.MaxOrderNotional,active.Risk.MaxPositionSlots});
        },"Trade_");
        ToolTip.SetTip (BoundLabel,_controller.RecordingPath);
        // The decision is re-rendered only when the recording path or committed decision count
        // changes; -1 marks no snapshot, and the displayed frame resets to the latest decision
        // frame.
        if (_lastFile!=_controller.RecordingPath||_lastDecision!=(state?.DecisionsCommitted??-1))
        {   _lastFile=_controller.RecordingPath;_lastDecision=state?.DecisionsCommitted??-1;_displayedFrameIndex=state?.LastDecisionFrameIndex??0;
            RenderDecision (state?.LastDecision,_controller.Configuration);
        }
        VerifyButton.IsEnabled=OpenButton.IsEnabled=ListButton.IsEnabled=!busy;
        // Verifying the current session needs a non-empty recording path.
        VerifyCurrentButton.IsEnabled=!busy&&_controller.RecordingPath.Length>0;StrategyObservationReport? report = _controller.Report;
        // Exports need a report and an idle window; the AutoTrade evidence CSV also needs
        // ContainsAutoTradeDecision to find one.
        RecordingExportButton.IsEnabled=ReportExportButton.IsEnabled=CsvExportButton.IsEnabled=report!=null&&!busy;AutoTradeEvidenceCsvExportButton.IsEnabled=report is not null &&!busy&&ContainsAutoTradeDecision (report);
        // Compared by reference, so the summary and details are rebound only when the controller
        // returns a different report instance.
        if (!object.ReferenceEquals(report,_renderedReport))
        {   _renderedReport=report;
            // An absent terminal record shows the open-prefix text; the last value counts Eligible
            // decisions.
            Loc.BindExpression (ReportSummary,TextBlock.TextProperty,()=>report is null?Loc.Text("Trade_CS_Verify_a_session_to_reconstruct_all_of_its_rec_1c4f26"):Loc.Format ("Trade_CS_0_1_2_3_N0_verified_events_4_N0_decision_event_d3625b",new object?[]{
                report.Header.Configuration.Account,report.Header.Configuration.StrategyLabel,report.Header.Method,report.EventsVerified,report.Decisions.Count,(report.Terminal is null?null:TradingLocalization.ChoiceLabel(report.Terminal.State))??Loc.Text("Trade_CS_Open_prefix_9720ea"),report.Decisions.Count (f=>f.Decision.Disposition==StrategyObservationDisposition.Eligible)}),"Trade_");
            // Lists at most the last 100 decisions, newest first, separated by blank lines.
            Loc.BindExpression (ReportDetails,TextBox.TextProperty,()=>report is null?"":String.Join ("\n\n",
                report.Decisions.TakeLast (100).Reverse ().Select (f=>Loc.Format ("Trade_CS_Event_0_signal_1_Risk_assessment_2_3_3e911d",new object?[]{
                    f.Index,Stamp(f.MarketEvent.AvailableAtUtc),Stamp(f.Context.NowUtc),Describe(f.Decision,report.Header.Configuration)}))),"Trade_");
        }
        // A faulted observation's message takes precedence over _error, which takes precedence
        // over the controller status.
        Loc.BindDisplay (StatusLabel,TextBlock.TextProperty,state?.State==StrategyObservationState.Faulted?state.Message:_error??_controller.Status,"Trade_");
    }
    /// <summary>
    /// SelectionChanged is a routed event, so changes inside nested selectors also arrive here;
    /// only those raised by ResultTabs itself trigger a refresh.
    /// </summary>
    private void ResultTabChanged (object? sender,SelectionChangedEventArgs e) {if (e.Source==ResultTabs) Refresh ();}
}
