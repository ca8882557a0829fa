/*
 * Loads the audio settings window from its markup and can bind it to a MainWindowViewModel.
 */
using Avalonia.Controls;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop;

public partial class AudioSettingsWindow : Window
{
    public AudioSettingsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the markup loads before DataContext is set.
    /// </summary>
    public AudioSettingsWindow(MainWindowViewModel viewModel)
        : this()
    {
        DataContext = viewModel;
    }
}
