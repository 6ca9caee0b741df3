/*
 * Lays out a fixed grid of twelve shape buttons, three rows of four, and maps each button's index
 * to a shape type chosen by the current category. The generic PickerGrid base builds its item list
 * once, during construction, by calling the derived CreateItems. It then offers drawing, resetting
 * and checked-item lookup over that list. AutoShapePicker keeps the category in its own field, so
 * switching the category changes what GetShapeType returns without rebuilding or moving any item.
 */
using System.Collections.Generic;
using System.Drawing;
using SpreadsheetGear.Shapes;

internal class AutoShapePicker : PickerGrid<AutoShapePickerItem>
{
    // Fields
    private const int RowCount = 3;
    private const int ColumnCount = 4;
    private const int ItemCount = 12;
    /// <summary>
    /// Sized to hold exactly the grid CreateItems builds: four buttons across and three down, plus
    /// a margin on each side. With a margin of 2 and a button size of 20 this gives 84 by 64.
    /// </summary>
    internal static readonly Size PickerSize = new Size(((ControlHelper.AutoShapePickerButtonSize * 4) + (ControlHelper.DefaultPickerMargin * 2)), ((ControlHelper.AutoShapePickerButtonSize * 3) + (ControlHelper.DefaultPickerMargin * 2)));
    private Hint category;

    // Methods
    internal AutoShapePicker()
    {
        // The base constructor has already built the items through CreateItems before this runs.
        // CreateItems never reads the category, so the items do not depend on it.
        this.SetCategory(Hint.Prefer);
    }

    internal override List<AutoShapePickerItem> CreateItems()
    {
        List<AutoShapePickerItem> list = new List<AutoShapePickerItem>(12);
        int num = ControlHelper.DefaultPickerMargin;
        int y = ControlHelper.DefaultPickerMargin;
        // num3 is the column within the current row. When it reaches 4, the position wraps to the
        // left margin one row down.
        int num3 = 0;
        int num4 = 0;
        for (int i = 0; i < 12; i++)
        {
            AutoShapePickerItem item = new AutoShapePickerItem(this, i);
            // Index 5 lands in the second row and second column: x is the margin plus one button
            // width, and y is the margin plus one button height.
            item.SetBounds(new Rectangle(num, y, ControlHelper.AutoShapePickerButtonSize, ControlHelper.AutoShapePickerButtonSize));
            num += ControlHelper.AutoShapePickerButtonSize;
            if (++num3 >= 4)
            {
                num3 = 0;
                num = ControlHelper.DefaultPickerMargin;
                y += ControlHelper.AutoShapePickerButtonSize;
                num4++;
            }
            list.Add(item);
        }
        return list;
    }

