using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TALRIVO.Desktop.Controls;

/// <summary>
/// Instrument-specific voice and quote sound settings.
/// </summary>
public partial class InstrumentAudioSettingsView : UserControl
{
    /// <summary>
    /// Constructor only loads the markup; all behaviour comes from bindings to the DataContext.
    /// </summary>
    public InstrumentAudioSettingsView()
    {
        // Required before named controls exist; without it the view stays empty.
        InitializeComponent();
    }
}
