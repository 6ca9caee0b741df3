/*
 * Builds a chart-type picker and a color palette control. The picker layout maps the selected
 * chart category to a table of chart types and places one button per type in a grid. Each
 * ChartTypeItem asks that layout for its type by index. It draws a thumbnail by charting sample
 * data in a temporary workbook, hiding the legend, title and axis decorations, and caching the
 * bitmap until ResetState. Setting ChartGroup resizes the picker before the grid is rebuilt.
 * ColorPaletteControl keeps all of its state in the formatter that CreateProvider creates.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Themes;
using SpreadsheetGear.Shapes;

internal class ChartTypeItem : PickerItem {
    /// <summary>
    /// The item stores only its index, and the layout supplies the category, so the chart type is
    /// resolved through the layout rather than kept here.
    /// </summary>
    private ChartTypePickerLayout layout;
    /// <summary>
    /// Cached thumbnail, built on the first draw and reused until ResetState disposes it. This item
    /// owns the bitmap.
    /// </summary>
    private Image previewImage;
    /// <summary>
    /// The preview is rendered 4 pixels wider and taller than the button and drawn shifted up and
    /// left by this inset. Clipping to the bounds therefore trims a 2-pixel strip of the rendered
    /// chart on every side.
    /// </summary>
    private const int PreviewInset = 2;

    internal ChartTypeItem( ChartTypePickerLayout layout, int index ) : base( index ) {
        this.layout = layout;
    }

    /// <summary>
    /// Resolved on every read, so it always follows the layout's current category. For example,
    /// index 2 in the Line category yields LineStacked100.
    /// </summary>
    internal ChartType ChartType {
        get { return layout.ChartTypeAt( GetIndex() ); }
    }

    internal override string GetDisplayName() {
        return ControlHelper.GetChartTypeName( ChartType );
    }

    /// <summary>
    /// Disposing and clearing the cached bitmap makes the next DrawContent call build a fresh
    /// preview from the bounds it is given at that time.
    /// </summary>
    internal override void ResetState() {
        if ( previewImage != null ) {
            previewImage.Dispose();
            previewImage = null;
        }
        base.ResetState();
    }

    /// <summary>
    /// The clip is saved and restored in a finally block. The oversized preview then cannot paint
    /// outside the button, and the clip comes back even if rendering throws. The outline is drawn
    /// after the restore, so the item clip does not cut it.
    /// </summary>
    internal override void DrawContent( Graphics graphics, Rectangle bounds, bool isHovered, bool isChecked ) {
        Region savedClip = graphics.Clip;
        try {
            graphics.IntersectClip( bounds );
            graphics.DrawImage( GetPreviewImage( graphics, bounds ), bounds.X - PreviewInset, bounds.Y - PreviewInset );
        } finally {
            graphics.Clip = savedClip;
        }
        DrawOutline( graphics, bounds, isHovered, isChecked );
    }

    /// <summary>
    /// Bounds are used only when no preview is cached. Later calls return the cached bitmap
    /// whatever bounds they pass, until ResetState clears it.
    /// </summary>
    private Image GetPreviewImage( Graphics graphics, Rectangle bounds ) {
        if ( previewImage == null ) {
            SpreadsheetGear.IWorkbook workbook = SpreadsheetGear.Factory.GetWorkbook();
            SpreadsheetGear.IWorksheet worksheet = workbook.Worksheets[0];
            // Adds 2 × PreviewInset pixels, then converts to points at 72 per 96 pixels. A
            // 40-pixel button gives 44 pixels, which is 33 points.
            double widthPixels = bounds.Width + 4;
            double heightPixels = bounds.Height + 4;
            double widthPoints = widthPixels * 72d / 96d;
            double heightPoints = heightPixels * 72d / 96d;
            IShape chartShape = worksheet.Shapes.AddChart( 0d, 0d, widthPoints, heightPoints );
            ChartType chartType = ChartType;
            IChart chart = chartShape.Chart;
            SpreadsheetGear.IRange sourceRange = CreateSampleData( worksheet, chartType );
            // With RowCol.Columns, each column of the sample block becomes one series. The chart
            // type is set after the data. AssignSeriesRanges runs last so its explicit ranges
            // replace the ones SetSourceData assigned.
            chart.SetSourceData( sourceRange, RowCol.Columns );
            chart.ChartType = chartType;
            AssignSeriesRanges( chart, sourceRange, chartType );
            FormatPreviewChart( chart, chartType );
            // Renders only the chart shape to a bitmap, with the watermark turned off.
            SpreadsheetGear.Drawing.Image image = new SpreadsheetGear.Drawing.Image( chartShape );
            image.IsShowTrialWatermark = false;
            previewImage = image.GetBitmap();
            // The workbook set is disposed once the bitmap has been taken. The bitmap is kept in
            // previewImage and lives on without the workbook.
            workbook.WorkbookSet.Dispose();
        }
        return previewImage;
    }

    /// <summary>
    /// Writes a small fixed block at A1 shaped for the chart type. Rows are points and columns are
    /// series, as the caller charts by columns. For example, A1:B4 for line types gives two series
    /// of four points.
    /// </summary>
    private SpreadsheetGear.IRange CreateSampleData( SpreadsheetGear.IWorksheet worksheet, ChartType chartType ) {
        SpreadsheetGear.IRange range = null;
        switch ( chartType ) {
        case ChartType.Line: case ChartType.LineMarkers: case ChartType.LineMarkersStacked: case ChartType.LineMarkersStacked100: case ChartType.LineStacked: case ChartType.LineStacked100:
            range = worksheet.Cells["A1:B4"];
            range[0, 0].Value = 1;
            range[1, 0].Value = 3;
            range[2, 0].Value = 2;
            range[3, 0].Value = 4;
            range[0, 1].Value = 3;
            range[1, 1].Value = 2;
            range[2, 1].Value = 1;
            range[3, 1].Value = 2;
            break;
        // One column of two values gives a single series with two slices.
        case ChartType.Pie: case ChartType.PieExploded:
            range = worksheet.Cells["A1:A2"];
            range[0, 0].Value = 1;
            range[1, 0].Value = 2;
            break;
        // Two series of five points. The repeated values give the filled and outlined radar shapes
        // distinct corners.
        case ChartType.Radar: case ChartType.RadarFilled: case ChartType.RadarMarkers:
            range = worksheet.Cells["A1:B5"];
            range[0, 0].Value = 3;
            range[1, 0].Value = 2.5;
            range[2, 0].Value = 2.5;
            range[3, 0].Value = 3;
            range[4, 0].Value = 3;
            range[0, 1].Value = 1;
            range[1, 1].Value = 3.5;
            range[2, 1].Value = 3.5;
            range[3, 1].Value = 2;
            range[4, 1].Value = 2;
            break;
        // The columns are high, low and close. Each row keeps column A ≥ column C ≥ column B; row
        // 0, for instance, is 7, 3, 5.
        case ChartType.StockHLC:
            range = worksheet.Cells["A1:C5"];
            range[0, 0].Value = 7;
            range[1, 0].Value = 8;
            range[2, 0].Value = 9;
            range[3, 0].Value = 7;
            range[4, 0].Value = 10;
            range[0, 1].Value = 3;
            range[1, 1].Value = 4;
            range[2, 1].Value = 5;
            range[3, 1].Value = 3;
            range[4, 1].Value = 6;
            range[0, 2].Value = 5;
            range[1, 2].Value = 6;
            range[2, 2].Value = 7;
            range[3, 2].Value = 6;
            range[4, 2].Value = 8;
            break;
        // The columns are open, high, low and close. In every row the open and close lie between
        // the low and the high; row 4, for instance, is 6, 10, 6, 8.
        case ChartType.StockOHLC:
            range = worksheet.Cells["A1:D5"];
            range[0, 0].Value = 7;
            range[1, 0].Value = 7;
            range[2, 0].Value = 5;
            range[3, 0].Value = 7;
            range[4, 0].Value = 6;
            range[0, 1].Value = 7;
            range[1, 1].Value = 8;
            range[2, 1].Value = 9;
            range[3, 1].Value = 7;
            range[4, 1].Value = 10;
            range[0, 2].Value = 3;
            range[1, 2].Value = 4;
            range[2, 2].Value = 5;
            range[3, 2].Value = 3;
            range[4, 2].Value = 6;
            range[0, 3].Value = 5;
            range[1, 3].Value = 6;
            range[2, 3].Value = 7;
            range[3, 3].Value = 6;
            range[4, 3].Value = 8;
            break;
        // Volume comes first, followed by high, low and close, over four rows. Row 1 is volume 10,
        // then 5, 2, 3.
        case ChartType.StockVHLC:
            range = worksheet.Cells["A1:D4"];
            range[0, 0].Value = 7;
            range[1, 0].Value = 10;
            range[2, 0].Value = 5;
            range[3, 0].Value = 9;
            range[0, 1].Value = 7;
            range[1, 1].Value = 5;
            range[2, 1].Value = 8;
            range[3, 1].Value = 6;
            range[0, 2].Value = 4;
            range[1, 2].Value = 2;
            range[2, 2].Value = 3;
            range[3, 2].Value = 1;
            range[0, 3].Value = 5;
            range[1, 3].Value = 3;
            range[2, 3].Value = 6;
            range[3, 3].Value = 3;
            break;
        // The columns are volume, open, high, low and close. Row 3, for instance, is 10, 6, 10, 6,
        // 8, where the open equals the low.
        case ChartType.StockVOHLC:
            range = worksheet.Cells["A1:E4"];
            range[0, 0].Value = 8;
            range[1, 0].Value = 5;
            range[2, 0].Value = 4;
            range[3, 0].Value = 10;
            range[0, 1].Value = 7;
            range[1, 1].Value = 5;
            range[2, 1].Value = 7;
            range[3, 1].Value = 6;
            range[0, 2].Value = 8;
            range[1, 2].Value = 9;
            range[2, 2].Value = 7;
            range[3, 2].Value = 10;
            range[0, 3].Value = 4;
            range[1, 3].Value = 5;
            range[2, 3].Value = 3;
            range[3, 3].Value = 6;
            range[0, 4].Value = 6;
            range[1, 4].Value = 7;
            range[2, 4].Value = 6;
            range[3, 4].Value = 8;
            break;
        // Two columns that AssignSeriesRanges later uses crosswise as X and Y values.
        case ChartType.XYScatter: case ChartType.XYScatterLines: case ChartType.XYScatterLinesNoMarkers: case ChartType.XYScatterSmooth: case ChartType.XYScatterSmoothNoMarkers:
            range = worksheet.Cells["A1:B4"];
            range[0, 0].Value = 0.5;
            range[1, 0].Value = 3.5;
            range[2, 0].Value = 2.5;
            range[3, 0].Value = 1.5;
            range[0, 1].Value = 2;
            range[1, 1].Value = 0.5;
            range[2, 1].Value = 3.5;
            range[3, 1].Value = 1d;
            break;
        // The columns are X, Y and bubble size. AssignSeriesRanges splits the four rows into two
        // series of two bubbles each.
        case ChartType.Bubble:
            range = worksheet.Cells["A1:C4"];
            range[0, 0].Value = 1;
            range[1, 0].Value = 3;
            range[2, 0].Value = 2.75;
            range[3, 0].Value = 1.3;
            range[0, 1].Value = 1.25;
            range[1, 1].Value = 1;
            range[2, 1].Value = 2.5;
            range[3, 1].Value = 3;
            range[0, 2].Value = 5;
            range[1, 2].Value = 3.25;
            range[2, 2].Value = 4;
            range[3, 2].Value = 2.5;
            break;
        case ChartType.Area: case ChartType.AreaStacked: case ChartType.AreaStacked100:
            range = worksheet.Cells["A1:B4"];
            range[0, 0].Value = 1;
            range[1, 0].Value = 3;
            range[2, 0].Value = 1;
            range[3, 0].Value = 4;
            range[0, 1].Value = 2;
            range[1, 1].Value = 1;
            range[2, 1].Value = 3;
            range[3, 1].Value = 1;
            break;
        // A 2×2 block gives two series over two categories, which is enough to show clustering or
        // stacking.
        case ChartType.BarClustered: case ChartType.BarStacked: case ChartType.BarStacked100: case ChartType.ColumnClustered: case ChartType.ColumnStacked: case ChartType.ColumnStacked100:
            range = worksheet.Cells["A1:B2"];
            range[0, 0].Value = 1;
            range[1, 0].Value = 3;
            range[0, 1].Value = 2.5;
            range[1, 1].Value = 2;
            break;
        case ChartType.Area3D:
            break;
        case ChartType.AreaStacked1003D:
            break;
        case ChartType.AreaStacked3D:
            break;
        case ChartType.BarClustered3D:
            break;
        case ChartType.Bubble3DEffect:
            break;
        case ChartType.Column3D:
            break;
        case ChartType.ColumnClustered3D:
            break;
        case ChartType.Line3D:
            break;
        case ChartType.Pie3D:
            break;
        case ChartType.PieExploded3D:
            break;
        case ChartType.PieOfPie:
            break;
        case ChartType.PyramidBarClustered:
            break;
        case ChartType.PyramidBarStacked:
            break;
        case ChartType.PyramidBarStacked100:
            break;
        case ChartType.PyramidCol:
            break;
        case ChartType.PyramidColClustered:
            break;
        case ChartType.PyramidColStacked:
            break;
        case ChartType.PyramidColStacked100:
            break;
        case ChartType.Surface:
            break;
        case ChartType.SurfaceTopView:
            break;
        case ChartType.SurfaceTopViewWireframe:
            break;
        case ChartType.SurfaceWireframe:
            break;
        }
        return range;
    }

    /// <summary>
    /// Only scatter and bubble types get explicit ranges. Every other type keeps the series that
    /// SetSourceData produced.
    /// </summary>
    private void AssignSeriesRanges( IChart chart, SpreadsheetGear.IRange sourceRange, ChartType chartType ) {
        switch ( chartType ) {
        case ChartType.XYScatter: case ChartType.XYScatterLines: case ChartType.XYScatterLinesNoMarkers: case ChartType.XYScatterSmooth: case ChartType.XYScatterSmoothNoMarkers:
            // For A1:B4, lastRow is 3, so each slice covers rows 0 to 3. Series 0 plots column A
            // against column B, and series 1 plots the reverse. The two point sets are mirror
            // images across the diagonal.
            int lastRow = sourceRange.RowCount - 1;
            SpreadsheetGear.IRange firstColumn = sourceRange[0, 0, lastRow, 0];
            SpreadsheetGear.IRange secondColumn = sourceRange[0, 1, lastRow, 1];
            chart.SeriesCollection[0].Values = firstColumn;
            chart.SeriesCollection[0].XValues = secondColumn;
            chart.SeriesCollection[1].Values = secondColumn;
            chart.SeriesCollection[1].XValues = firstColumn;
            break;
        case ChartType.Bubble:
            ISeries firstSeries = chart.SeriesCollection[0];
            ISeries secondSeries = chart.SeriesCollection[1];
            // Rows 0–1 feed the first series and rows 2–3 the second, taking X, Y and size from
            // columns A, B and C. The first series thus gets bubbles at (1, 1.25) with size 5 and
            // at (3, 1) with size 3.25.
            firstSeries.XValues = sourceRange[0, 0, 1, 0];
            firstSeries.Values = sourceRange[0, 1, 1, 1];
            firstSeries.BubbleSizes = sourceRange[0, 2, 1, 2];
            secondSeries.XValues = sourceRange[2, 0, 3, 0];
            secondSeries.Values = sourceRange[2, 1, 3, 1];
            secondSeries.BubbleSizes = sourceRange[2, 2, 3, 2];
            // Column C now serves only as bubble sizes, so the third series that SetSourceData
            // built from it is deleted.
            chart.SeriesCollection[2].Delete();
            break;
        }
    }

    /// <summary>
    /// The switch only sets flags and values. All changes to the chart are applied together after
    /// it, which keeps each formatting rule in a single place.
    /// </summary>
    private void FormatPreviewChart( IChart chart, ChartType chartType ) {
        IChartGroup chartGroup = chart.ChartGroups[0];
        // The group is cast to ChartContext only to ask IsStacked100 further down.
        ChartContext context = ( ChartContext )chartGroup;
        IAxis categoryAxis = chart.Axes[AxisType.Category];
        IAxis valueAxis = chart.Axes[AxisType.Value];
        IAxis secondaryValueAxis = chart.Axes[AxisType.Value, AxisGroup.Secondary];
        bool categoriesOnEdge = false;
        bool fixCategoryScale = false;
        bool fixValueScale = false;
        bool thinLines = false;
        bool hideRadarLabels = false;
        // -1 means "leave the library default" for these three settings. Each is applied only when
        // a case has replaced it.
        double gapWidth = -1;
        double secondaryGapWidth = -1;
        double bubbleScale = -1;
        switch ( chartType ) {
        case ChartType.Line: case ChartType.LineMarkers: case ChartType.LineMarkersStacked: case ChartType.LineMarkersStacked100: case ChartType.LineStacked: case ChartType.LineStacked100:
            categoriesOnEdge = true;
            fixValueScale = true;
            thinLines = true;
            break;
        // The radar series get explicit theme colors, with Accent2 on the first series and Accent1
        // on the second.
        case ChartType.Radar: case ChartType.RadarFilled: case ChartType.RadarMarkers:
            hideRadarLabels = true;
            fixValueScale = true;
            thinLines = true;
            ISeries firstSeries = chart.SeriesCollection[0];
            ISeries secondSeries = chart.SeriesCollection[1];
            firstSeries.Format.Fill.ForeColor.ThemeColor = ColorSchemeIndex.Accent2;
            secondSeries.Format.Fill.ForeColor.ThemeColor = ColorSchemeIndex.Accent1;
            break;
        case ChartType.StockOHLC:
            gapWidth = 100;
            break;
        case ChartType.StockVHLC:
            gapWidth = 75;
            break;
        case ChartType.StockVOHLC:
            gapWidth = 75;
            secondaryGapWidth = 100;
            break;
        case ChartType.XYScatter: case ChartType.XYScatterLines: case ChartType.XYScatterLinesNoMarkers: case ChartType.XYScatterSmooth: case ChartType.XYScatterSmoothNoMarkers:
            fixCategoryScale = true;
            fixValueScale = true;
            thinLines = true;
            break;
        // BubbleScale is a percentage of the default bubble size, so 250 draws the sample bubbles
        // two and a half times larger.
        case ChartType.Bubble:
            bubbleScale = 250;
            fixCategoryScale = true;
            fixValueScale = true;
            break;
        case ChartType.Area: case ChartType.AreaStacked: case ChartType.AreaStacked100:
            categoriesOnEdge = true;
            fixValueScale = true;
            break;
        case ChartType.BarClustered: case ChartType.ColumnClustered:
            gapWidth = 100;
            fixValueScale = true;
            break;
        case ChartType.BarStacked: case ChartType.BarStacked100: case ChartType.ColumnStacked: case ChartType.ColumnStacked100:
            gapWidth = 75;
            break;
        case ChartType.Area3D:
            break;
        case ChartType.AreaStacked1003D:
            break;
        case ChartType.AreaStacked3D:
            break;
        case ChartType.BarClustered3D:
            break;
        case ChartType.Bubble3DEffect:
            break;
        case ChartType.Column3D:
            break;
        case ChartType.ColumnClustered3D:
            break;
        case ChartType.Line3D:
            break;
        case ChartType.Pie:
            break;
        case ChartType.Pie3D:
            break;
        case ChartType.PieExploded:
            break;
        case ChartType.PieExploded3D:
            break;
        case ChartType.PieOfPie:
            break;
        case ChartType.PyramidBarClustered:
            break;
        case ChartType.PyramidBarStacked:
            break;
        case ChartType.PyramidBarStacked100:
            break;
        case ChartType.PyramidCol:
            break;
        case ChartType.PyramidColClustered:
            break;
        case ChartType.PyramidColStacked:
            break;
        case ChartType.PyramidColStacked100:
            break;
        case ChartType.StockHLC:
            break;
        case ChartType.Surface:
            break;
        case ChartType.SurfaceTopView:
            break;
        case ChartType.SurfaceTopViewWireframe:
            break;
        case ChartType.SurfaceWireframe:
            break;
        }
        // With no legend and no title, the whole thumbnail is taken up by the plot.
        chart.HasLegend = false;
        chart.HasTitle = false;
        if ( hideRadarLabels ) {
            chartGroup.HasRadarAxisLabels = false;
        }
        if ( gapWidth != -1 ) {
            chartGroup.GapWidth = gapWidth;
        }
        // StockVOHLC is the only case that sets this width, so ChartGroups[1] is read only for
        // that combined volume-and-price chart.
        if ( secondaryGapWidth != -1 ) {
            chart.ChartGroups[1].GapWidth = secondaryGapWidth;
        }
        if ( bubbleScale != -1 ) {
            chartGroup.BubbleScale = bubbleScale;
        }
        // Every series gets 3-point markers and 0.75-point lines, so lines and markers stay light
        // at thumbnail size.
        if ( thinLines ) {
            for ( int seriesIndex = 0; seriesIndex < chart.SeriesCollection.Count; seriesIndex++ ) {
                ISeries series = chart.SeriesCollection[seriesIndex];
                series.MarkerSize = 3d;
                series.Format.Line.Weight = 0.75;
            }
        }
        // Each axis is null-checked before use, so a chart type that lacks an axis simply skips
        // that block.
        if ( categoryAxis != null ) {
            HideAxisDecorations( categoryAxis );
            // Setting AxisBetweenCategories to false puts the first and last categories on the
            // plot edges. Line and area previews then span the full width instead of leaving
            // half-category gaps.
            if ( categoriesOnEdge ) {
                categoryAxis.AxisBetweenCategories = false;
            }
            // When the group reports 100% stacking, the fixed scale is skipped and that axis keeps
            // its automatic scale.
            if ( fixCategoryScale && !context.IsStacked100() ) {
                SetFixedScale( categoryAxis );
            }
        }
        if ( valueAxis != null ) {
            HideAxisDecorations( valueAxis );
            if ( fixValueScale && !context.IsStacked100() ) {
                SetFixedScale( valueAxis );
            }
        }
        // The secondary value axis only has its decorations removed; its scale is never fixed.
        if ( secondaryValueAxis != null ) {
            HideAxisDecorations( secondaryValueAxis );
        }
    }

    /// <summary>
    /// Removes tick marks, gridlines and tick labels, so only the plotted data remains visible in
    /// the thumbnail.
    /// </summary>
    private void HideAxisDecorations( IAxis axis ) {
        axis.MajorTickMark = TickMark.None;
        axis.MinorTickMark = TickMark.None;
        axis.HasMajorGridlines = false;
        axis.HasMinorGridlines = false;
        axis.TickLabelPosition = TickLabelPosition.None;
    }

    /// <summary>
    /// The axis is pinned to the range 0 to 4, with major and minor units of 4, so no intermediate
    /// steps appear. The sample values for these types sit inside that range, such as scatter's 0.5
    /// to 3.5 and the clustered bars' maximum of 3.
    /// </summary>
    private void SetFixedScale( IAxis axis ) {
        axis.MinimumScale = 0;
        axis.MaximumScale = 4;
        axis.MajorUnit = 4;
        axis.MinorUnit = 4;
    }
}

/// <summary>
/// Describes the button grid for one chart category. ItemCount, ItemsPerRow and ChartTypeAt are all
/// keyed on ChartGroup, and CreateItems and UpdatePickerSize derive the geometry from them.
/// </summary>
internal class ChartTypePickerLayout : PickerGrid<ChartTypeItem> {
    private Size pickerSize;
    /// <summary>
    /// The default is Column, so the constructor sizes the picker for 3 buttons in 1 row.
    /// </summary>
    private ChartCategory chartGroup = ChartCategory.Column;

    internal ChartTypePickerLayout() {
        UpdatePickerSize();
    }

    internal ChartCategory ChartGroup {
        get { return chartGroup; }
        // The size is recomputed before Initialize rebuilds the grid. Assigning the same category
        // again still triggers a full rebuild.
        set {
            chartGroup = value;
            UpdatePickerSize();
            Initialize();
        }
    }

    /// <summary>
    /// Each count must match the indexes ChartTypeAt maps for the category; Line gives 6, matching
    /// indexes 0 to 5. A higher count would repeat the category's first type, because unmapped
    /// indexes fall to ChartTypeAt's default.
    /// </summary>
    internal int ItemCount {
        get {
            switch ( ChartGroup ) {
            case ChartCategory.Line:
                return 6;
            case ChartCategory.Pie:
                return 2;
            case ChartCategory.XYScatter:
                return 5;
            case ChartCategory.Stock:
                return 4;
            default:
                return 0;
            case ChartCategory.Bubble:
                return 1;
            case ChartCategory.Column: case ChartCategory.Bar: case ChartCategory.Area: case ChartCategory.Radar:
                return 3;
            }
        }
    }

    /// <summary>
    /// With 3 buttons per row, Line and XYScatter wrap onto a second row, while the other
    /// categories fit in one row.
    /// </summary>
    internal int ItemsPerRow {
        get {
            switch ( ChartGroup ) {
            case ChartCategory.Pie:
                return 2;
            case ChartCategory.Stock:
                return 4;
            default:
                return 0;
            case ChartCategory.Bubble:
                return 1;
            case ChartCategory.Column: case ChartCategory.Line: case ChartCategory.Bar: case ChartCategory.Area: case ChartCategory.XYScatter: case ChartCategory.Radar:
                return 3;
            }
        }
    }

    /// <summary>
    /// Ceiling division. Five items at 3 per row gives 5 / 3 = 1 with remainder 2, so the result is
    /// 2 rows.
    /// </summary>
    internal int RowCount {
        get {
            int itemCount = ItemCount;
            int itemsPerRow = ItemsPerRow;
            int rows = itemCount / itemsPerRow;
            if ( itemCount % itemsPerRow > 0 ) {
                rows++;
            }
            return rows;
        }
    }

    internal Size PickerSize {
        get { return pickerSize; }
    }

    /// <summary>
    /// Buttons are placed row by row, starting at the margin. After itemsPerRow buttons, x returns
    /// to the margin and y moves down one button. In Line, index 4 therefore lands at (margin +
    /// button, margin + button).
    /// </summary>
    internal override List<ChartTypeItem> CreateItems() {
        List<ChartTypeItem> items = new List<ChartTypeItem>( ItemCount );
        int x = ControlHelper.DefaultPickerMargin;
        int y = ControlHelper.DefaultPickerMargin;
        int column = 0;
        int itemsPerRow = ItemsPerRow;
        for ( int index = 0; index < ItemCount; index++ ) {
            ChartTypeItem item = new ChartTypeItem( this, index );
            item.SetBounds( new Rectangle( x, y, ControlHelper.ChartTypePickerButtonSize, ControlHelper.ChartTypePickerButtonSize ) );
            x += ControlHelper.ChartTypePickerButtonSize;
            column++;
            if ( column >= itemsPerRow ) {
                column = 0;
                x = ControlHelper.DefaultPickerMargin;
                y += ControlHelper.ChartTypePickerButtonSize;
            }
            items.Add( item );
        }
        return items;
    }

    /// <summary>
    /// The index order here is the visual order of the buttons. Out-of-range indexes fall to each
    /// category's first type. Any category not listed falls to the Column types, and Bubble ignores
    /// the index.
    /// </summary>
    internal ChartType ChartTypeAt( int index ) {
        switch ( ChartGroup ) {
        case ChartCategory.Line:
            switch ( index ) {
            case 0: default:
                return ChartType.Line;
            case 1:
                return ChartType.LineStacked;
            case 2:
                return ChartType.LineStacked100;
            case 3:
                return ChartType.LineMarkers;
            case 4:
                return ChartType.LineMarkersStacked;
            case 5:
                return ChartType.LineMarkersStacked100;
            }
        case ChartCategory.Pie:
            switch ( index ) {
            case 1:
                return ChartType.PieExploded;
            case 0: default:
                return ChartType.Pie;
            }
        case ChartCategory.Bar:
            switch ( index ) {
            case 0: default:
                return ChartType.BarClustered;
            case 1:
                return ChartType.BarStacked;
            case 2:
                return ChartType.BarStacked100;
            }
        case ChartCategory.Area:
            switch ( index ) {
            case 0: default:
                return ChartType.Area;
            case 1:
                return ChartType.AreaStacked;
            case 2:
                return ChartType.AreaStacked100;
            }
        case ChartCategory.XYScatter:
            switch ( index ) {
            case 0: default:
                return ChartType.XYScatter;
            case 1:
                return ChartType.XYScatterLines;
            case 2:
                return ChartType.XYScatterLinesNoMarkers;
            case 3:
                return ChartType.XYScatterSmooth;
            case 4:
                return ChartType.XYScatterSmoothNoMarkers;
            }
        case ChartCategory.Stock:
            switch ( index ) {
            case 0: default:
                return ChartType.StockHLC;
            case 1:
                return ChartType.StockOHLC;
            case 2:
                return ChartType.StockVHLC;
            case 3:
                return ChartType.StockVOHLC;
            }
        case ChartCategory.Column: default:
            switch ( index ) {
            case 0: default:
                return ChartType.ColumnClustered;
            case 1:
                return ChartType.ColumnStacked;
            case 2:
                return ChartType.ColumnStacked100;
            }
        case ChartCategory.Bubble:
            return ChartType.Bubble;
        case ChartCategory.Radar:
            switch ( index ) {
            case 0: default:
                return ChartType.Radar;
            case 1:
                return ChartType.RadarMarkers;
            case 2:
                return ChartType.RadarFilled;
            }
        }
    }

    /// <summary>
    /// The grid navigation can land on an empty cell in the last row. For XYScatter, with 5 items
    /// in a 2×3 grid, landing on index 5 gives 4 without wrap and 0 with wrap.
    /// </summary>
    internal override int NavigateIndex( int index, bool vertical, bool wrap ) {
        index = ControlHelper.NavigateGrid( index, RowCount, ItemsPerRow, vertical, wrap );
        int lastIndex = ItemCount - 1;
        if ( index > lastIndex ) {
            index = wrap ? 0 : lastIndex;
        }
        return index;
    }

    /// <summary>
    /// Width is the buttons per row plus a margin on each side, and height is the rows plus a
    /// margin on each side. Stock, for example, is 4 buttons wide and 1 button tall.
    /// </summary>
    private void UpdatePickerSize() {
        pickerSize = new Size( ControlHelper.ChartTypePickerButtonSize * ItemsPerRow + ControlHelper.DefaultPickerMargin * 2, ControlHelper.ChartTypePickerButtonSize * RowCount + ControlHelper.DefaultPickerMargin * 2 );
    }
}

/// <summary>
/// Every property below delegates to formatter. The formatter is assigned only in CreateProvider,
/// so that call has to come before any property is used.
/// </summary>
internal class ColorPaletteControl : PickerControl<ColorCell> {
    private CellFormatter formatter;

    public ColorPaletteControl() {
    }

    internal override PickerGrid<ColorCell> CreateProvider() {
        return formatter = new CellFormatter();
    }

    /// <summary>
    /// This is the color the formatter holds. SelectedItemColor, by contrast, reads the fill of the
    /// grid cell that is currently selected.
    /// </summary>
    internal Color SelectedColor {
        get { return formatter.GetSelectedColor(); }
        set { formatter.SetSelectedColor( value ); }
    }

    internal SpreadsheetGear.IColors Colors {
        get { return formatter.GetColors(); }
        set {
            // On interface types, == compares references. The control is repainted only when a
            // different colors object is assigned.
            if (Colors != value) {
                formatter.SetColors( value );
                Invalidate();
            }
        }
    }

    internal Color SelectedItemColor {
        get {
            ColorCell cell = SelectedCell;
            if ( cell == null ) {
                return Color.Empty;
            }
            return cell.GetFillColor();
        }
    }

    /// <summary>
    /// Returns the selected cell's state value, or -100 when no cell is selected.
    /// </summary>
    internal int SelectedItemIndex {
        get {
            ColorCell cell = SelectedCell;
            if ( cell == null ) {
                return -100;
            }
            return cell.GetState();
        }
    }

    /// <summary>
    /// The index is wrapped in a filter whose Matches method compares each cell's GetState to it.
    /// That predicate is what ApplySelection receives.
    /// </summary>
    internal void SelectByIndex( int index ) {
        ColorPaletteControl.ChartTypeFilter filter = new ColorPaletteControl.ChartTypeFilter();
        filter.TargetIndex = index;
        ApplySelection( new Predicate<ColorCell>( filter.Matches ) );
    }

    /// <summary>
    /// ShowHints is stored as the formatter's ShowAutomatic setting, and AllowMultiple below as its
    /// ShowNone setting.
    /// </summary>
    internal bool ShowHints {
        get { return formatter.GetShowAutomatic(); }
        set { formatter.SetShowAutomatic( value ); }
    }

    internal bool AllowMultiple {
        get { return formatter.GetShowNone(); }
        set { formatter.SetShowNone( value ); }
    }

    protected override Size DefaultSize {
        get { return CellFormatter.DefaultControlSize; }
    }

    private ColorCell SelectedCell {
        get { return GetSelectedItem(); }
    }

    /// <summary>
    /// Holds the target value for the predicate built in SelectByIndex. A cell matches when its
    /// state equals TargetIndex exactly.
    /// </summary>
    private sealed class ChartTypeFilter {
        public int TargetIndex;

        public ChartTypeFilter() {
        }

        internal bool Matches( ColorCell cell ) {
            return cell.GetState() == TargetIndex;
        }
    }
}
