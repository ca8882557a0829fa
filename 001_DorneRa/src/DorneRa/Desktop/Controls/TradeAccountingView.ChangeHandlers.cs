/*
 * Keeps the dashboard operation label in step with the report and analysis status texts and routes
 * settings edits to SettingsChanged. Status text is copied into the label only while _report or
 * _selection is null, and the label hides itself whenever its text is empty.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DorneRa.Desktop.Controls;

public partial class TradeAccountingView : UserControl
{
    // Unmapped properties fail explicitly so a newer/mismatched artifact cannot be silently
    // published by a stale desktop shell.
    private static JsonSerializerOptions OpeningJson { get; } = new()
    {
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        Converters = { new ExplicitOffsetDateTimeConverter() },
    };

    private void OnStatusChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Property-change events fire for every Avalonia property, so anything other than Text is
        // ignored.
        if (e.Property != TextBlock.TextProperty)
        {
            return;
        }

        // Null or empty text hides the label, so clearing the status removes it.
        DashboardOperationLabel.IsVisible = !string.IsNullOrEmpty(DashboardOperationLabel.Text);
    }

    private void OnReportStatusChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Once _report is set, report status no longer overwrites the label.
        if (e.Property == TextBlock.TextProperty && _report is null)
        {
            DashboardOperationLabel.Text = ReportStatus.Text;
        }
    }

    private void OnAnalysisStatusChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == TextBlock.TextProperty && _selection is null)
        {
            DashboardOperationLabel.Text = AnalysisStatus.Text;
        }
    }

    private void OnSettingsChanged(object? sender, RoutedEventArgs e) => SettingsChanged();

    /// <summary>
    /// Only Text changes count, unlike the routed-event overload, which always calls
    /// SettingsChanged.
    /// </summary>
    private void OnSettingsChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == TextBox.TextProperty)
        {
            SettingsChanged();
        }
    }
}
