/*
 * Commits an update to the workbook canvas's bitmap. When redraw is requested, a new bitmap is
 * composed from the current one: unchanged panes are copied across as one union rectangle, and
 * each shifted pane copies the rectangle given by its layout. Next, each changed pane reports its
 * changed range as dirty, marks the range exposed by a shift, and copies the shifted pixels from
 * the source rectangle to the destination rectangle. Finally the new bitmap replaces the canvas's
 * bitmap and the canvas state is reset. If enabled, all panes are flagged ready and scroll options
 * are applied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

internal class SnapshotRenderer : SheetLayoutBase
{
    internal SnapshotRenderer(SheetViewHost host) : base(host)
    {
    }

    internal override void CommitChanges(CellHitInfo.PaneElementList panes, List<CellHitInfo> changedPanes, bool redraw)
    {
        // bitmap is the canvas's current image and the source for every copy below; snapshot is
        // the new image being composed.
        Bitmap bitmap = this.GetCanvas().GetBitmap();
        Bitmap snapshot = null;
        Graphics graphics = null;
        if (redraw)
        {
            snapshot = new Bitmap(bitmap.Width, bitmap.Height);
            graphics = Graphics.FromImage(snapshot);
            // Grows into the union of the viewports of every unchanged pane: the first pane sets
            // it, and each later one is unioned in.
            Rectangle empty = Rectangle.Empty;
            for (int i = 0; i < panes.Count; i++)
            {
                CellHitInfo item = panes[i];
                if (!changedPanes.Contains(item))
                {
                    Rectangle paneBounds = ShapeGeometry.ToRectangle(item.GetViewport());
                    empty = empty.IsEmpty ? paneBounds : Rectangle.Union(empty, paneBounds);
                }
                else
                {
                    RowFlags flags = item.GetRangeView().GetChange();
                    if (flags.IsShifted())
                    {
                        if (flags.IsRowShift())
                        {
                            FormatStyle layout = item.GetLayout();
                            if (layout.HasSpan())
                            {
                                // FromLTRB treats right and bottom as exclusive edges, so adding 1
                                // makes the end positions inclusive. For example, a start of 10
                                // and an end of 19 give a width of 10.
                                Rectangle rect = Rectangle.FromLTRB(layout.AltStart(), layout.Start(), layout.GetSize() + 1, layout.EndPosition() + 1);
                                // The rectangle is moved into bitmap coordinates by subtracting
                                // the scroll model's offsets. The same rectangle is used as source
                                // and destination, so these pixels keep their place in the new
                                // image.
                                rect.X -= this.GetScrollModel().GetFirstRow();
                                rect.Y -= this.GetScrollModel().GetFirstColumn();
                                graphics.DrawImage(bitmap, rect, rect, GraphicsUnit.Pixel);
                            }
                        }
                        else if (flags.IsColumnShift())
                        {
                            FormatStyle layout = item.GetLayout();
                            if (layout.HasAltSpan())
                            {
                                Rectangle area = Rectangle.FromLTRB(layout.AltStart(), layout.Start(), layout.GetEnd() + 1, layout.GetOffset() + 1);
                                area.X -= this.GetScrollModel().GetFirstRow();
                                area.Y -= this.GetScrollModel().GetFirstColumn();
                                graphics.DrawImage(bitmap, area, area, GraphicsUnit.Pixel);
                            }
                        }
                    }
                }
            }
            // The unchanged panes are copied in a single DrawImage call over their union, which
            // also copies anything lying between them inside that bounding rectangle.
            if (!empty.IsEmpty)
            {
                empty.X -= this.GetScrollModel().GetFirstRow();
                empty.Y -= this.GetScrollModel().GetFirstColumn();
                graphics.DrawImage(bitmap, empty, empty, GraphicsUnit.Pixel);
            }
        }
        // try/finally makes sure the Graphics created in the redraw branch is disposed even if a
        // copy or a host call throws.
        try
        {
            for (int i = 0; i < changedPanes.Count; i++)
            {
                CellHitInfo item = changedPanes[i];
                RowFlags flags = item.GetRangeView().GetChange();
                if (flags.IsChanged())
                {
                    CellRange range = default(CellRange);
                    // The first call fills range with the changed cells. That range is reported to
                    // the host as dirty before any shift handling.
                    flags.GetChangedRange(ref range, false, false);
                    this.GetScrollSettings().GetHost().AddDirtyRect(range);
                    item.GetSurfaceInfo().ApplyFlags(BorderFlags.Top | BorderFlags.Left | BorderFlags.Right, ViewFlags.Headings, BorderFlag.flag_0);
                    if (flags.IsShifted())
                    {
                        CellRange extent = default(CellRange);
                        // The second call fills extent only when it returns true. For a row shift,
                        // extent takes range's columns; with a positive delta its bottom becomes
                        // range's bottom, otherwise its top becomes range's top. A column shift
                        // does the same with rows and columns swapped. The result is marked only
                        // if it is still valid.
                        if (flags.GetChangedRange(ref extent, true, true))
                        {
                            if (flags.IsRowShift())
                            {
                                extent.FirstColumn(range.FirstColumn());
                                extent.LastColumn(range.LastColumn());
                                if (flags.GetRowShift().Delta() > 0)
                                {
                                    extent.Bottom(range.Bottom());
                                }
                                else
                                {
                                    extent.Top(range.Top());
                                }
                            }
                            else
                            {
                                extent.Top(range.Top());
                                extent.Bottom(range.Bottom());
                                if (flags.GetColumnShift().Delta() > 0)
                                {
                                    extent.LastColumn(range.LastColumn());
                                }
                                else
                                {
                                    extent.FirstColumn(range.FirstColumn());
                                }
                            }
                            if (extent.IsValid())
                            {
                                this.GetScrollSettings().GetHost().MarkCell(extent);
                            }
                        }
                        // The source and destination rectangles get the same scroll offsets, so
                        // the shifted pixels land at their new position within the bitmap.
                        Rectangle dest = ShapeGeometry.ToRectangle(flags.GetDestination());
                        Rectangle rect = ShapeGeometry.ToRectangle(flags.GetSource());
                        dest.X -= this.GetScrollModel().GetFirstRow();
                        dest.Y -= this.GetScrollModel().GetFirstColumn();
                        rect.X -= this.GetScrollModel().GetFirstRow();
                        rect.Y -= this.GetScrollModel().GetFirstColumn();
                        graphics.DrawImage(bitmap, dest, rect, GraphicsUnit.Pixel);
                    }
                }
            }
        }
        finally
        {
            if (graphics != null)
            {
                graphics.Dispose();
            }
        }
        if (redraw)
        {
            this.GetCanvas().SetBitmap(snapshot);
        }
        this.GetCanvas().ResetState();
        // When enabled, every pane is marked ready and cells and shapes get the scroll option; the
        // session flag is set in either case.
        if (this.IsEnabled())
        {
            panes.SetAllReady(true);
            this.ApplyScrollOption(Targets.Cells | Targets.Shapes);
        }
        this.GetScrollOptions().SetSessionFlag(true);
    }

    internal override void PrepareUpdate()
    {
        this.GetCanvas().RenderCachedBitmap();
    }

    private WorkbookCanvas GetCanvas()
    {
        // The scroll model is taken to be a WorkbookCanvas; any other type makes this cast throw
        // InvalidCastException.
        return (WorkbookCanvas)this.GetScrollModel();
    }
}