    /// <summary>
    /// The category picks one of three sets of twelve shapes, and the index picks a shape within
    /// that set. Any Hint value other than None and Require falls to the Prefer set. An index
    /// outside 0 to 11 yields the set's first shape. Every inner case returns, so control never
    /// falls from one category into the next.
    /// </summary>
    internal AutoShapeType GetShapeType(int index)
    {
        switch (this.GetCategory())
        {
            case Hint.Prefer:
            default:
                switch (index)
                {
                    case 0:
                    default:
                        return AutoShapeType.Rectangle;

                    case 1:
                        return AutoShapeType.Parallelogram;

                    case 2:
                        return AutoShapeType.Trapezoid;

                    case 3:
                        return AutoShapeType.Diamond;

                    case 4:
                        return AutoShapeType.Oval;

                    case 5:
                        return AutoShapeType.Arc;

                    case 6:
                        return AutoShapeType.IsoscelesTriangle;

                    case 7:
                        return AutoShapeType.RightTriangle;

                    case 8:
                        return AutoShapeType.Octagon;

                    case 9:
                        return AutoShapeType.Hexagon;

                    case 10:
                        return AutoShapeType.RegularPentagon;

                    case 11:
                        return AutoShapeType.Cross;
                }

            // The None set holds six plain arrows, then their callout forms from index 6 on, in
            // the same direction order.
            case Hint.None:
                switch (index)
                {
                    case 0:
                    default:
                        return AutoShapeType.RightArrow;

                    case 1:
                        return AutoShapeType.LeftArrow;

                    case 2:
                        return AutoShapeType.UpArrow;

                    case 3:
                        return AutoShapeType.DownArrow;

                    case 4:
                        return AutoShapeType.LeftRightArrow;

                    case 5:
                        return AutoShapeType.UpDownArrow;

                    case 6:
                        return AutoShapeType.RightArrowCallout;

                    case 7:
                        return AutoShapeType.LeftArrowCallout;

                    case 8:
                        return AutoShapeType.UpArrowCallout;

                    case 9:
                        return AutoShapeType.DownArrowCallout;

                    case 10:
                        return AutoShapeType.LeftRightArrowCallout;

                    case 11:
                        return AutoShapeType.UpDownArrowCallout;
                }

            // The Require set holds only flowchart shapes.
            case Hint.Require:
                switch (index)
                {
                    case 0:
                    default:
                        return AutoShapeType.FlowchartManualInput;

                    case 1:
                        return AutoShapeType.FlowchartOffpageConnector;

                    case 2:
                        return AutoShapeType.FlowchartPreparation;

                    case 3:
                        return AutoShapeType.FlowchartConnector;

                    case 4:
                        return AutoShapeType.FlowchartProcess;

                    case 5:
                        return AutoShapeType.FlowchartDecision;

                    case 6:
                        return AutoShapeType.FlowchartData;

                    case 7:
                        return AutoShapeType.FlowchartManualOperation;

                    case 8:
                        return AutoShapeType.FlowchartExtract;

                    case 9:
                        return AutoShapeType.FlowchartMerge;

                    case 10:
                        return AutoShapeType.FlowchartCollate;

                    case 11:
                        return AutoShapeType.FlowchartSort;
                }
        }
    }

    internal override int NavigateIndex(int index, bool A_1, bool A_2)
    {
        // Passes the same row count 3 and column count 4 that the layout uses, and forwards both
        // flags unchanged.
        return ControlHelper.NavigateGrid(index, 3, 4, A_1, A_2);
    }

    // Properties
    internal Hint GetCategory()
    {
        return this.category;
    }

    internal void SetCategory(Hint hint)
    {
        this.category = hint;
    }
}

/// <summary>
/// Base for a picker's item collection. The derived class supplies the items and the index
/// navigation rule.
/// </summary>
internal abstract class PickerGrid<T> where T: PickerItem
{
    // Fields
    private List<T> items;

    // Methods
    internal PickerGrid()
    {
        // Calls the abstract CreateItems from the base constructor. Overrides therefore run before
        // the derived constructor body and must not depend on anything that body sets.
        this.Initialize();
    }

    internal abstract List<T> CreateItems();
    internal abstract int NavigateIndex(int A_0, bool A_1, bool A_2);
    internal virtual void Reset()
    {
        this.ResetItems();
    }

    /// <summary>
    /// Draws items in list order and forwards A_1 to each item as its showChecked flag.
    /// </summary>
    internal virtual void DrawItems(Graphics graphics, bool A_1)
    {
        foreach (T local in this.GetItems())
        {
            local.Draw(graphics, A_1);
        }
    }

    protected virtual void ResetItems()
    {
        // This guard matters on the first call from Initialize, which happens before any list
        // exists.
        if (this.items != null)
        {
            foreach (T local in this.GetItems())
            {
                local.ResetState();
            }
        }
    }

    protected void Initialize()
    {
        // Resets the current items first, then replaces the whole list with a new one from
        // CreateItems.
        this.ResetItems();
        this.items = this.CreateItems();
    }

    // Properties
    internal List<T> GetItems()
    {
        return this.items;
    }

    /// <summary>
    /// Returns the first checked item in list order. It returns null when none is checked, because
    /// T is a class.
    /// </summary>
    internal T GetCheckedItem()
    {
        foreach (T local in this.GetItems())
        {
            if (local.GetChecked())
            {
                return local;
            }
        }
        return default(T);
    }
}
