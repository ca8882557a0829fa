/*
 * Shows a caller-supplied number of rows in pages of 50, building text only for the current page's
 * indices through the format delegate. SetRows supplies the data, the Previous and Next handlers
 * move between pages, and Refresh syncs the bound list, label and buttons.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TALRIVO.Desktop.Controls;

public partial class AccountingRows : UserControl
{
    public const int PageSize = 50;
    private readonly ObservableCollection<string> _displayed = new();
    private int _count;
    private int _page;
    private Func<int, string>? _format;
    public AccountingRows()
    {
        InitializeComponent();
        RowsList.ItemsSource = _displayed;
        Refresh();
    }
    public void SetRows(int count, Func<int, string> format, bool preservePage = false)
    {
        _count = count;
        _format = format;
        // Keeping the page clamps it to the last valid page: 120 rows gives (119)/50 = page index
        // 2, and 0 rows gives 0.
        _page = preservePage ? Math.Min(_page, Math.Max(0, (count - 1) / PageSize)) : 0;
        Refresh();
        if (!preservePage && count > 0)
            RowsList.ScrollIntoView(0);
    }
    private void Previous(object? sender, RoutedEventArgs e)
    {
        if (_page > 0)
        {
            _page--;
            Refresh();
            RowsList.ScrollIntoView(0);
        }
    }
    private void Next(object? sender, RoutedEventArgs e)
    {
        if ((_page + 1) * PageSize < _count)
        {
            _page++;
            Refresh();
            RowsList.ScrollIntoView(0);
        }
    }
    private void Refresh()
    {
        int start = _page * PageSize;
        int length = Math.Min(PageSize, _count - start);
        string[] rows = _format is null ? [] : Enumerable.Range(start, length).Select(_format).ToArray();
        // Existing items are trimmed and then overwritten only where the text differs, so rows
        // that did not change stay in place.
        while (_displayed.Count > rows.Length)
            _displayed.RemoveAt(_displayed.Count - 1);
        for (int i = 0; i < rows.Length; i++)
            if (i >= _displayed.Count)
                _displayed.Add(rows[i]);
            else if (_displayed[i] != rows[i])
                _displayed[i] = rows[i];
        // Allows 80 per row within 120 to 280, so 1 row gives 120 and 4 or more give 280.
        RowsList.Height = Math.Clamp(length * 80, 120, 280);
        // The page total rounds up, so 120 rows makes 3 pages.
        PageLabel.Text = _count == 0 ? "0 rows" : $"{start + 1}–{start + length} / {_count} · page {_page + 1}/{(_count + PageSize - 1) / PageSize}";
        PreviousButton.IsEnabled = _page > 0;
        NextButton.IsEnabled = start + length < _count;
    }
}
