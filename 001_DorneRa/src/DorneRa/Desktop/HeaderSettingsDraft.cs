/*
 * Holds an editable copy of a header layout. The constructor normalizes the source, drops blocks
 * of kind "Events" and sorts the rest by row. Edits go through methods that validate input and
 * return the index where the edited block ends up, so a caller can keep its selection. Every
 * re-sort is stable, so blocks stay grouped by row. Capture builds a fresh normalized document
 * from copies of the blocks.
 */
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

internal sealed class HeaderSettingsDraft
{
    /// <summary>
    /// Kept ordered by Row. Within a row, list order is display order, and Move changes it.
    /// </summary>
    private readonly List<HeaderBlockDefinition> _blocks;

    public HeaderSettingsDraft(HeaderLayoutDocument source)
    {
        var normalized = source.Normalize();
        Rows = normalized.Rows;
        RowHeight = normalized.RowHeight;
        // `with { }` copies each record instead of sharing the source document's instances.
        _blocks = normalized.Blocks.Where(block => block.Kind != "Events").Select(block => block with { }).ToList();
        SortRows();
    }

    public int Rows { get; private set; }
    public double RowHeight { get; private set; }
    public IReadOnlyList<HeaderBlockDefinition> Blocks => _blocks;

    public void SetRows(int rows)
    {
        if (rows is < 1 or > 3) throw new ArgumentOutOfRangeException(nameof(rows), Loc.Text("Core_Header_ef1a3e74"));
        Rows = rows;
        for (var i = 0; i < _blocks.Count; i++)
        {
            // Blocks past the new last row move onto it. For example, reducing to 2 rows puts a
            // row-2 block on row 1.
            if (_blocks[i].Row >= rows) _blocks[i] = _blocks[i] with { Row = rows - 1 };
        }
        SortRows();
    }

    public void SetRowHeight(double height)
    {
        if (!double.IsFinite(height) || height is < 58 or > 120) throw new ArgumentOutOfRangeException(nameof(height), Loc.Text("Core_Header_13f27e5b"));
        RowHeight = height;
    }

    public int Add(HeaderBlockDefinition block)
    {
        if (_blocks.Count >= 24) throw new InvalidOperationException(Loc.Text("Core_Header_957eae54"));
        Validate(block);
        _blocks.Add(block with { Id = Guid.NewGuid().ToString("N") });
        var id = _blocks[^1].Id;
        SortRows();
        // The index is found again by the new Id because sorting may move the block away from the
        // end.
        return _blocks.FindIndex(item => item.Id == id);
    }

    public int Update(int index, HeaderBlockDefinition block)
    {
        Validate(block);
        var id = _blocks[index].Id;
        _blocks[index] = block with { Id = id };
        SortRows();
        return _blocks.FindIndex(item => item.Id == id);
    }

    /// <summary>
    /// Moves are limited to one step between neighbours on the same row, so the list stays grouped
    /// by row.
    /// </summary>
    public bool CanMove(int index, int direction) =>
        index >= 0 && index < _blocks.Count && index + direction >= 0 && index + direction < _blocks.Count &&
        (direction == 1 || direction == -1) && _blocks[index].Row == _blocks[index + direction].Row;

    public int Move(int index, int direction)
    {
        if (!CanMove(index, direction)) return index;
        (_blocks[index], _blocks[index + direction]) = (_blocks[index + direction], _blocks[index]);
        return index + direction;
    }

    public int Remove(int index)
    {
        if (index < 0 || index >= _blocks.Count) return -1;
        _blocks.RemoveAt(index);
        // Returns the next selection, which is the same index or the new last one. Removing index
        // 2 of 3 gives 1, and removing the only block gives -1.
        return Math.Min(index, _blocks.Count - 1);
    }

    public HeaderLayoutDocument Capture() => new HeaderLayoutDocument
    {
        Rows = Rows,
        RowHeight = RowHeight,
        Blocks = _blocks.Select(block => block with { }).ToList()
    }.Normalize();

    private void SortRows()
    {
        // OrderBy is stable, so blocks keep their relative order within each row.
        var sorted = _blocks.OrderBy(block => block.Row).ToArray();
        _blocks.Clear();
        _blocks.AddRange(sorted);
    }

    private void Validate(HeaderBlockDefinition block)
    {
        if (block.Kind is not ("Clock" or "Market"))
            throw new ArgumentException(Loc.Text("Core_Header_55083f05"));
        // Row is checked against the current Rows, so Rows must be raised with SetRows before a
        // block can go on a new row.
        if (block.Row < 0 || block.Row >= Rows) throw new ArgumentException(Loc.Text("Core_Header_c89d2442"));
        if (!double.IsFinite(block.Width) || block.Width is < 140 or > 600) throw new ArgumentException(Loc.Text("Core_Header_176024d1"));
        if (block.Label.Length > 80) throw new ArgumentException(Loc.Text("Core_Header_d4eb8ed2"));
    }
}
