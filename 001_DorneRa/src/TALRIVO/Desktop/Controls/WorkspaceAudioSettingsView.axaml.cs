using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TALRIVO.Desktop.Controls;

// Avalonia 12 (12.1.x) - source-gen InitializeComponent, no AvaloniaXamlLoader.

public partial class WorkspaceAudioSettingsView : UserControl
{
    /// <summary>
    /// Bindings use ReflectionBinding, so this view expects a DataContext supplying the named
    /// properties.
    /// </summary>
    public WorkspaceAudioSettingsView()
    {
        InitializeComponent();
    }
}
