/*
 * Switches the server settings grid between a three-column row at 980 pixels wide or more and a
 * single stacked column below that, on every size change; it also re-raises OpenAudio's routed
 * event as AudioRequested.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TALRIVO.Desktop.Controls;

public partial class WorkspaceSettingsView : UserControl
{
    public event System.EventHandler<RoutedEventArgs>? AudioRequested;

    public WorkspaceSettingsView()
    {
        InitializeComponent();
        SizeChanged += (_, _) => ApplyServerLayout(Bounds.Width);
    }

    private void OpenAudio(object? sender, RoutedEventArgs e) =>
        AudioRequested?.Invoke(this, e);

    public void ApplyServerLayout(double width)
    {
        // Before the first layout the width can be zero, so this keeps the current grid unchanged.
        if (width <= 0)
        {
            return;
        }

        // At width 900 the cards stack in rows 1 and 2; at 1200 they sit in columns 1 and 2.
        var compact = width < 980;
        ServerSettingsGrid.ColumnDefinitions = new ColumnDefinitions(
            compact ? "*" : "360,360,*");
        ServerSettingsGrid.RowDefinitions = new RowDefinitions(
            compact ? "Auto,Auto,Auto" : "*");

        Grid.SetColumn(IbSettingsCard, compact ? 0 : 1);
        Grid.SetRow(IbSettingsCard, compact ? 1 : 0);
        Grid.SetColumn(ServerSessionCard, compact ? 0 : 2);
        Grid.SetRow(ServerSessionCard, compact ? 2 : 0);
        // The overlay spans all columns or rows, covering every card in either layout.
        Grid.SetColumnSpan(ConnectionEditorOverlay, compact ? 1 : 3);
        Grid.SetRowSpan(ConnectionEditorOverlay, compact ? 3 : 1);
    }
}
