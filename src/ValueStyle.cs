/*
 * Records integer rectangles, each tagged with a data-point index, for a cartesian series
 * renderer, and draws each as an outlined, filled rectangle. The collection is emptied with Clear
 * or ClearAndReserve, filled with Add, and drawn by ApplyTo. ApplyTo styles each rectangle with
 * that point's own format when one is found. Otherwise it uses the format of the point label set
 * shared by the whole series.
 */
using System;
using System.Collections.Generic;

internal struct ValueStyle
{
    [System.Reflection.DefaultMember("Item")]
    internal class ValueStyleCollection
    {
        private readonly SeriesRenderer.CartesianRenderer renderer;

        private readonly List<ValueStyle> items;

        [System.Runtime.CompilerServices.SpecialName]
        internal ValueStyle GetItem(int index)
        {
            return this.items[index];
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int Count()
        {
            return this.items.Count;
        }

        internal void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Clearing first makes Count zero. Setting List&lt;T&gt;.Capacity below Count would throw
        /// ArgumentOutOfRangeException, so any non-negative capacity is accepted.
        /// </summary>
        internal void ClearAndReserve(int capacity)
        {
            this.Clear();
            this.items.Capacity = capacity;
        }

        internal void ApplyTo(ChartUpdateContext updateContext)
        {
            int num = this.Count();
            // An empty collection returns without reading the renderer or the point formats.
            if (num > 0)
            {
                RenderContext gpCanvas = updateContext.GetRenderer();
                ChartRecords.ChartRecord.DataPoint.DataPointCollection points = this.renderer.ChartFormat().GetPoints();
                ChartFormat pieValues = points.GetPointLabelSet();
                SpreadsheetGear.Shapes.IFillFormat fillFormat2 = ((SpreadsheetGear.Charts.IChartFormat)pieValues).Fill;
                SpreadsheetGear.Shapes.ILineFormat lineFormat = ((SpreadsheetGear.Charts.IChartFormat)pieValues).Line;
                for (int i = 0; i < num; i++)
                {
                    ValueStyle rect = this.items[i];
                    SpreadsheetGear.Shapes.IFillFormat fill;
                    SpreadsheetGear.Shapes.ILineFormat line;
                    // A null result means the point has no format of its own, so the shared
                    // fallback read before the loop is used.
                    SpreadsheetGear.Charts.IChartFormat chartFormat = points.GetPointWidth(rect.GetIndex(), true, false, false);
                    if (chartFormat != null)
                    {
                        fill = chartFormat.Fill;
                        line = chartFormat.Line;
                    }
                    else
                    {
                        fill = fillFormat2;
                        line = lineFormat;
                    }
                    // The fill is created against the same rectangle it then paints.
                    IntRectangle rect2 = rect.GetMargins();
                    BorderStyle2 fill2 = updateContext.CreateDefaultFill(fill, rect2);
                    LineStyle2 lineUnion = updateContext.CreateLineStyle(line);
                    gpCanvas.OutlineRectangle(fill2, lineUnion, rect2);
                }
            }
        }

        internal void Add(int x, int y, int width, int height, int index)
        {
            // Because ValueStyle is a struct, item is a private copy of empty, and the list stores
            // its own copy.
            ValueStyle item = ValueStyle.empty;
            item.Assign(x, y, width, height, index);
            this.items.Add(item);
        }

        internal ValueStyleCollection(SeriesRenderer.CartesianRenderer renderer)
        {
            this.renderer = renderer;
            this.items = new List<ValueStyle>();
        }
    }

    /// <summary>
    /// Never assigned, so it holds the struct's default value and serves as a blank template for
    /// Add.
    /// </summary>
    internal static readonly ValueStyle empty;

    private IntRectangle bounds;

    private int index;

    [System.Runtime.CompilerServices.SpecialName]
    internal IntRectangle GetMargins()
    {
        return this.bounds;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetIndex()
    {
        return this.index;
    }

    /// <summary>
    /// Assign changes only this value. GetItem returns a copy, so calling Assign on that copy
    /// leaves the stored item unchanged.
    /// </summary>
    internal void Assign(int x, int y, int width, int height, int index)
    {
        this.bounds.SetX(x);
        this.bounds.SetY(y);
        this.bounds.SetWidth(width);
        this.bounds.SetHeight(height);
        this.index = index;
    }
}
