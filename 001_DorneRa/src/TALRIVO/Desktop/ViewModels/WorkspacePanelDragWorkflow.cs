/*
 * Turns drag events on a workspace card into fixed results.
 */
namespace TALRIVO.Desktop.ViewModels;

public sealed class WorkspacePanelDragWorkflow
{
    public WorkspacePanelDragResult Begin(InstrumentCardViewModel? card)
    {
        // Each method returns Ignore when the card is null. Otherwise it passes fixed arguments to
        // Apply. The first argument is 10 for Begin, null for Preview, and 0 for Cancel and
        // Complete.
        return card is null
            ? WorkspacePanelDragResult.Ignore()
            : WorkspacePanelDragResult.Apply(10, false, false, false, false, "");
    }

    public WorkspacePanelDragResult Preview(InstrumentCardViewModel? card)
    {
        return card is null
            ? WorkspacePanelDragResult.Ignore()
            : WorkspacePanelDragResult.Apply(null, false, true, false, false, "");
    }

    public WorkspacePanelDragResult Cancel(InstrumentCardViewModel? card)
    {
        return card is null
            ? WorkspacePanelDragResult.Ignore()
            : WorkspacePanelDragResult.Apply(0, true, true, false, false, "");
    }

    public WorkspacePanelDragResult Complete(InstrumentCardViewModel? card)
    {
        // Only Complete builds a non-empty message, using the card's display symbol. For example,
        // a symbol "ABC" gives "ABC moved in workspace.".
        return card is null
            ? WorkspacePanelDragResult.Ignore()
            : WorkspacePanelDragResult.Apply(
                0,
                false,
                true,
                true,
                true,
                $"{card.Instrument.DisplaySymbol} moved in workspace.");
    }
}
