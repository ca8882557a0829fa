using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class LegacyExchangeWindow : Window
{
    private sealed record CopyChoice(LegacyExchangeEntry Entry)
    {
        public override string ToString() => Loc.Format(
            "Replay_0_1_N0_rows_2_c479819",
            Entry.Receipt.Family, Entry.Receipt.Rows, Entry.Receipt.OriginalName);
    }

    private sealed class FilePicker : ILegacyExchangeFilePicker
    {
        private static readonly Avalonia.Platform.Storage.FilePickerFileType Type = new(Loc.Text("Replay_Legacy_XML_zip_0e531a9"))
        {
            Patterns = ["*.xml.zip"]
        };
        private readonly Window window;
        public FilePicker(Window window) => this.window = window;
        public async System.Threading.Tasks.Task<string?> ChooseSourceAsync(LegacyExchangeFamily family, System.Threading.CancellationToken token)
        {
            var files = await window.StorageProvider.OpenFilePickerAsync(new()
            {
                Title = Loc.Text("Replay_Open_79d37e2") + family + Loc.Text("Replay_legacy_file_466ecef"),
                AllowMultiple = false,
                FileTypeFilter = [Type]
            });
            // Cancellation is checked only after the dialog closes, so a token cancelled while it
            // is open still waits for the user.
            token.ThrowIfCancellationRequested();
            // A storage item with no local path yields null, the same as a closed dialog.
            return files.FirstOrDefault()?.TryGetLocalPath();
        }
        public async System.Threading.Tasks.Task<string?> ChooseDestinationAsync(LegacyExchangeFamily family, System.Threading.CancellationToken token)
        {
            var file = await window.StorageProvider.SaveFilePickerAsync(new()
            {
                Title = Loc.Text("Replay_Export_4df2224") + family,
                SuggestedFileName = family + " - " + DateTimeOffset.Now.ToString("yyyy-MM-dd") + ".xml.zip",
                FileTypeChoices = [Type]
            });
            token.ThrowIfCancellationRequested();
            return file?.TryGetLocalPath();
        }
    }

    private void RenderRows()
    {
        if (dataset is null) return;
        IReadOnlyList<string> headers = dataset.VisibleHeaders;
        int start = PageIndex * PageSize;
        // Columns, rows and children are all cleared so each page is built from scratch, with no
        // cells left from the last page.
        RowsGrid.ColumnDefinitions.Clear();
        RowsGrid.RowDefinitions.Clear();
        RowsGrid.Children.Clear();
        for (int c = 0; c < headers.Count; ++c) RowsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        RowsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        for (int c = 0; c < headers.Count; ++c) Cell(0, c, headers[c], true);
        // Negative when PageIndex points past the last row, so the loop below draws no rows; e.g.
        // 25 rows, PageSize 10, page 3 gives min(10, -5).
        int rows = Math.Min(PageSize, dataset.Rows.Count - start);
        for (int r = 0; r < rows; ++r)
        {
            RowsGrid.RowDefinitions.Add(new RowDefinition(new GridLength(36)));
            // A row may hold fewer cells than there are visible headers; blank or missing cells
            // both show the no-value placeholder, so empty text never reaches the grid.
            var row = dataset.Rows[start + r].Trim().Select(c => string.IsNullOrWhiteSpace(c) ? NoValueDisplay.Text : c).ToArray();
            for (int c = 0; c < headers.Count; ++c) Cell(r + 1, c, c < row.Length ? row[c] : NoValueDisplay.Text);
        }
        // With rows present the label is one-based and capped at the total; e.g. page 2 of 25 rows
        // at size 10 reads 21 to 25 of 25.
        PageLabel.Text = dataset.Rows.Count == 0 ? Loc.Text("Replay_0_rows_d260cdc") : Loc.Format(
            "Replay_Rows_0_N0_1_N0_of_2_N0_656bcf3",
            start + 1, Math.Min(start + PageSize, dataset.Rows.Count), dataset.Rows.Count);
        ValidatedStatus.Text = ValidatedReceipt is null ? Loc.Text("Replay_no_read_only_receipt_c510165")
            : Loc.Format("Replay_Replay_ready_0_N0_rows_1_fe3058b", ValidatedReceipt.Rows, ValidatedReceipt.SourceEncoding);
        void Cell(int row, int column, string text, bool header = false)
        {
            var cell = new TextBlock { Text = text, TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = header ? FontWeight.SemiBold : FontWeight.Normal, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
            ToolTip.SetTip(cell, text);
            // Header cells take the window background and sit above data cells, so overlapping
            // content never shows through them.
            var border = new Border { Child = cell, Padding = new Thickness(8), BorderThickness = new Thickness(0,0,0,.5), BorderBrush = Brushes.DimGray, Background = header ? Background : null, ZIndex = header ? 1 : 0 };
            Grid.SetRow(border, row); Grid.SetColumn(border, column); RowsGrid.Children.Add(border);
        }
    }
}
