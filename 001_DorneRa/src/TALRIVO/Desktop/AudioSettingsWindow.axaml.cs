/*
 * Avalonia window that loads its XAML layout and can bind to a given MainWindowViewModel.
 */
using TALRIVO.Desktop.ViewModels;
using Avalonia.Controls;

namespace TALRIVO.Desktop;

public partial class AudioSettingsWindow : Window
{
    public AudioSettingsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chaining to this() builds the controls before DataContext is set.
    /// </summary>
    public AudioSettingsWindow(MainWindowViewModel viewModel) : this()
    {
        DataContext = viewModel;
    }
}
