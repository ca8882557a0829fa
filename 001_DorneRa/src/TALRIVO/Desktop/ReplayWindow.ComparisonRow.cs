/*
 * Builds one five-column grid row for a replay comparison, in which each text cell is bound by
 * name to a property of the row's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace TALRIVO.Desktop
{
    public partial class ReplayWindow : Window
    {
        /// <summary>
        /// Each call returns a new grid, and its cells stay empty until a data context with
        /// matching properties is set.
        /// </summary>
        private static Control BuildComparisonRow()
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,130,130,130,160"),
                ColumnSpacing = 10,
                Margin = new Thickness(0, 4, 0, 4)
            };

            grid.Children.Add(CreateComparisonCell("Name", 0));
            grid.Children.Add(CreateComparisonCell("Left", 1));
            grid.Children.Add(CreateComparisonCell("Right", 2));
            grid.Children.Add(CreateComparisonCell("Difference", 3));

            var unit = CreateComparisonCell("Unit", 4);
            unit.Opacity = 0.7;
            grid.Children.Add(unit);

            return grid;
        }

        private static TextBlock CreateComparisonCell(string bindingPath, int column)
        {
            var cell = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(cell, column);
            // ReflectionBinding resolves the path by reflection at runtime, so a mistyped name is
            // not caught at compile time.
            cell.Bind(TextBlock.TextProperty, new ReflectionBinding(bindingPath));
            return cell;
        }
    }
}
