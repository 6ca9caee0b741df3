/*
 * Adapts one chart, on a worksheet shape or a chart sheet, to the public chart interfaces, and
 * reads and writes it as XML chartSpace or as binary records. Public setters call RequireWorksheet
 * or Require3D, validate, update a part such as view3D, the groups or the series, then call
 * MarkDirty. MarkDirty passes effect flags to SetDirtyFlags and registers the chart with its
 * worksheet. Those flags drop two lazily rebuilt caches: the ChartLayout type summary on Reflect
 * and the render layout on Bevel. Loading starts with ApplyChartType to restore defaults, then
 * fills parts through loader classes or the ReadChartBody record loop.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Charts;

internal class ChartAdapter : IPrintable, IChart
{
    #region Fields

    /// <summary>
    /// Owning sheet, used for access checks, the calc context and the workbook settings. Close sets
    /// it to null, so the adapter cannot be used after Close.
    /// </summary>
    private Worksheet2 worksheet;
    /// <summary>
    /// For a chart sheet this is the sheet's own page setup. An embedded chart gets a separate
    /// instance built in the constructor, and only that case writes printSettings to XML.
    /// </summary>
    private Worksheet2.PageSetup2 pageSetup;
    private DrawingTypes.ShapeImpl shape;
    private ChartContext.ChartGroupCollection chartGroups;
    private ChartRecords.SeriesCollection seriesCollection;
    /// <summary>
    /// Axis groups of the chart. Their count is kept equal to the chart group count by the
    /// ChartType setter, and it is set from AxesUsed during a binary load.
    /// </summary>
    private global::Axes.AxesImpl axes;
    private ChartArea2 chartArea;
    /// <summary>
    /// Plot area part. Its layout decides HasManualLayout and the ShtProps manual-layout bit, and
    /// its inner layout carries the AxisParent data.
    /// </summary>
    private ChartDebugView plotArea;
    /// <summary>
    /// The three walls share one class and differ only by the Balance kind given in the
    /// constructor. That kind picks the default fill and line style.
    /// </summary>
    private WallImpl floor;
    private WallImpl backWall;
    private WallImpl sideWall;
    /// <summary>
    /// Selection state, reset to the chart area by ApplyChartType.
    /// </summary>
    private SelectionState selection;
    /// <summary>
    /// Lazily built ChartLayout summary (chart type, kind, per-axis-group info). SetDirtyFlags
    /// clears it on Reflect, and GetLayout rebuilds it from the current chart groups.
    /// </summary>
    private ChartLayout layout;
    /// <summary>
    /// Render layout, built by EnsureChartHost when it is null. SetDirtyFlags clears it on Bevel,
    /// and Close clears it as well.
    /// </summary>
    private global::ChartLayout renderLayout;
    /// <summary>
    /// 3-D settings. The chart counts as 3-D only while view3D reports IsPresent, and every 3-D
    /// property setter checks this through Require3D.
    /// </summary>
    private View3D view3D;
    /// <summary>
    /// Optional parts: chartTitle, legend and dataTable are null when absent. The Has* properties
    /// and the writers test for null instead of keeping separate flags.
    /// </summary>
    private ChartTitleAdapter chartTitle;
    private ChartLegend legend;
    private DataTable2 dataTable;
    private SpreadsheetGear.Charts.DisplayBlanksAs displayBlanksAs;
    /// <summary>
    /// Holds Charts while a load is running (IsLoading). Otherwise it gathers Values and Formats
    /// marks from SetDirtyFlags, which OnRecalculate reads to decide whether to re-render.
    /// </summary>
    private ExportFlags exportFlags;
    /// <summary>
    /// Stored from ShtProps or plotVisOnly and written back unchanged. ApplyChartType sets it to
    /// true unless the Execute flag is given.
    /// </summary>
    private bool plotVisibleOnly;
    /// <summary>
    /// Chart-sheet sizing choice from ShtProps. ChartArea2.ReadBounds uses it to pick between the
    /// read size and the current size.
    /// </summary>
    private bool notSizeWithWindow;
    /// <summary>
    /// Snapshot of the calc context version and engine calc id taken by RefreshSeriesCache. A
    /// mismatch means data labels must be applied again, and ResetCopyCounters zeroes both values
    /// to force that.
    /// </summary>
    private long lastVersion;
    private int lastCalcId;
    /// <summary>
    /// Raw value of the Units record, kept only so WriteChartBody can write it back.
    /// </summary>
    private ushort chartUnits;
    /// <summary>
    /// Plot growth factors kept as doubles. The binary form stores them as 16.16 fixed point, read
    /// divided by 65536 and written multiplied by 65536, and ApplyChartType resets them to 1.
    /// </summary>
    private double scaleX;
    private double scaleY;

    #endregion

    #region Interface property implementations

    /// <summary>
    /// The getter reads the flag even for a 2-D chart. The setter throws through Require3D when no
    /// 3-D view is present.
    /// </summary>
    public bool AutoScaling
    {
        get
        {
            return view3D.IsAutoScaling();
        }
        set
        {
            Require3D();
            view3D.SetAutoScaling(value);
            // Blur alone sets the Values export mark and leaves both cached layouts in place.
            MarkDirty(CellEventKind.const_14, EffectFlags.Blur);
        }
    }

    public IAxes Axes
    {
        get
        {
            return axes;
        }
    }

    public IWalls BackWall
    {
        get
        {
            return backWall;
        }
    }

    public IChartArea ChartArea
    {
        get
        {
            return chartArea;
        }
    }

    public IChartGroups ChartGroups
    {
        get
        {
            return chartGroups;
        }
    }

    public IChartTitle ChartTitle
    {
        get
        {
            return chartTitle;
        }
    }

    /// <summary>
    /// The getter returns the type cached in ChartLayout, so after a change it reflects the groups
    /// only once SetDirtyFlags has dropped that cache.
    /// </summary>
    public SpreadsheetGear.Charts.ChartType ChartType
    {
        get
        {
            RequireWorksheet();
            return GetLayout().GetChartType();
        }
        set
        {
            RequireWorksheet();
            // Validation runs before any group or series is touched, so a rejected type or series
            // count leaves the chart unchanged.
            ChartPositionHelper.ValidateChartType(value, false);
            ChartPositionHelper.ValidateSeriesCountForChartType(value, seriesCollection.Count);

            // Volume stock types are stored as two groups. A ColumnClustered group on axis group 0
            // holds the first series, and a StockOHLC or StockHLC group on axis group 1 holds the
            // rest. ChartLayout's constructor maps a two-group chart (first group of
            // ChartKind.Column, second a stock type) back to StockVOHLC or StockVHLC.
            if (value == SpreadsheetGear.Charts.ChartType.StockVHLC || value == SpreadsheetGear.Charts.ChartType.StockVOHLC)
            {
                SpreadsheetGear.Charts.ChartType chartType1 = SpreadsheetGear.Charts.ChartType.ColumnClustered;
                SpreadsheetGear.Charts.ChartType chartType2 = value == SpreadsheetGear.Charts.ChartType.StockVOHLC
                    ? SpreadsheetGear.Charts.ChartType.StockOHLC
                    : SpreadsheetGear.Charts.ChartType.StockHLC;

                // make two axis groups ...
                axes.SetGroupCount(2);
                // Chart groups are sized to match the axis groups, so group index 1 exists when
                // the stock group is configured on axis group 1.
                chartGroups.SetGroupCount(2);

                ChartContext chartGroup1 = chartGroups.GetChartGroupList()[0];
                ChartContext chartGroup2 = chartGroups.GetChartGroupList()[1];

                // first series goes to the primary group, the rest to the secondary group ...
                List<ChartRecords> series = seriesCollection.SeriesList();
                int seriesCount = series.Count;
                // With four series, series 0 gets index 0 and series 1 to 3 get index 1, which
                // places the volume column on the primary group and the prices on the secondary
                // one.
                series[0].SetIndex(0);
                for (int i = 1; i < seriesCount; ++i)
                    series[i].SetIndex(1);
                // Groups are flagged after every series has its new index and before
                // ConfigureChartType runs on each group.
                chartGroups.ApplyChangeFlagsToGroups(ShadowFlags.Outer);

                chartGroup1.ConfigureChartType(chartType1, 0);
                chartGroup2.ConfigureChartType(chartType2, 1);
            }
            else
            {
                // make only one axis group ...
                axes.SetGroupCount(1);
                // Any secondary axis and chart group from an earlier combination or volume-stock
                // type is dropped here.
                chartGroups.SetGroupCount(1);

                ChartContext chartGroup = chartGroups.GetChartGroupList()[0];

                // put all series in primary chart group ...
                List<ChartRecords> series = seriesCollection.SeriesList();
                int seriesCount = series.Count;
                for (int i = 0; i < seriesCount; ++i)
                    series[i].SetIndex(0);
                chartGroups.ApplyChangeFlagsToGroups(ShadowFlags.Outer);

                chartGroup.ConfigureChartType(value, 0);
            }

            // The same type always goes through the full group rebuild above, even when it is
            // unchanged; the event kind marks this as a structural change.
            MarkDirty(CellEventKind.const_13, EffectFlags.AllEffect);
        }
    }

    public IDataTable DataTable
    {
        get
        {
            RequireWorksheet();
            // Doughnut, pie, radar, scatter and surface kinds report no data table support, so
            // this returns null even if a dataTable object still exists.
            if (!GetLayout().SupportsDataTable())
                return null;
            return dataTable;
        }
    }

    public double DepthPercent
    {
        get
        {
            return view3D.GetDepthPercent();
        }
        set
        {
            Require3D();
            // The value is range-checked as a double and then truncated by the short cast. For
            // example, 150.7 is stored as 150, and 2000.5 is rejected.
            ChartPositionHelper.ValidateDoubleRange(value, 1, 2000, "DepthPercent");
            view3D.SetDepthPercent((short)value);
            MarkDirty(CellEventKind.const_14, EffectFlags.Blur);
        }
    }

    public SpreadsheetGear.Charts.DisplayBlanksAs DisplayBlanksAs
    {
        get
        {
            return displayBlanksAs;
        }
        set
        {
            RequireWorksheet();
            // Blur and Bevel together mark values for export and drop the render layout, since
            // blanks change what is drawn.
            ChartPositionHelper.ValidateDisplayBlanksAs(value);
            displayBlanksAs = value;
            MarkDirty(CellEventKind.const_12, EffectFlags.Blur | EffectFlags.Bevel);
        }
    }

    public double Elevation
    {
        get
        {
            return view3D.GetElevation();
        }
        set
        {
            // Require3D runs first, so a 2-D chart throws before the kind is looked up.
            Require3D();

            int minElevation;
            bool updateGroup = false;
            // Pie3D allows elevations from 0 to 90; every other kind allows -90 to 90. Surface
            // also reflags the first group after the change.
            switch (GetChartKind())
            {
                case ChartKind.Surface:
                    minElevation = -90;
                    updateGroup = true;
                    break;

                case ChartKind.Pie3D:
                    minElevation = 0;
                    break;

                default:
                    minElevation = -90;
                    break;
            }
            // For example, Pie3D rejects -10, while Column3D accepts it. 45.9 passes and is stored
            // as 45.
            ChartPositionHelper.ValidateDoubleRange(value, minElevation, 90, "Elevation");

            view3D.SetElevation((short)value);

            if (updateGroup)
                GetFirstChartGroup().ApplyChangeFlags(ShadowFlags.Inner);

            // Reflect drops the cached ChartLayout, so the kind and type are re-derived after an
            // elevation change.
            MarkDirty(CellEventKind.const_14, EffectFlags.Blur | EffectFlags.Reflect);
        }
    }

    public IFloor Floor
    {
        get
        {
            return floor;
        }
    }

    public double GapDepth
    {
        get
        {
            return view3D.GetGapDepth();
        }
        set
        {
            Require3D();
            ChartPositionHelper.ValidateDoubleRange(value, 0, 500, "GapDepth");
            view3D.SetGapDepth((short)value);
            // NoneEffect still registers the chart with the worksheet through MarkDirty, but it
            // changes no cached layout or export mark.
            MarkDirty(CellEventKind.const_14, EffectFlags.NoneEffect);
        }
    }

    public IHasAxis HasAxis
    {
        get
        {
            return axes;
        }
    }

    public bool HasDataTable
    {
        get
        {
            RequireWorksheet();
            // Both conditions are needed: switching to a pie chart hides an existing table without
            // removing it.
            return GetLayout().SupportsDataTable() && dataTable != null;
        }
        set
        {
            RequireWorksheet();

            // Setting the same value, or any value on a kind without table support, does nothing
            // and does not mark the chart dirty.
            if (GetLayout().SupportsDataTable() && HasDataTable != value)
            {
                if (value)
                    GetOrCreateDataTable(true);
                else
                    RemoveDataTable();

                MarkDirty(CellEventKind.const_13, EffectFlags.Blur | EffectFlags.Emboss);
            }
        }
    }

    public bool HasLegend
    {
        get
        {
            return legend != null;
        }
        set
        {
            RequireWorksheet();

            // Only a real change creates or releases the legend, so repeated assignments keep an
            // existing legend's formatting.
            if (HasLegend != value)
            {
                if (value)
                    GetOrCreateLegend(true);
                else
                    RemoveLegend();

                // Bevel is included because adding or removing a legend changes the rendered
                // layout.
                MarkDirty(CellEventKind.const_13, EffectFlags.Blur | EffectFlags.Bevel | EffectFlags.Emboss);
            }
        }
    }

    public bool HasTitle
    {
        get
        {
            return chartTitle != null;
        }
        set
        {
            RequireWorksheet();

            if (HasTitle != value)
            {
                if (value)
                    GetOrCreateTitle(true, true);
                else
                    RemoveTitle();

                MarkDirty(CellEventKind.const_13, EffectFlags.Blur | EffectFlags.Emboss);
            }
        }
    }

    public double HeightPercent
    {
        get
        {
            return view3D.GetHeightPercent();
        }
        set
        {
            Require3D();
            // For example, 4 is rejected and 499.9 is stored as 499.
            ChartPositionHelper.ValidateDoubleRange(value, 5, 500, "HeightPercent");
            view3D.SetHeightPercent((short)value);
            MarkDirty(CellEventKind.const_14, EffectFlags.Blur);
        }
    }

    public ILegend Legend
    {
        get
        {
            return legend;
        }
    }

    public IPageSetup PageSetup
    {
        get
        {
            return pageSetup;
        }
    }

    public double Perspective
    {
        get
        {
            return view3D.GetPerspective();
        }
        set
        {
            Require3D();

            // Values are ignored without error while right-angle axes are on. Callers must set
            // RightAngleAxes to false before Perspective takes effect.
            if (view3D.IsPerspective())
            {
                ChartPositionHelper.ValidateDoubleRange(value, 0, 200, "Perspective");
                view3D.SetPerspective((short)value);
                MarkDirty(CellEventKind.const_14, EffectFlags.Blur);
            }
        }
    }

    public IPlotArea PlotArea
    {
        get
        {
            return plotArea;
        }
    }

    public bool PlotVisibleOnly
    {
        get
        {
            return plotVisibleOnly;
        }
        set
        {
            RequireWorksheet();
            plotVisibleOnly = value;
            MarkDirty(CellEventKind.const_12, EffectFlags.Blur | EffectFlags.Emboss);
        }
    }

    public bool RightAngleAxes
    {
        get
        {
            // Right-angle axes and perspective share one flag bit in View3D, so this is always the
            // inverse of IsPerspective.
            return !view3D.IsPerspective();
        }
        set
        {
            Require3D();
            view3D.SetPerspectiveFlag(!value);
            MarkDirty(CellEventKind.const_14, EffectFlags.Blur);
        }
    }

    public double Rotation
    {
        get
        {
            RequireWorksheet();

            // The getter uses RequireWorksheet rather than Require3D, so a 2-D pie or doughnut can
            // still report its slice angle. Combination charts always fall through to the 3-D
            // rotation.
            if (HasSingleChartGroup())
            {
                // For single-group charts of kinds Doughnut, Pie and Pie3D, the angle is the
                // first group's FirstSliceAngle, not the 3-D rotation.
                switch (GetChartKind())
                {
                    case ChartKind.Doughnut:
                    case ChartKind.Pie:
                    case ChartKind.Pie3D:
                        return GetFirstChartGroup().FirstSliceAngle;
                }
            }

            return view3D.GetRotation();
        }
        set
        {
            Require3D();

            bool angleUpdated = false;
            bool updateGroup = false;
            // Unlike the getter, the setter checks only Pie3D. A 2-D pie fails in Require3D before
            // reaching this switch.
            switch (GetChartKind())
            {
                case ChartKind.Surface:
                    updateGroup = true;
                    break;

                // Pie3D stores the angle on the group and skips the 0 to 360 check, view3D and
                // MarkDirty here.
                case ChartKind.Pie3D:
                    GetFirstChartGroup().FirstSliceAngle = value;
                    angleUpdated = true;
                    break;
            }

            if (!angleUpdated)
            {
                // For example, 370 is rejected, and 359.5 is stored as 359.
                ChartPositionHelper.ValidateDoubleRange(value, 0, 360, "Rotation");

                view3D.SetRotation((short)value);

                if (updateGroup)
                    GetFirstChartGroup().ApplyChangeFlags(ShadowFlags.Inner);

                MarkDirty(CellEventKind.const_14, EffectFlags.Blur | EffectFlags.Reflect);
            }
        }
    }

    public ISeriesCollection SeriesCollection
    {
        get
        {
            return seriesCollection;
        }
    }

    public ISheet Sheet
    {
        get
        {
            // Returns the owning worksheet's sheet view.
            return GetWorksheet().SheetView();
        }
    }

    public IWalls SideWall
    {
        get
        {
            return sideWall;
        }
    }

    #endregion

    #region Interface method implementations

    /// <summary>
    /// Builds series from a single-area range. The top-left, top-right and bottom-left cells decide
    /// whether the first row and first column hold names or categories. The rest is data, one
    /// series per column or row, or per pair of them for bubble charts (values, then sizes). Slots
    /// are filled by index through GetOrAddSeries, and the collection is then resized to the filled
    /// count.
    /// </summary>
    public void SetSourceData(IRange source, RowCol plotBy)
    {
        RequireWorksheet();

        ChartPositionHelper.ValidateRowCol(plotBy);

        if (source.AreaCount != 1)
            ChartPositionHelper.ThrowInvalidOperation("Source data range must be a single range.");

        // The source range's own sheet supplies the values and formats read below. It is cast to
        // Worksheet2, so it must be a sheet of this implementation.
        Worksheet2 sheet = (Worksheet2)source.Worksheet;

        // handle entire row(s) or column(s) ...
        if (source.IsEntireColumns || source.IsEntireRows)
        {
            // expand to used range ...
            IRange usedRange = sheet.UsedRange;

            int rowIndex, rowIndex0;
            if (source.IsEntireColumns)
            {
                rowIndex = usedRange.Row;
                rowIndex0 = rowIndex + usedRange.RowCount - 1;
            }
            else
            {
                rowIndex = source.Row;
                rowIndex0 = rowIndex + source.RowCount - 1;
            }

            int colIndex, colIndex0;
            if (source.IsEntireRows)
            {
                colIndex = usedRange.Column;
                colIndex0 = colIndex + usedRange.ColumnCount - 1;
            }
            else
            {
                colIndex = source.Column;
                colIndex0 = colIndex + source.ColumnCount - 1;
            }

            // All later corner reads and sub-ranges use this bounded range, never the whole-column
            // original.
            source = sheet.Cells[rowIndex, colIndex, rowIndex0, colIndex0];
        }

        int rowIndex1 = source.Row;
        int colIndex1 = source.Column;
        int rowCount = source.RowCount;
        int colCount = source.ColumnCount;
        int rowIndex2 = rowIndex1 + rowCount - 1;
        int colIndex2 = colIndex1 + colCount - 1;
        int nameRowCount = 0;
        int nameColCount = 0;
        // These are relative last indexes within source, used as the end bounds of the sub-range
        // indexers below.
        int lastNameRowIndex = rowCount - 1;
        int lastNameColIndex = colCount - 1;
        IRange dataRange;
        IRange categoryRange = null;
        IRange seriesNameRange = null;

        SpreadsheetGear.Advanced.Cells.IValues values = sheet;
        // a, b and c are the top-left, top-right and bottom-left cells. They are read through the
        // IValues view and are null for empty cells.
        SpreadsheetGear.Advanced.Cells.IValue a = values[rowIndex1, colIndex1];
        SpreadsheetGear.Advanced.Cells.IValue b = values[rowIndex1, colIndex2];
        SpreadsheetGear.Advanced.Cells.IValue c = values[rowIndex2, colIndex1];
        NumberFormat2 format1 = sheet.GetCellStyle(rowIndex1, colIndex2);
        NumberFormat2 format2 = sheet.GetCellStyle(rowIndex2, colIndex1);

        // An empty top-left cell counts as a header corner. The other two corners count as text
        // when they hold text or when their number format satisfies StartsWithNumberOrLiteral.
        bool aNull = a == null;
        bool bIsText = b != null && (b.Type == SpreadsheetGear.Advanced.Cells.ValueType.Text || format1.StartsWithNumberOrLiteral());
        bool cIsText = c != null && (c.Type == SpreadsheetGear.Advanced.Cells.ValueType.Text || format2.StartsWithNumberOrLiteral());

        // Both checks look only at the first chart group, so a combination chart follows its first
        // group's settings.
        bool dateCategories = GetFirstChartGroup().IsCategoryAxisDate();
        bool isBubble = GetFirstChartGroup().IsBubble();
        if (plotBy == RowCol.Columns)
        {
            // series are distributed across columns ...
            if (colCount > 1 && (aNull || cIsText || dateCategories))
            {
                if (isBubble)
                {
                    if (colCount % 2 == 1)
                        nameColCount++;
                }
                else
                {
                    nameColCount++;
                }
            }

            // A header row of series names is taken when the top-left cell is empty or the
            // top-right cell is text.
            if (rowCount > 1 && (aNull || bIsText))
                nameRowCount++;

            // The source indexer takes relative row and column bounds, so dataRange skips the name
            // row and name column found above.
            dataRange = source[nameRowCount, nameColCount, lastNameRowIndex, lastNameColIndex];
            if (nameColCount > 0)
                categoryRange = source[nameRowCount, 0, lastNameRowIndex, 0];
            if (nameRowCount > 0)
                seriesNameRange = source[0, nameColCount, 0, lastNameColIndex];

            int dataRowCount = dataRange.RowCount;
            int dataColCount = dataRange.ColumnCount;
            int seriesCount = 0;
            // For bubbles, the loop body advances i a second time to take the sizes column. With
            // three data columns, series one gets columns 0 and 1, series two gets column 2 and no
            // sizes.
            for (int i = 0; i < dataColCount; ++i)
            {
                IRange name = null;
                if (seriesNameRange != null)
                    name = seriesNameRange[0, i, 0, i];

                IRange vals = dataRange[0, i, dataRowCount - 1, i];

                IRange sizes = null;
                if (isBubble && ++i < dataColCount)
                    sizes = dataRange[0, i, dataRowCount - 1, i];

                // Existing series objects are reused by index and get new ranges, so their
                // formatting survives a change of source.
                seriesCollection.GetOrAddSeries(seriesCount++).SetRangesFromRanges(name, categoryRange, vals, sizes);
            }
            // Series left over from a larger earlier source are dropped here, and missing ones
            // were already added by GetOrAddSeries.
            seriesCollection.ResizeSeries(seriesCount);
        }
        else
        {
            // series are distributed across rows ...
            if (rowCount > 1 && (aNull || bIsText || dateCategories))
            {
                if (isBubble)
                {
                    if (rowCount % 2 == 1)
                        nameRowCount++;
                }
                else
                {
                    nameRowCount++;
                }
            }

            // A name column is taken when the top-left cell is empty or the bottom-left cell is
            // text.
            if (colCount > 1 && (aNull || cIsText))
                nameColCount++;

            dataRange = source[nameRowCount, nameColCount, lastNameRowIndex, lastNameColIndex];
            // In row mode the first column holds series names and the first row holds categories,
            // the reverse of the column branch.
            if (nameColCount > 0)
                seriesNameRange = source[nameRowCount, 0, lastNameRowIndex, 0];
            if (nameRowCount > 0)
                categoryRange = source[0, nameColCount, 0, lastNameColIndex];

            int dataRowCount = dataRange.RowCount;
            int dataColCount = dataRange.ColumnCount;
            int seriesCount = 0;
            // Each data row becomes one series. For bubbles, the row after it is consumed as sizes
            // through the second increment of i.
            for (int i = 0; i < dataRowCount; ++i)
            {
                IRange name = null;
                if (seriesNameRange != null)
                    name = seriesNameRange[i, 0, i, 0];

                IRange vals = dataRange[i, 0, i, dataColCount - 1];

                IRange sizes = null;
                if (isBubble && ++i < dataRowCount)
                    sizes = dataRange[i, 0, i, dataColCount - 1];

                seriesCollection.GetOrAddSeries(seriesCount++).SetRangesFromRanges(name, categoryRange, vals, sizes);
            }
            seriesCollection.ResizeSeries(seriesCount);
        }

        // Blur and Emboss mark both values and formats for export after new ranges are assigned.
        MarkDirty(CellEventKind.const_13, EffectFlags.Blur | EffectFlags.Emboss);
    }

    #endregion

    #region Internal properties

    internal global::Axes.AxesImpl GetAxesImpl()
    {
        return axes;
    }

    internal WallImpl GetBackWall()
    {
        return backWall;
    }

    internal ChartArea2 GetChartArea()
    {
        return chartArea;
    }

    internal ChartContext.ChartGroupCollection GetChartGroups()
    {
        return chartGroups;
    }

    /// <summary>
    /// Comes from the cached ChartLayout, so the kind is that of the first chart group.
    /// </summary>
    internal ChartKind GetChartKind()
    {
        return GetLayout().GetChartKind();
    }

    internal ChartLayout.SeriesGroupInfo GetGroupInfo(int axisGroup)
    {
        return GetLayout().GetGroupInfo(axisGroup);
    }

    /// <summary>
    /// Lazily built, so any caller that reads kind or type after a Reflect-flagged change sees
    /// fresh values.
    /// </summary>
    internal ChartLayout GetLayout()
    {
        EnsureLayout();
        return layout;
    }

    internal void EnsureLayout()
    {
        if (layout == null)
            layout = new ChartLayout(this);
    }

    /// <summary>
    /// These helpers all go through GetRenderLayout, so each call may refresh the series cache
    /// first.
    /// </summary>
    internal global::ChartLayout.AxisGroup2 GetAxisGroup(int axisGroup, bool create)
    {
        return GetRenderLayout().GetAxisGroup(axisGroup, create);
    }

    internal global::ChartLayout.SeriesLayout GetSeriesLayout(int index, bool create)
    {
        return GetRenderLayout().GetSeriesLayout(index, create);
    }

    internal global::ChartLayout.LegendEntries.LegendEntry.LegendEntryCollection GetLegendEntries(bool create)
    {
        return GetRenderLayout().GetLegendEntries(create);
    }

    /// <summary>
    /// RefreshSeriesCache runs before EnsureChartHost. Its condition also fires when renderLayout
    /// is null, so data labels are applied before every new render layout is built.
    /// </summary>
    internal global::ChartLayout GetRenderLayout()
    {
        RefreshSeriesCache();
        EnsureChartHost();
        return renderLayout;
    }

    internal CellFormat GetDefaultTextFormat()
    {
        return chartArea.GetTextFormat();
    }

    internal ChartContext GetFirstChartGroup()
    {
        return chartGroups.GetFirstChartGroup();
    }

    internal WallImpl GetFloor()
    {
        return floor;
    }

    /// <summary>
    /// The calc engine is reached through the worksheet's workbook set, which is shared by every
    /// chart on the same workbook.
    /// </summary>
    internal CalcEngine GetCalcEngine()
    {
        return GetCalcContext().calcEngine;
    }

    internal bool Is3D()
    {
        return view3D.IsPresent();
    }

    internal bool IsChartSheet()
    {
        return worksheet.Type == SheetType.Chart;
    }

    /// <summary>
    /// Charts is set by ResetForLoad and cleared by ClearLoadState. While it is set, OnRecalculate
    /// returns early and SetDirtyFlags adds no export marks.
    /// </summary>
    internal bool IsLoading()
    {
        return (exportFlags & ExportFlags.Charts) != 0;
    }

    /// <summary>
    /// Manual means the plot area layout is not automatic, or a legend exists with a non-automatic
    /// layout. The result sets the LastColumn bit of ShtProps on binary write and guards the Top
    /// pass of OnRecalculate.
    /// </summary>
    internal bool HasManualLayout()
    {
        return !plotArea.GetLayout().IsAutomatic() ||
               (legend != null && !legend.Layout().IsAutomatic());
    }

    internal bool HasSeries()
    {
        return seriesCollection.Count > 0;
    }

    internal bool HasSingleChartGroup()
    {
        return chartGroups.Count == 1;
    }

    internal bool HasSingleSeries()
    {
        return seriesCollection.Count == 1;
    }

    internal ChartLegend GetLegend()
    {
        return legend;
    }

    internal SelectionState GetSelection()
    {
        return selection;
    }

    internal ChartRecords.SeriesCollection GetSeriesCollection()
    {
        return seriesCollection;
    }

    internal bool HasShape()
    {
        return GetShape() != null;
    }

    internal DrawingTypes.ShapeImpl GetShape()
    {
        return shape;
    }

    internal View3D GetView3DImpl()
    {
        return view3D;
    }

    internal Workbook2 GetWorkbookSettings()
    {
        return worksheet.parentWorkbook;
    }

    internal WorkbookContext GetCalcContext()
    {
        return worksheet.workbookSet;
    }

    internal Worksheet2 GetWorksheet()
    {
        return worksheet;
    }

    /// <summary>
    /// Returns the worksheet's window info, which holds the chart sheet's zoom and window option
    /// flags.
    /// </summary>
    internal Worksheet2.ColumnOutline GetChartObjectState()
    {
        return GetWorksheet().GetWindowInfo();
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// In manual calculation mode nothing is recalculated here, and the series cache may be
    /// refreshed against stale values.
    /// </summary>
    internal void ResetCalc(bool refreshSeries)
    {
        WorkbookContext context = GetCalcContext();
        if (context.CalculationMode() != Calculation.Manual)
        {
            // call before calling RefreshSeriesCache() ...
            context.CalculateIfNeeded();
        }

        if (refreshSeries)
        {
            RefreshSeriesCache();
        }
    }

    internal void EnsureChartHost()
    {
        if (renderLayout == null)
        {
            renderLayout = new global::ChartLayout(this);
        }
    }

    /// <summary>
    /// Low and Mid recalculate and refresh the series. They re-render only if SetDirtyFlags left a
    /// Values or Formats mark. Top re-renders only when the plot layout has no data yet and some
    /// element uses a manual layout.
    /// </summary>
    internal void OnRecalculate(Rank rank)
    {
        if (IsLoading())
            return;

        bool updateBounds = false;
        switch (rank)
        {
            case Rank.Low:
                ResetCalc(true);
                if ((exportFlags & ExportFlags.Values) != 0)
                    updateBounds = true;
                break;

            case Rank.Mid:
                ResetCalc(true);
                if ((exportFlags & ExportFlags.Formats) != 0)
                    updateBounds = true;
                break;

            case Rank.Top:
                ElementLayout plotLayout = plotArea.GetLayout();
                plotArea.GetInnerLayout();
                // updateBounds takes the result of IsEffectivelyEmpty, so a manual layout whose
                // plot layout is not empty does not trigger a render.
                if (!plotLayout.HasData() && HasManualLayout())
                    updateBounds = plotLayout.IsEffectivelyEmpty();
                break;
        }
        if (updateBounds)
        {
            try
            {
                // Rendering computes the bounds. Any exception clears every export mark, so a
                // failing render is not retried on the next pass unless new changes mark the chart
                // again.
                GetWorksheet().GetViewport().RenderChart(this);
            }
            catch
            {
                exportFlags = ExportFlags.NoneExport;
            }
        }
    }

    internal void RefreshSeriesCache()
    {
        WorkbookContext context = GetCalcContext();
        CalcEngine engine = context.calcEngine;

        // && binds tighter than ||. The cache is rebuilt when the calc id or version changed and
        // the engine has no pending work, or whenever no render layout exists. For example, a
        // version change during pending work skips the rebuild until the work is done.
        if ((engine.GetCalcId() != lastCalcId || context.NextVersion() != lastVersion) && !engine.HasPendingWork() || renderLayout == null)
        {
            seriesCollection.ApplyDataLabels();

            // The calc id is only consumed when the engine is idle. A render-layout-triggered
            // refresh during pending work updates lastVersion but keeps the old lastCalcId, so it
            // is rechecked later.
            if (!engine.HasPendingWork())
                lastCalcId = engine.ResetCalcIdFlag();
            lastVersion = context.NextVersion();
        }
    }

    /// <summary>
    /// Optional parts receive the theme only if present. ReadChartSpace may pass null when the
    /// chart area label has no custom text.
    /// </summary>
    internal void ApplyTheme(CellFormat format)
    {
        axes.ApplyTheme(format);
        seriesCollection.ApplyFormat(format);
        if (dataTable != null)
            dataTable.ApplyTheme(format);
        if (legend != null)
            legend.ApplyFormat(format);
        if (chartTitle != null)
            chartTitle.SetFormat(format);
    }

    /// <summary>
    /// Mirrors ApplyTheme over the same parts. ChartArea2's ClearText calls this before marking the
    /// chart dirty.
    /// </summary>
    internal void ClearFormatting()
    {
        axes.ClearFormatting();
        seriesCollection.LoadLayouts();
        if (dataTable != null)
            dataTable.ClearFormatting();
        if (legend != null)
            legend.ClearFormat();
        if (chartTitle != null)
            chartTitle.DisableAutoUpdate();
    }

    internal void ClearSeriesStyles()
    {
        seriesCollection.LoadEndings();
    }

    /// <summary>
    /// Every public setter starts here, so BeginAccess checks on the worksheet run before any state
    /// changes.
    /// </summary>
    internal void RequireWorksheet()
    {
        GetWorksheet().BeginAccess();
    }

    internal void Require3D()
    {
        RequireWorksheet();
        if (!Is3D())
            ChartPositionHelper.Throw2DNotValid();
    }

    /// <summary>
    /// Title, legend and data table are released first, through the same Remove helpers the Has*
    /// setters use, while worksheet is still set. The mandatory parts are closed next with the
    /// worksheet passed in, and only then are the fields cleared.
    /// </summary>
    internal void Close()
    {
        // close all children ...
        RemoveTitle();
        RemoveLegend();
        RemoveDataTable();

        axes.Close(worksheet);
        seriesCollection.ClearSeries(worksheet);
        chartGroups.ReleaseGroups(worksheet);
        chartArea.Close(worksheet);
        plotArea.Close(worksheet);
        floor.Close();
        backWall.Close();
        sideWall.Close();
        selection.Close();

        axes = null;
        backWall = null;
        chartArea = null;
        chartGroups = null;
        layout = null;
        renderLayout = null;
        floor = null;
        pageSetup = null;
        plotArea = null;
        selection = null;
        seriesCollection = null;
        sideWall = null;
        worksheet = null;
    }

    internal void Visit(FormulaNodes.NodeVisitor visitor)
    {
        // method_11 and method_12 bracket the walk, so every part is visited between the two
        // calls.
        visitor.method_11();

        axes.Visit(visitor);
        seriesCollection.ApplyStyleSheet(visitor);
        chartGroups.ApplyStyleSheet(visitor);

        chartArea.Visit(visitor);
        if (chartTitle != null)
            chartTitle.AddHandler(visitor);
        if (legend != null)
            legend.SetStyle(visitor);
        if (dataTable != null)
            dataTable.Visit(visitor);

        visitor.method_12();
    }

    internal void ResetStyles()
    {
        // Zeroing lastCalcId makes the next RefreshSeriesCache see a changed calc id, unless the
        // engine's id is also 0, and re-apply data labels.
        lastCalcId = 0;

        axes.ResetStyles();
        seriesCollection.ReleaseEventHandlers();
        chartGroups.ResetStyles();

        chartArea.ResetStyle();
        if (chartTitle != null)
            chartTitle.ResetLayout();
        if (legend != null)
            legend.ResetStyle();
        if (dataTable != null)
            dataTable.ResetStyle();
    }

    internal ChartAdapter CloneChart(Worksheet2 targetSheet, DrawingTypes.ShapeImpl targetShape)
    {
        // The conversion context carries the source and target sheets, so formulas copied into
        // series, axes and labels are rebased onto targetSheet.
        FormulaNodes.ChartEventArgs conversionContext =
            new FormulaNodes.ChartEventArgs(worksheet, targetSheet, false,
                default(CellRange), default(CellRange), true, false);

        conversionContext.method_11();

        // The new adapter starts with no title, legend or data table. Each optional part is
        // created on the clone only when this chart has one.
        ChartAdapter chart = new ChartAdapter(targetSheet, targetShape);

        // Series are copied before chart groups, so the groups copy into a chart whose series list
        // is already filled.
        chart.seriesCollection.CopyFrom(seriesCollection, conversionContext);
        chart.chartGroups.CopyGroups(chartGroups, conversionContext);

        chart.axes.CopyFrom(axes, conversionContext);
        chart.backWall.CopyFrom(backWall);

        chart.chartArea.CopyFrom(chartArea, conversionContext);

        // false skips default initialization, because CopyFrom immediately overwrites the new
        // table's state.
        if (dataTable != null)
            chart.GetOrCreateDataTable(false).CopyFrom(dataTable, conversionContext);
        else
            chart.RemoveDataTable();

        chart.floor.CopyFrom(floor);

        if (legend != null)
            chart.GetOrCreateLegend(false).CopyFrom(legend, conversionContext);
        else
            chart.RemoveLegend();

        chart.pageSetup.CopyFrom(pageSetup);

        chart.plotArea.CopyFrom(plotArea, conversionContext);

        chart.sideWall.CopyFrom(sideWall);

        chart.view3D.CopyFrom(view3D);

        if (chartTitle != null)
            chart.GetOrCreateTitle(false, false).CopyFrom(chartTitle, conversionContext);
        else
            chart.RemoveTitle();

        chart.displayBlanksAs = displayBlanksAs;
        chart.scaleX = scaleX;
        chart.scaleY = scaleY;
        chart.plotVisibleOnly = plotVisibleOnly;
        chart.notSizeWithWindow = notSizeWithWindow;
        chart.chartUnits = chartUnits;

        // Flags are set with AllEffect and the counters zeroed so the clone rebuilds layouts and
        // re-applies data labels on first use.
        chart.SetDirtyFlags(EffectFlags.AllEffect);
        chart.ResetCopyCounters();

        return chart;
    }

    /// <summary>
    /// Resets every part to defaults before a load or for a new chart. Read adds the defaults of a
    /// fresh chart: outside tick marks, value-axis lines, a legend and a chart-area text format.
    /// Write updates chart and plot area layout states. Execute only affects plotVisibleOnly.
    /// ReadChartSpace passes Execute and ReadChartBody passes Write.
    /// </summary>
    internal void ApplyChartType(AccessFlags flags)
    {
        bool isRead = (flags & AccessFlags.Read) != 0;
        bool isWrite = (flags & AccessFlags.Write) != 0;
        bool isExecute = (flags & AccessFlags.Execute) != 0;

        // Axes are detached from groups before a group exists again. GetOrCreateChartGroup then
        // leaves one group for Read or Write, while Execute leaves none for the XML loader to
        // create.
        chartGroups.ResetAxes();
        if (isRead || isWrite)
            chartGroups.GetOrCreateChartGroup();

        seriesCollection.Reset();
        axes.Reset();

        if (isRead)
        {
            // category and value axes default to tick marks facing out ...
            AxisAdapter categoryAxis = axes.GetAxis(AxisType.Category, 0);
            AxisAdapter valueAxis = axes.GetAxis(AxisType.Value, 0);
            categoryAxis.GetTickLabels().SetMajorTickMark(TickMark.Outside);
            valueAxis.GetTickLabels().SetMajorTickMark(TickMark.Outside);
            // With create true, the value axis gets its Quarter.Second lines object; the flag on
            // read lines elsewhere is false.
            valueAxis.GetLines(Quarter.Second, true);
        }

        view3D.Reset();

        chartArea.Reset(isRead);
        plotArea.Reset();
        if (isWrite)
        {
            chartArea.GetState().UpdateLayout();
            plotArea.GetState().UpdateLayout();
        }

        floor.Reset();
        backWall.Reset();
        sideWall.Reset();

        selection.SelectDefault();

        // true initializes the legend's defaults, the same path HasLegend uses.
        if (isRead)
            GetOrCreateLegend(true);

        // For example, ReadChartSpace (Execute) starts with false until a plotVisOnly element sets
        // it, while ReadChartBody (Write) starts with true until ShtProps arrives.
        plotVisibleOnly = !isExecute;
        // Title and data table are cleared without being closed here.
        chartTitle = null;
        dataTable = null;
        displayBlanksAs = SpreadsheetGear.Charts.DisplayBlanksAs.NotPlotted;
        chartUnits = 0;
        scaleX = scaleY = 1d;

        SetDirtyFlags(EffectFlags.AllEffect);
        ResetCopyCounters();
    }

    /// <summary>
    /// Reflect drops ChartLayout, Bevel drops the render layout, Blur marks values and Emboss marks
    /// formats for OnRecalculate. For example, Blur|Bevel clears renderLayout and adds the Values
    /// mark; during a load the layout still drops but no mark is added.
    /// </summary>
    internal void SetDirtyFlags(EffectFlags flags)
    {
        if ((flags & EffectFlags.Reflect) != 0)
            layout = null;

        if ((flags & EffectFlags.Bevel) != 0)
            renderLayout = null;

        if ((flags & EffectFlags.Blur) != 0 && !IsLoading())
            exportFlags |= ExportFlags.Values;

        if ((flags & EffectFlags.Emboss) != 0 && !IsLoading())
            exportFlags |= ExportFlags.Formats;
    }

    /// <summary>
    /// With both at 0, the next RefreshSeriesCache sees a mismatch unless both the engine's calc id
    /// and the context's version are also 0.
    /// </summary>
    internal void ResetCopyCounters()
    {
        lastCalcId = 0;
        lastVersion = 0;
    }

    /// <summary>
    /// Output goes into context.renderState, which every formatting helper in this class overwrites.
    /// A null value, or one for which method_3 is true, returns CharBuffer.Empty.
    /// </summary>
    internal CharBuffer GetRangeFormula(FormulaNodes.ResultSink value, NumberFormat2 format)
    {
        // 10 fills the length slot that SetSeriesValue fills from its maxLength argument.
        if (value != null && !value.method_3())
        {
            WorkbookContext context = GetCalcContext();
            format.FormatValue(GetWorkbookSettings(), value, ref context.renderState, 10, true);

            return context.renderState.GetText();
        }
        return CharBuffer.Empty;
    }

    /// <summary>
    /// Same formatting as GetRangeFormula, but the text is appended to result, and null or skipped
    /// values leave result unchanged.
    /// </summary>
    internal void ReadRangeFormula(FormulaNodes.ResultSink value, NumberFormat2 format, ref CharBuffer result)
    {
        if (value != null && !value.method_3())
        {
            WorkbookContext context = GetCalcContext();
            format.FormatValue(GetWorkbookSettings(), value, ref context.renderState, 10, true);

            result.Append(ref context.renderState.text);
        }
    }

    internal void ReadRangeFormulaWithColor(FormulaNodes.ResultSink value, NumberFormat2 format, bool always, ref CharBuffer result, ref Color color)
    {
        // With always set, the value is formatted even when method_3 is true. color only changes
        // when HasColor reports one.
        if (value != null && (always || !value.method_3()))
        {
            WorkbookContext context = GetCalcContext();
            format.FormatValue(GetWorkbookSettings(), value, ref context.renderState, 10, true);

            result.Append(ref context.renderState.text);

            if (context.renderState.HasColor())
                color = context.renderState.GetColor();
        }
    }

    /// <summary>
    /// Formats a raw double through a temporary node on the engine's state stack, appending at most
    /// maxLength characters to result.
    /// </summary>
    internal void SetSeriesValue(double value, NumberFormat2 format, int maxLength, ref CharBuffer result)
    {
        WorkbookContext context = GetCalcContext();
        CalcEngine engine = context.calcEngine;

        // valueExpr is taken from StateRef after PushLevel and formatted before PopLevel, so
        // FormatValue must stay between those two calls.
        engine.Context.StateRef.PushLevel();
        FormulaNodes.ResultSink valueExpr = engine.Context.StateRef.CurrentNode2();
        valueExpr.SetNumber(value);

        format.FormatValue(GetWorkbookSettings(), valueExpr, ref context.renderState, maxLength, true);

        engine.Context.StateRef.PopLevel();

        result.Append(ref context.renderState.text);
    }

    /// <summary>
    /// Both look up fixed entries by index in the workbook's format collection state.
    /// </summary>
    internal NumberFormat2 GetAxisFormula()
    {
        return GetWorkbookSettings().GetFontCollectionState().GetEntry(0);
    }

    internal NumberFormat2 GetCategoryFormula()
    {
        return GetWorkbookSettings().GetFontCollectionState().GetEntry(9);
    }

    /// <summary>
    /// Interning returns the collection's shared instance for an equal format, so charts compare
    /// formats by the returned object.
    /// </summary>
    internal NumberFormat2 GetFormulaForAxis(NumberFormat2 format)
    {
        return GetWorkbookSettings().GetFontCollectionState().Intern(format);
    }

    /// <summary>
    /// Text goes into the shared formulaBuffer. An empty string is replaced by the general format
    /// before AddEntry, and create is passed on so the collection may add a new entry or only look
    /// one up.
    /// </summary>
    internal NumberFormat2 ParseFormula(string text, bool create)
    {
        WorkbookContext context = GetCalcContext();
        context.formulaBuffer.SetText(text);
        if (context.formulaBuffer.Length() == 0)
            context.method_79().AppendGeneralFormat(ref context.formulaBuffer);
        return GetWorkbookSettings().GetFontCollectionState().AddEntry(context.formulaBuffer, create);
    }

    /// <summary>
    /// The lookup never creates an entry. Text that AddEntry cannot resolve returns null and is
    /// rejected with an argument exception.
    /// </summary>
    internal NumberFormat2 ParseNumberFormat(string text)
    {
        if (text == null)
            ChartPositionHelper.ThrowArgumentNull();

        NumberFormat2 result = ParseFormula(text, false);
        if (result == null)
            ChartPositionHelper.ThrowArgument("Invalid number format.");
        return result;
    }

    internal CharBuffer GetFormulaValue(NumberFormat2 format, bool localized)
    {
        WorkbookContext context = GetCalcContext();
        // context.scratchBuffer is reset and refilled on every call, so the returned buffer changes
        // with the next call.
        context.scratchBuffer.SetLength(0);
        format.AppendSections(ref context.scratchBuffer, localized);
        return context.scratchBuffer;
    }

    /// <summary>
    /// Flags are applied before AddChart, so the worksheet sees the chart with its caches already
    /// dropped. kind tells the worksheet what changed.
    /// </summary>
    internal void MarkDirty(CellEventKind kind, EffectFlags flags)
    {
        SetDirtyFlags(flags);
        GetWorksheet().AddChart(this, kind);
    }

    internal void NotifyChartChanged()
    {
        if (GetShape() != null)
            GetShape().NotifyModified();
    }

    /// <summary>
    /// With a shape, the shape is notified and the reader is left alone; without one, reader.Finish
    /// is called.
    /// </summary>
    internal void WriteShapeReference(ElementReader reader)
    {
        if (GetShape() != null)
        {
            NotifyChartChanged();
            return;
        }
        reader.Finish();
    }

    /// <summary>
    /// The cache refresh and host creation run before Charts is set, because while loading
    /// OnRecalculate and the export marks are suspended.
    /// </summary>
    internal void ResetForLoad()
    {
        RefreshSeriesCache();
        EnsureChartHost();
        exportFlags = ExportFlags.Charts;
    }

    internal void ClearLoadState()
    {
        // Ends the load state set by ResetForLoad and also clears any pending Values or Formats
        // marks.
        exportFlags = ExportFlags.NoneExport;
    }

    internal void ReadChartSpace(ElementReader reader)
    {
        ChartSpaceLoader loader = new ChartSpaceLoader();
        loader.chart = this;
        loader.reader = reader;
        // Execute resets parts without creating a chart group or legend, so only elements present
        // in the XML produce them. plotVisibleOnly starts false.
        ApplyChartType(AccessFlags.Execute);
        loader.reader.RootPackage.Reset();
        loader.reader.ReadRootElement("chartSpace", NameScope.ChartNamespace, new ReaderCallback(loader.HandleElement));
        // Series slots that the XML left unfilled are removed once the whole tree has been read.
        seriesCollection.RemoveNullSeries();

        DataLabel label = chartArea.GetLabel();
        // Custom chart-area text properties become the theme for all parts and are then removed
        // from the label. EnsureTextFormat below rebuilds a default run for it.
        CellFormat textFormat = label.HasCustomText() ? label.GetTextBody() : null;

        ApplyTheme(textFormat);

        if (textFormat != null)
            label.ApplyTextBody(null);

        chartArea.EnsureTextFormat();

        // Title and axes get default text runs only where they still lack custom text.
        if (chartTitle != null)
            chartTitle.EnsureTextFormat();

        axes.EnsureTextFormat();
    }

    /// <summary>
    /// Writes the root with the c, a and r namespaces, then fixed date1904, lang and roundedCorners
    /// values, protection, the chart, the chart-area shape and text properties, and print settings.
    /// The child order matches what the loaders accept.
    /// </summary>
    internal void WriteChartSpace(ElementWriter2 writer)
    {
        writer.WriteStartElementWithPrefix("c", "chartSpace", NameScope.ChartNamespace);
        writer.Writer().WriteAttributeString("xmlns", "c", null, NameScope.ChartNamespace);
        writer.Writer().WriteAttributeString("xmlns", "a", null, NameScope.DrawingNamespace);
        writer.Writer().WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);

        writer.WriteBoolValueElementNs("c", "date1904", false);
        writer.WriteNsValueElement("c", "lang", "en-US");
        writer.WriteBoolValueElementNs("c", "roundedCorners", false);

        WriteProtection(writer);
        WriteChart(writer);

        chartArea.GetFormat().WriteShapeDefaults(writer);
        chartArea.GetLabel().WriteDataLabel(writer, "txPr", false);

        WritePrintSettings(writer);

        writer.CloseElement();
    }

    private void ReadChart(ElementReader reader)
    {
        ChartLoader loader = new ChartLoader();
        loader.chart = this;
        loader.reader = reader;
        loader.reader.ReadChildren(new ReaderCallback(loader.HandleElement));
    }

    private void WriteChart(ElementWriter2 writer)
    {
        // Children are written in a fixed order: title or autoTitleDeleted, view3D, walls, plot
        // area, legend, then display flags.
        writer.WriteStartNsElement("c", "chart");

        if (chartTitle != null)
            chartTitle.WriteTitle(writer);
        else
            writer.WriteBoolValueElementNs("c", "autoTitleDeleted", true);

        // view3D and each wall write nothing for a 2-D chart, since all of them check the 3-D
        // present flag.
        view3D.WriteXml(writer);
        floor.WriteXml(writer, "floor");
        sideWall.WriteXml(writer, "sideWall");
        backWall.WriteXml(writer, "backWall");

        WritePlotArea(writer);

        if (legend != null)
            legend.WriteXml(writer);

        writer.WriteBoolValueElementNs("c", "plotVisOnly", PlotVisibleOnly);

        string displayBlanksAsText;

        // Zero maps to "zero", Interpolated to "span", and NotPlotted or any other value to "gap".
        // ChartLoader maps the three strings back.
        switch (displayBlanksAs)
        {
            case SpreadsheetGear.Charts.DisplayBlanksAs.Zero: displayBlanksAsText = "zero"; break;
            case SpreadsheetGear.Charts.DisplayBlanksAs.Interpolated: displayBlanksAsText = "span"; break;

            default: displayBlanksAsText = "gap"; break;
        }

        writer.WriteNsValueElement("c", "dispBlanksAs", displayBlanksAsText);
        writer.WriteBoolValueElementNs("c", "showDLblsOverMax", false);

        writer.CloseElement();
    }

    private void ReadPlotArea(ElementReader reader)
    {
        PlotAreaLoader loader = new PlotAreaLoader();
        loader.chart = this;
        loader.reader = reader;
        loader.reader.ReadChildren(new ReaderCallback(loader.HandleElement));
        // RootPackage.Apply runs after every plot-area child has been read, so it sees all groups
        // and axes together.
        loader.reader.RootPackage.Apply(loader.reader);
    }

    private void WritePlotArea(ElementWriter2 writer)
    {
        writer.WriteStartNsElement("c", "plotArea");

        plotArea.GetLayout().WriteLayout(writer);
        // Groups are written before axes, and the data table and shape properties follow them.
        chartGroups.WriteGroups(writer);
        axes.WriteXml(writer);

        if (dataTable != null)
            dataTable.WriteXml(writer);

        plotArea.GetFormat().WriteShapeDefaults(writer);

        writer.CloseElement();
    }

    private void ReadPrintSettings(ElementReader reader)
    {
        PageSetupLoader loader = new PageSetupLoader();
        loader.chart = this;
        loader.reader = reader;
        loader.reader.ReadChildren(new ReaderCallback(loader.HandleElement));
    }

    private void WritePrintSettings(ElementWriter2 writer)
    {
        // Chart sheets share page setup with their sheet, so only embedded charts write
        // printSettings.
        if (!IsChartSheet())
        {
            writer.WriteStartNsElement("c", "printSettings");

            pageSetup.WriteHeaderFooter(writer, "c");

            WritePageMargins(writer);

            pageSetup.WritePageSetup(writer, "c", true);

            writer.CloseElement();
        }
    }

    private void ReadPageMargins(ElementReader reader)
    {
        PageMarginsLoader loader = new PageMarginsLoader();
        loader.chart = this;
        loader.reader = reader;
        loader.reader.ReadAttributes(new ReaderCallback(loader.HandleElement));
    }

    private void WritePageMargins(ElementWriter2 writer)
    {
        // Each attribute is paired with a page setup field; PageMarginsLoader reads the same six
        // pairs, so margins round-trip unchanged.
        writer.WriteStartNsElement("c", "pageMargins");
        writer.WriteDoubleAttribute("l", pageSetup.LeftMargin2);
        writer.WriteDoubleAttribute("r", pageSetup.RightMargin2);
        writer.WriteDoubleAttribute("t", pageSetup.PrintAreaMargin);
        writer.WriteDoubleAttribute("b", pageSetup.HeaderMargin2);
        writer.WriteDoubleAttribute("header", pageSetup.TopMargin2);
        writer.WriteDoubleAttribute("footer", pageSetup.BottomMargin2);
        writer.CloseElement();
    }

    private void ReadProtection(ElementReader reader)
    {
        ProtectionLoader loader = new ProtectionLoader();
        loader.reader = reader;
        // The presence of the protection element alone protects a chart sheet. Its children are
        // skipped by ProtectionLoader.
        if (IsChartSheet())
            worksheet.IsProtected = true;
        loader.reader.ReadChildren(new ReaderCallback(loader.HandleElement));
    }

    private void WriteProtection(ElementWriter2 writer)
    {
        // An empty protection element is written only for a protected chart sheet, matching what
        // ReadProtection reads.
        if (IsChartSheet() && worksheet.IsProtected)
        {
            writer.WriteStartNsElement("c", "protection");
            writer.CloseElement();
        }
    }

    /// <summary>
    /// Rebuilds the chart from binary records up to this stream's Eof. Parts are reset with Write
    /// defaults, and margins are set to defaults before margin records may override them.
    /// </summary>
    internal void ReadChartBody(BiffRecordWriter reader)
    {
        ApplyChartType(AccessFlags.Write);
        pageSetup.SetDefaultMargins();

        BiffRecordWriter.RecordType2 previousType = reader.RecordType();
        // Series records collect in read order. Point records, ObjectLink and SerParent find
        // series by their index in this list.
        List<ChartRecords.ChartRecord> records = reader.GetRecordList();
        global::Axes axisParent = null;
        AxisAdapter axis = null;
        DataLabel label = null;
        ChartElementState frame = null;
        ChartLegend activeLegend = null;
        ChartContext group = null;
        ChartRecords.ChartRecord record = null;
        SeriesStyle seriesStyle = null;
        SeriesStyle defaultStyle = null;
        ChartRecords series = null;
        ElementLayout pendingLayout = null;
        ChartSeriesReference reference = null;
        ChartFormat currentFormat = null;
        WallImpl pendingWall = null;
        bool isChartSheet = IsChartSheet();
        bool resetLabelText = false;
        int depth = 0;
        int axisParentDepth = 0;
        int axisDepth = 0;
        int labelDepth = 0;
        int frameDepth = 0;
        int legendDepth = 0;
        int chartDepth = 0;
        int groupDepth = 0;
        int recordDepth = 0;
        int styleDepth = 0;
        int bofDepth = 0;
        // SiIndex records replace this, so point value records after them go to the reference for
        // that source.
        Source source = Source.User;

        // Main record loop. Each open context (axisParent, axis, label, frame, activeLegend,
        // group, record, seriesStyle) is stored with the nesting depth at which it was opened. The
        // End handler clears it once depth falls back to that value. A depth of 0 also means
        // "not set", so a context opened at the outermost level is cleared by any end-block that
        // returns to 0.
        while (true)
        {
            // A Continue record does not replace previousType, so previousType still names the
            // record being extended. Case 60 relies on this to append a Continue to the printer
            // data only when it follows a Pls.
            if (reader.RecordType() != BiffRecordWriter.RecordType2.Continue)
                previousType = reader.RecordType();

            reader.ReadRecordHeader();
            BiffRecordWriter.RecordType2 type = reader.RecordType();

            if (type == BiffRecordWriter.RecordType2.Bof)
            {
                // A nested Bof opens an embedded substream. Its records are skipped until the
                // matching Eof.
                bofDepth++;
                continue;
            }

            // At depth 0, Eof ends this chart's own stream and leaves the loop. Inside an
            // embedded substream it only closes that substream.
            if (type == BiffRecordWriter.RecordType2.Eof)
            {
                if (bofDepth == 0)
                    break;
                bofDepth--;
                continue;
            }

            // skip records of embedded substreams ...
            if (bofDepth > 0)
                continue;

            // Dispatch uses only the low byte of the record type. Several types share a low byte
            // (case 20 serves both ChartFormat and Header), so every case tests the full type
            // again before reading. A new record type belongs under its low-byte case and must be
            // matched by full value there.
            switch ((int)type & 0xFF)
            {
                case 0:
                    // Dimensions values are read and discarded.
                    if (type == BiffRecordWriter.RecordType2.Dimensions)
                    {
                        reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadInt16();
                        reader.ReadInt16();
                    }
                    break;

                case 1:
                    if (type == BiffRecordWriter.RecordType2.Units)
                    {
                        chartUnits = reader.ReadUInt16();
                    }
                    else if (type == BiffRecordWriter.RecordType2.BlankCell)
                    {
                        int row = reader.ReadUInt16();
                        int index = reader.ReadUInt16();
                        // Point records whose series index lies beyond the records read so far are
                        // dropped. source, last set by SiIndex, selects which reference of the
                        // record they feed.
                        if (index < records.Count)
                            records[index].GetReference(source).ResetPoint(reader, row);
                    }
                    break;

                case 2:
                    if (type == BiffRecordWriter.RecordType2.Chart)
                    {
                        // Remembering the chart depth lets the End handler normalize groups and
                        // sync axes once the chart's block closes.
                        chartDepth = depth;
                        chartArea.ReadBounds(reader);
                    }
                    break;

                case 3:
                    if (type == BiffRecordWriter.RecordType2.Series)
                    {
                        // A Series record opens a new record context kept until the end-block at
                        // recordDepth.
                        record = new ChartRecords.ChartRecord(this);
                        record.ResetReferences(false);
                        records.Add(record);
                        recordDepth = depth;
                        record.ReadReferenceModes(reader);
                    }
                    else if (type == BiffRecordWriter.RecordType2.Number)
                    {
                        int col = reader.ReadUInt16();
                        int index = reader.ReadUInt16();
                        if (index < records.Count)
                            records[index].GetReference(source).ReadPointData(reader, col);
                    }
                    break;

                case 4:
                    if (type == BiffRecordWriter.RecordType2.Label)
                    {
                        int col = reader.ReadUInt16();
                        int index = reader.ReadUInt16();
                        if (index < records.Count)
                            records[index].GetReference(source).ReadPointText(reader, col);
                    }
                    break;

                case 5:
                    if (type == BiffRecordWriter.RecordType2.BoolErr)
                    {
                        int col = reader.ReadUInt16();
                        int index = reader.ReadUInt16();
                        if (index < records.Count)
                            records[index].GetReference(source).ReadPointFormat(reader, col);
                    }
                    break;

                case 6:
                    if (type == BiffRecordWriter.RecordType2.DataFormat)
                    {
                        ushort styleKind = reader.ReadUInt16();
                        reader.ReadUInt16();
                        ushort pointIndex = reader.ReadUInt16();
                        // For pointIndex 65533 the group's series style is used, unless styleKind
                        // is 65534 or no group is open, and it is also kept as defaultStyle for
                        // the group end. Any other index gets a point style on the open series
                        // record.
                        if (pointIndex == 65533)
                        {
                            if (styleKind != 65534 && group != null)
                            {
                                seriesStyle = group.GetSeriesStyle();
                                defaultStyle = seriesStyle;
                            }
                        }
                        else if (record != null)
                        {
                            seriesStyle = record.GetOrCreatePointStyle(pointIndex, styleKind, true);
                        }
                        if (seriesStyle != null)
                        {
                            // Overrides are cleared before reading, so a style read from the file
                            // starts from defaults rather than earlier state.
                            seriesStyle.ClearOverrides();
                            seriesStyle.ReadRevision(reader);
                            styleDepth = depth;
                            // Line, area, picture and fill-effect records that follow now apply to
                            // this style's shape format.
                            currentFormat = seriesStyle.GetShapeFormat();
                        }
                    }
                    break;

                case 7:
                    // Applies to whichever format the last Frame, DataFormat, ChartLine,
                    // AxisLineFormat or DropBar record selected in this block.
                    if (type == BiffRecordWriter.RecordType2.LineFormat && currentFormat != null)
                        currentFormat.ReadLineRecord(reader);
                    break;

                case 9:
                    if (type == BiffRecordWriter.RecordType2.MarkerFormat && seriesStyle != null)
                        seriesStyle.GetMarker().ReadRecord(reader);
                    break;

                case 10:
                    if (type == BiffRecordWriter.RecordType2.AreaFormat && currentFormat != null)
                        currentFormat.ReadFillRecord(reader);
                    break;

                case 11:
                    if (type == BiffRecordWriter.RecordType2.PieFormat && seriesStyle != null)
                    {
                        seriesStyle.GetExplosion().ReadRecord(reader);
                        // When the exploded style is the series' own style, the series is marked
                        // as no longer new.
                        if (record != null && ReferenceEquals(seriesStyle, record.GetStyle()))
                            record.SetStyleNew(false);
                    }
                    break;

                case 12:
                    if (type == BiffRecordWriter.RecordType2.AttachedLabel && seriesStyle != null)
                        seriesStyle.ReadState(reader);
                    break;

                case 13:
                    if (type == BiffRecordWriter.RecordType2.SeriesText && reference != null)
                    {
                        // The first 16 bits are skipped, and the text goes to the reference opened
                        // by the preceding Ai record.
                        reader.ReadUInt16();
                        string text = ReadSeriesText(reader);
                        reference.SetText(text);
                    }
                    break;

                case 18:
                    // Protection records change the worksheet only for chart sheets; for embedded
                    // charts they are ignored.
                    if (type == BiffRecordWriter.RecordType2.Protect && isChartSheet)
                        worksheet.IsProtected = reader.ReadBool16();
                    break;

                case 19:
                    if (type == BiffRecordWriter.RecordType2.Password && isChartSheet)
                        worksheet.ProtectionPasswordHash = reader.ReadUInt16();
                    break;

                case 20:
                    if (type == BiffRecordWriter.RecordType2.ChartFormat)
                    {
                        // After 16 skipped bytes, the vary-colors flags and the group index
                        // follow. The group takes the current axis group's index, so an AxisParent
                        // record must already be open.
                        reader.SkipBytes(16);
                        ushort varyFlags = reader.ReadUInt16();
                        ushort groupIndex = reader.ReadUInt16();
                        group = chartGroups.GetOrCreateGroupAt(groupIndex);
                        groupDepth = depth;
                        group.LoadVaryColors(varyFlags, axisParent.GetIndex());
                    }
                    else if (type == BiffRecordWriter.RecordType2.Header)
                    {
                        pageSetup.ReadFooter(reader);
                    }
                    break;

                case 21:
                    if (type == BiffRecordWriter.RecordType2.Legend)
                    {
                        // A preceding Dat leaves activeLegend pointing at the data table's
                        // legend. In that case this record configures that legend, and no chart
                        // legend is created.
                        if (activeLegend == null)
                            activeLegend = GetOrCreateLegend(true);
                        legendDepth = depth;
                        // pendingLayout lets a following Pos record set the legend position.
                        activeLegend.Model().UpdateLayout();
                        activeLegend.ReadBinary(reader);
                        pendingLayout = activeLegend.Layout();
                    }
                    else if (type == BiffRecordWriter.RecordType2.Footer)
                    {
                        pageSetup.ReadHeader(reader);
                    }
                    break;

                case 22:
                    if (type == BiffRecordWriter.RecordType2.SeriesList && group != null)
                        group.SkipSettings(reader);
                    break;

                case 23:
                    // These chart-type records configure the group opened by ChartFormat and need
                    // that group to be open.
                    if (type == BiffRecordWriter.RecordType2.Bar)
                        group.LoadColumnSettings(reader);
                    break;

                case 24:
                    if (type == BiffRecordWriter.RecordType2.Line)
                        group.LoadLineSettings(reader);
                    break;

                case 25:
                    if (type == BiffRecordWriter.RecordType2.Pie)
                        group.LoadDoughnutSettings(reader);
                    break;

                case 26:
                    if (type == BiffRecordWriter.RecordType2.Area)
                        group.LoadBarSettings(reader);
                    break;

                case 27:
                    if (type == BiffRecordWriter.RecordType2.Scatter)
                        group.LoadBubbleSettings(reader);
                    break;

                case 28:
                    if (type == BiffRecordWriter.RecordType2.ChartLine)
                    {
                        // The value selects which line set of the open group receives the
                        // following LineFormat: Unset for drop lines, True for high-low lines,
                        // False for series lines and Mixed for leader lines.
                        switch ((Tristate)reader.ReadUInt16())
                        {
                            case Tristate.Unset:
                                currentFormat = group.GetOrCreateDropLines(false).GetChartFormat();
                                break;
                            case Tristate.True:
                                currentFormat = group.GetOrCreateHiLoLines(false).GetChartFormat();
                                break;
                            case Tristate.False:
                                currentFormat = group.GetOrCreateSeriesLines(false).GetChartFormat();
                                break;
                            case Tristate.Mixed:
                                currentFormat = group.GetOrCreateLeaderLines(false).GetChartFormat();
                                break;
                        }
                    }
                    break;

                case 29:
                    if (type == BiffRecordWriter.RecordType2.Axis)
                    {
                        AxisType axisType = (AxisType)reader.ReadUInt16();
                        // The axis is taken from the open axis group, and 16 bytes after the type
                        // are skipped.
                        axis = axisParent.GetAxis(axisType);
                        axisDepth = depth;
                        reader.SkipBytes(16);
                    }
                    break;

                case 30:
                    if (type == BiffRecordWriter.RecordType2.Tick)
                        axis.GetTickLabels().ReadTick(reader);
                    break;

                case 31:
                    if (type == BiffRecordWriter.RecordType2.ValueRange)
                        axis.ReadValueRange(reader);
                    break;

                case 32:
                    if (type == BiffRecordWriter.RecordType2.CatSerRange)
                        axis.ReadCategoryRange(reader);
                    break;

                case 33:
                    if (type == BiffRecordWriter.RecordType2.AxisLineFormat)
                    {
                        Quarter lineKind = (Quarter)reader.ReadUInt16();
                        // First to Third select that axis's line sets. Fourth selects the floor on
                        // a value axis and the back wall otherwise. The back wall is remembered so
                        // the group's end can copy its format onto the side wall.
                        switch (lineKind)
                        {
                            case Quarter.First:
                            case Quarter.Second:
                            case Quarter.Third:
                                currentFormat = axis.GetLines(lineKind, false).GetChartFormat();
                                break;
                            case Quarter.Fourth:
                                if (axis.Type == AxisType.Value)
                                {
                                    currentFormat = floor.GetFormat();
                                }
                                else
                                {
                                    pendingWall = backWall;
                                    currentFormat = pendingWall.GetFormat();
                                }
                                break;
                        }
                    }
                    break;

                case 36:
                    if (type == BiffRecordWriter.RecordType2.DefaultText)
                    {
                        Step step = (Step)reader.ReadUInt16();
                        // Start and Read target the open group's data label formats and are
                        // ignored without a group. Write targets the chart-area label.
                        switch (step)
                        {
                            case Step.Start:
                            case Step.Read:
                                if (group != null)
                                    label = group.GetDataLabelsFormat(step);
                                break;
                            case Step.Write:
                                label = chartArea.GetLabel();
                                break;
                        }
                    }
                    break;

                case 37:
                    if (type == BiffRecordWriter.RecordType2.Text)
                    {
                        // resetLabelText marks that End should reset the label's rich text. A
                        // label created here from scratch clears it again, since it has no earlier
                        // text to keep.
                        resetLabelText = true;
                        if (label == null)
                        {
                            if (activeLegend != null)
                            {
                                label = activeLegend.Formatting();
                            }
                            else
                            {
                                label = new DataLabel(this);
                                label.InitializeDefaults(true);
                                label.GetShapeStyle().UpdateLayout();
                                resetLabelText = false;
                            }
                        }
                        labelDepth = depth;
                        label.ReadFrom(reader);
                        // A following Pos record sets the text position of this label.
                        pendingLayout = label.GetTextProperties();
                    }
                    break;

                case 38:
                    if (type == BiffRecordWriter.RecordType2.FontX)
                    {
                        // Fonts go to the open label first. Without one, they go to the open
                        // axis's tick label text.
                        if (label != null)
                            label.WriteRichTextBody(reader, false);
                        else if (axis != null)
                            axis.GetTickLabels().GetLabel().WriteRichTextBody(reader, true);
                    }
                    else if (type == BiffRecordWriter.RecordType2.LeftMargin)
                    {
                        // The margin is updated through the ref only if ReadDoubleIfValid accepts
                        // the value.
                        reader.ReadDoubleIfValid(ref pageSetup.LeftMargin2);
                    }
                    break;

                case 39:
                    if (type == BiffRecordWriter.RecordType2.ObjectLink)
                    {
                        // ObjectLink is only processed while resetLabelText is false. After a
                        // Text record that holds only for the throwaway label created there.
                        if (resetLabelText)
                            break;
                        ushort linkKind = reader.ReadUInt16();
                        ushort seriesIndex = reader.ReadUInt16();
                        ushort pointIndex = reader.ReadUInt16();
                        switch ((Grade)linkKind)
                        {
                            // Each link kind attaches the label to a target. If the target already
                            // had custom text, EnsureTextFormat returns false, resetLabelText
                            // becomes true, and End resets the label's rich text.
                            case Grade.B:
                                // CreateTitle keeps an existing title and ignores this label in
                                // that case.
                                CreateTitle(label);
                                resetLabelText = !chartTitle.EnsureTextFormat();
                                break;
                            case Grade.C:
                                resetLabelText = !axisParent.GetAxis(AxisType.Value).CreateTitle(label).EnsureTextFormat();
                                break;
                            case Grade.D:
                                resetLabelText = !axisParent.GetAxis(AxisType.Category).CreateTitle(label).EnsureTextFormat();
                                break;
                            case Grade.E:
                                if (seriesIndex < records.Count)
                                {
                                    ChartRecords.ChartRecord target = records[seriesIndex];
                                    // 65535 routes the label to GetNumberFormatCache of the
                                    // series' points; any other value goes to the point at that
                                    // index. resetLabelText becomes true in both cases.
                                    if (pointIndex == 65535)
                                        target.GetPoints().GetNumberFormatCache(label);
                                    else
                                        target.GetPoints().GetOrCreatePoint(pointIndex).GetOrCreateLabel(label);
                                    resetLabelText = true;
                                }
                                break;
                            case Grade.Pass:
                                resetLabelText = !axisParent.GetAxis(AxisType.Series).CreateTitle(label).EnsureTextFormat();
                                break;
                        }
                    }
                    else if (type == BiffRecordWriter.RecordType2.RightMargin)
                    {
                        reader.ReadDoubleIfValid(ref pageSetup.RightMargin2);
                    }
                    break;

                case 40:
                    if (type == BiffRecordWriter.RecordType2.TopMargin)
                        reader.ReadDoubleIfValid(ref pageSetup.PrintAreaMargin);
                    break;

                case 41:
                    if (type == BiffRecordWriter.RecordType2.BottomMargin)
                        reader.ReadDoubleIfValid(ref pageSetup.HeaderMargin2);
                    break;

                case 50:
                    if (type == BiffRecordWriter.RecordType2.Frame)
                    {
                        // frame is resolved once per frame block, trying the open label's frame,
                        // then the legend, then the chart area. A preceding PlotArea presets
                        // frame to the plot area's state, so the next Frame targets the plot
                        // area.
                        if (frame == null)
                        {
                            if (label != null)
                                frame = label.GetShapeStyle();
                            else if (activeLegend != null)
                                frame = activeLegend.Model();
                            else
                                frame = chartArea.GetState();
                        }
                        frameDepth = depth;
                        // The frame's content becomes currentFormat, so the following line and
                        // area records format this frame.
                        frame.ReadFrom(reader);
                        currentFormat = frame.Content();
                    }
                    break;

                case 51:
                    // Begin only increases depth; contexts record the depth current when they
                    // open.
                    if (type == BiffRecordWriter.RecordType2.Begin)
                        depth++;
                    else if (type == BiffRecordWriter.RecordType2.PrintSize)
                        pageSetup.ReadImageQuality(reader);
                    break;

                case 52:
                    // End of a block. pendingLayout, reference, currentFormat and series are
                    // dropped on every end-block, whatever depth set them. A Pos, SeriesText
                    // or format record therefore only reaches a target set up inside the same
                    // block.
                    if (type == BiffRecordWriter.RecordType2.End)
                    {
                        // depth is lowered first, so each context opened inside this block matches
                        // its recorded depth on this comparison.
                        depth--;
                        pendingLayout = null;
                        reference = null;
                        currentFormat = null;
                        series = null;
                        if (depth == chartDepth)
                        {
                            // At the end of the chart block, groups are normalized first and the
                            // axes are then synced to the resulting groups.
                            chartGroups.NormalizeGroups();
                            axes.SyncWithChartGroups();
                            chartDepth = 0;
                        }
                        if (depth == axisParentDepth)
                        {
                            if (axisParent != null)
                            {
                                // The axis group gets default text runs where none were read,
                                // before it is released.
                                axisParent.EnsureTextFormat();
                                axisParent = null;
                            }
                            axisParentDepth = 0;
                        }
                        if (depth == axisDepth)
                        {
                            axis = null;
                            axisDepth = 0;
                        }
                        if (depth == labelDepth)
                        {
                            if (resetLabelText && label != null)
                                label.ResetRichText();
                            label = null;
                            resetLabelText = false;
                            labelDepth = 0;
                        }
                        if (depth == frameDepth)
                        {
                            frame = null;
                            frameDepth = 0;
                        }
                        if (depth == legendDepth)
                        {
                            if (activeLegend != null)
                                activeLegend.Layout().SetAutoSize(activeLegend.Model().IsVisible());
                            activeLegend = null;
                            legendDepth = 0;
                        }
                        if (depth == groupDepth)
                        {
                            if (group != null)
                            {
                                // Any group-level default style read from DataFormat is added to
                                // the group as the group closes.
                                group.AddSeriesStyle(defaultStyle);
                                group = null;
                            }
                            if (pendingWall != null)
                            {
                                // The side wall takes a copy of the back wall format read inside
                                // this group, so both walls share the same look.
                                sideWall.GetFormat().CopyFrom(pendingWall.GetFormat());
                                pendingWall = null;
                            }
                            defaultStyle = null;
                            groupDepth = 0;
                        }
                        if (depth == recordDepth)
                        {
                            record = null;
                            recordDepth = 0;
                        }
                        if (depth == styleDepth)
                        {
                            seriesStyle = null;
                            styleDepth = 0;
                        }
                    }
                    break;

                case 53:
                    if (type == BiffRecordWriter.RecordType2.PlotArea)
                        frame = plotArea.GetState();
                    break;

                case 58:
                    if (type == BiffRecordWriter.RecordType2.Chart3D)
                        view3D.ReadBinary(reader, group);
                    break;

                case 60:
                    if (type == BiffRecordWriter.RecordType2.Continue)
                    {
                        if (previousType == BiffRecordWriter.RecordType2.Pls)
                            pageSetup.AppendPrinterData(reader);
                    }
                    else if (type == BiffRecordWriter.RecordType2.PicF && currentFormat != null)
                    {
                        currentFormat.ReadNothing(reader);
                    }
                    break;

                case 61:
                    if (type == BiffRecordWriter.RecordType2.DropBar)
                    {
                        // The bars pair is read before creation is requested. When the group
                        // already had bars the up bar's format is selected; otherwise the down
                        // bar's is.
                        bool hasUpDownBars = group.HasUpDownBars;
                        ChartContext.UpDownBar.UpDownBarPair bars = group.GetOrCreateUpDownBars(false);
                        bars.LoadUpDownBars(reader);
                        if (hasUpDownBars)
                            currentFormat = bars.GetUpBar().GetFormatOwner();
                        else
                            currentFormat = bars.GetDownBar().GetFormatOwner();
                    }
                    break;

                case 62:
                    if (type == BiffRecordWriter.RecordType2.Radar)
                    {
                        group.LoadRadarSettings(reader);
                    }
                    else if (type == BiffRecordWriter.RecordType2.Window2 && isChartSheet)
                    {
                        Worksheet2.ColumnOutline windowInfo = GetChartObjectState();
                        // The mask clears two bits of the stored window flags. The scroll origins
                        // and gridline color follow, then 2 bytes are skipped.
                        windowInfo.windowOptions = (Worksheet2.ColumnOutline.RowFlags)(ushort)(reader.ReadUInt16() & 0xF9FF);
                        windowInfo.SetScrollRowOrigin(reader.ReadUInt16());
                        windowInfo.SetScrollColumnOrigin(reader.ReadUInt16());
                        windowInfo.SetGridlineColorIndex(reader.ReadInt16());
                        reader.SkipBytes(2);
                    }
                    break;

                case 63:
                    if (type == BiffRecordWriter.RecordType2.Surface)
                        group.LoadSurfaceSettings(reader);
                    break;

                case 64:
                    if (type == BiffRecordWriter.RecordType2.RadarArea)
                        group.LoadFilledRadarSettings(reader);
                    break;

                case 65:
                    if (type == BiffRecordWriter.RecordType2.AxisParent)
                    {
                        // Index 0 is the primary axis group. It carries the inner plot-area
                        // defaults, which also become the target of the next Pos. For index
                        // 1, 16 bytes are skipped.
                        int axisIndex = reader.ReadUInt16();
                        axisParent = axes.GetGroup(axisIndex);
                        axisParentDepth = depth;
                        switch (axisIndex)
                        {
                            case 0:
                                plotArea.ReadInnerDefaults(reader);
                                pendingLayout = plotArea.GetLayout();
                                break;
                            case 1:
                                reader.SkipBytes(16);
                                break;
                        }
                    }
                    break;

                case 67:
                    if (type == BiffRecordWriter.RecordType2.LegendException)
                    {
                        ushort entryIndex = reader.ReadUInt16();
                        ChartLegend.LegendEntry entry;
                        // 65535 selects the record-wide entry through GetOrCreateTextProperties. Any other value
                        // indexes a point entry. The returned label becomes the label context for
                        // the records that follow.
                        if (entryIndex == 65535)
                            entry = record.GetPoints().GetOrCreateTextProperties(true);
                        else
                            entry = record.GetPoints().GetOrCreatePoint(entryIndex).GetOrCreateLegendEntry(true);
                        label = entry.ReadFrom(reader);
                    }
                    break;

                case 68:
                    if (type == BiffRecordWriter.RecordType2.ShtProps)
                    {
                        TableFlags flags = (TableFlags)reader.ReadUInt16();
                        // Totals, Banded and LastColumn map to plot visible only,
                        // not-size-with-window and manual plot layout. A set LastColumn bit makes
                        // the layout manual.
                        plotVisibleOnly = (flags & TableFlags.Totals) != 0;
                        notSizeWithWindow = (flags & TableFlags.Banded) != 0;
                        plotArea.GetLayout().SetAutomatic((flags & TableFlags.LastColumn) == 0);
                        // The final field is read as 16 bits when exactly two bytes remain and as
                        // one byte otherwise; WriteChartBody always writes 16 bits.
                        if (reader.AvailableBytes() == 2)
                            displayBlanksAs = (SpreadsheetGear.Charts.DisplayBlanksAs)reader.ReadUInt16();
                        else
                            displayBlanksAs = (SpreadsheetGear.Charts.DisplayBlanksAs)reader.ReadByte();
                    }
                    break;

                case 69:
                    if (type == BiffRecordWriter.RecordType2.SerToCrt)
                    {
                        ushort seriesIndex = reader.ReadUInt16();
                        // The open series record is placed into the collection at the index given
                        // in the file.
                        seriesCollection.AddSeriesInternal(record, seriesIndex);
                    }
                    break;

                case 70:
                    if (type == BiffRecordWriter.RecordType2.AxesUsed)
                        axes.SetGroupCount(reader.ReadUInt16());
                    break;

                case 72:
                    if (type == BiffRecordWriter.RecordType2.SBaseRef)
                        NotifyChartChanged();
                    break;

                case 74:
                    if (type == BiffRecordWriter.RecordType2.SerParent)
                    {
                        // The parent index is one-based. For example, 3 selects records[2], and 0
                        // or a value past the list leaves series null, so later trendline and
                        // error bar records are dropped.
                        int index = reader.ReadUInt16() - 1;
                        if (index >= 0 && index < records.Count)
                            series = (ChartRecords)records[index].GetOwner();
                    }
                    break;

                case 75:
                    if (type == BiffRecordWriter.RecordType2.SerAuxTrend && series != null)
                        series.GetTrendlines().AddTrendlineInternal(record, TrendlineType.Linear, false).ReadTrendlineData(reader);
                    break;

                case 77:
                    if (type == BiffRecordWriter.RecordType2.Pls)
                        pageSetup.ReadPrinterData(reader);
                    break;

                case 78:
                    if (type == BiffRecordWriter.RecordType2.IFmt && axis != null)
                        axis.GetTickLabels().GetFormatting().ReadBinaryRange(reader);
                    break;

                case 79:
                    if (type == BiffRecordWriter.RecordType2.Pos && pendingLayout != null)
                    {
                        pendingLayout.ReadPrimaryData(reader);
                        pendingLayout = null;
                    }
                    break;

                case 80:
                    if (type == BiffRecordWriter.RecordType2.AlRuns && label != null)
                        label.GetOrCreateRichText().ReadRuns(reader);
                    break;

                case 81:
                    if (type == BiffRecordWriter.RecordType2.Ai)
                    {
                        Source linkSource = (Source)reader.ReadByte();
                        // The link goes to the open label's formatting first; otherwise it goes to
                        // the open series record's reference for the source read from the first
                        // byte.
                        if (label != null)
                            reference = label.GetFormatting();
                        else if (record != null)
                            reference = record.GetReference(linkSource);
                        if (reference != null)
                            reference.ReadBinary(reader, linkSource);
                    }
                    break;

                case 88:
                case 89:
                    NotifyChartChanged();
                    break;

                case 91:
                    if (type == BiffRecordWriter.RecordType2.SerAuxErrBar)
                    {
                        Position3 position = (Position3)reader.ReadByte();
                        // The position byte is always read, but the error bar data is read only
                        // when SerParent named a valid parent.
                        if (series != null)
                            series.GetErrorBarEntry(position, record).ReadErrorBarData(reader);
                    }
                    break;

                case 93:
                    if (type == BiffRecordWriter.RecordType2.SerFmt && seriesStyle != null)
                        seriesStyle.GetFlags3().ReadRecord(reader);
                    break;

                case 95:
                    if (type == BiffRecordWriter.RecordType2.Chart3DBarShape && seriesStyle != null)
                        seriesStyle.GetBarShape().ReadRecord(reader);
                    break;

                case 97:
                    if (type == BiffRecordWriter.RecordType2.BopPop)
                        group.LoadPieSettings(reader);
                    break;

                case 98:
                    if (type == BiffRecordWriter.RecordType2.AxcExt)
                        axis.ReadDateRange(reader);
                    else if (type == BiffRecordWriter.RecordType2.SheetExt && isChartSheet)
                        worksheet.ReadTabColor(reader);
                    break;

                case 99:
                    if (type == BiffRecordWriter.RecordType2.Dat)
                    {
                        DataTable2 table = GetOrCreateDataTable(true);
                        table.ReadBinary(reader);
                        activeLegend = table.GetLegend();
                    }
                    break;

                case 100:
                    if (type == BiffRecordWriter.RecordType2.PlotGrowth)
                    {
                        // Values are 16.16 fixed point. For example, 98304 gives 1.5 and 65536
                        // gives 1.0.
                        scaleX = reader.ReadUInt32() * 1.52587890625E-05;
                        scaleY = reader.ReadUInt32() * 1.52587890625E-05;
                    }
                    break;

                case 101:
                    // Applies to the BlankCell, Number, Label and BoolErr records that follow
                    // until the next SiIndex.
                    if (type == BiffRecordWriter.RecordType2.SiIndex)
                        source = (Source)reader.ReadUInt16();
                    break;

                case 102:
                    if (type == BiffRecordWriter.RecordType2.GelFrame && currentFormat != null)
                        currentFormat.ReadFillEffects(reader);
                    break;

                case 103:
                    if (type == BiffRecordWriter.RecordType2.BopPopCustom)
                        group.LoadSecondPieSettings(reader);
                    break;

                case 131:
                    if (type == BiffRecordWriter.RecordType2.HCenter)
                        pageSetup.CenterHorizontally2 = reader.ReadBool16();
                    break;

                case 132:
                    if (type == BiffRecordWriter.RecordType2.VCenter)
                        pageSetup.CenterVertically2 = reader.ReadBool16();
                    break;

                case 160:
                    if (type == BiffRecordWriter.RecordType2.Scl && isChartSheet)
                    {
                        // The zoom is numerator*100/denominator in integer math. For example, 3/2
                        // gives 150, and a zero denominator leaves the zoom unchanged.
                        int numerator = reader.ReadUInt16();
                        int denominator = reader.ReadUInt16();
                        if (denominator != 0)
                            GetChartObjectState().ZoomScale = (ushort)(numerator * 100 / denominator);
                    }
                    break;

                case 161:
                    if (type == BiffRecordWriter.RecordType2.Setup)
                        pageSetup.ReadPageSetup(reader);
                    break;

                case 170:
                    if (type == BiffRecordWriter.RecordType2.UserSViewBegin)
                    {
                        // Every record up to and including the next UserSViewEnd is consumed without
                        // being interpreted.
                        do
                        {
                            reader.ReadRecordHeader();
                        }
                        while (reader.RecordType() != BiffRecordWriter.RecordType2.UserSViewEnd);
                    }
                    break;

                case 186:
                    // The code name is taken only when the workbook set has ReadVBA on.
                    if (type == BiffRecordWriter.RecordType2.CodeName && GetCalcContext().ReadVBA)
                        reader.ReadRangeOperand(ref worksheet.codeName);
                    break;
            }
        }

        // After the loop, the chart area gets a default text run if no custom text was read.
        chartArea.EnsureTextFormat();
    }

    /// <summary>
    /// Writes the chart as binary records in the order ReadChartBody accepts: page setup, units,
    /// chart bounds, series values, sheet properties, default text, axis groups with their chart
    /// groups, data table, title and series names. writeBof controls only the Bof and Eof pair.
    /// </summary>
    internal void WriteChartBody(BiffRecordWriter writer, bool writeBof)
    {
        // The Top pass may render first so bounds and manual layout are current before they are
        // written.
        OnRecalculate(Rank.Top);
        bool isChartSheet = IsChartSheet();

        if (writeBof)
            writer.WriteBof(BinaryBuffer.SheetKind.Chart);

        if (isChartSheet)
            worksheet.WriteSheetProperties(writer);

        // Header and footer are built in the writer's text buffer. An empty buffer still writes
        // the record, with no body.
        pageSetup.WriteHeader(ref writer.textBuffer);
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Header);
        if (writer.textBuffer.Length() != 0)
            writer.WriteCellRange(ref writer.textBuffer);
        writer.FinishRecord();

        pageSetup.WriteFooter(ref writer.textBuffer);
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Footer);
        if (writer.textBuffer.Length() != 0)
            writer.WriteCellRange(ref writer.textBuffer);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.HCenter);
        writer.WriteBool16(pageSetup.CenterHorizontally2);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.VCenter);
        writer.WriteBool16(pageSetup.CenterVertically2);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.LeftMargin);
        writer.WriteDouble(pageSetup.LeftMargin2);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.RightMargin);
        writer.WriteDouble(pageSetup.RightMargin2);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.TopMargin);
        writer.WriteDouble(pageSetup.PrintAreaMargin);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.BottomMargin);
        writer.WriteDouble(pageSetup.HeaderMargin2);
        writer.FinishRecord();

        if (pageSetup.PrinterData != null)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pls);
            writer.WriteByteArray(pageSetup.PrinterData);
            writer.FinishRecord();
        }

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Setup);
        writer.WriteShort((ushort)pageSetup.PaperKind);
        writer.WriteShort(pageSetup.Scale);
        // The first page number is capped to fit 16 bits. For example, 70000 is written as 65535.
        writer.WriteShort(Math.Min(pageSetup.FirstPageNumber2, 65535));
        writer.WriteShort(pageSetup.FitToWidth);
        writer.WriteShort(pageSetup.FitToHeight);
        writer.WriteShort(pageSetup.Zoom2);
        writer.WriteShort(pageSetup.HorizontalDpi);
        writer.WriteShort(pageSetup.VerticalDpi);
        // These two margins are stored inside Setup; ReadPageSetup reads them from there.
        writer.WriteDouble(pageSetup.TopMargin2);
        writer.WriteDouble(pageSetup.BottomMargin2);
        writer.WriteShort(pageSetup.Copies);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.PrintSize);
        writer.WriteShort(pageSetup.ImageQuality);
        writer.FinishRecord();

        if (isChartSheet && worksheet.IsProtected)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Protect);
            writer.WriteBool16(worksheet.IsProtected);
            writer.FinishRecord();
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ObjProtect);
            writer.WriteBool16(worksheet.IsProtected);
            writer.FinishRecord();
        }

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Units);
        writer.WriteShort(chartUnits);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Chart);
        chartArea.WriteBounds(writer);
        writer.FinishRecord();

        // WriteWindow2 calls pair with WriteEndOfBlock calls. This one is closed after the series
        // names, and each axis group below opens and closes its own.
        writer.WriteWindow2();
        WriteZoom(writer);

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.PlotGrowth);
        // Fixed point again: a scale of 1.5 is written as 98304.
        writer.WriteUInt32((uint)(scaleX * 65536.0));
        writer.WriteUInt32((uint)(scaleY * 65536.0));
        writer.FinishRecord();

        chartArea.GetState().WriteTo(writer);
        seriesCollection.WriteSeriesValues(writer);

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ShtProps);
        // Header and FirstColumn are always set. Totals, Banded and LastColumn carry plot visible
        // only, not-size-with-window and manual layout, matching ShtProps on read.
        TableFlags flags = TableFlags.Header | TableFlags.FirstColumn;
        if (plotVisibleOnly)
            flags |= TableFlags.Totals;
        if (notSizeWithWindow)
            flags |= TableFlags.Banded;
        if (HasManualLayout())
            flags |= TableFlags.LastColumn;
        writer.WriteShort((int)flags);
        writer.WriteShort((int)displayBlanksAs);
        writer.FinishRecord();

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.DefaultText);
        writer.WriteShort(2);
        writer.FinishRecord();
        chartArea.GetLabel().WriteTo(writer);

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.DefaultText);
        writer.WriteShort(3);
        writer.FinishRecord();
        chartArea.GetLabel().WriteTo(writer);

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AxesUsed);
        List<global::Axes> axisGroups = axes.GetGroups();
        writer.WriteShort(axisGroups.Count);
        writer.FinishRecord();

        // Each axis group writes AxisParent with the plot area's inner data, its own block, the
        // axes, then the chart groups on that axis index.
        for (int index = 0; index < axisGroups.Count; ++index)
        {
            global::Axes axisGroup = axisGroups[index];
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AxisParent);
            bool isPrimary = index == 0;
            writer.WriteShort(index);
            plotArea.WriteInnerData(writer);
            writer.FinishRecord();
            writer.WriteWindow2();
            plotArea.WriteLayoutRecord(writer, isPrimary);
            axisGroup.WriteBinary(writer);
            // Only the primary axis group writes the PlotArea marker with the plot area frame, and
            // only when its state needs writing.
            if (isPrimary && plotArea.GetState().NeedsWrite())
            {
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.PlotArea);
                writer.FinishRecord();
                plotArea.GetState().WriteTo(writer);
            }
            chartGroups.LoadGroups(writer, index);
            writer.WriteEndOfBlock();
        }

        if (dataTable != null)
            dataTable.WriteBinary(writer);
        if (chartTitle != null)
            chartTitle.GetContext().WriteWithOptions(writer, Grade.B, 0, 0);
        seriesCollection.WriteSeriesNames(writer);
        writer.WriteEndOfBlock();

        // Window options and zoom are written only for chart sheets.
        WriteWindowOptions(writer);
        WriteZoom(writer);

        if (isChartSheet && worksheet.codeName.Length() != 0)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.CodeName);
            writer.WriteCellRange(ref worksheet.codeName);
            writer.FinishRecord();
        }

        // Bof and Eof bracket the stream only when the caller asked for a Bof.
        if (writeBof)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Eof);
            writer.FinishRecord();
        }
    }

    internal void WriteFormulaBlock(BiffRecordWriter writer, ref CharBuffer text)
    {
        // The length is capped at 255 so it fits the length byte. For example, a 300-character
        // text writes 255 characters.
        int length = Math.Min(text.Length(), 255);
        writer.WriteByte(length);
        writer.WriteByte(1);
        writer.WriteCellValues(ref text, length, 1);
    }

    private void WriteWindowOptions(BiffRecordWriter writer)
    {
        if (!IsChartSheet())
            return;

        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Window2);
        Workbook2 workbook = GetWorkbookSettings();
        Worksheet2 sheet = GetWorksheet();
        Worksheet2.ColumnOutline.RowFlags flags = GetChartObjectState().windowOptions;

        // When this sheet's index matches workbook.windowInfo.ActiveTabIndex(), two extra flags are ORed
        // in for the record only; the stored flags stay unchanged.
        if (workbook.windowInfo.ActiveTabIndex() == sheet.Index)
            flags |= Worksheet2.ColumnOutline.RowFlags.ShowOutlineSymbols | Worksheet2.ColumnOutline.RowFlags.RightToLeft;

        writer.WriteShort((ushort)flags);
        writer.WritePadding(8);
        writer.FinishRecord();
    }

    private void WriteZoom(BiffRecordWriter writer)
    {
        if (!IsChartSheet())
            return;
        Worksheet2.ColumnOutline windowInfo = GetChartObjectState();
        // A zoom of 0 or 100 writes nothing. For example, 150 writes 150/100, which ReadChartBody
        // turns back into 150.
        if (windowInfo.ZoomScale == 0 || windowInfo.ZoomScale == 100)
            return;
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Scl);
        writer.WriteShort(windowInfo.ZoomScale);
        writer.WriteShort(100);
        writer.FinishRecord();
    }

    /// <summary>
    /// initialize is false only when the caller copies state into the new table right away.
    /// </summary>
    private DataTable2 GetOrCreateDataTable(bool initialize)
    {
        if (dataTable == null)
        {
            dataTable = new DataTable2(this);
            if (initialize)
                dataTable.InitializeDefaults();
        }
        return dataTable;
    }

    private void RemoveDataTable()
    {
        if (dataTable == null)
            return;
        dataTable.Close(worksheet);
        dataTable = null;
    }

    private ChartLegend GetOrCreateLegend(bool initialize)
    {
        if (legend == null)
        {
            // The chart legend uses Phase.Pause, while the data table's own legend uses Phase.Run.
            legend = new ChartLegend(this, Phase.Pause);
            if (initialize)
                legend.Initialize();
        }
        return legend;
    }

    private void RemoveLegend()
    {
        if (legend == null)
            return;
        legend.Release(worksheet);
        legend = null;
    }

    /// <summary>
    /// initialize sets up a fresh label's defaults and leader lines; ensureFormat adds the bold
    /// default text run. The XML loader passes false for ensureFormat because the file supplies the
    /// text.
    /// </summary>
    private ChartTitleAdapter GetOrCreateTitle(bool initialize, bool ensureFormat)
    {
        if (chartTitle == null)
        {
            DataLabel label = new DataLabel(this);
            chartTitle = CreateTitle(label);
            if (initialize)
            {
                label.InitializeDefaults(false);
                label.SetLeaderLines(true);
            }
            if (ensureFormat)
                chartTitle.EnsureTextFormat();
        }
        return chartTitle;
    }

    /// <summary>
    /// An existing title is returned unchanged and the given label is not used.
    /// </summary>
    private ChartTitleAdapter CreateTitle(DataLabel label)
    {
        if (chartTitle == null)
            chartTitle = new ChartTitleAdapter(label);
        return chartTitle;
    }

    private void RemoveTitle()
    {
        if (chartTitle == null)
            return;
        chartTitle.Detach(worksheet);
        chartTitle = null;
    }

    /// <summary>
    /// Reads a length byte, then an options byte and the characters when bytes remain. A length
    /// without data calls OnEndOfData. A result holding only one NUL character is treated as empty.
    /// </summary>
    private string ReadSeriesText(BiffRecordWriter reader)
    {
        string text = "";
        int length = reader.ReadByte();
        if (reader.HasRemaining())
        {
            int options = reader.ReadByte();
            reader.ReadContinuedValues(length, options, ref reader.textBuffer);
        }
        else if (length != 0)
            reader.OnEndOfData();
        if (reader.textBuffer.Length() != 0 && (reader.textBuffer.Length() != 1 || reader.textBuffer.CharAt(0) != 0))
            text = reader.textBuffer.ToString();
        return text;
    }

    internal ChartAdapter(Worksheet2 sheet, DrawingTypes.ShapeImpl chartShape)
    {
        worksheet = sheet;
        shape = chartShape;
        // A chart sheet shares its sheet's page setup; an embedded chart gets its own, which
        // WritePrintSettings writes to XML.
        pageSetup = sheet.Type == SheetType.Chart ? sheet.GetPageSetup() : new Worksheet2.PageSetup2(sheet);
        chartGroups = new ChartContext.ChartGroupCollection(this);
        seriesCollection = new ChartRecords.SeriesCollection(this);
        axes = new global::Axes.AxesImpl(this);
        chartArea = new ChartArea2(this);
        plotArea = new ChartDebugView(this);
        floor = new WallImpl(this, Balance.Debit);
        backWall = new WallImpl(this, Balance.Credit);
        sideWall = new WallImpl(this, Balance.Neutral);
        selection = new SelectionState(this);
        // View3D fields stay zero until Reset, ReadXml or ReadBinary fills them, so a new adapter
        // needs ApplyChartType, a load, or CloneChart before use.
        view3D = new View3D(this);
    }

    #endregion

    #region Nested types

    /// <summary>
    /// Chart area: the outer frame state, the default text label every other text format derives
    /// from, and the bounds read from and written to the Chart record. It is also the label source
    /// for its own DataLabel, with fixed answers for most source queries.
    /// </summary>
    internal class ChartArea2 : DataLabel.IDataLabelSource, IChartArea
    {
        internal const double DefaultInset = 4d;

        private ChartElementState state;
        private DataLabel label;
        private double left;
        private double top;
        private double width;
        private double height;

        public IFont Font
        {
            get
            {
                return label.GetFont();
            }
        }

        public IChartFormat Format
        {
            get
            {
                return GetFormat();
            }
        }

        bool DataLabel.IDataLabelSource.UseLegacyLayout()
        {
            return false;
        }

        void DataLabel.IDataLabelSource.SetDeleted(bool deleted)
        {
        }

        int DataLabel.IDataLabelSource.Refresh()
        {
            return 0;
        }

        CellFormat DataLabel.IDataLabelSource.GetTextBody(bool create)
        {
            return CreateDefaultTextFormat();
        }

        string DataLabel.IDataLabelSource.GetText()
        {
            return null;
        }

        bool DataLabel.IDataLabelSource.ValidateText(bool value)
        {
            return value;
        }

        bool DataLabel.IDataLabelSource.HasLinkedData()
        {
            return false;
        }

        bool DataLabel.IDataLabelSource.IsShown()
        {
            return false;
        }

        void DataLabel.IDataLabelSource.ClearText()
        {
            // Clearing chart-area text clears the formatting of the whole chart, because other
            // parts take their text format from this label.
            GetChart().ClearFormatting();
            MarkDirty(CellEventKind.const_13, EffectFlags.Blur | EffectFlags.Emboss);
        }

        void DataLabel.IDataLabelSource.SetTextBody(CellFormat format)
        {
        }

        internal ChartFormat GetFormat()
        {
            return state.Content();
        }

        internal CellFormat GetTextFormat()
        {
            // Custom label text wins; otherwise a fresh default format is built on each call.
            return label.HasCustomText() ? label.GetTextBody() : CreateDefaultTextFormat();
        }

        internal DataLabel GetLabel()
        {
            return label;
        }

        internal ChartElementState GetState()
        {
            return state;
        }

        internal double GetHeight()
        {
            // An attached shape's size takes precedence over the stored bounds.
            return GetChart().HasShape() ? GetChart().GetShape().Height : height;
        }

        internal double GetWidth()
        {
            return GetChart().HasShape() ? GetChart().GetShape().Width : width;
        }

        internal double GetInsetX()
        {
            return 4d;
        }

        internal double GetInsetY()
        {
            return 4d;
        }

        internal void EnsureTextFormat()
        {
            // A label with custom text is left alone; otherwise it gets a single run of the
            // default format.
            if (label.HasCustomText())
                return;

            CellFormat textFormat = CreateDefaultTextFormat();
            textFormat.method_17();
            label.GetOrCreateRichText().SetSingleRun(textFormat);
        }

        internal void Close(Worksheet2 sheet)
        {
            state.Detach();
            label.Detach(sheet);
            state = null;
            label = null;
        }

        internal void Visit(FormulaNodes.NodeVisitor visitor)
        {
            label.ApplyStyleSet(visitor);
        }

        internal void ResetStyle()
        {
            label.ClearFormatting();
        }

        internal void CopyFrom(ChartArea2 other, FormulaNodes.ChartEventArgs context)
        {
            // copy border and interior ...
            state.CopyFrom(other.state);

            label.CopyFrom(other.label, context);

            height = other.height;
            width = other.width;
            left = other.left;
            top = other.top;
        }

        internal void Reset(bool ensureFormat)
        {
            top = left = 0d;
            // Default bounds are 684 by 468 at origin 0,0.
            width = 684;
            height = 468;

            state.Reset();

            label.InitializeDefaults(true);

            if (ensureFormat)
                EnsureTextFormat();
        }

        internal void ReadBounds(BiffRecordWriter reader)
        {
            // All four values are 16.16 fixed point, matching WriteBounds.
            double x = reader.ReadInt32() * 1.52587890625E-05;
            double y = reader.ReadInt32() * 1.52587890625E-05;
            double readWidth = reader.ReadUInt32() * 1.52587890625E-05;
            double readHeight = reader.ReadUInt32() * 1.52587890625E-05;

            if (IsChartSheet())
            {
                double w, h;
                // On a chart sheet the shape gets the file's size only when the chart does not
                // size with the window. Otherwise it keeps the stored size, while the stored
                // bounds below take the file's values in both cases.
                if (GetChart().notSizeWithWindow)
                {
                    w = readWidth;
                    h = readHeight;
                }
                else
                {
                    w = width;
                    h = height;
                }

                GetChart().GetShape().SetBounds(x, y, w, h);
            }

            SetBounds(x, y, readWidth, readHeight);
        }

        internal void WriteBounds(BiffRecordWriter writer)
        {
            double x = left;
            double y = top;
            double w = width;
            double h = height;

            // Without plot layout data, the written size comes from GetWidth and GetHeight, which
            // prefer the shape's size.
            if (!GetChart().plotArea.GetLayout().HasData())
            {
                w = GetWidth();
                h = GetHeight();
            }

            // Rounded to the nearest 1/65536. For example, a width of 684 is written as 44826624.
            writer.WriteInt32((int)Math.Round(x * 65536));
            writer.WriteInt32((int)Math.Round(y * 65536));
            writer.WriteUInt32((uint)Math.Round(w * 65536));
            writer.WriteUInt32((uint)Math.Round(h * 65536));
        }

        internal void SetSize(double newWidth, double newHeight)
        {
            // Chart sheets ignore resizing here; their bounds come from the file or the shape.
            if (!IsChartSheet())
                SetBounds(0, 0, newWidth, newHeight);
        }

        private void SetBounds(double x, double y, double w, double h)
        {
            left = x;
            top = y;
            width = w;
            height = h;
        }

        private ChartAdapter GetChart()
        {
            return state.Owner();
        }

        private bool IsChartSheet()
        {
            return GetChart().IsChartSheet();
        }

        private CellFormat CreateDefaultTextFormat()
        {
            // An entry is taken from the workbook's style collection, given defaults and size 200,
            // and returned through Swap, whose result the caller keeps.
            CellFormat.ItemZetaRecord cache = GetChart().GetWorkbookSettings().GetStyleCollection();
            CellFormat textFormat = cache.Take();
            textFormat.SetDefaults();
            textFormat.SetSize(200);
            return cache.Swap(textFormat);
        }

        private void MarkDirty(CellEventKind kind, EffectFlags flags)
        {
            GetChart().MarkDirty(kind, flags);
        }

        internal ChartArea2(ChartAdapter chart)
        {
            state = new ChartElementState(chart, Phase.Idle);
            label = new DataLabel(chart, this);
        }
    }

    /// <summary>
    /// Summary of the chart groups built by GetLayout. The first group sets type and kind, and a
    /// second group makes the type Combination. The one exception is exactly two groups, column
    /// then stock, which becomes a volume stock type. Each group also feeds a SeriesGroupInfo for
    /// its axis group and may turn off data table support.
    /// </summary>
    internal class ChartLayout
    {
        private readonly ChartAdapter chart;
        private SpreadsheetGear.Charts.ChartType chartType;
        private ChartKind chartKind;
        private SeriesGroupInfo primaryGroup;
        private SeriesGroupInfo secondaryGroup;
        private bool supportsDataTable;

        internal SpreadsheetGear.Charts.ChartType GetChartType()
        {
            return chartType;
        }

        internal ChartKind GetChartKind()
        {
            return chartKind;
        }

        internal bool HasAxes()
        {
            return primaryGroup.HasAxes() || secondaryGroup.HasAxes();
        }

        internal bool SupportsDataTable()
        {
            return supportsDataTable;
        }

        internal bool Has2DAxes()
        {
            return !chart.Is3D() && HasAxes();
        }

        internal SeriesGroupInfo GetGroupInfo(int axisGroup)
        {
            return axisGroup == 0 ? primaryGroup : secondaryGroup;
        }

        internal ChartLayout(ChartAdapter owner)
        {
            chart = owner;
            ChartContext.ChartGroupCollection groups = chart.chartGroups;
            int count = groups.Count;
            supportsDataTable = true;
            primaryGroup = new SeriesGroupInfo();
            secondaryGroup = new SeriesGroupInfo();
            for (int index = 0; index < count; ++index)
            {
                ChartContext group = groups.GetChartGroupList()[index];
                SpreadsheetGear.Charts.ChartType groupType = group.GetChartType();
                ChartKind groupKind = group.GetChartTypeKind();
                // Each group is added to the info of the axis group it sits on, so primary and
                // secondary info gather their own groups.
                GetGroupInfo(group.GetAxisGroupIndex()).AddGroup(group);
                if (index == 0)
                {
                    chartType = groupType;
                    chartKind = groupKind;
                }
                else if (index == 1)
                {
                    // For example, Column then Line gives Combination; Column then StockOHLC with
                    // two groups gives StockVOHLC; a third group of any kind leaves Combination.
                    chartType = SpreadsheetGear.Charts.ChartType.Combination;

                    // column group followed by a stock group ...
                    if (count == 2 && chartKind == ChartKind.Column)
                    {
                        switch (groupType)
                        {
                            case SpreadsheetGear.Charts.ChartType.StockOHLC:
                                chartType = SpreadsheetGear.Charts.ChartType.StockVOHLC;
                                break;

                            case SpreadsheetGear.Charts.ChartType.StockHLC:
                                chartType = SpreadsheetGear.Charts.ChartType.StockVHLC;
                                break;
                        }
                    }
                }
                // One group of these kinds anywhere turns data table support off for the whole
                // chart.
                switch (groupKind)
                {
                    case ChartKind.Doughnut:
                    case ChartKind.Pie:
                    case ChartKind.Pie3D:
                    case ChartKind.Radar:
                    case ChartKind.Scatter:
                    case ChartKind.Surface:
                        supportsDataTable = false;
                        break;
                }
            }
            // Runs on every rebuild, so the plot area format sees the flag each time the layout is
            // recomputed.
            chart.plotArea.GetFormat().ApplyPendingFlags(RenderFlags.Shadow);
        }

        /// <summary>
        /// Per-axis-group capabilities. Axis and support flags only accumulate over the groups
        /// added, tier comes from the first group unless a radar group sets it, and isHorizontal
        /// follows the last group added.
        /// </summary>
        internal class SeriesGroupInfo
        {
            private int groupCount;
            private bool hasCategoryAxis;
            private bool hasValueAxis;
            private bool hasSeriesAxis;
            private bool hasRadarAxis;
            private bool supportsBetweenCategories;
            private bool supportsTimeScale;
            private bool supportsTickMarks;
            private bool supportsAxisTitles;
            private bool isRadar;
            private bool isHorizontal;
            private Tier tier;

            internal int GetGroupCount()
            {
                return groupCount;
            }

            internal bool IsRadar()
            {
                return isRadar;
            }

            internal bool IsHorizontal()
            {
                return isHorizontal;
            }

            internal bool HasAxes()
            {
                return hasCategoryAxis || hasSeriesAxis || hasValueAxis;
            }

            internal bool SupportsTimeScale()
            {
                return supportsTimeScale;
            }

            internal bool SupportsBetweenCategories()
            {
                return supportsBetweenCategories;
            }

            internal bool HasRadarAxis()
            {
                return hasRadarAxis;
            }

            internal bool SupportsTickMarks()
            {
                return supportsTickMarks;
            }

            internal bool SupportsAxisTitles()
            {
                return supportsAxisTitles;
            }

            internal Tier GetTier()
            {
                return tier;
            }

            internal bool HasAxis(AxisType axisType)
            {
                switch (axisType)
                {
                    case AxisType.Category:
                        return hasCategoryAxis;
                    case AxisType.Value:
                        return hasValueAxis;
                    case AxisType.Series:
                        return hasSeriesAxis;
                    default:
                        return false;
                }
            }

            internal void AddGroup(ChartContext group)
            {
                ++groupCount;
                isHorizontal = group.IsHorizontalBar();
                // Tier is chosen only for the first group: bubble, bubble series, 100% stacked, or
                // other. A radar group later overrides it.
                if (groupCount == 1)
                {
                    if (group.IsBubble())
                        tier = Tier.Zero;
                    else if (group.IsBubbleSeries())
                        tier = Tier.Three;
                    else if (group.IsStacked100())
                        tier = Tier.One;
                    else
                        tier = Tier.Four;
                }
                // Kinds not listed, such as pie and doughnut, add no axes, so HasAxes stays false
                // for an axis group holding only them.
                switch (group.GetChartTypeKind())
                {
                    case ChartKind.Bar3D:
                    case ChartKind.Column3D:
                        hasCategoryAxis = true;
                        supportsTimeScale = true;
                        supportsTickMarks = true;
                        hasValueAxis = true;
                        // A 3-D bar or column group gets a series axis only when ShowsBlanksAsGaps
                        // is true for it.
                        if (group.ShowsBlanksAsGaps())
                            hasSeriesAxis = true;
                        supportsAxisTitles = true;
                        break;

                    case ChartKind.Area:
                    case ChartKind.Bar:
                    case ChartKind.Column:
                    case ChartKind.Line:
                        hasCategoryAxis = true;
                        supportsBetweenCategories = true;
                        supportsTimeScale = true;
                        supportsTickMarks = true;
                        hasValueAxis = true;
                        supportsAxisTitles = true;
                        break;

                    case ChartKind.Area3D:
                    case ChartKind.Line3D:
                        hasCategoryAxis = true;
                        supportsBetweenCategories = true;
                        supportsTimeScale = true;
                        supportsTickMarks = true;
                        hasValueAxis = true;
                        if (group.ShowsBlanksAsGaps())
                            hasSeriesAxis = true;
                        supportsAxisTitles = true;
                        break;

                    case ChartKind.Radar:
                        hasRadarAxis = true;
                        hasValueAxis = true;
                        isRadar = true;
                        tier = Tier.Two;
                        break;

                    case ChartKind.Scatter:
                        hasCategoryAxis = true;
                        supportsTickMarks = true;
                        hasValueAxis = true;
                        supportsAxisTitles = true;
                        break;

                    case ChartKind.Surface:
                        hasCategoryAxis = true;
                        supportsBetweenCategories = true;
                        supportsTickMarks = true;
                        hasValueAxis = true;
                        hasSeriesAxis = true;
                        supportsAxisTitles = true;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Data table of a chart. Its four public switches are bits of options, and the same bits are
    /// read by DataTableLoader and ReadBinary and written by WriteXml and WriteBinary. Font and
    /// frame live on its own legend object, which also gives access to the owning chart.
    /// </summary>
    internal class DataTable2 : IDataTable
    {
        private ChartLegend legend;
        private SearchFlags options;

        public IChartFormat Format
        {
            get
            {
                return GetFormat();
            }
        }

        public bool HasBorderHorizontal
        {
            get
            {
                return (options & SearchFlags.Formulas) != 0;
            }
            set
            {
                RequireWorksheet();
                SetOption(SearchFlags.Formulas, value);
                // NoneEffect only registers the change with the worksheet; the cached layouts
                // stay.
                MarkDirty(CellEventKind.const_7, EffectFlags.NoneEffect);
            }
        }

        public bool HasBorderOutline
        {
            get
            {
                return (options & SearchFlags.Notes) != 0;
            }
            set
            {
                RequireWorksheet();
                SetOption(SearchFlags.Notes, value);
                MarkDirty(CellEventKind.const_7, EffectFlags.NoneEffect);
            }
        }

        public bool HasBorderVertical
        {
            get
            {
                return (options & SearchFlags.Values) != 0;
            }
            set
            {
                RequireWorksheet();
                SetOption(SearchFlags.Values, value);
                MarkDirty(CellEventKind.const_7, EffectFlags.NoneEffect);
            }
        }

        public bool ShowLegendKey
        {
            get
            {
                return (options & SearchFlags.Backward) != 0;
            }
            set
            {
                RequireWorksheet();
                SetOption(SearchFlags.Backward, value);
                MarkDirty(CellEventKind.const_7, EffectFlags.NoneEffect);
            }
        }

        internal ChartLegend GetLegend()
        {
            return legend;
        }

        internal void ApplyTheme(CellFormat format)
        {
            legend.ApplyFormat(format);
        }

        internal void ClearFormatting()
        {
            legend.ClearFormat();
        }

        internal void Close(Worksheet2 sheet)
        {
            legend.Release(sheet);
            legend = null;
        }

        internal void Visit(FormulaNodes.NodeVisitor visitor)
        {
            legend.SetStyle(visitor);
        }

        internal void ResetStyle()
        {
            legend.ResetStyle();
        }

        internal void CopyFrom(DataTable2 other, FormulaNodes.ChartEventArgs context)
        {
            legend.CopyFrom(other.legend, context);

            options = other.options;
        }

        internal void InitializeDefaults()
        {
            // AllSearch sets the default options for a new table before the legend is initialized.
            options = SearchFlags.AllSearch;

            legend.Initialize();
        }

        internal void ReadXml(ElementReader reader)
        {
            DataTableLoader loader = new DataTableLoader();
            loader.dataTable = this;
            loader.reader = reader;
            // Options are cleared first, so any show element missing from the XML means that
            // switch is off.
            options = SearchFlags.NoneSearch;
            loader.reader.ReadChildren(new ReaderCallback(loader.HandleElement));
        }

        internal void WriteXml(ElementWriter2 writer)
        {
            writer.WriteStartNsElement("c", "dTable");
            writer.WriteBoolValueElementNs("c", "showHorzBorder", HasBorderHorizontal);
            writer.WriteBoolValueElementNs("c", "showVertBorder", HasBorderVertical);
            writer.WriteBoolValueElementNs("c", "showOutline", HasBorderOutline);
            writer.WriteBoolValueElementNs("c", "showKeys", ShowLegendKey);

            legend.FormatData().WriteShapeDefaults(writer);
            legend.Formatting().WriteDataLabel(writer, "txPr", false);

            writer.CloseElement();
        }

        internal void ReadBinary(BiffRecordWriter reader)
        {
            // The binary Dat record holds the option bits directly.
            options = (SearchFlags)reader.ReadUInt16();
        }

        internal void WriteBinary(BiffRecordWriter writer)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Dat);
            writer.WriteShort((int)options);
            writer.FinishRecord();

            // The legend's records sit in their own block after the Dat record; ReadChartBody
            // points activeLegend at this legend for those records.
            writer.WriteWindow2();
            legend.WriteBinary(writer);
            writer.WriteEndOfBlock();
        }

        private ChartAdapter GetChart()
        {
            return legend.Owner();
        }

        private ChartFormat GetFormat()
        {
            return legend.FormatData();
        }

        private void RequireWorksheet()
        {
            GetChart().RequireWorksheet();
        }

        private void MarkDirty(CellEventKind kind, EffectFlags flags)
        {
            GetChart().MarkDirty(kind, flags);
        }

        private void SetOption(SearchFlags option, bool value)
        {
            if (value)
                options |= option;
            else
                options &= ~option;
        }

        internal DataTable2(ChartAdapter chart)
        {
            legend = new ChartLegend(chart, Phase.Run);
        }

        private sealed class DataTableLoader
        {
            public ElementReader reader;
            public DataTable2 dataTable;

            internal void HandleElement()
            {
                switch (reader.GetLocalName())
                {
                    case "extLst":
                        reader.SkipElement();
                        break;

                    case "showKeys":
                        dataTable.SetOption(SearchFlags.Backward, reader.ReadToggleElement());
                        break;

                    case "spPr":
                        dataTable.legend.FormatData().ReadShapeDefaults(reader);
                        break;

                    case "showHorzBorder":
                        dataTable.SetOption(SearchFlags.Formulas, reader.ReadToggleElement());
                        break;

                    case "txPr":
                        dataTable.legend.Formatting().ReadTextProperties(reader);
                        break;

                    case "showOutline":
                        dataTable.SetOption(SearchFlags.Notes, reader.ReadToggleElement());
                        break;

                    case "showVertBorder":
                        dataTable.SetOption(SearchFlags.Values, reader.ReadToggleElement());
                        break;

                    default:
                        reader.SkipElement();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Plot area: a frame state plus an ElementLayout. Setting Left, Top, Width or Height switches
    /// the layout to manual, which HasManualLayout and the ShtProps bit report; Position does not.
    /// </summary>
    internal class ChartDebugView : IPlotArea, ElementLayout.IChartHost
    {
        private ChartElementState state;
        private ElementLayout layout;

        public IChartFormat Format
        {
            get
            {
                return GetFormat();
            }
        }

        public double Height
        {
            get
            {
                return layout.GetScaledHeight();
            }
            set
            {
                layout.SetScaledHeight(value);
                layout.SetAutomatic(false);
            }
        }

        public double Left
        {
            get
            {
                return layout.GetScaledLeft();
            }
            set
            {
                layout.SetScaledLeft(value);
                layout.SetAutomatic(false);
            }
        }

        public ChartElementPosition Position
        {
            get
            {
                return layout.GetPosition();
            }
            set
            {
                layout.SetPosition(value);
            }
        }

        public double Top
        {
            get
            {
                return layout.GetScaledTop();
            }
            set
            {
                layout.SetScaledTop(value);
                layout.SetAutomatic(false);
            }
        }

        public double Width
        {
            get
            {
                return layout.GetScaledWidth();
            }
            set
            {
                layout.SetScaledWidth(value);
                layout.SetAutomatic(false);
            }
        }

        ChartAdapter ElementLayout.IChartHost.UseLegacyLayout()
        {
            return GetChart();
        }

        bool ElementLayout.IChartHost.IsLayoutLoaded()
        {
            return true;
        }

        bool ElementLayout.IChartHost.Refresh()
        {
            return true;
        }

        internal ChartFormat GetFormat()
        {
            return state.Content();
        }

        internal ChartElementState GetState()
        {
            return state;
        }

        internal ElementLayout GetLayout()
        {
            return layout;
        }

        internal ElementLayout GetInnerLayout()
        {
            return layout.GetInnerLayout();
        }

        internal void CopyFrom(ChartDebugView other, FormulaNodes.ChartEventArgs context)
        {
            // copy border and interior ...
            state.CopyFrom(other.state);

            // copy dimensions ...
            layout.CopyFrom(other.layout);
        }

        internal void Close(Worksheet2 sheet)
        {
            state.Detach();
            // The layout is reset before both references are cleared, so nothing keeps the old
            // layout state after Close.
            layout.Reset();
            state = null;
            layout = null;
        }

        internal void Reset()
        {
            state.Reset();
            layout.ResetToDefaults();
            // The inner layout is created if needed and reset too, since AxisParent reads and
            // writes go through it.
            layout.GetOrCreateInnerLayout().ResetToDefaults();
        }

        internal void ReadInnerDefaults(BiffRecordWriter reader)
        {
            GetInnerLayout().ReadPrimaryDefaults(reader);
        }

        internal void WriteInnerData(BiffRecordWriter writer)
        {
            GetInnerLayout().WritePrimaryData(writer);
        }

        internal void WriteLayoutRecord(BiffRecordWriter writer, bool isPrimary)
        {
            layout.WritePrimaryDefaultRecord(writer, isPrimary);
        }

        private ChartAdapter GetChart()
        {
            return state.Owner();
        }

        internal ChartDebugView(ChartAdapter chart)
        {
            state = new ChartElementState(chart, Phase.Start);
            layout = new ElementLayout(this);
        }
    }

    /// <summary>
    /// Thin holder of the chart's selected element; ApplyChartType selects the chart area.
    /// </summary>
    internal class SelectionState
    {
        private ChartAdapter chart;
        private ChartElementSelector selector;

        internal bool HasElement()
        {
            return selector.HasElement();
        }

        internal ChartElementKind GetElementKind()
        {
            return selector.GetElementKind();
        }

        internal void SetElementKind(ChartElementKind kind)
        {
            selector.SetElementKind(kind);
        }

        internal void Reset()
        {
            selector.Reset();
        }

        internal void Close()
        {
            chart = null;
        }

        internal void SelectDefault()
        {
            Select(ChartElementKind.ChartArea);
        }

        internal void Select(ChartElementKind kind)
        {
            selector.SetElement(kind);
        }

        internal SelectionState(ChartAdapter owner)
        {
            chart = owner;
            selector = new ChartElementSelector();
        }
    }

    /// <summary>
    /// One class serves the floor, back wall and side wall. The Balance kind picks defaults: the
    /// floor gets a palette fill and solid edges, other walls get the window color and no edge
    /// line.
    /// </summary>
    internal class WallImpl : IFloor, IWalls, ChartFormat.IChartLinesSource
    {
        private ChartAdapter chart;
        private ChartFormat format;
        private Balance kind;
        private ushort thickness;

        public IChartFormat Format
        {
            get
            {
                return format;
            }
        }

        ChartAdapter ChartFormat.IChartLinesSource.GetOwner()
        {
            return chart;
        }

        RenderFlags ChartFormat.IChartLinesSource.GetFlags()
        {
            return RenderFlags.Shadow | RenderFlags.Glow;
        }

        void ChartFormat.IChartLinesSource.RequestFlags(RenderFlags flags)
        {
        }

        void ChartFormat.IChartLinesSource.GetFillColorState(out Color color, out Flag state)
        {
            if (GetKind() == Balance.Debit)
                color = chart.GetWorkbookSettings().GetPaletteColor(23);
            else
                color = SystemColors.Window;
            state = Flag.Set;
        }

        void ChartFormat.IChartLinesSource.GetLineColorState(out Color color, out LineDashStyle2 dashStyle, out Compare2 weight)
        {
            color = SystemColors.WindowText;
            dashStyle = LineDashStyle2.Solid;
            weight = Compare2.Less;
        }

        void ChartFormat.IChartLinesSource.GetLinePendingState(out ColorValue color, out Flag state)
        {
            color = new ColorValue((ColorValue.LineFormatType)0);
            state = Flag.Clear;
        }

        void ChartFormat.IChartLinesSource.GetLineWeightState(out ColorValue color, out LineDashStyle2 dashStyle, out float weight)
        {
            color = new ColorValue((ColorValue.LineFormatType)1);

            if (GetKind() == Balance.Debit)
                dashStyle = LineDashStyle2.Solid;
            else
                dashStyle = LineDashStyle2.None;

            // Every wall reports the same default weight; only the dash style differs by kind.
            weight = 0.75f;
        }

        void ChartFormat.IChartLinesSource.SetChangeKind(MarkerStyle2 change)
        {
        }

        internal ChartFormat GetFormat()
        {
            return format;
        }

        internal void CopyFrom(WallImpl other)
        {
            format.CopyFrom(other.format);
            thickness = other.thickness;
        }

        internal void Close()
        {
            chart = null;
            format = null;
        }

        internal void Reset()
        {
            format.ClearOverrides();
            thickness = 0;
        }

        internal void ReadXml(ElementReader reader)
        {
            WallLoader loader = new WallLoader();
            loader.wall = this;
            loader.reader = reader;
            loader.reader.ReadChildren(new ReaderCallback(loader.HandleElement));
        }

        internal void WriteXml(ElementWriter2 writer, string elementName)
        {
            // Walls are written only for a 3-D chart; for a 2-D chart nothing is written.
            if (chart.GetView3DImpl().IsPresent())
            {
                writer.WriteStartNsElement("c", elementName);
                writer.WriteNsIntValue3("c", "thickness", 0);
                format.WriteShapeDefaults(writer);
                writer.CloseElement();
            }
        }

        private Balance GetKind()
        {
            return kind;
        }

        internal WallImpl(ChartAdapter owner, Balance wallKind)
        {
            chart = owner;
            kind = wallKind;
            format = new ChartFormat(this);
        }

        private sealed class WallLoader
        {
            public ElementReader reader;
            public WallImpl wall;

            internal void HandleElement()
            {
                switch (reader.GetLocalName())
                {
                    case "thickness":
                        int value = reader.ReadIntVal();
                        // Values outside 0 to 100 are reported to the reader, and the value is
                        // still stored after the report.
                        if (value < 0 || value > 100)
                            reader.ReportError();
                        wall.thickness = (ushort)value;
                        break;

                    case "spPr":
                        wall.format.ReadShapeDefaults(reader);
                        break;

                    case "pictureOptions":
                        wall.format.ReadChildElements(reader);
                        break;

                    case "extLst":
                        reader.SkipElement();
                        break;

                    default:
                        reader.SkipElement();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// 3-D view settings. Flag bits: Underline is auto scaling, Italic is clustered, Bold is
    /// perspective. Strike is set by Reset, and by WriteBinary for families other than Pie.
    /// </summary>
    internal class View3D
    {
        private ChartAdapter chart;
        private bool present;
        private short rotation;
        private short elevation;
        private short perspective;
        private short heightPercent;
        private short depthPercent;
        private short gapDepth;
        private TextFlags flags;

        internal short GetDepthPercent()
        {
            return depthPercent;
        }

        internal void SetDepthPercent(short value)
        {
            depthPercent = value;
        }

        internal short GetElevation()
        {
            return elevation;
        }

        internal void SetElevation(short value)
        {
            elevation = value;
        }

        internal short GetGapDepth()
        {
            return gapDepth;
        }

        internal void SetGapDepth(short value)
        {
            gapDepth = value;
        }

        internal short GetHeightPercent()
        {
            return heightPercent;
        }

        internal void SetHeightPercent(short value)
        {
            heightPercent = value;
        }

        internal bool IsPresent()
        {
            return present;
        }

        internal void SetPresent(bool value)
        {
            present = value;
        }

        internal bool IsAutoScaling()
        {
            return (flags & TextFlags.Underline) != 0;
        }

        internal void SetAutoScaling(bool value)
        {
            if (value)
                flags |= TextFlags.Underline;
            else
                flags &= ~TextFlags.Underline;
        }

        internal bool IsClustered()
        {
            return (flags & TextFlags.Italic) != 0;
        }

        internal void SetClustered(bool value)
        {
            if (value)
                flags |= TextFlags.Italic;
            else
                flags &= ~TextFlags.Italic;
        }

        internal bool IsPerspective()
        {
            return (flags & TextFlags.Bold) != 0;
        }

        internal void SetPerspectiveFlag(bool value)
        {
            if (value)
                flags |= TextFlags.Bold;
            else
                flags &= ~TextFlags.Bold;
        }

        /// <summary>
        /// A top-down view means elevation 90 and rotation 0, the values SetTopDownView writes.
        /// </summary>
        internal bool IsTopDown()
        {
            return elevation == 90 && rotation == 0;
        }

        internal short GetPerspective()
        {
            return perspective;
        }

        internal void SetPerspective(short value)
        {
            perspective = value;
        }

        internal short GetRotation()
        {
            return rotation;
        }

        internal void SetRotation(short value)
        {
            rotation = value;
        }

        internal void CopyFrom(View3D other)
        {
            present = other.present;
            depthPercent = other.depthPercent;
            elevation = other.elevation;
            flags = other.flags;
            gapDepth = other.gapDepth;
            heightPercent = other.heightPercent;
            perspective = other.perspective;
            rotation = other.rotation;
        }

        /// <summary>
        /// Defaults: rotation 20, elevation 15, perspective 30, height and depth 100, gap depth
        /// 150, with perspective and auto scaling on. present is false, so Reset alone makes the
        /// chart 2-D.
        /// </summary>
        internal void Reset()
        {
            present = false;
            rotation = 20;
            elevation = 15;
            perspective = 30;
            heightPercent = 100;
            depthPercent = 100;
            gapDepth = 150;

            flags = TextFlags.Bold | TextFlags.Underline | TextFlags.Strike;
        }

        internal void ReadXml(ElementReader reader)
        {
            View3DLoader loader = new View3DLoader();
            loader.view3D = this;
            loader.reader = reader;
            // The element's presence alone makes the chart 3-D. Missing child elements keep the
            // values Reset set before the load.
            present = true;
            loader.reader.ReadChildren(new ReaderCallback(loader.HandleElement));
        }

        internal void WriteXml(ElementWriter2 writer)
        {
            if (!present)
                return;

            writer.WriteStartNsElement("c", "view3D");
            // rotX carries the elevation and rotY the rotation; family Pie writes the first
            // group's slice angle instead. hPercent is left out while auto scaling is on, matching
            // the loader, where only an hPercent element turns auto scaling off.
            writer.WriteNsIntValue2("c", "rotX", elevation);

            if (!IsAutoScaling())
                writer.WriteNsIntValue4("c", "hPercent", heightPercent);

            int rotY;
            ChartContext group = chart.GetFirstChartGroup();
            ChartFamily family = group.GetSeriesKind();
            if (family == ChartFamily.Pie)
                rotY = group.GetFirstSliceAngle();
            else
                rotY = rotation;

            writer.WriteNsIntValue4("c", "rotY", rotY);

            // A depth of 100 is left out, and the perspective value is written only while
            // perspective is on.
            if (depthPercent != 100)
                writer.WriteNsIntValue4("c", "depthPercent", depthPercent);

            writer.WriteBoolValueElementNs("c", "rAngAx", !IsPerspective());

            if (IsPerspective())
                writer.WriteNsIntValue4("c", "perspective", perspective);

            writer.CloseElement();
        }

        internal void ReadBinary(BiffRecordWriter reader, ChartContext group)
        {
            present = true;
            rotation = reader.ReadInt16();
            elevation = reader.ReadInt16();
            perspective = reader.ReadInt16();
            heightPercent = reader.ReadInt16();
            depthPercent = reader.ReadInt16();
            gapDepth = reader.ReadInt16();
            flags = (TextFlags)reader.ReadUInt16();

            // The binary load normalises per family. Pie turns perspective on with value 0,
            // moves the rotation into the group's first slice angle, and sets auto scaling only
            // when the height is 100. Horizontal bars of Bar get right-angle axes and
            // perspective 30. Every family other than Pie turns auto scaling off.
            switch (group.GetSeriesKind())
            {
                case ChartFamily.Pie:
                    if (heightPercent == 100)
                        SetAutoScaling(true);
                    SetPerspectiveFlag(true);
                    perspective = 0;
                    group.SetFirstSliceAngle(rotation);
                    break;
                case ChartFamily.Bar:
                    if (group.IsHorizontalBar())
                    {
                        SetPerspectiveFlag(false);
                        perspective = 30;
                    }
                    SetAutoScaling(false);
                    break;
                default:
                    SetAutoScaling(false);
                    break;
            }
        }

        internal void WriteBinary(BiffRecordWriter writer, ChartContext group)
        {
            if (!present)
                return;

            bool autoScaling = IsAutoScaling();
            bool usePerspective = IsPerspective();
            bool notPieChart = true;
            short perspectiveValue = perspective;
            short rotY = rotation;
            short rotX = elevation;

            // Perspective forces auto scaling on; without it the perspective value written is 30
            // and auto scaling is off. The family switch below can override both.
            if (usePerspective)
            {
                autoScaling = true;
            }
            else
            {
                perspectiveValue = 30;
                autoScaling = false;
            }

            switch (group.GetSeriesKind())
            {
                case ChartFamily.Pie:
                    rotY = (short)group.GetFirstSliceAngle();
                    usePerspective = false;
                    notPieChart = false;
                    autoScaling = false;
                    break;

                case ChartFamily.Bar:
                    // Horizontal bars drop perspective and clamp both angles to 0 to 44. For
                    // example, rotation 60 and elevation -10 are written as 44 and 0.
                    if (group.IsHorizontalBar())
                    {
                        usePerspective = false;
                        if (rotY < 0)
                            rotY = 0;
                        if (rotY > 44)
                            rotY = 44;
                        if (rotX < 0)
                            rotX = 0;
                        if (rotX > 44)
                            rotX = 44;
                    }
                    break;
            }

            // The stored flags are only the base; Bold, Underline and Strike are set or cleared
            // from the values computed above.
            TextFlags outFlags = flags;
            if (usePerspective)
                outFlags |= TextFlags.Bold;
            else
                outFlags &= ~TextFlags.Bold;
            if (autoScaling)
                outFlags |= TextFlags.Underline;
            else
                outFlags &= ~TextFlags.Underline;
            if (notPieChart)
                outFlags |= TextFlags.Strike;
            else
                outFlags &= ~TextFlags.Strike;

            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Chart3D);
            writer.WriteUInt16(rotY);
            writer.WriteUInt16(rotX);
            writer.WriteUInt16(perspectiveValue);
            writer.WriteUInt16(heightPercent);
            writer.WriteUInt16(depthPercent);
            writer.WriteUInt16(gapDepth);
            writer.WriteShort((int)outFlags);
            writer.FinishRecord();
        }

        /// <summary>
        /// Switching back from top-down restores the Reset angles and perspective.
        /// </summary>
        internal void SetTopDownView(bool topDown)
        {
            if (topDown)
            {
                elevation = 90;
                rotation = 0;
                perspective = 0;
            }
            else
            {
                elevation = 15;
                rotation = 20;
                perspective = 30;
            }
        }

        internal View3D(ChartAdapter owner)
        {
            chart = owner;
        }

        private sealed class View3DLoader
        {
            public ElementReader reader;
            public View3D view3D;

            internal void HandleElement()
            {
                switch (reader.GetLocalName())
                {
                    case "hPercent":
                        // An hPercent element turns auto scaling off, and the height falls back to
                        // 100 when the value is invalid.
                        view3D.SetAutoScaling(false);
                        // The bounds passed to ReadBoundedIntVal match the ranges the ChartAdapter setters
                        // check.
                        view3D.heightPercent = (short)reader.ReadBoundedIntVal(5, 500, 100);
                        break;

                    case "rotY":
                        view3D.rotation = (short)reader.ReadBoundedIntVal(0, 360, 0);
                        reader.RootPackage.SetAxisGroup(view3D.rotation);
                        break;

                    case "rotX":
                        view3D.elevation = (short)reader.ReadBoundedIntVal(-90, 90, 0);
                        break;

                    case "rAngAx":
                        // rAngAx is the inverse of perspective, as in the RightAngleAxes property.
                        view3D.SetPerspectiveFlag(!reader.ReadToggleElement());
                        break;

                    case "depthPercent":
                        view3D.depthPercent = (short)reader.ReadBoundedIntVal(1, 2000, 100);
                        break;

                    case "perspective":
                        view3D.perspective = (short)reader.ReadBoundedIntVal(0, 200, 30);
                        // A perspective element also turns the perspective flag on, whatever
                        // rAngAx said earlier.
                        view3D.SetPerspectiveFlag(true);
                        break;

                    case "extLst":
                        reader.SkipElement();
                        break;

                    default:
                        reader.SkipElement();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Chart title built on a DataLabel through ChartLabelBase. Position, offset and overlay go to
    /// the label's text options, and text styling defaults to bold at size 360 unless overridden.
    /// </summary>
    internal class ChartTitleAdapter : ChartLabelBase, IChartTitle
    {
        public IFont Font
        {
            get
            {
                return GetContext().GetFont();
            }
        }

        public IChartFormat Format
        {
            get
            {
                return GetChartGroup();
            }
        }

        public bool IncludeInLayout
        {
            get
            {
                return GetTextOptions().IsOverlay();
            }
            set
            {
                GetTextOptions().SetOverlay(value);
            }
        }

        public double Left
        {
            get
            {
                return GetTextOptions().GetScaledLeft();
            }
            set
            {
                GetTextOptions().SetScaledLeft(value);
            }
        }

        public int Orientation
        {
            get
            {
                return GetTextRotation();
            }
            set
            {
                SetRotation(value);
            }
        }

        public ChartElementPosition Position
        {
            get
            {
                return GetTextOptions().GetPosition();
            }
            set
            {
                GetTextOptions().SetPosition(value);
            }
        }

        string IChartTitle.Text
        {
            get
            {
                return GetDisplayText(false);
            }
            set
            {
                // An empty or null text removes the title through HasTitle, so this object is
                // detached from the chart afterwards.
                if (value != null && value.Length > 0)
                    SetText(value);
                else
                    GetChart().HasTitle = false;
            }
        }

        public double Top
        {
            get
            {
                return GetTextOptions().GetScaledTop();
            }
            set
            {
                GetTextOptions().SetScaledTop(value);
            }
        }

        internal override CellFormat GetStyle(bool create)
        {
            return GetChart().GetDefaultTextFormat();
        }

        internal override string Text()
        {
            // Fixed text supplied to the base class for the title.
            return "Chart Title";
        }

        internal override bool HasCustomText()
        {
            return true;
        }

        internal override bool IsEnabled(bool value)
        {
            return true;
        }

        internal string GetResolvedText()
        {
            return GetDisplayText(true);
        }

        internal void SetTitleText(string text)
        {
            ((IChartTitle)this).Text = text;
        }

        internal bool EnsureTextFormat()
        {
            // Returns false and changes nothing when custom text exists. ReadChartBody uses that
            // result to decide whether to reset the label's rich text.
            if (GetContext().HasCustomText())
                return false;

            CellFormat textFormat = CreateTextFormat();
            textFormat.method_17();
            GetContext().GetOrCreateRichText().SetSingleRun(textFormat);
            return true;
        }

        internal override void Detach(Worksheet2 sheet)
        {
            base.Detach(sheet);
        }

        internal override void Refresh2()
        {
            SetPosition(CellEventKind.const_4, EffectFlags.Blur | EffectFlags.Emboss);
        }

        /// <summary>
        /// Bold and size are applied only where the format has no override, so user settings
        /// survive.
        /// </summary>
        internal override void ApplyStyle(CellFormat format)
        {
            if (!format.HasBoldOverride())
            {
                format.SetBold(true);
                format.SetBoldOverride(true);
            }

            if (!format.HasSizeOverride())
            {
                format.SetSize(360);
                format.SetSizeOverride(true);
            }
        }

        private CellFormat CreateTextFormat()
        {
            ChartAdapter chart = GetChart();
            CellFormat.ItemZetaRecord cache = chart.GetWorkbookSettings().GetStyleCollection();
            CellFormat entry = cache.Take();
            // The new entry starts from the chart's default text format and then gets bold and
            // size 360.
            entry.Attach(chart.GetDefaultTextFormat());

            // title text defaults to bold at a larger size ...
            entry.SetBold(true);
            entry.SetSize(360);

            return cache.Swap(entry);
        }

        internal ChartTitleAdapter(DataLabel label)
            : base(label)
        {
        }
    }

    /// <summary>
    /// Handles children of chartSpace. pivotSource and pivotFmts are skipped and then trigger
    /// WriteShapeReference, while externalData is reported as an error.
    /// </summary>
    private sealed class ChartSpaceLoader
    {
        public ElementReader reader;
        public ChartAdapter chart;

        internal void HandleElement()
        {
            switch (reader.GetLocalName())
            {
                case "chart":
                    chart.ReadChart(reader);
                    break;
                case "spPr":
                    chart.chartArea.GetFormat().ReadShapeDefaults(reader);
                    break;
                case "userShapes":
                case "date1904":
                case "lang":
                case "roundedCorners":
                case "style":
                case "clrMapOvr":
                    reader.SkipElement();
                    break;
                case "pivotSource":
                    reader.SkipElement();
                    // Skipping first and then notifying the shape means only the element's
                    // presence matters here.
                    chart.WriteShapeReference(reader);
                    break;
                case "protection":
                    chart.ReadProtection(reader);
                    break;
                case "externalData":
                    reader.ReportError();
                    break;
                case "txPr":
                    chart.chartArea.GetLabel().ReadTextProperties(reader);
                    break;
                case "printSettings":
                    chart.ReadPrintSettings(reader);
                    break;
                case "extLst":
                    reader.SkipElement();
                    break;
                default:
                    reader.SkipElement();
                    break;
            }
        }
    }

    private sealed class ChartLoader
    {
        public ElementReader reader;
        public ChartAdapter chart;

        /// <summary>
        /// Handles children of chart. Element order matters for the title: a later autoTitleDeleted
        /// true removes a title read earlier.
        /// </summary>
        internal void HandleElement()
        {
            switch (reader.GetLocalName())
            {
                case "backWall":
                    chart.backWall.ReadXml(reader);
                    break;
                case "view3D":
                    chart.view3D.ReadXml(reader);
                    break;
                case "legend":
                    chart.GetOrCreateLegend(true).SubscribeReader(reader);
                    break;
                case "extLst":
                    reader.SkipElement();
                    break;
                case "dispBlanksAs":
                    // A missing value is read as "zero"; an unknown string is reported and leaves
                    // the previous setting.
                    switch (reader.ReadStringVal("zero"))
                    {
                        case "gap":
                            chart.displayBlanksAs = SpreadsheetGear.Charts.DisplayBlanksAs.NotPlotted;
                            break;
                        case "span":
                            chart.displayBlanksAs = SpreadsheetGear.Charts.DisplayBlanksAs.Interpolated;
                            break;
                        case "zero":
                            chart.displayBlanksAs = SpreadsheetGear.Charts.DisplayBlanksAs.Zero;
                            break;
                        default:
                            reader.ReportError();
                            break;
                    }
                    break;
                case "showDLblsOverMax":
                    reader.SkipElement();
                    break;
                case "plotVisOnly":
                    chart.plotVisibleOnly = reader.ReadToggleElement();
                    break;
                case "pivotFmts":
                    reader.SkipElement();
                    chart.WriteShapeReference(reader);
                    break;
                case "title":
                    // true initializes the label defaults; the text format comes from the XML
                    // through BindTitleHandler.
                    chart.GetOrCreateTitle(true, false).BindTitleHandler(reader);
                    break;
                case "plotArea":
                    chart.ReadPlotArea(reader);
                    break;
                case "autoTitleDeleted":
                    if (reader.ReadToggleElement())
                        chart.RemoveTitle();
                    break;
                case "sideWall":
                    chart.sideWall.ReadXml(reader);
                    break;
                case "floor":
                    chart.floor.ReadXml(reader);
                    break;
                default:
                    reader.SkipElement();
                    break;
            }
        }
    }

    private sealed class PlotAreaLoader
    {
        public ElementReader reader;
        public ChartAdapter chart;

        /// <summary>
        /// Each chart-type element gets a group from GetOrCreateChartGroup. ApplyChartType with
        /// Execute left none, so groups come only from these elements.
        /// </summary>
        internal void HandleElement()
        {
            switch (reader.GetLocalName())
            {
                case "areaChart":
                case "area3DChart":
                case "barChart":
                case "bar3DChart":
                case "bubbleChart":
                case "doughnutChart":
                case "line3DChart":
                case "lineChart":
                case "ofPieChart":
                case "pieChart":
                case "pie3DChart":
                case "radarChart":
                case "scatterChart":
                case "stockChart":
                case "surfaceChart":
                case "surface3DChart":
                    chart.chartGroups.GetOrCreateChartGroup().ReadSeriesChart(reader);
                    break;

                case "catAx":
                case "dateAx":
                case "serAx":
                case "valAx":
                    // All four axis element kinds go through one axes reader.
                    chart.axes.ReadXml(reader);
                    break;

                case "dTable":
                    chart.GetOrCreateDataTable(true).ReadXml(reader);
                    break;

                case "layout":
                    chart.plotArea.GetLayout().BindReader(reader);
                    break;

                case "spPr":
                    chart.plotArea.GetFormat().ReadShapeDefaults(reader);
                    break;

                case "extLst":
                    reader.SkipElement();
                    break;

                default:
                    reader.SkipElement();
                    break;
            }
        }
    }

    private sealed class PageSetupLoader
    {
        public ElementReader reader;
        public ChartAdapter chart;

        internal void HandleElement()
        {
            switch (reader.GetLocalName())
            {
                case "legacyDrawingHF":
                    reader.SkipElement();
                    break;

                case "headerFooter":
                    chart.pageSetup.LoadHeaderFooter(reader);
                    break;

                case "pageMargins":
                    chart.ReadPageMargins(reader);
                    break;

                case "pageSetup":
                    chart.pageSetup.LoadAttributes(reader);
                    break;

                default:
                    reader.SkipElement();
                    break;
            }
        }
    }

    private sealed class PageMarginsLoader
    {
        public ElementReader reader;
        public ChartAdapter chart;

        /// <summary>
        /// Margins are attributes, not child elements, so unknown names skip the attribute.
        /// </summary>
        internal void HandleElement()
        {
            switch (reader.GetLocalName())
            {
                case "l":
                    chart.pageSetup.LeftMargin2 = reader.ReadDouble();
                    break;

                case "r":
                    chart.pageSetup.RightMargin2 = reader.ReadDouble();
                    break;

                case "t":
                    chart.pageSetup.PrintAreaMargin = reader.ReadDouble();
                    break;

                case "b":
                    chart.pageSetup.HeaderMargin2 = reader.ReadDouble();
                    break;

                case "header":
                    chart.pageSetup.TopMargin2 = reader.ReadDouble();
                    break;

                case "footer":
                    chart.pageSetup.BottomMargin2 = reader.ReadDouble();
                    break;

                default:
                    reader.SkipAttribute();
                    break;
            }
        }
    }

    private sealed class ProtectionLoader
    {
        public ElementReader reader;

        /// <summary>
        /// Every protection child is skipped; ReadProtection already set the sheet's protected
        /// state.
        /// </summary>
        internal void HandleElement()
        {
            switch (reader.GetLocalName())
            {
                case "chartObject":
                case "data":
                case "formatting":
                case "selection":
                case "userInterface":
                    reader.SkipElement();
                    break;

                default:
                    reader.SkipElement();
                    break;
            }
        }
    }

    #endregion
}
