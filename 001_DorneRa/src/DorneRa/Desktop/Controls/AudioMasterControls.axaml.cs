using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorneRa.Desktop.Controls;

public class AudioMasterControls : UserControl
{
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    internal ToggleSwitch MasterAudioInput;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    internal TextBlock AudioStateLabel;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    internal Button StopAudioButton;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    internal Slider VolumeInput;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    internal TextBlock VolumeLabel;
    public AudioMasterControls()
    {
        this.InitializeComponent(true);
    }
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0"), ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        var nameScope = this.FindNameScope();
        MasterAudioInput = nameScope?.Find<global::Avalonia.Controls.ToggleSwitch>("MasterAudioInput");
        AudioStateLabel = nameScope?.Find<global::Avalonia.Controls.TextBlock>("AudioStateLabel");
        StopAudioButton = nameScope?.Find<global::Avalonia.Controls.Button>("StopAudioButton");
        VolumeInput = nameScope?.Find<global::Avalonia.Controls.Slider>("VolumeInput");
        VolumeLabel = nameScope?.Find<global::Avalonia.Controls.TextBlock>("VolumeLabel");
    }
}
