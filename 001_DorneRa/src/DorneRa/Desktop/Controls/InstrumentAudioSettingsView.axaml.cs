/*
 * Avalonia user control code-behind that loads its markup and exposes one styled boolean property,
 * true by default, for styles and bindings to set.
 */
using Avalonia;
using Avalonia.Controls;

namespace DorneRa.Desktop.Controls;

public partial class InstrumentAudioSettingsView : UserControl
{
    /// <summary>
    /// Registering it as a styled property lets markup, styles and bindings set it.
    /// </summary>
    public static readonly StyledProperty<bool> ShowInstrumentHeadingProperty =
        AvaloniaProperty.Register<InstrumentAudioSettingsView, bool>(nameof(ShowInstrumentHeading), true);

    public bool ShowInstrumentHeading
    {
        get => GetValue(ShowInstrumentHeadingProperty);
        set => SetValue(ShowInstrumentHeadingProperty, value);
    }

    public InstrumentAudioSettingsView()
    {
        // Loads the paired markup.
        InitializeComponent();
    }
}
