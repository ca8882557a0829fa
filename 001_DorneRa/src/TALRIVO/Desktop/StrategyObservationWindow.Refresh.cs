/*
 * Copies the strategy observation controller's current state into this window's controls, and
 * provides the small text formatters the window uses. RefreshCore reads the account context, the
 * observation snapshot, the paper snapshot, the interruption projection, the lifecycle projection
 * and the verification report. It then sets each button's enabled state, each panel's visibility
 * and each label's text from them. Three parts are cached and only rebuilt on change: the account
 * list (compared by a joined signature), the decision panels (compared by recording path and
 * decision count) and the report text (compared by reference). RenderDecision fills the FTF
 * readout and the live details, then passes the decision on to the AutoTrade rendering.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using TALRIVO.Application;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.Domain.BrokerCommands;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;

namespace TALRIVO.Desktop;

public partial class StrategyObservationWindow
{
	/// <summary>
	/// Does nothing when no controller is bound or the window is closing, so no control is touched
	/// in those cases.
	/// </summary>
	private void RefreshCore()
	{
		if (_controller == null || _closing)
		{
			return;
		}
		// The binding check runs first; the context captured next is then reused both for the
		// account list and for the interruption projection further down.
		_controller.CheckAccountBinding();
		var accountContext = _controller.CaptureAccount();
		// Accounts are listed only while the session is connected, for example "DU1, DU2," gives
		// ["DU1", "DU2"]; otherwise the list is empty, which also keeps StartButton disabled.
		var accounts = accountContext.Session.State == BrokerConnectionState.Connected
			? accountContext.Session.ManagedAccounts
				.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			: Array.Empty<string>();
		var signature = string.Join('|', accounts);
		// The combo box is rebuilt only when the account set changes, and never while busy or
		// running, so a bound account is not swapped mid-session; the previous selection is kept
		// if still present, else the first account, else null.
		if (!_controller.Busy && !_controller.Running && signature != _accountSignature)
		{
			_accountSignature = signature;
			var selected = AccountInput.SelectedItem as string;
			AccountInput.ItemsSource = accounts;
			AccountInput.SelectedItem = accounts.FirstOrDefault(account => account == selected) ?? accounts.FirstOrDefault();
		}
		var s = _controller.Snapshot;
		// busy merges controller work with the window's own _uiBusy flag, while EndButton and
		// CancelButton below look at the controller's Busy alone.
		bool running = _controller.Running; bool busy = _controller.Busy || _uiBusy;
		ConfigurationPanel.IsEnabled = !running && !busy;
		StartButton.IsEnabled = !running && !busy && accounts.Length > 0 && _contractsReady;
		// Enabling proposals needs an observing, warmed-up session whose proposals are currently
		// off; it is further gated by interruption health a few lines below.
		EnableButton.IsEnabled = !busy && running && s is { State: StrategyObservationState.Observing, WarmupComplete: true, ProposalsEnabled: false };
		DisableButton.IsEnabled = s?.ProposalsEnabled == true;
		EndButton.IsEnabled = running || _controller.Busy;
		CancelButton.IsEnabled = _controller.Busy;
		PrepareProposalButton.IsVisible = _controller.SupportsPreparation;
		PrepareProposalButton.IsEnabled = !_controller.AutomaticPaperEnabled && !busy && running &&
			s is { ProposalsEnabled: true, LastDecision: { Disposition: StrategyObservationDisposition.ProposalReady } };
		var paper = _controller.PaperSnapshot;
		// Arming is possible with no paper snapshot at all or with any state other than Active.
		bool canArmPaper = paper is not { State: StrategyPaperState.Active };
		var paperAccountContext = accountContext;
		var interruption = _controller.ProjectInterruption(paperAccountContext);
		// A missing interruption projection counts as healthy here and for the arm button.
		EnableButton.IsEnabled = EnableButton.IsEnabled && (interruption?.IsHealthy ?? true);
		bool hasInterruptionEvidence = interruption != null;
		// All three interruption controls share one visibility flag; their texts are still reset
		// when hidden.
		InterruptionLabel.IsVisible = PositionsSummaryLabel.IsVisible = RemainingPositionsDetails.IsVisible = hasInterruptionEvidence;
		if (interruption == null)
		{
			InterruptionLabel.Text = "No interruption diagnosis is available until an observation is bound.";
			PositionsSummaryLabel.Text = "";
			RemainingPositionsDetails.Text = "";
		}
		else
		{
			bool paperStopped = paper is { State: StrategyPaperState.Failed or StrategyPaperState.Expired } &&
				!string.IsNullOrWhiteSpace(paper.Message);
			bool observationStopped = s?.State is StrategyObservationState.Ending or StrategyObservationState.Ended;
			// The headline is picked in order: an unhealthy interruption, then a failed or expired
			// paper mandate with a message, then a faulted observation, then an ending or ended
			// one, else the healthy interruption label.
			InterruptionLabel.Text = !interruption.IsHealthy
				? $"{interruption.Label}\n{interruption.Reason}"
				: paperStopped
					? $"Paper mandate stopped\n{paper!.Message} No automatic authority is restored; review the remaining positions and start a new mandate if appropriate."
					: s?.State == StrategyObservationState.Faulted
						? $"Observation error\n{s.Message} New entries remain blocked; review the committed prefix before starting a new session."
						: observationStopped
							? $"Observation session stopped\n{s!.Message} No automatic authority is restored; start a new observation after review."
							: $"{interruption.Label}\n{interruption.Reason}";
			PositionsSummaryLabel.Text = interruption.PositionsNotice;
			// An empty position list gets an explicit caveat rather than a blank box; each
			// position otherwise gets its own paragraph, with quantity shown to at most four
			// decimals.
			RemainingPositionsDetails.Text = interruption.Positions.Count == 0
				? "No non-zero position is present in the current view. If the notice above says the snapshot is incomplete or stale, this is not proof that the account is flat."
				: string.Join("\n\n", interruption.Positions.Select(position =>
					$"{position.DisplaySymbol} · {position.SecurityType} · {position.Currency} · quantity {position.Quantity.ToString("0.####", CultureInfo.InvariantCulture)} · average {Format(position.AverageCost)} · unrealized P&L {Format(position.UnrealizedPnl)}\n{position.PnlStatus}\n{position.Status}"));
		}
		var lifecycle = StrategyObservationLifecycleProjection.Project(
			s,
			paper,
			running,
			busy,
			_controller.ProposalsWereEnabled,
			_controller.RecoveryRequired,
			_controller.AutomaticPaperEnabled,
			_controller.RefreshingPaperSnapshots);
		StateLabel.Text = lifecycle.Label;
		LifecycleSummaryLabel.Text = lifecycle.Summary;
		LifecycleEffectsLabel.Text =
			$"New entries: {lifecycle.NewEntriesEffect}\nPending orders: {lifecycle.PendingOrdersEffect}\nOpen positions: {lifecycle.OpenPositionsEffect}";
		// The effects text appears once a snapshot, a paper snapshot or pending work exists.
		LifecycleEffectsLabel.IsVisible = s is not null || paper is not null || busy;
		RenderSessionOverview(
			lifecycle,
			interruption,
			_controller.Configuration,
			_controller.OwnedPaperCapturePaused);
		AutomaticPaperTab.IsVisible = _controller.SupportsAutomaticPaper;
		// Arming requires idle, running, not already active, no recovery needed, healthy
		// interruption, warm-up complete and proposals enabled, all at once.
		ArmPaperButton.IsEnabled = !busy && running && canArmPaper && !lifecycle.RequiresRecovery &&
			(interruption?.IsHealthy ?? true) &&
			s is { WarmupComplete: true, ProposalsEnabled: true };
		// Stop stays enabled while the controller is busy (when automatic paper is supported) even
		// if no paper snapshot exists yet.
		StopPaperButton.IsEnabled = paper?.State is StrategyPaperState.Active ||
			(busy && _controller.SupportsAutomaticPaper);
		StopPaperButton.IsVisible = _controller.SupportsAutomaticPaper &&
			(paper != null || busy);
		PaperAttemptsInput.IsEnabled =
		PaperDurationInput.IsEnabled = PaperTypedAccountInput.IsEnabled = PaperConfirmedInput.IsEnabled =
			!busy && canArmPaper;
		var paperLimits = _controller.Configuration;
		// The interpolated {1} and {100} are constants, so the mandate range always reads "1–100".
		PaperLimitsLabel.Text = paperLimits == null
			? "Start an observation to bind its account and limits."
			: $"Bound account {paperLimits.Account} · {paperLimits.StrategyLabel}\n{paperLimits.Connection.Key} · connected {paperLimits.Connection.ConnectedAtUtc:yyyy-MM-dd HH:mm:ss} UTC\n{paperLimits.Risk.Currency} · order limit {paperLimits.Risk.MaxOrderNotional:N2} · account gross limit {paperLimits.Risk.MaxAccountGrossNotional:N2} · per-order stop risk limit {paperLimits.Risk.MaxStopRisk:N2} · account stop-risk budget {paperLimits.Risk.MaxAccountStopRisk?.ToString("N2") ?? "not configured"} · slots {paperLimits.Risk.MaxPositionSlots} · reported loss limit {paperLimits.Risk.MaxDailyLoss:N2}\nMandate: {1}–{100} attempts for up to {StrategyPaperAuthorityContract.MaximumDuration.TotalHours:N0} hours. Default: {StrategyPaperAuthorityContract.DefaultDuration.TotalMinutes:N0} minutes (24 h, covering near-continuous YM extended-hours trading). For a 9:00–17:35 FR cash session, use 515 minutes. Expiry is bounded by a strategy-only PAPER confirmation; it does not extend manual order consent.";
		PaperLimitsLabel.Text += _controller.SupportsOwnedPaperSnapshots
			? "\nAccount/order snapshots refresh periodically, even without signals, and after every submission with bracket reconciliation. Entries pause during capture; queued decisions are skipped. External refreshes or errors stop the mandate. Periodic snapshots require an account age limit of at least 10 seconds."
			: "\nAutomatic account/order refresh is not configured for this observation.";
		if (_controller.Configuration?.Signals is { Strategy: BacktestStrategy.Combined })
		{
			var configuration = _controller.Configuration!;
			PaperLimitsLabel.Text +=
				$"\nCombined priority: {configuration.Signals.StrategyPriority}. Members: {configuration.CombinedLabels.FutureTrend} / {configuration.CombinedLabels.AutoTrade}. The attempt limit counts individual members. Within a claimed batch, the next member retains its original deadline and requires fresh risk approval after reconciliation; queued later batches are skipped.";
		}
		// Capture counts as in progress either while the controller is refreshing snapshots or
		// when the paper outcome is RefreshDue or RefreshInProgress.
		bool pausedForCapture = _controller.RefreshingPaperSnapshots ||
			paper?.Outcome is StrategyPaperOutcome.RefreshDue or StrategyPaperOutcome.RefreshInProgress;
		// The headline shows PAUSED only while automatic paper is enabled; with it disabled an
		// Active state reads as stopping and any other state shows its name.
		PaperStatusLabel.Text = paper == null
			? "No automatic paper mandate."
			: $"{(pausedForCapture && _controller.AutomaticPaperEnabled ? "Automatic paper PAUSED for owned snapshots" : !_controller.AutomaticPaperEnabled ? paper.State == StrategyPaperState.Active ? "Stopping automatic paper…" : paper.State.ToString() : "Automatic paper ACTIVE")} · {paper.Outcome}\nAttempts {paper.Attempts} / {paper.Mandate.MaximumAttempts} · expires {paper.Mandate.ExpiresAtUtc:HH:mm:ss} UTC\nLast decision {paper.LastFrameIndex} · intention {paper.IntentId ?? "none"}\n{paper.Message}";
		if (paper != null)
		{
			PaperStatusLabel.Text +=
				$"\nNext-entry boundary: committed frame index > {paper.Mandate.AfterFrameIndex}; decisions available strictly after {paper.Mandate.ActivatedAtUtc:HH:mm:ss.fff} UTC. No backlog is replayed.";
		}
		var combinedBatch = paper?.CombinedBatch;
		if (combinedBatch != null)
		{
			// Only the first 12 characters of the batch id are shown, with the member position out
			// of the batch's dispatch count.
			PaperStatusLabel.Text += $"\nBatch {combinedBatch.Id[..12]} · member {combinedBatch.Member} / {combinedBatch.Frame.Decision.Combined.Dispatches.Count} · {combinedBatch.Frame.Decision.Combined.Priority}.";
		}
		if (paper?.ResumeAfterUtc is { } resumeAfter)
		{
			PaperStatusLabel.Text += $"\nNew entry decisions must become available after {resumeAfter:yyyy-MM-dd HH:mm:ss.fff} UTC.";
		}
		// The next due time is ResumeAfterUtc, or ActivatedAtUtc when absent, plus the interval;
		// activation at 10:00:00.000 with a 30 s interval gives 10:00:30.000.
		if (paper?.Mandate.RefreshInterval is { } paperRefreshInterval)
		{
			PaperStatusLabel.Text += $"\nPeriodic snapshot interval {paperRefreshInterval.TotalSeconds:N1}s." +
				(paper.State != StrategyPaperState.Active ? " No further snapshot is scheduled."
				: pausedForCapture ? " Capture in progress."
				: $" Next due {(paper.ResumeAfterUtc ?? paper.Mandate.ActivatedAtUtc) + paperRefreshInterval:HH:mm:ss.fff} UTC.");
		}
		if (paper?.IdleRefresh is { } idleRefresh)
		{
			PaperStatusLabel.Text += $"\nPeriodic capture {idleRefresh.RequestedAtUtc:HH:mm:ss.fff} → {idleRefresh.Context.NowUtc:HH:mm:ss.fff} UTC · portfolio {idleRefresh.Context.Portfolio.Generation} · orders {idleRefresh.Context.Ledger.Generation}.";
		}
		// History progress clamps committed events to the warm-up count: 150 committed against 100
		// warm-up shows "100 / 100 · Total 150".
		ProgressLabel.Text = s == null
			? "Start to capture an uninterrupted history and live stream."
			: $"History {Math.Min(s.EventsCommitted, s.WarmupEventCount):N0} / {s.WarmupEventCount:N0} · Total {s.EventsCommitted:N0} events · {s.DecisionsCommitted:N0} decision events" + (s.WarmupEventCount == 0 ? "\nNo recorded history was selected. Indicators must warm from incoming data." : "");
		WarmupProgress.IsIndeterminate = s == null && busy;
		WarmupProgress.IsVisible = WarmupHeadline.IsVisible =
			lifecycle.Phase is StrategyObservationLifecyclePhase.Starting or StrategyObservationLifecyclePhase.Observing;
		// Percentage is committed over warm-up, capped at 100: 40 of 200 gives 20; a zero warm-up
		// count shows 100 instead of dividing by zero.
		WarmupProgress.Value = s == null ? 0 : s.WarmupEventCount == 0 ? 100 : Math.Min(100, 100.0 * s.EventsCommitted / s.WarmupEventCount);
		BoundLabel.Text = _controller.Configuration == null ? "" : $"{_controller.Configuration.Account} · {_controller.Configuration.StrategyLabel} · {_controller.Configuration.Signals.SourceKey} / {_controller.Configuration.Signals.BenchmarkKey}\nOrder stop risk cap {_controller.Configuration.Risk.MaxStopRisk:N2} · Account stop-risk budget {_controller.Configuration.Risk.MaxAccountStopRisk?.ToString("N2") ?? "not configured"} {_controller.Configuration.Risk.Currency} · Order cap {_controller.Configuration.Risk.MaxOrderNotional:N2} · Slots {_controller.Configuration.Risk.MaxPositionSlots}";
		ToolTip.SetTip(BoundLabel, _controller.RecordingPath);
		// The decision panels are re-rendered only when the recording path or the committed
		// decision count changes; -1 stands for "no snapshot" so losing the snapshot also triggers
		// a render.
		if (_lastFile != _controller.RecordingPath || _lastDecision != (s?.DecisionsCommitted ?? -1))
		{
			_lastFile = _controller.RecordingPath; _lastDecision = s?.DecisionsCommitted ?? -1;
			_displayedFrameIndex = s?.LastDecisionFrameIndex ?? 0;
			RenderDecision(s?.LastDecision, _controller.Configuration);
		}
		ListButton.IsEnabled = OpenButton.IsEnabled = VerifyButton.IsEnabled = !busy;
		VerifyCurrentButton.IsEnabled = !busy && _controller.RecordingPath.Length != 0;
		// Report exports need an idle window and a verified report; the AutoTrade evidence export
		// additionally needs at least one AutoTrade decision in it.
		var report = _controller.Report; var reportExport = !busy && report != null; CsvExportButton.IsEnabled = ReportExportButton.IsEnabled = RecordingExportButton.IsEnabled = reportExport;
		AutoTradeEvidenceCsvExportButton.IsEnabled = reportExport && ContainsAutoTradeDecision(report!);
		// Reference comparison rebuilds the report text only when a different report object
		// arrives, not on every refresh.
		if (!ReferenceEquals(report, _renderedReport))
		{
			_renderedReport = report;
			ReportSummary.Text = report == null ? "Verify a session to reconstruct all of its recorded decisions." : $"{report.Header.Configuration.Account} · {report.Header.Configuration.StrategyLabel}\n{report.Header.Method}\n{report.EventsVerified:N0} verified events · {report.Decisions.Count:N0} decision events · {report.Terminal?.State.ToString() ?? "Open prefix"}\nEligible proposals: {report.Decisions.Sum(decision => decision.Decision.ProposedQuantity):N0}. A verified prefix does not prove complete market coverage.";
			// Shows at most the last 100 decisions, newest first.
			ReportDetails.Text = report == null ? "" : string.Join("\n\n", report.Decisions.TakeLast(100).Reverse().Select(f => $"Event {f.Index} · signal {Stamp(f.MarketEvent.AvailableAtUtc)}\nRisk assessment {Stamp(f.Context.NowUtc)}\n{Describe(f.Decision, report.Header.Configuration)}"));
		}
		// Status priority: a faulted snapshot's message, then the window's own error, then the
		// controller status.
		StatusLabel.Text = s?.State == StrategyObservationState.Faulted ? s.Message : _error ?? _controller.Status;
	}

	/// <summary>
	/// SelectionChanged bubbles up from nested selectors, so only changes raised by ResultTabs
	/// itself trigger a refresh.
	/// </summary>
	private void ResultTabChanged(object? sender, SelectionChangedEventArgs e)
	{
		if (ReferenceEquals(e.Source, ResultTabs))
		{
			Refresh();
		}
	}

	private void RenderDecision(
		StrategyObservationDecision? decision,
		StrategyObservationConfiguration? configuration)
	{
		var freeze = TALRIVO.Desktop.ViewModels.FutureTrendDecisionReadout.Project(decision, configuration, _contractDefinitions);
		// The strategy comes from the bound configuration, else the current selection, else
		// FutureTrend, so the panels still choose a layout before any session is bound.
		var strategy = configuration?.Signals.Strategy ??
			(StrategyInput.SelectedItem as StrategyChoice)?.Value ?? BacktestStrategy.FutureTrend;
		// The FTF panel is shown for FutureTrend and Combined; its block details appear only when
		// the readout produced one.
		FtfDecisionPanel.IsVisible = strategy is BacktestStrategy.FutureTrend or BacktestStrategy.Combined;
		FtfBlockPanel.IsVisible = freeze != null;
		// Without a readout, the placeholder depends on whether any decision exists yet or this
		// event simply lacks an FTF block.
		FtfDecisionStatus.Text = freeze?.Status ?? (decision is null
			? "Waiting for a recorded FTF block"
			: "No FTF block decision in this event");
		FtfSignalReason.Text = freeze?.SignalReason ?? (decision is null
			? "Each FTF decision consumes 13 positive-volume FCE bars. Waiting for the first recorded block."
			: "This event contains no FTF block decision. Open complete details to read its other strategy decisions.");
		FtfRecordedAt.Text = freeze?.RecordedAt ?? "";
		FtfBlockLabel.Text = freeze?.Block ?? "";
		FtfSourcePrices.Text = freeze?.Source ?? "";
		FtfBenchmarkPrices.Text = freeze?.Benchmark ?? "";
		FtfPerformanceGap.Text = freeze?.Gap ?? "";
		FtfCandidateLabel.Text = freeze?.Candidate ?? "";
		FtfProposalLabel.Text = freeze?.Proposal ?? "";
		FtfRiskLabel.Text = freeze?.Risk ?? "";
		FtfChecksLabel.Text = freeze?.Checks ?? "";
		LiveDetails.Text = decision is null
			? "Waiting for the first strategy decision. Start observation to record quotes, context and decisions."
			: Describe(decision, configuration);
		// The AutoTrade panels are rendered last with the same decision and resolved strategy.
		RenderAutoTradeDecision(decision, strategy, configuration);
	}

	/// <summary>
	/// Null becomes "not observed"; 1234.5 becomes "1,234.50" under the invariant culture.
	/// </summary>
	private static string Format(decimal? value)
	{
		return value.HasValue ? value.Value.ToString("N2", CultureInfo.InvariantCulture) : "not observed";
	}

	private static string Stamp(DateTimeOffset time) => time.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'", CultureInfo.InvariantCulture);
	/// <summary>
	/// Trims trailing zeros to at most three decimals: 1.5 s gives "1.5", 2 s gives "2".
	/// </summary>
	private static string Seconds(TimeSpan value) => value.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture);
	/// <summary>
	/// Whole minutes print as "09:30"; anything finer prints full precision, so 09:30:15 gives
	/// "09:30:15.0000000".
	/// </summary>
	private static string TimeLabel(TimeOnly time) => time.Ticks % TimeSpan.TicksPerMinute == 0 ? time.ToString("HH:mm", CultureInfo.InvariantCulture) : time.ToString("HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
	/// <summary>
	/// Only the sign matters: any positive value is Buy, negative Sell, zero None.
	/// </summary>
	private static string Direction(int direction) => direction > 0 ? "Buy" : direction < 0 ? "Sell" : "None";
}
