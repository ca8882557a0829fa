/*
 * Turns an instrument card upsert into selection instructions, and always requests canvas bounds
 * and summary updates.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed class WorkspaceRuntimeCardWorkflow
{
    public WorkspaceRuntimeCardResult ApplyUpsert(
        InstrumentCardsUpsertResult upsert,
        bool hasSelectedInstrument,
        bool layoutCreated)
    {
        // The upserted card is offered as the selection only when nothing is selected yet;
        // otherwise this field is null.
        var selectedInstrument = hasSelectedInstrument ? null : upsert.Card;
        // Set only when a selection already exists and the upsert reports the card as selected. At
        // most one of the two fields is non-null: with hasSelectedInstrument false,
        // SelectedInstrument is upsert.Card and SelectedDetailCard is null.
        var selectedDetailCard = hasSelectedInstrument && upsert.WasSelected ? upsert.Card : null;

        return new WorkspaceRuntimeCardResult(
            SelectedInstrument: selectedInstrument,
            SelectedDetailCard: selectedDetailCard,
            ShouldUpdateCanvasBounds: true,
            ShouldRefreshSummary: true,
            LayoutCreated: layoutCreated);
    }
}
