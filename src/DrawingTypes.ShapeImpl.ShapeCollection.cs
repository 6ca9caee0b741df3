using System;
using System.Collections.Generic;
using System.IO;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		/// <summary>
		/// The shapes of one worksheet in z-order, back to front.
		/// </summary>
		internal partial class ShapeCollection : IShapes
		{
			private readonly Worksheet2 worksheet;

			private readonly List<ShapeImpl> shapes = new List<ShapeImpl>();

			private int lastShapeId;

			private readonly List<KeptPlace> kept = new List<KeptPlace>();

			internal ShapeCollection(Worksheet2 worksheet)
			{
				this.worksheet = worksheet;
			}

			internal Worksheet2 Worksheet
			{
				get { return worksheet; }
			}

			internal Workbook2 Workbook
			{
				get { return (Workbook2)((ISheet)worksheet).Workbook; }
			}

			public ISheet Sheet
			{
				get { return worksheet; }
			}

			public int Count
			{
				get { return shapes.Count; }
			}

			public IShape this[int index]
			{
				get { return shapes[index]; }
			}

			internal ShapeImpl GetAt(int index)
			{
				return shapes[index];
			}

			internal int IndexOf(ShapeImpl shape)
			{
				return shapes.IndexOf(shape);
			}

			/// <summary>
			/// The next free drawing-layer shape id of the sheet.
			/// </summary>
			internal int NextShapeId()
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (shape.MsoID > lastShapeId)
					{
						lastShapeId = shape.MsoID;
					}
				}
				return ++lastShapeId;
			}

			private ShapeAnchor AnchorAt(double left, double top, double width, double height)
			{
				if (width < 0.0 || height < 0.0)
				{
					throw new ArgumentOutOfRangeException("width", "The size must be 0 or more.");
				}
				Worksheet2.ColumnOutline info = worksheet.GetWindowInfo();
				left = Math.Max(0.0, left);
				top = Math.Max(0.0, top);
				return new ShapeAnchor(info.PointsToColumn(left), info.PointsToRow(top), info.PointsToColumn(left + width), info.PointsToRow(top + height));
			}

			/// <summary>
			/// Puts a new shape in front of the others and tells the sheet.
			/// </summary>
			private ShapeImpl AddNew(ShapeType type, ControlEnums.ObjType objType, ShapeAnchor anchor)
			{
				ShapeImpl shape = new ShapeImpl(this, NextShapeId(), type, objType, worksheet.NextObjectId(), anchor);
				Insert(shape, shapes.Count);
				return shape;
			}

			internal void Insert(ShapeImpl shape, int index)
			{
				shapes.Insert(index, shape);
				Relink();
				shape.NotifyChanged(ObjectChangeKind.const_3);
			}

			private void Relink()
			{
				for (int i = 0; i < shapes.Count; i++)
				{
					shapes[i].Prev = (i > 0) ? shapes[i - 1] : null;
					shapes[i].Next = (i + 1 < shapes.Count) ? shapes[i + 1] : null;
				}
			}

			public IShape AddShape(AutoShapeType type, double left, double top, double width, double height)
			{
				if (type == AutoShapeType.Mixed)
				{
					throw new ArgumentException("Mixed is not an auto shape type.", "type");
				}
				worksheet.BeginAccess();
				ControlEnums.ObjType objType;
				switch (type)
				{
					case AutoShapeType.Oval:
						objType = ControlEnums.ObjType.Oval;
						break;
					case AutoShapeType.Arc:
						objType = ControlEnums.ObjType.Arc;
						break;
					case AutoShapeType.Rectangle:
						objType = ControlEnums.ObjType.Rectangle;
						break;
					default:
						objType = ControlEnums.ObjType.MSODrawing;
						break;
				}
				ShapeImpl shape = AddNew(ShapeType.AutoShape, objType, AnchorAt(left, top, width, height));
				shape.autoShapeType = type;
				ShapeStyle style = new ShapeStyle();
				style.SetDefaults();
				shape.Style = style;
				return shape;
			}

			public IShape AddTextBox(double left, double top, double width, double height)
			{
				worksheet.BeginAccess();
				ShapeImpl shape = AddNew(ShapeType.TextBox, ControlEnums.ObjType.Text, AnchorAt(left, top, width, height));
				shape.SetTextBody(new TextBody(shape, null, TextBody.ParagraphFlags.HorizontalLeft | TextBody.ParagraphFlags.VerticalTop));
				return shape;
			}

			/// <summary>
			/// A line from the begin point to the end point; a line drawn up or to the left is
			/// flipped.
			/// </summary>
			public IShape AddLine(double beginX, double beginY, double endX, double endY)
			{
				worksheet.BeginAccess();
				double left = Math.Min(beginX, endX);
				double top = Math.Min(beginY, endY);
				ShapeImpl shape = AddNew(ShapeType.Line, ControlEnums.ObjType.Line, AnchorAt(left, top, Math.Abs(endX - beginX), Math.Abs(endY - beginY)));
				shape.horizontalFlip = endX < beginX;
				shape.verticalFlip = endY < beginY;
				return shape;
			}

			public IShape AddChart(double left, double top, double width, double height)
			{
				worksheet.BeginAccess();
				ShapeImpl shape = AddNew(ShapeType.Chart, ControlEnums.ObjType.Chart, AnchorAt(left, top, width, height));
				ChartAdapter chart = new ChartAdapter(worksheet, shape);
				shape.SetChart(chart);
				// A new chart gets the default parts (a chart group, the axes, the legend), which
				// SetSourceData and the other members need.
				chart.ApplyChartType(AccessFlags.Read);
				return shape;
			}

			public IShape AddFormControl(FormControlType type, double left, double top, double width, double height)
			{
				worksheet.BeginAccess();
				ShapeImpl shape = AddNew(ShapeType.FormControl, ShapeImpl.ToObjType(type), AnchorAt(left, top, width, height));
				shape.SetTextBody(new TextBody(shape, null));
				return shape;
			}

			/// <summary>
			/// A picture from the file; its image data joins the workbook's picture store.
			/// </summary>
			public IShape AddPicture(string fileName, double left, double top, double width, double height)
			{
				if (fileName == null)
				{
					throw new ArgumentNullException("fileName");
				}
				worksheet.BeginAccess();
				byte[] data = File.ReadAllBytes(fileName);
				CatalogEntry entry = Workbook.GetOrCreateChartState(true).AddPicture(data);
				ShapeImpl shape = AddNew(ShapeType.Picture, ControlEnums.ObjType.Picture, AnchorAt(left, top, width, height));
				shape.SetPicture(new PictureShapeImpl(shape, entry));
				shape.LockAspectRatio = true;
				return shape;
			}

			public IShapeRange GetShapeRange(IShape[] shapeArray)
			{
				if (shapeArray == null)
				{
					throw new ArgumentNullException("shapeArray");
				}
				return new ShapeRange(worksheet, shapeArray);
			}

			/// <summary>
			/// A comment on the cell, in a box at the point bounds.
			/// </summary>
			internal IComment AddComment(string text, int row, int column, double left, double top, double width, double height)
			{
				ShapeImpl shape = AddNew(ShapeType.Comment, ControlEnums.ObjType.Comment, AnchorAt(left, top, width, height));
				shape.Visible = false;
				ShapeNote note = new ShapeNote(shape, text, row, column, TextBody.ParagraphFlags.HorizontalLeft | TextBody.ParagraphFlags.VerticalTop);
				shape.SetTextBody(note);
				return note;
			}

			/// <summary>
			/// The internal drop-down a list validation shows beside its cell.
			/// </summary>
			internal ShapeImpl AddValidationDropDown()
			{
				ShapeImpl shape = AddNew(ShapeType.FormControl, ControlEnums.ObjType.ComboBox, AnchorAt(0.0, 0.0, 15.0, 19.0));
				shape.Obj.MakeInternal(ControlEnums.DropDownStyleKind.ValidationList);
				shape.Visible = false;
				return shape;
			}

			/// <summary>
			/// The internal drop-down button of an AutoFilter column.
			/// </summary>
			internal ShapeImpl AddAutoFilterDropDown()
			{
				ShapeImpl shape = AddNew(ShapeType.FormControl, ControlEnums.ObjType.ComboBox, AnchorAt(0.0, 0.0, 15.0, 15.0));
				shape.Obj.MakeInternal(ControlEnums.DropDownStyleKind.AutoFilter);
				return shape;
			}

			/// <summary>
			/// The shapes of the range ordered back to front.
			/// </summary>
			internal ShapeImpl[] GetInZOrder(ShapeRange range)
			{
				List<ShapeImpl> result = new List<ShapeImpl>();
				foreach (ShapeImpl shape in shapes)
				{
					if (range.Contains(shape))
					{
						result.Add(shape);
					}
				}
				return result.ToArray();
			}

			/// <summary>
			/// Moves the shape to the z-order position, kept within the collection.
			/// </summary>
			internal void MoveInZOrder(ShapeImpl shape, int index)
			{
				int current = shapes.IndexOf(shape);
				if (current < 0)
				{
					return;
				}
				index = Math.Max(0, Math.Min(shapes.Count - 1, index));
				if (index == current)
				{
					return;
				}
				shapes.RemoveAt(current);
				shapes.Insert(index, shape);
				Relink();
				shape.NotifyChanged(ObjectChangeKind.const_2);
			}

			internal void Remove(ShapeImpl shape)
			{
				int index = shapes.IndexOf(shape);
				if (index < 0)
				{
					return;
				}
				shape.NotifyChanged(ObjectChangeKind.const_4);
				shapes.RemoveAt(index);
				Relink();
				shape.Prev = null;
				shape.Next = null;
				shape.Release();
			}

			internal ShapeImpl FindByObjectId(int objectId)
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (shape.ObjID == objectId)
					{
						return shape;
					}
				}
				return null;
			}

			internal ShapeImpl FindById(int shapeId)
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (shape.MsoID == shapeId)
					{
						return shape;
					}
				}
				return null;
			}

			/// <summary>
			/// The comment shape of the cell, or null.
			/// </summary>
			internal ShapeImpl FindAt(int row, int column)
			{
				foreach (ShapeImpl shape in shapes)
				{
					ShapeNote note = shape.Note;
					if (note != null && shape.Type == ShapeType.Comment && note.GetColumn() == row && note.GetRow() == column)
					{
						return shape;
					}
				}
				return null;
			}

			/// <summary>
			/// The comment of the cell, or null.
			/// </summary>
			internal IComment FindCommentAt(int row, int column)
			{
				ShapeImpl shape = FindAt(row, column);
				if (shape == null)
				{
					return null;
				}
				return shape.Note;
			}

			/// <summary>
			/// Whether a shape is anchored in the cells.
			/// </summary>
			internal bool HasShapeInArea(int firstRow, int firstColumn, int lastRow, int lastColumn)
			{
				foreach (ShapeImpl shape in shapes)
				{
					ShapeAnchor anchor = shape.GetAnchor();
					if (anchor.FirstRow() <= lastRow && anchor.LastRow() >= firstRow && anchor.FirstColumn() <= lastColumn && anchor.LastColumn() >= firstColumn)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Shows or hides the comments of the cells.
			/// </summary>
			internal void SetCommentsVisibleInArea(int firstRow, int firstColumn, int lastRow, int lastColumn, bool visible)
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (IsCommentIn(shape, firstRow, firstColumn, lastRow, lastColumn))
					{
						shape.Note.Visible = visible;
					}
				}
			}

			/// <summary>
			/// Grows the bounds to the cells the visible shapes cover.
			/// </summary>
			internal void GetUsedBounds(ref int top, ref int left, ref int bottom, ref int right)
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (!shape.Visible)
					{
						continue;
					}
					ShapeAnchor anchor = shape.GetAnchor();
					top = Math.Min(top, anchor.FirstRow());
					left = Math.Min(left, anchor.FirstColumn());
					bottom = Math.Max(bottom, anchor.LastRow());
					right = Math.Max(right, anchor.LastColumn());
				}
			}

			/// <summary>
			/// Row heights (shiftRows), column widths or hidden flags from the area's first row or
			/// column are about to change (cells inserted or deleted go through the overload with a
			/// count). A shape that moves and sizes with its cells keeps its anchor; the others
			/// are kept in points as their placement asks, and re-anchored when an anchor is next
			/// read: one that moves keeps its size, a free-floating one its place and size.
			/// </summary>
			internal void ShiftAnchors(int firstRow, int firstColumn, int lastRow, int lastColumn, bool shiftRows, bool shiftColumns, bool insert)
			{
				PlaceKept();
				Worksheet2.ColumnOutline info = worksheet.GetWindowInfo();
				foreach (ShapeImpl shape in shapes)
				{
					if (shape.Placement == Placement.MoveAndSize)
					{
						continue;
					}
					ShapeAnchor anchor = shape.anchor;
					if (shiftRows && anchor.LastRow() >= firstRow)
					{
						kept.Add(new KeptPlace(shape, true, info.RowToPoints(anchor.Row1), info.RowToPoints(anchor.Row2)));
					}
					if (shiftColumns && anchor.LastColumn() >= firstColumn)
					{
						kept.Add(new KeptPlace(shape, false, info.ColumnToPoints(anchor.Column1), info.ColumnToPoints(anchor.Column2)));
					}
				}
			}

			/// <summary>
			/// Re-anchors the shapes kept in points since the last change of sizes.
			/// </summary>
			internal void PlaceKept()
			{
				if (kept.Count == 0)
				{
					return;
				}
				KeptPlace[] places = kept.ToArray();
				kept.Clear();
				Worksheet2.ColumnOutline info = worksheet.GetWindowInfo();
				bool writing = worksheet.IsWritingSheet;
				worksheet.IsWritingSheet = true;
				foreach (KeptPlace place in places)
				{
					ShapeAnchor anchor = place.Shape.anchor;
					bool moves = place.Shape.Placement == Placement.Move;
					if (place.Rows)
					{
						double start = moves ? info.RowToPoints(anchor.Row1) : place.Start;
						anchor.Row1 = moves ? anchor.Row1 : info.PointsToRow(start);
						anchor.Row2 = info.PointsToRow(start + place.End - place.Start);
					}
					else
					{
						double start = moves ? info.ColumnToPoints(anchor.Column1) : place.Start;
						anchor.Column1 = moves ? anchor.Column1 : info.PointsToColumn(start);
						anchor.Column2 = info.PointsToColumn(start + place.End - place.Start);
					}
				}
				worksheet.IsWritingSheet = writing;
			}

			private struct KeptPlace
			{
				internal readonly ShapeImpl Shape;

				internal readonly bool Rows;

				internal readonly double Start;

				internal readonly double End;

				internal KeptPlace(ShapeImpl shape, bool rows, double start, double end)
				{
					Shape = shape;
					Rows = rows;
					Start = start;
					End = end;
				}
			}

			/// <summary>
			/// Moves the anchors of the shapes after cells of the block are inserted (count above
			/// zero) or deleted (count below zero): shifting rows, a shape whose columns lie within
			/// the block's moves with the cells at or below the block's first row, and the same for
			/// columns.
			/// </summary>
			internal void ShiftAnchors(int firstRow, int firstColumn, int lastRow, int lastColumn, bool shiftRows, int count)
			{
				bool insert = count > 0;
				count = Math.Abs(count);
				for (int i = shapes.Count - 1; i >= 0; i--)
				{
					ShapeImpl shape = shapes[i];
					ShapeAnchor anchor = shape.GetAnchor();
					if (shiftRows && anchor.FirstColumn() >= firstColumn && anchor.LastColumn() <= lastColumn)
					{
						ShiftAxis(ref anchor.Row1, ref anchor.Row2, firstRow, count, insert, shape.Placement);
					}
					if (!shiftRows && anchor.FirstRow() >= firstRow && anchor.LastRow() <= lastRow)
					{
						ShiftAxis(ref anchor.Column1, ref anchor.Column2, firstColumn, count, insert, shape.Placement);
					}
				}
			}

			private static void ShiftAxis(ref double start, ref double end, int first, int count, bool insert, Placement placement)
			{
				if (placement == Placement.FreeFloating)
				{
					return;
				}
				if (insert)
				{
					if (start >= first)
					{
						start += count;
						end += count;
					}
					else if (end >= first && placement == Placement.MoveAndSize)
					{
						end += count;
					}
					return;
				}
				int last = first + count;
				if (start >= last)
				{
					start -= count;
					end -= count;
				}
				else if (start >= first)
				{
					double size = end - start;
					start = first;
					end = (placement == Placement.MoveAndSize) ? Math.Max(first, end - count) : first + size;
				}
				else if (end >= first && placement == Placement.MoveAndSize)
				{
					end = (end >= last) ? end - count : first;
				}
			}

			/// <summary>
			/// Collects the comments in the range, keyed by their cell, for a sort to move them
			/// with their rows or columns.
			/// </summary>
			internal void CollectNotes(ref CellRange range, ref Dictionary<CellPosition, ShapeNote> notes, bool byRows)
			{
				foreach (ShapeImpl shape in shapes)
				{
					ShapeNote note = shape.Note;
					if (note == null || shape.Type != ShapeType.Comment)
					{
						continue;
					}
					int row = note.GetColumn();
					int column = note.GetRow();
					if (!range.ContainsCell(row, column))
					{
						continue;
					}
					if (notes == null)
					{
						notes = new Dictionary<CellPosition, ShapeNote>();
					}
					notes[new CellPosition(row, column)] = note;
				}
			}

			/// <summary>
			/// Whether the shape is the comment of a cell in the area.
			/// </summary>
			private static bool IsCommentIn(ShapeImpl shape, int firstRow, int firstColumn, int lastRow, int lastColumn)
			{
				ShapeNote note = shape.Note;
				if (note == null || shape.Type != ShapeType.Comment)
				{
					return false;
				}
				int row = note.GetColumn();
				int column = note.GetRow();
				return row >= firstRow && row <= lastRow && column >= firstColumn && column <= lastColumn;
			}

			/// <summary>
			/// Removes the comments of the cells in the area.
			/// </summary>
			internal void RemoveComments(int firstRow, int firstColumn, int lastRow, int lastColumn)
			{
				for (int i = shapes.Count - 1; i >= 0; i--)
				{
					if (IsCommentIn(shapes[i], firstRow, firstColumn, lastRow, lastColumn))
					{
						Remove(shapes[i]);
					}
				}
			}

			/// <summary>
			/// Adds to saved a copy of each comment of the cells in the area, for a snapshot of the
			/// cells to put back.
			/// </summary>
			internal void SaveComments(int firstRow, int firstColumn, int lastRow, int lastColumn, ref List<SavedComment> saved)
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (!IsCommentIn(shape, firstRow, firstColumn, lastRow, lastColumn))
					{
						continue;
					}
					if (saved == null)
					{
						saved = new List<SavedComment>();
					}
					saved.Add(new SavedComment(this, shape.CloneInto(this, shape.GetAnchor().Clone())));
				}
			}

			/// <summary>
			/// Tells whether the cells of the area have a shown comment (shown), which the context menu
			/// offers to hide, and a hidden one (hidden), which it offers to show; either flag already
			/// set stays set.
			/// </summary>
			internal void GetCommentStates(int firstRow, int firstColumn, int lastRow, int lastColumn, ref bool shown, ref bool hidden)
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (IsCommentIn(shape, firstRow, firstColumn, lastRow, lastColumn))
					{
						if (shape.Visible)
						{
							shown = true;
						}
						else
						{
							hidden = true;
						}
					}
				}
			}

			/// <summary>
			/// Grows the range to the cells of the visible shapes that print, comments aside.
			/// </summary>
			internal void IncludePrintedShapes(ref CellRange range)
			{
				foreach (ShapeImpl shape in shapes)
				{
					if (shape.Visible && shape.PrintObject && shape.Type != ShapeType.Comment)
					{
						ShapeAnchor anchor = shape.GetAnchor();
						range.GrowToIncludeArea(anchor.FirstRow(), anchor.FirstColumn(), anchor.LastRow(), anchor.LastColumn());
					}
				}
			}

			/// <summary>
			/// Whether the sheet has shapes, whose anchors depend on the row heights.
			/// </summary>
			internal bool HasShapes()
			{
				return shapes.Count != 0;
			}

			/// <summary>
			/// Replaces the shapes with copies of the source's shapes.
			/// </summary>
			internal void CopyFrom(ShapeCollection source)
			{
				Release(false);
				foreach (ShapeImpl shape in source.shapes)
				{
					shapes.Add(shape.CloneInto(this, shape.GetAnchor().Clone()));
				}
				Relink();
			}

			/// <summary>
			/// Copies the shapes anchored in the source cells to the target cells.
			/// </summary>
			internal void CopyShapes(ShapeCollection source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn, bool transpose)
			{
				List<ShapeImpl> copies = new List<ShapeImpl>();
				foreach (ShapeImpl shape in source.shapes)
				{
					ShapeAnchor anchor = shape.GetAnchor();
					ShapeNote note = (shape.Type == ShapeType.Comment) ? shape.Note : null;
					if (note != null)
					{
						// A comment goes with its cell, wherever its box lies.
						int row = note.GetColumn();
						int column = note.GetRow();
						if (row >= sourceFirstRow && row <= sourceLastRow && column >= sourceFirstColumn && column <= sourceLastColumn)
						{
							int targetRow = targetFirstRow + (transpose ? column - sourceFirstColumn : row - sourceFirstRow);
							int targetColumn = targetFirstColumn + (transpose ? row - sourceFirstRow : column - sourceFirstColumn);
							// The box keeps its place beside the cell, but not above or left of the sheet.
							double rowShift = Math.Max(targetRow - row, -anchor.Row1);
							double columnShift = Math.Max(targetColumn - column, -anchor.Column1);
							ShapeImpl copy = shape.CloneInto(this, new ShapeAnchor(anchor.Column1 + columnShift, anchor.Row1 + rowShift, anchor.Column2 + columnShift, anchor.Row2 + rowShift));
							copy.Note.SetColumn(targetRow);
							copy.Note.SetRow(targetColumn);
							copies.Add(copy);
						}
						continue;
					}
					if (shape.Obj.IsInternalShape() || anchor.FirstRow() < sourceFirstRow || anchor.LastRow() > sourceLastRow || anchor.FirstColumn() < sourceFirstColumn || anchor.LastColumn() > sourceLastColumn)
					{
						continue;
					}
					ShapeAnchor target;
					if (transpose)
					{
						target = new ShapeAnchor(targetFirstColumn + anchor.Row1 - sourceFirstRow, targetFirstRow + anchor.Column1 - sourceFirstColumn, targetFirstColumn + anchor.Row2 - sourceFirstRow, targetFirstRow + anchor.Column2 - sourceFirstColumn);
					}
					else
					{
						target = new ShapeAnchor(targetFirstColumn + anchor.Column1 - sourceFirstColumn, targetFirstRow + anchor.Row1 - sourceFirstRow, targetFirstColumn + anchor.Column2 - sourceFirstColumn, targetFirstRow + anchor.Row2 - sourceFirstRow);
					}
					copies.Add(shape.CloneInto(this, target));
				}
				foreach (ShapeImpl copy in copies)
				{
					Insert(copy, shapes.Count);
				}
			}

			/// <summary>
			/// Removes every shape; notify says whether the sheet is told.
			/// </summary>
			internal void Release(bool notify)
			{
				for (int i = shapes.Count - 1; i >= 0; i--)
				{
					ShapeImpl shape = shapes[i];
					if (notify)
					{
						shape.NotifyChanged(ObjectChangeKind.const_4);
					}
					shape.Prev = null;
					shape.Next = null;
					shape.Release();
				}
				shapes.Clear();
			}

			/// <summary>
			/// Drops the formula references the controls of the shapes hold.
			/// </summary>
			internal void ReleaseAll()
			{
				foreach (ShapeImpl shape in shapes)
				{
					shape.Obj.ReleaseRecords();
				}
			}

			/// <summary>
			/// Lets the visitor update the formulas of the controls and charts, after the sheet's
			/// cells moved or a sheet or name changed.
			/// </summary>
			internal void UpdateFormulas(FormulaNodes.NodeVisitor visitor)
			{
				foreach (ShapeImpl shape in shapes)
				{
					shape.Obj.RefreshRecords(visitor);
					// A comment's cell moves with the cells it belongs to.
					if (shape.Note != null)
					{
						shape.Note.Render(visitor, this.Worksheet);
					}
					ChartAdapter chart = shape.GetChart();
					if (chart != null)
					{
						chart.Visit(visitor);
					}
				}
			}

			/// <summary>
			/// Places the shapes that touch the area on the layout, in z-order: each with the
			/// cells it covers, then with its pixel bounds and the bounds of its anchor.
			/// </summary>
			internal void LayOutShapes(IShapeLayout layout, ViewMetrics metrics, bool showDrawings, ref CellRange range, ref CellRange bounds)
			{
				foreach (ShapeImpl shape in shapes)
				{
					bool comment = shape.Type == ShapeType.Comment;
					// A hidden comment is still laid out, for the marker of its cell, but not placed;
					// a popped-up comment or validation drop-down is placed.
					bool shown = shape.Visible || shape.PoppedUp != PopState.Hidden;
					if (!shown && !comment)
					{
						continue;
					}
					if (!showDrawings && !comment)
					{
						continue;
					}
					ShapeAnchor anchor = shape.GetAnchor();
					CellRange cells = new CellRange(anchor.FirstRow(), anchor.FirstColumn(), anchor.LastRow(), anchor.LastColumn());
					ShapeNote cellNote = shape.Note;
					bool inArea = cells.OverlapsRange(bounds);
					if (comment && cellNote != null)
					{
						CellRange noteCell = new CellRange(cellNote.GetColumn(), cellNote.GetRow(), cellNote.GetColumn(), cellNote.GetRow());
						inArea |= noteCell.OverlapsRange(bounds);
					}
					if (!inArea)
					{
						continue;
					}
					layout.AddPendingShape(shape, cells);
					if (!shown)
					{
						continue;
					}
					// ViewMetrics' GetRowPosition measures along the columns, GetColumnPosition along the rows.
					int x1 = (int)Math.Round(metrics.GetRowPosition(worksheet, anchor.Column1));
					int y1 = (int)Math.Round(metrics.GetColumnPosition(worksheet, anchor.Row1));
					int x2 = (int)Math.Round(metrics.GetRowPosition(worksheet, anchor.Column2));
					int y2 = (int)Math.Round(metrics.GetColumnPosition(worksheet, anchor.Row2));
					IntRectangle shapeBounds = new IntRectangle(x1, y1, x2 - x1, y2 - y1);
					// The fourth bounds clip the shape where drawn (a comment's leader comes from the
					// layout's own anchor point), so they are the shape's own here.
					IntRectangle anchorBounds = shapeBounds;
					layout.PlaceShape(metrics, shape, shapeBounds, anchorBounds);
				}
			}
		}
	}
}
