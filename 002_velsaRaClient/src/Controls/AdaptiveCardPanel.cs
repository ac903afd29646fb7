/*
 * Places children in equal-width columns, row by row, with the column count chosen from the
 * available width. Measure sizes every child at the column width with unbounded height and sums
 * each row's tallest child. Arrange repeats the column choice for the final width and places
 * children using the heights that measure recorded. Changing any of the three properties re-runs
 * measure.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace velsaRa.Client.Controls;

/// <summary>
/// Lays its children out in equal columns: as many as fit at <see cref="MinColumnWidth"/>, at most
/// <see cref="MaxColumns"/>, at least one; each row is as tall as its tallest child.
/// </summary>
public sealed partial class AdaptiveCardPanel : Panel
{
    private int _maxColumns = 2;
    private double _minColumnWidth = 220;
    private double _spacing = 12;

    public int MaxColumns { get => _maxColumns; set { _maxColumns = value; InvalidateMeasure(); } }

    public double MinColumnWidth { get => _minColumnWidth; set { _minColumnWidth = value; InvalidateMeasure(); } }

    /// <summary>Gap between columns and between rows.</summary>
    public double Spacing { get => _spacing; set { _spacing = value; InvalidateMeasure(); } }

    /// <summary>
    /// Adding one Spacing to the width allows for there being one gap fewer than columns. For
    /// example, width 700, spacing 12 and minimum 220 give 712 / 232 = 3.07, which truncates to 3
    /// and is then clamped to MaxColumns 2. Math.Max keeps at least one column even when MaxColumns
    /// is zero or negative.
    /// </summary>
    private int Columns(double width) => double.IsInfinity(width)
        ? Math.Max(1, MaxColumns)
        : Math.Clamp((int)((width + Spacing) / (MinColumnWidth + Spacing)), 1, Math.Max(1, MaxColumns));

    /// <summary>
    /// Shares out the width left after the gaps: 700 wide, 2 columns and spacing 12 give (700 − 12)
    /// / 2 = 344.
    /// </summary>
    private double ColumnWidth(double width, int columns) => double.IsInfinity(width)
        ? MinColumnWidth
        : Math.Max(0, (width - (columns - 1) * Spacing) / columns);

    protected override Size MeasureOverride(Size availableSize)
    {
        int columns = Columns(availableSize.Width);
        double columnWidth = ColumnWidth(availableSize.Width, columns);
        foreach (var child in Children)
        {
            child.Measure(new Size(columnWidth, double.PositiveInfinity));
        }

        double height = RowHeights(columns).Sum() + Math.Max(0, RowCount(columns) - 1) * Spacing;
        double width = double.IsInfinity(availableSize.Width) ? columns * columnWidth + (columns - 1) * Spacing : availableSize.Width;
        return new Size(width, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        int columns = Columns(finalSize.Width);
        double columnWidth = ColumnWidth(finalSize.Width, columns);
        var rows = RowHeights(columns);
        double top = 0;
        for (int i = 0; i < Children.Count; i++)
        {
            int row = i / columns, column = i % columns;
            if (column == 0 && row > 0)
            {
                top += rows[row - 1] + Spacing;
            }

            Children[i].Arrange(new Rect(column * (columnWidth + Spacing), top, columnWidth, rows[row]));
        }

        return finalSize;
    }

    /// <summary>
    /// Ceiling division: 5 children in 2 columns give 3 rows, and no children give 0 rows and a
    /// measured height of 0.
    /// </summary>
    private int RowCount(int columns) => (Children.Count + columns - 1) / columns;

    private double[] RowHeights(int columns)
    {
        var rows = new double[RowCount(columns)];
        for (int i = 0; i < Children.Count; i++)
        {
            rows[i / columns] = Math.Max(rows[i / columns], Children[i].DesiredSize.Height);
        }

        return rows;
    }
}
