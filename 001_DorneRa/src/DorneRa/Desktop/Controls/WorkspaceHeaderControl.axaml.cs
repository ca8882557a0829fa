/*
 * Avalonia user control whose constructor builds its layout from markup.
 */
using Avalonia.Controls;

namespace DorneRa.Desktop.Controls;

public partial class WorkspaceHeaderControl : UserControl
{
    public WorkspaceHeaderControl()
    {
        // Creates the child controls declared in the paired .axaml file.
        InitializeComponent();
    }
}
