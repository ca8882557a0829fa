/*
 * Turns the outcome of an add workflow into workspace UI state through callbacks over the caller's
 * card collection. A duplicate returns its message with no selection and no layout save. Otherwise
 * a card is created from the runtime state if the stable key is not yet present, then found again
 * by key for selection, and the layout is flagged for saving.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceAddResultMaterializer
{
    public WorkspaceAddMaterializationResult Materialize(
        WorkspaceAddWorkflowResult addResult,
        Func<string, bool> containsInstrument,
        Func<TALRIVO.Domain.InstrumentRuntimeState, bool> upsertCard,
        Func<string, InstrumentCardViewModel?> findCard)
    {
        if (addResult.Kind == WorkspaceAddWorkflowResultKind.Duplicate)
            return WorkspaceAddMaterializationResult.Duplicate(addResult.StatusMessage);

        var stableKey = addResult.Instrument.StableKey;
        // Checking first keeps an existing card from being replaced; the upsert's boolean result
        // is ignored.
        if (!containsInstrument(stableKey))
            upsertCard(addResult.CreateRuntimeState());

        // If the lookup finds nothing, the result is still Added, just with a null selection.
        return WorkspaceAddMaterializationResult.Added(addResult.StatusMessage, findCard(stableKey));
    }
}

public sealed record WorkspaceAddMaterializationResult(
    string StatusMessage,
    InstrumentCardViewModel? SelectedInstrument,
    bool ShouldPersistLayout)
{
    public static WorkspaceAddMaterializationResult Added(
        string statusMessage,
        InstrumentCardViewModel? selectedInstrument)
        => new(statusMessage, selectedInstrument, ShouldPersistLayout: true);

    public static WorkspaceAddMaterializationResult Duplicate(string statusMessage)
        => new(statusMessage, SelectedInstrument: null, ShouldPersistLayout: false);
}
