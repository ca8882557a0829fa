/*
 * A settings panel that turns its button clicks into events for a host or into calls on the main
 * window view model. On each resize it rearranges two grids between a stacked layout and a
 * side-by-side layout. A host can also take the navigation panel out and place it somewhere else.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.ViewModels;

namespace DorneRa.Desktop.Controls;

public partial class WorkspaceSettingsView : UserControl
{
    public event EventHandler<RoutedEventArgs>? AudioRequested;
    public event EventHandler<RoutedEventArgs>? StorageRequested;
    public event EventHandler<RoutedEventArgs>? HeaderRequested;

    public WorkspaceSettingsView()
    {
        InitializeComponent();
        // Both layouts are recomputed on every size change, so the layout always follows the
        // current width.
        SizeChanged += (_, _) =>
        {
            ApplyServerLayout(Bounds.Width);
            ApplyDisplayProfileLayout(Bounds.Width);
        };
    }

    /// <summary>
    /// Listeners receive this view as the sender, not the inner button, along with the original
    /// routed arguments.
    /// </summary>
    private void OpenHeader(object? sender, RoutedEventArgs e) => HeaderRequested?.Invoke(this, e);
    private void OpenAudio(object? sender, RoutedEventArgs e) => AudioRequested?.Invoke(this, e);
    private void OpenStorage(object? sender, RoutedEventArgs e) => StorageRequested?.Invoke(this, e);
    /// <summary>
    /// If DataContext is not a MainWindowViewModel, the click does nothing.
    /// </summary>
    private void ControlRecovery(object? sender, RoutedEventArgs e)
        => (DataContext as MainWindowViewModel)?.RequestRecoveryControl();

    public Control DetachNavigation()
    {
        // Setting the row spacing to zero stops an empty gap from staying where the navigation
        // was. The returned control no longer has a parent, so a host can place it elsewhere.
        SettingsLayout.Children.Remove(SettingsNavigation);
        SettingsLayout.RowSpacing = 0;
        return SettingsNavigation;
    }

    private void OnEditDisplayProfile(object? sender, RoutedEventArgs e)
    {
        // The click is ignored unless the button's CommandParameter is a string.
        if (sender is Button { CommandParameter: string id } &&
            DataContext is MainWindowViewModel vm)
        {
            vm.EditDisplayProfileCommand.Execute(id);
        }
    }

    private void ApplyDisplayProfileLayout(double width)
    {
        if (width <= 0) return;
        // At a width of 700 the editor goes below the list with a top border. At 800 it sits to
        // the right, takes 3/5 of the width and has a left border.
        var narrow = width < 770;
        DisplayProfilesGrid.ColumnDefinitions = new(narrow ? "*" : "2*,3*");
        DisplayProfilesGrid.RowDefinitions = new(narrow ? "Auto,Auto" : "Auto");
        Grid.SetColumn(DisplayProfileEditor, narrow ? 0 : 1);
        Grid.SetRow(DisplayProfileEditor, narrow ? 1 : 0);
        DisplayProfileEditor.BorderThickness = narrow
            ? new Thickness(0, 1, 0, 0)
            : new Thickness(1, 0, 0, 0);
        DisplayProfileEditor.Padding = narrow
            ? new Thickness(0, 12, 0, 0)
            : new Thickness(16, 0, 0, 0);
    }

    public void ApplyServerLayout(double width)
    {
        if (width <= 0) return;
        var narrow = width < 980;
        ServerSettingsGrid.ColumnDefinitions = new(narrow ? "*" : "360,360,*");
        ServerSettingsGrid.RowDefinitions = new(narrow ? "Auto,Auto,Auto" : "*");
        Grid.SetColumn(IbSettingsCard, narrow ? 0 : 1);
        Grid.SetRow(IbSettingsCard, narrow ? 1 : 0);
        Grid.SetColumn(ServerSessionCard, narrow ? 0 : 2);
        Grid.SetRow(ServerSessionCard, narrow ? 2 : 0);
        // The overlay spans every column or row in use, so it covers the cards in both layouts.
        Grid.SetColumnSpan(ConnectionEditorOverlay, narrow ? 1 : 3);
        Grid.SetRowSpan(ConnectionEditorOverlay, narrow ? 3 : 1);
    }
}
