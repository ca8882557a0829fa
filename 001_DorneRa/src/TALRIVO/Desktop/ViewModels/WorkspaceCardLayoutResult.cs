namespace TALRIVO.Desktop.ViewModels;

/// <summary>
/// When both flags are false, LayoutItems is still carried but ShouldUpdateLayoutDocument is false,
/// so no layout update is requested.
/// </summary>
public sealed record WorkspaceCardLayoutResult(
    bool CreatedLayoutItem,
    bool ResizedLayoutItem,
    IReadOnlyList<TALRIVO.Domain.WorkspaceItemLayout> LayoutItems)
{
    /// <summary>
    /// Returns whether raw workspace card layout needs to be persisted.
    ///
    /// A newly-created LayoutItem represents an intentional operator action.
    /// Existing LayoutItems should not be normalized into raw layout unless
    /// the operator changed them.
    /// </summary>
    public bool ShouldUpdateLayoutDocument =>
        CreatedLayoutItem ||
        ResizedLayoutItem;
}
