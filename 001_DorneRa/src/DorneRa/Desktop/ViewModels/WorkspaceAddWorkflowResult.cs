/*
 * Describes the outcome of adding an instrument card: whether it was added or already present, the
 * instrument, its subscription state and a status message. It can also build the runtime state for
 * the new card.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>Result of the workspace add-card workflow.</summary>
public sealed record WorkspaceAddWorkflowResult(
    WorkspaceAddWorkflowResultKind Kind,
    ResolvedInstrument Instrument,
    bool IsSubscribed,
    string? StatusMessage)
{
    /// <summary>
    /// The inactive-feed message appears only when a subscription was attempted and failed. An
    /// unsubscribed add that was never attempted gets the plain message.
    /// </summary>
    public static WorkspaceAddWorkflowResult Added(ResolvedInstrument instrument, bool isSubscribed, bool subscriptionAttempted = false) =>
        new(
            WorkspaceAddWorkflowResultKind.Added,
            instrument,
            isSubscribed,
            subscriptionAttempted && !isSubscribed
                ? $"{instrument.DisplaySymbol} added to workspace; quote feed is inactive."
                : $"{instrument.DisplaySymbol} added to workspace.");

    /// <summary>
    /// A duplicate always reports IsSubscribed as false.
    /// </summary>
    public static WorkspaceAddWorkflowResult Duplicate(ResolvedInstrument instrument) =>
        new(
            WorkspaceAddWorkflowResultKind.Duplicate,
            instrument,
            false,
            $"{instrument.DisplaySymbol} is already in the workspace.");

    /// <summary>
    /// Preferences start from defaults keyed by the instrument's stable key.
    /// </summary>
    public InstrumentRuntimeState CreateRuntimeState() =>
        new()
        {
            Instrument = Instrument,
            Preferences = QuotePreferences.CreateDefault(Instrument.StableKey),
            IsSubscribed = IsSubscribed
        };
}
