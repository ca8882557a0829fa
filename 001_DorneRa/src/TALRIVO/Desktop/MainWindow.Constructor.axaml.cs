/*
 * Constructs the main Avalonia window and loads its markup-defined controls.
 */
using Avalonia.Controls;

namespace TALRIVO.Desktop;

public partial class MainWindow : Window {
    public MainWindow() {
        // Without this call, the controls declared in the window's markup are never created.
        InitializeComponent();
    }
}
