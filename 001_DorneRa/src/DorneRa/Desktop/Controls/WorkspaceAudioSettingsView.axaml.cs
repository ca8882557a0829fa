/*
 * Avalonia control code-behind; the constructor loads its layout from markup.
 */
using Avalonia.Controls;

namespace DorneRa.Desktop.Controls;

public partial class WorkspaceAudioSettingsView : UserControl
{
    public WorkspaceAudioSettingsView()
    {
        InitializeComponent();
    }
}
