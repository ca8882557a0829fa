/*
 * Saves the dashboard layout and exports the current analysis to JSON, CSV or HTML files for this
 * view. Saving copies the loaded layout and passes it, with the revision it was loaded at, to an
 * injected save delegate when one is set. The dashboard is then reconfigured from the result. Each
 * export asks the window's storage provider for a target path, builds the text, and writes it
 * through AtomicFile.WriteAsync. I/O and access errors are shown in the status label instead of
 * being thrown. Two private records bundle a dashboard card's controls and a projection request
 * tagged with a generation number.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    private async Task SaveDashboardLayoutAsync()
    {
        RequireCurrentProjection();
        if (!DashboardModelReady)
            throw new InvalidOperationException("Wait for the current dashboard configuration to finish loading.");
        // The revision is read before the await, so the save is tagged with the revision the
        // copied layout came from even if the field changes while the save runs.
        var revision = _dashboardLoadedRevision;
        // `with` makes a shallow copy, and ToList gives the document its own indicator list, so
        // later edits to the live layout's list do not change what is saved or counted below.
        var document = _dashboardLayout with
        {
            Indicators = _dashboardLayout.Indicators.ToList()
        };
        if (_saveDashboard is not null)
        {
            var saved = await _saveDashboard(document, revision);
            // The saved result becomes the loaded model one revision ahead: a layout loaded at
            // revision 4 is configured as revision 5.
            ConfigureDashboard(saved, "Saved workspace dashboard", revision + 1);
        }
        else
            ConfigureDashboard(document, "Explicit analysis model (not the recorded workspace layout)", 0);
        // The count comes from the local copy, not from the document the save delegate returned.
        StatusLabel.Text = $"Applied dashboard model with {document.Indicators.Count} indicators.";
    }

    private async void ExportJson_Click(object? sender, RoutedEventArgs e)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top is null) return;
        var file = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export analysis",
            SuggestedFileName = $"analysis-{DateTime.Now:yyyyMMdd}.json",
            FileTypeChoices = [new FilePickerFileType("JSON") { Patterns = ["*.json"] }]
        });
        if (file is null) return;
        // Serialization happens outside the try block, so only I/O and access errors raised while
        // writing end up in the status label.
        var json = new DashboardViewerService().ExportJson(_currentAnalysis, DateTimeOffset.Now);
        Task WriteJson(Stream output, CancellationToken cancellation) =>
            output.WriteAsync(Encoding.UTF8.GetBytes(json), cancellation).AsTask();
        try
        {
            // This callback receives a path, creates the file there and writes the UTF-8 encoded
            // JSON into it.
            await AtomicFile.WriteAsync(file.Path.LocalPath, async (temporary, cancellation) =>
            {
                await using var output = File.Create(temporary);
                await WriteJson(output, cancellation);
            });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusLabel.Text = $"Export failed: {ex.Message}";
            return;
        }
        StatusLabel.Text = "Exported JSON";
    }

    private async void ExportCsv_Click(object? sender, RoutedEventArgs e)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top is null) return;
        var file = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export daily analysis",
            SuggestedFileName = $"daily-analysis-{DateTime.Now:yyyyMMdd}.csv",
            FileTypeChoices = [new FilePickerFileType("CSV") { Patterns = ["*.csv"] }]
        });
        if (file is null) return;
        var csv = new DashboardViewerService().ExportDailyCsv(_currentAnalysis);
        var bytes = new UTF8Encoding(false).GetPreamble().Concat(Encoding.UTF8.GetBytes(csv)).ToArray();
        try
        {
            // This callback is handed a stream directly and writes the prepared bytes to it.
            await AtomicFile.WriteAsync(file.Path.LocalPath,
                (output, cancellation) => output.WriteAsync(bytes, cancellation).AsTask());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusLabel.Text = $"Export failed: {ex.Message}";
            return;
        }
        StatusLabel.Text = "Exported CSV";
    }

    private async void ExportHtml_Click(object? sender, RoutedEventArgs e)
    {
        // Without a document builder the button does nothing; the HTML is built before the picker
        // opens, so cancelling the picker discards it.
        if (_exportDocument is null)
            return;
        var html = await _exportDocument();
        var top = TopLevel.GetTopLevel(this);
        if (top is null) return;
        var file = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export HTML report",
            SuggestedFileName = $"analysis-{DateTime.Now:yyyyMMdd}.html",
            FileTypeChoices = [new FilePickerFileType("HTML") { Patterns = ["*.html"] }]
        });
        if (file is null) return;
        var bytes = new UTF8Encoding(false).GetBytes(html);
        Task WriteHtml(Stream output, CancellationToken cancellation) =>
            output.WriteAsync(bytes, cancellation).AsTask();
        try
        {
            await AtomicFile.WriteAsync(file.Path.LocalPath, async (temporary, cancellation) =>
            {
                await using var output = File.Create(temporary);
                await WriteHtml(output, cancellation);
            });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusLabel.Text = $"Export failed: {ex.Message}";
            return;
        }
        StatusLabel.Text = "Exported HTML";
    }

    /// <summary>
    /// Holds a dashboard card's border together with its label, value, status and detail text
    /// blocks.
    /// </summary>
    private sealed record DashboardCard(Border Container, TextBlock Label, TextBlock Value, TextBlock Status, TextBlock Detail);

    /// <summary>
    /// Pairs a projection request and its template string with a generation number.
    /// </summary>
    private sealed record ProjectionWork(long Generation, MarketViewProjectionRequest Input, string Template);
}
