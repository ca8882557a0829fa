/*
 * Code-behind for a user control whose content is defined in markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TALRIVO.Desktop.Controls;

public partial class AudioMasterControls : UserControl
{
    public AudioMasterControls()
    {
        // Loads the paired markup; the control is empty without this call.
        InitializeComponent();
    }
}
