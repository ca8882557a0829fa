/*
 * Shows one page of at most 50 rows, taken from a caller-supplied row count and an index-to-text
 * function, with previous/next buttons and a localized page label. SetRows stores the source, then
 * resets the page or clamps it. Refresh also runs when the language changes. It rebuilds the
 * visible rows, sizes the list and updates the label and buttons.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.Controls;

/// <summary>Height-clamped row list with paging so accounting tabs cannot leave dead space.</summary>
public partial class AccountingRows : UserControl
{
    public const int PageSize = 50;
    private readonly ObservableCollection<string> _displayed = [];
    private int _count;
    private int _page;
    private Func<int, string>? _format;

    public AccountingRows()
    {
        InitializeComponent();
        TradingLocalization.Attach(this, Refresh);
        RowsList.ItemsSource = _displayed;
        Refresh();
    }

    public void SetRows(int count, Func<int, string> format, bool preservePage = false)
    {
        _count = count;
        _format = format;
        // Keeps the page within the last valid page. For example, a count of 120 gives a last page
        // of 119 / 50 = 2, and a count of 0 gives page 0.
        _page = preservePage ? Math.Min(_page, Math.Max(0, (count - 1) / PageSize)) : 0;
        Refresh();
        if (!preservePage && count > 0)
        {
            RowsList.ScrollIntoView(0);
        }
    }

    private void Previous(object? sender, RoutedEventArgs e)
    {
        if (_page > 0)
        {
            _page -= 1;
            Refresh();
            RowsList.ScrollIntoView(0);
        }
    }

    private void Next(object? sender, RoutedEventArgs e)
    {
        if ((_page + 1) * PageSize < _count)
        {
            _page += 1;
            Refresh();
            RowsList.ScrollIntoView(0);
        }
    }

    internal void Refresh()
    {
        var start = _page * PageSize;
        var count = Math.Min(PageSize, _count - start);
        var rows = _format is null
            ? Array.Empty<string>()
            : Enumerable.Range(start, count).Select(_format).ToArray();
        // Trims extra entries, then replaces only rows whose text changed, so unchanged rows keep
        // their items.
        while (_displayed.Count > rows.Length)
        {
            _displayed.RemoveAt(_displayed.Count - 1);
        }

        for (var i = 0; i < rows.Length; i++)
        {
            if (i >= _displayed.Count)
            {
                _displayed.Add(rows[i]);
            }
            else if (_displayed[i] != rows[i])
            {
                _displayed[i] = rows[i];
            }
        }
        // Allows 80 per row, clamped to 120–280. For example, 1 row gives 120 and 50 rows give
        // 280.
        RowsList.Height = Math.Clamp(count * 80, 120, 280);
        Loc.BindExpression(PageLabel, TextBlock.TextProperty, () => _count == 0
            ? Loc.Text("Trade_CS_0_rows_6c789e")
            : Loc.Format("Trade_CS_0_1_2_page_3_4_a1d6ed", start + 1, start + count, _count, _page + 1,
                (_count + PageSize - 1) / PageSize), "Trade_");
        PreviousButton.IsEnabled = _page > 0;
        NextButton.IsEnabled = start + count < _count;
    }
}
