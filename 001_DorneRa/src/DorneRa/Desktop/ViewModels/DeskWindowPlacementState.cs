using TALRIVO.Domain;
using WindowState = Avalonia.Controls.WindowState;

namespace DorneRa.Desktop.ViewModels;

/// <summary>
/// Authoritative normal bounds plus open/maximized state for one desk.
/// Avalonia reports maximize as WindowState and reports its maximized
/// geometry separately; keep the reported geometry out of the restored bounds
/// so repeated close/reopen cannot walk the window downward.
/// </summary>
public sealed class DeskWindowPlacementState
{
    public DeskWindowPlacementState(DeskWindowLayout initial) => Layout = DeskWindowLayouts.Normalize(initial);
    public DeskWindowLayout Layout { get; private set; }

    public void Restore(DeskWindowLayout layout) => Layout = DeskWindowLayouts.Normalize(layout);

    public void Observe(DeskWindowLayout geometry, WindowState state)
    {
        // Only normal-state geometry is saved; maximized or minimized reports keep the last normal
        // bounds.
        if (state is WindowState.Normal)
            Layout = DeskWindowLayouts.Normalize(geometry with { IsMaximized = false, IsOpen = true });
        else if (state is WindowState.Maximized)
            Layout = Layout with { IsMaximized = true, IsOpen = true };
        else
            Layout = Layout with { IsOpen = true };
    }

    /// <summary>
    /// Leaves the saved bounds and maximized flag as they are, so a desk reopens the way it was
    /// closed.
    /// </summary>
    public DeskWindowLayout Capture(bool isOpen) => Layout with { IsOpen = isOpen };
}
