/*
 * Maps an observation snapshot, optional paper progress and several caller-supplied flags to one
 * StrategyObservationLifecycleView with a phase, texts and authorization flags. Project picks the
 * phase in priority order: no observation, then recovery, then the observation state with guarded
 * Observing cases. Each phase has a private factory that fills in its fixed texts through View.
 * Every view carries the same pending-order and open-position texts. Automatic entries are
 * reported enabled only in the Active phase, when automatic paper is switched on and the paper
 * mandate is Active.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Render-neutral lifecycle for an observation. The state is derived without
/// creating or retaining a second mutable copy of information owned by the
/// lower observation and paper-gate domains.
/// </summary>
public sealed record StrategyObservationLifecycleView(
    StrategyObservationLifecyclePhase Phase,
    string Label,
    string Summary,
    string NewEntriesEffect,
    string PendingOrdersEffect,
    string OpenPositionsEffect,
    bool NewProposalsEnabled,
    bool AutomaticEntriesEnabled,
    bool RequiresRecovery)
{
    /// <summary>True when no later snapshot or reconnect can restart this instance.</summary>
    public bool IsTerminal =>
        Phase is StrategyObservationLifecyclePhase.Stopped or
            StrategyObservationLifecyclePhase.Error;
}

/// <summary>
/// Combines the current observation snapshot, immutable proposal settings,
/// and the independent paper mandate into a single conservative state.
/// </summary>
public static class StrategyObservationLifecycleProjection
{
    /// <summary>
    /// Shared by every view through View, so no lifecycle phase claims to cancel orders or close
    /// positions.
    /// </summary>
    private const string PendingOrders =
        "This control does not cancel or amend pending broker orders; review and reconcile them separately.";
    private const string OpenPositions =
        "This control does not liquidate open positions; they remain open until an explicit, reconciled management action.";

    /// <summary>
    /// Projects the observation plus the independently recorded automatic
    /// paper choice. Start, Stop and New Proposals refer to different
    /// authorizations; a single active automatic session is therefore not
    /// conflated with a pause of proposal display alone.
    /// </summary>
    public static StrategyObservationLifecycleView Project(
        StrategyObservationSnapshot? observation,
        StrategyPaperProgress? paper,
        bool running,
        bool busy,
        bool proposalsWereEnabled = false,
        bool recoveryRequired = false,
        bool automaticPaperEnabled = false,
        bool snapshotsRefreshing = false)
    {
        // Without a snapshot, busy alone decides between Preparing and NotStarted; paper progress
        // and the other flags are ignored.
        if (observation is null)
            return busy ? Preparing() : NotStarted();

        // Recovery is tested before the state switch, so it overrides even Stopped, Faulted or
        // still-warming observations.
        if (recoveryRequired || PaperRequiresRecovery(paper))
            return Recovery(observation);

        // Arm order matters: warm-up is checked before either suspension, and the snapshot-refresh
        // suspension comes before the proposal checks. For example, a warmed Observing snapshot
        // with refreshing true, automatic paper on and paper Active yields EntriesSuspended. In
        // that case new proposals keep the observation's setting. The proposal-off suspension
        // applies only when proposals were enabled before; otherwise the result is Ready.
        return observation.State switch
        {
            StrategyObservationState.Idle =>
                busy ? Preparing() : NotStarted(),
            StrategyObservationState.Faulted => Error(observation.Message),
            StrategyObservationState.Stopped => Stopped(observation.Message),
            StrategyObservationState.Observing when !observation.WarmupComplete =>
                Preloading(observation),
            StrategyObservationState.Observing when
                snapshotsRefreshing &&
                automaticPaperEnabled &&
                paper?.State == StrategyPaperState.Active =>
                EntriesSuspended(
                    "Automatic paper entries are paused while owned account and order snapshots are refreshed. No catch-up entry is sent for the paused boundary.",
                    newProposalsEnabled: observation.ProposalsEnabled),
            StrategyObservationState.Observing when
                !observation.ProposalsEnabled &&
                proposalsWereEnabled =>
                EntriesSuspended(
                    "New proposals and automatic paper entries are suspended; observation and recording continue."),
            StrategyObservationState.Observing =>
                observation.ProposalsEnabled
                    ? Active(paper, automaticPaperEnabled, running)
                    : Ready(),
            _ => Error(observation.Message)
        };
    }

    /// <summary>
    /// Null paper never requires recovery. A Faulted paper state, or a Prepared outcome that still
    /// holds an intent id, forces the Recovery phase.
    /// </summary>
    private static bool PaperRequiresRecovery(StrategyPaperProgress? paper) =>
        paper?.State == StrategyPaperState.Faulted ||
        (paper?.Outcome == StrategyPaperOutcome.Prepared &&
         paper.IntentId is not null);

    /// <summary>
    /// Default view for an observation that has not begun and is not being prepared.
    /// </summary>
    private static StrategyObservationLifecycleView NotStarted() => View(
        StrategyObservationLifecyclePhase.NotStarted,
        "Not started",
        "Choose the bound account and recorded UTC day, then start a new observation.",
        "No new proposal or automatic entry is authorized.",
        NewProposalsEnabled: false,
        AutomaticEntriesEnabled: false,
        RequiresRecovery: false);

    /// <summary>
    /// Chosen whenever busy is set and there is either no snapshot or an Idle one.
    /// </summary>
    private static StrategyObservationLifecycleView Preparing() => View(
        StrategyObservationLifecyclePhase.Preparing,
        "Preparing",
        "The account/order barrier or the observation resources are being prepared. New entries remain disabled.",
        "Blocked while preparation is in progress.",
        NewProposalsEnabled: false,
        AutomaticEntriesEnabled: false,
        RequiresRecovery: false);

    /// <summary>
    /// Shows committed versus required warm-up events with thousands separators, for example "1,200
    /// / 5,000".
    /// </summary>
    private static StrategyObservationLifecycleView Preloading(
        StrategyObservationSnapshot observation) => View(
            StrategyObservationLifecyclePhase.Preloading,
            "Preloading history",
            $"The recorded prefix is still warming ({observation.EventsCommitted:N0} / {observation.WarmupEventCount:N0} events). Enablement is not available yet.",
            "Blocked until the committed warm-up is complete.",
            NewProposalsEnabled: false,
            AutomaticEntriesEnabled: false,
            RequiresRecovery: false);

    /// <summary>
    /// Warmed observation whose proposals are off and were not enabled before, as told by
    /// proposalsWereEnabled.
    /// </summary>
    private static StrategyObservationLifecycleView Ready() => View(
        StrategyObservationLifecyclePhase.Ready,
        "Ready — entries disabled",
        "The observation is warmed and bound to its account, but new proposals have not been enabled.",
        "Blocked until the operator explicitly enables new proposals; no broker order is sent.",
        NewProposalsEnabled: false,
        AutomaticEntriesEnabled: false,
        RequiresRecovery: false);

    /// <summary>
    /// Automatic authority needs both the caller's enable flag and an Active paper mandate. running
    /// changes only the summary text, not the flags, so a stopped loop with proposals enabled is
    /// still reported as Active with proposals enabled.
    /// </summary>
    private static StrategyObservationLifecycleView Active(
        StrategyPaperProgress? paper,
        bool automaticPaperEnabled,
        bool running)
    {
        var automaticAuthority = automaticPaperEnabled &&
                                 paper?.State == StrategyPaperState.Active;
        var newEntries = automaticAuthority
            ? "Automatic paper entries are enabled only within the recorded mandate, account binding, limits and expiry."
            : "New proposals may be recorded and reviewed; no automatic broker entry is authorized without a separate paper mandate.";
        var summary = automaticAuthority
            ? "The observation is active and the bounded automatic paper mandate is currently authoritative for future committed decisions."
            : running
                ? "The observation is active and new proposals are enabled. Manual review remains separate from automatic paper authority."
                : "New proposals are marked enabled, but the observation loop is no longer running; do not treat this as executable authority.";
        return View(
            StrategyObservationLifecyclePhase.Active,
            automaticAuthority ? "Active — automatic paper" : "Active — proposals enabled",
            summary,
            newEntries,
            NewProposalsEnabled: true,
            AutomaticEntriesEnabled: automaticAuthority,
            RequiresRecovery: false);
    }

    /// <summary>
    /// The new-entries text follows newProposalsEnabled: the refresh case passes the observation's
    /// setting, and the proposal-off case leaves it false.
    /// </summary>
    private static StrategyObservationLifecycleView EntriesSuspended(
        string summary,
        bool newProposalsEnabled = false,
        bool automaticEntriesEnabled = false) => View(
            StrategyObservationLifecyclePhase.EntriesSuspended,
            "Entries suspended",
            summary,
            newEntries: newProposalsEnabled
                ? "New proposals remain observable, but automatic entries are paused until the capture boundary is complete."
                : "New proposals and automatic paper entries are blocked; observation and its committed journal continue.",
            newProposalsEnabled,
            automaticEntriesEnabled,
            RequiresRecovery: false);

    /// <summary>
    /// Keeps the observation's proposal setting but always blocks automatic entries and sets
    /// RequiresRecovery.
    /// </summary>
    private static StrategyObservationLifecycleView Recovery(
        StrategyObservationSnapshot observation) => View(
            StrategyObservationLifecyclePhase.RecoveryRequired,
            "Recovery required",
            "The account binding or automatic paper outcome needs explicit review. No retry or re-arm is scheduled.",
            newEntries: observation.ProposalsEnabled
                ? "Automatic entries are blocked until the account/connection and any prepared intention are reviewed; proposals remain a separate, non-transmitting view."
                : "New proposals and automatic entries remain blocked until the account/connection and any prepared intention are reviewed.",
            observation.ProposalsEnabled,
            AutomaticEntriesEnabled: false,
            RequiresRecovery: true);

    /// <summary>
    /// Falls back to a fixed text when the message is blank. Unlike Stopped it sets
    /// RequiresRecovery, although IsTerminal treats both phases as terminal.
    /// </summary>
    private static StrategyObservationLifecycleView Error(string message) => View(
        StrategyObservationLifecyclePhase.Error,
        "Error",
        string.IsNullOrWhiteSpace(message)
            ? "The observation stopped with an error; inspect the committed prefix before acting."
            : message,
        "Blocked. Inspect the evidence and start a new observation after the cause is understood.",
        NewProposalsEnabled: false,
        AutomaticEntriesEnabled: false,
        RequiresRecovery: true);

    /// <summary>
    /// A stopped observation keeps its own message when present and does not ask for recovery.
    /// </summary>
    private static StrategyObservationLifecycleView Stopped(string message) => View(
        StrategyObservationLifecyclePhase.Stopped,
        "Stopped",
        string.IsNullOrWhiteSpace(message)
            ? "The observation ended; its committed prefix can be verified and exported."
            : message,
        "Blocked. A stopped observation cannot be resumed; start a new session after review.",
        NewProposalsEnabled: false,
        AutomaticEntriesEnabled: false,
        RequiresRecovery: false);

    /// <summary>
    /// Parameter names match the record's properties so callers can pass the flags by name; the
    /// pending-order and open-position texts always come from the shared constants.
    /// </summary>
    private static StrategyObservationLifecycleView View(
        StrategyObservationLifecyclePhase phase,
        string label,
        string summary,
        string newEntries,
        bool NewProposalsEnabled,
        bool AutomaticEntriesEnabled,
        bool RequiresRecovery) =>
        new(
            phase,
            label,
            summary,
            newEntries,
            PendingOrders,
            OpenPositions,
            NewProposalsEnabled,
            AutomaticEntriesEnabled,
            RequiresRecovery);
}
