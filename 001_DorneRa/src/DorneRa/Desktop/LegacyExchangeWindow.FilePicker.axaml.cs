/*
 * Supplies the legacy exchange window with three helpers: a list label for copy choices, a file
 * picker built on Avalonia's storage dialogs and limited to `*.xml.zip` files, and a helper that
 * adds one bordered text cell to `RowsGrid`. The picker is bound to one window and returns local
 * file paths, or null when no path is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class LegacyExchangeWindow : Window
{
    private sealed record CopyChoice(LegacyExchangeEntry Entry)
    {
        /// <summary>
        /// The receipt's family, row count and original name are passed to the localized format in
        /// that order.
        /// </summary>
        public override string ToString() => Loc.Format(
            "Replay_0_1_N0_rows_2_c479819",
            Entry.Receipt.Family, Entry.Receipt.Rows, Entry.Receipt.OriginalName);
    }

    private sealed class FilePicker : ILegacyExchangeFilePicker
    {
        /// <summary>
        /// Both dialogs share this one filter, so open and save offer the same `*.xml.zip` pattern.
        /// </summary>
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
            // The token is checked only after the dialog closes, so a cancelled token throws
            // instead of returning the chosen path.
            token.ThrowIfCancellationRequested();
            // The result is null when nothing is picked or the file has no local path.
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

    private void Cell(int row, int column, string text, bool header = false)
    {
        var cell = new TextBlock { Text = text, TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = header ? FontWeight.SemiBold : FontWeight.Normal, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
        ToolTip.SetTip(cell, text);
        // Header cells take the window background and a ZIndex of 1, so they draw above normal
        // cells.
        var border = new Border { Child = cell, Padding = new Thickness(8), BorderThickness = new Thickness(0,0,0,.5), BorderBrush = Brushes.DimGray, Background = header ? Background : null, ZIndex = header ? 1 : 0 };
        // Each call adds a new child, so calling it twice for the same row and column stacks two
        // cells.
        Grid.SetRow(border, row); Grid.SetColumn(border, column); RowsGrid.Children.Add(border);
    }
}
