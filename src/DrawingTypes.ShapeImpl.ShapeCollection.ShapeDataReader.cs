using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		internal partial class ShapeCollection
		{
			/// <summary>
			/// Reads and writes the shapes of a worksheet as the drawing records of the binary file
			/// format: a drawing container holding one shape container per shape, each followed by
			/// the shape's object record and, for a shape with text, its text record.
			/// </summary>
			internal static class ShapeDataReader
			{
				private const int GroupFlag = 0x1;

				private const int PatriarchFlag = 0x4;

				private const int HorizontalFlipFlag = 0x40;

				private const int VerticalFlipFlag = 0x80;

				private const int HaveAnchorFlag = 0x200;

				private const int HaveShapeTypeFlag = 0x800;

				private const int LineKind = 20;

				private const int PictureFrameKind = 75;

				private const int HostControlKind = 201;

				private const int TextBoxKind = 202;

				/// <summary>
				/// The auto shape types the binary and the xml drawings carry, in the order of their
				/// kinds here and of the drawing part's preset names.
				/// </summary>
				internal static readonly AutoShapeType[] autoShapeTypes = new AutoShapeType[]
				{
					AutoShapeType.Rectangle, AutoShapeType.Parallelogram, AutoShapeType.Trapezoid, AutoShapeType.Diamond,
					AutoShapeType.Oval, AutoShapeType.Arc, AutoShapeType.IsoscelesTriangle, AutoShapeType.RightTriangle,
					AutoShapeType.Octagon, AutoShapeType.Hexagon, AutoShapeType.RegularPentagon, AutoShapeType.Cross,
					AutoShapeType.RightArrow, AutoShapeType.LeftArrow, AutoShapeType.UpArrow, AutoShapeType.DownArrow,
					AutoShapeType.LeftRightArrow, AutoShapeType.UpDownArrow, AutoShapeType.RightArrowCallout,
					AutoShapeType.LeftArrowCallout, AutoShapeType.UpArrowCallout, AutoShapeType.DownArrowCallout,
					AutoShapeType.LeftRightArrowCallout, AutoShapeType.UpDownArrowCallout, AutoShapeType.FlowchartManualInput,
					AutoShapeType.FlowchartOffpageConnector, AutoShapeType.FlowchartPreparation, AutoShapeType.FlowchartConnector,
					AutoShapeType.FlowchartProcess, AutoShapeType.FlowchartDecision, AutoShapeType.FlowchartData,
					AutoShapeType.FlowchartManualOperation, AutoShapeType.FlowchartExtract, AutoShapeType.FlowchartMerge,
					AutoShapeType.FlowchartCollate, AutoShapeType.FlowchartSort
				};

				/// <summary>
				/// The binary shape type of each auto shape type, in the order of autoShapeTypes.
				/// </summary>
				private static readonly int[] autoShapeKinds = new int[]
				{
					1, 7, 8, 4,
					3, 19, 5, 6,
					10, 9, 56, 11,
					13, 66, 68, 67,
					69, 70, 78,
					77, 79, 80,
					81, 82, 118,
					177, 117, 120,
					109, 110, 111,
					119, 127, 128,
					125, 126
				};

				#region Reading

				/// <summary>
				/// Reads the drawing records the current record holds; a shape container that the
				/// record leaves open is read on from the next drawing record.
				/// </summary>
				internal static void Read(ShapeCollection shapes, ChunkStream.ChunkCursor cursor)
				{
					ShapeContext context = cursor.ShapeContext;
					if (context == null)
					{
						context = new ShapeContext(shapes);
						cursor.ShapeContext = context;
					}
					while (true)
					{
						while (cursor.AtScopeEnd)
						{
							EndScope(context, cursor);
						}
						if (!cursor.HasMore)
						{
							return;
						}
						cursor.ReadHeader();
						switch (cursor.Kind)
						{
							case ChunkStream.ChunkKind.KindF002:
								cursor.BeginScope();
								break;
							case ChunkStream.ChunkKind.KindF003:
								cursor.BeginScope();
								if (context.PendingGroup != null)
								{
									context.PendingGroup.ScopeDepth = cursor.Depth;
									context.Groups.Add(context.PendingGroup);
									context.PendingGroup = null;
								}
								break;
							case ChunkStream.ChunkKind.KindF004:
								cursor.BeginScope();
								cursor.currentShape = null;
								break;
							case ChunkStream.ChunkKind.KindF009:
								ReadGroupSpace(context, cursor);
								break;
							case ChunkStream.ChunkKind.KindF00A:
								ReadShapeRecord(context, cursor);
								break;
							case ChunkStream.ChunkKind.KindF00B:
							case ChunkStream.ChunkKind.KindF121:
							case ChunkStream.ChunkKind.KindF122:
								if (cursor.currentShape != null)
								{
									PropertyBag.GradientStopOps.Serializer.Read(cursor.currentShape.properties, cursor, cursor.currentShape, false);
								}
								else
								{
									cursor.SkipBytes(cursor.Available);
								}
								break;
							case ChunkStream.ChunkKind.KindF010:
								ReadClientAnchor(context, cursor);
								break;
							case ChunkStream.ChunkKind.KindF00F:
								ReadChildAnchor(context, cursor);
								break;
							case ChunkStream.ChunkKind.KindF011:
								// The object record that follows belongs to this shape.
								cursor.SkipBytes(cursor.Available);
								cursor.lastShape = cursor.currentShape;
								break;
							case ChunkStream.ChunkKind.KindF00D:
								ReadTextBox(cursor);
								break;
							default:
								if (cursor.HasUnknownSize)
								{
									cursor.BeginScope();
								}
								else
								{
									cursor.SkipBytes(cursor.Available);
								}
								break;
						}
					}
				}

				/// <summary>
				/// Leaves a finished container; leaving a group's container ends the group.
				/// </summary>
				private static void EndScope(ShapeContext context, ChunkStream.ChunkCursor cursor)
				{
					int count = context.Groups.Count;
					if (count != 0 && context.Groups[count - 1].ScopeDepth == cursor.Depth)
					{
						context.Groups.RemoveAt(count - 1);
					}
					cursor.PopScope();
				}

				private static void ReadGroupSpace(ShapeContext context, ChunkStream.ChunkCursor cursor)
				{
					ShapeContext.GroupFrame frame = new ShapeContext.GroupFrame();
					frame.Left = cursor.ReadInt();
					frame.Top = cursor.ReadInt();
					frame.Right = cursor.ReadInt();
					frame.Bottom = cursor.ReadInt();
					cursor.SkipBytes(cursor.Available);
					context.PendingGroup = frame;
				}

				/// <summary>
				/// The shape record starts a shape, unless it is the drawing's own group or a group:
				/// the shapes of a group are kept as shapes of their own.
				/// </summary>
				private static void ReadShapeRecord(ShapeContext context, ChunkStream.ChunkCursor cursor)
				{
					int kind = cursor.Subtype;
					int id = cursor.ReadInt();
					int flags = cursor.ReadInt();
					cursor.SkipBytes(cursor.Available);
					if ((flags & (GroupFlag | PatriarchFlag)) != 0)
					{
						if ((flags & PatriarchFlag) != 0)
						{
							context.PendingGroup = null;
						}
						cursor.currentShape = null;
						return;
					}
					context.PendingGroup = null;
					context.ShapeKind = kind;
					ShapeCollection shapes = context.Shapes;
					ShapeImpl shape = new ShapeImpl(shapes, (id & 1023) == 0 ? shapes.NextShapeId() : id & 1023, ShapeType.AutoShape, ControlEnums.ObjType.MSODrawing, 0, new ShapeAnchor(0.0, 0.0, 0.0, 0.0));
					shape.horizontalFlip = (flags & HorizontalFlipFlag) != 0;
					shape.verticalFlip = (flags & VerticalFlipFlag) != 0;
					int index = Array.IndexOf(autoShapeKinds, kind);
					if (index >= 0)
					{
						shape.autoShapeType = autoShapeTypes[index];
					}
					cursor.currentShape = shape;
				}

				/// <summary>
				/// The cell anchor: each corner is a cell and an offset into it, in 1024ths of the
				/// column width and 256ths of the row height.
				/// </summary>
				private static void ReadClientAnchor(ShapeContext context, ChunkStream.ChunkCursor cursor)
				{
					int flags = cursor.ReadShort();
					int column1 = cursor.ReadShort();
					int dx1 = cursor.ReadShort();
					int row1 = cursor.ReadShort();
					int dy1 = cursor.ReadShort();
					int column2 = cursor.ReadShort();
					int dx2 = cursor.ReadShort();
					int row2 = cursor.ReadShort();
					int dy2 = cursor.ReadShort();
					cursor.SkipBytes(cursor.Available);
					ShapeAnchor anchor = new ShapeAnchor(column1 + Math.Min(dx1, 1024) / 1024.0, row1 + Math.Min(dy1, 256) / 256.0, column2 + Math.Min(dx2, 1024) / 1024.0, row2 + Math.Min(dy2, 256) / 256.0);
					ShapeImpl shape = cursor.currentShape;
					if (shape != null)
					{
						shape.anchor = anchor;
						shape.placement = ToPlacement(flags);
						return;
					}
					ShapeContext.GroupFrame frame = context.PendingGroup;
					if (frame != null)
					{
						SetSheetBounds(context, frame, anchor);
					}
				}

				/// <summary>
				/// The anchor of a shape inside a group, in the group's coordinate space, mapped
				/// onto the group's place on the sheet.
				/// </summary>
				private static void ReadChildAnchor(ShapeContext context, ChunkStream.ChunkCursor cursor)
				{
					int left = cursor.ReadInt();
					int top = cursor.ReadInt();
					int right = cursor.ReadInt();
					int bottom = cursor.ReadInt();
					cursor.SkipBytes(cursor.Available);
					int count = context.Groups.Count;
					if (count == 0)
					{
						return;
					}
					ShapeContext.GroupFrame parent = context.Groups[count - 1];
					Worksheet2.ColumnOutline info = context.GetWorksheet().GetWindowInfo();
					double scaleX = parent.Right != parent.Left ? parent.SheetWidth / (parent.Right - parent.Left) : 0.0;
					double scaleY = parent.Bottom != parent.Top ? parent.SheetHeight / (parent.Bottom - parent.Top) : 0.0;
					double x1 = parent.SheetLeft + (left - parent.Left) * scaleX;
					double y1 = parent.SheetTop + (top - parent.Top) * scaleY;
					double x2 = parent.SheetLeft + (right - parent.Left) * scaleX;
					double y2 = parent.SheetTop + (bottom - parent.Top) * scaleY;
					ShapeAnchor anchor = new ShapeAnchor(info.PointsToColumn(x1), info.PointsToRow(y1), info.PointsToColumn(x2), info.PointsToRow(y2));
					ShapeImpl shape = cursor.currentShape;
					if (shape != null)
					{
						shape.anchor = anchor;
						shape.placement = Placement.MoveAndSize;
						return;
					}
					ShapeContext.GroupFrame frame = context.PendingGroup;
					if (frame != null)
					{
						SetSheetBounds(context, frame, anchor);
					}
				}

				private static void SetSheetBounds(ShapeContext context, ShapeContext.GroupFrame frame, ShapeAnchor anchor)
				{
					Worksheet2.ColumnOutline info = context.GetWorksheet().GetWindowInfo();
					frame.SheetLeft = info.ColumnToPoints(anchor.Column1);
					frame.SheetTop = info.RowToPoints(anchor.Row1);
					frame.SheetWidth = info.ColumnToPoints(anchor.Column2) - frame.SheetLeft;
					frame.SheetHeight = info.RowToPoints(anchor.Row2) - frame.SheetTop;
				}

				/// <summary>
				/// The text record that follows holds the shape's text: a comment keeps it as its
				/// note, other shapes as their text.
				/// </summary>
				private static void ReadTextBox(ChunkStream.ChunkCursor cursor)
				{
					ShapeImpl shape = cursor.currentShape;
					if (shape == null)
					{
						cursor.SkipBytes(cursor.Available);
						return;
					}
					TextBody text = shape.text;
					if (text == null)
					{
						if (shape.type == ShapeType.Comment)
						{
							text = new ShapeNote(shape);
						}
						else
						{
							text = new TextBody(shape, null);
						}
						shape.text = text;
					}
					TextBody.TextBodyWriter.InitializeState(text, cursor);
					cursor.lastShape = shape;
				}

				/// <summary>
				/// The anchor flags: a shape that moves with its cells but keeps its size, or one
				/// that neither moves nor sizes with them.
				/// </summary>
				private static Placement ToPlacement(int flags)
				{
					switch (flags & 3)
					{
						case 2:
							return Placement.Move;
						case 3:
							return Placement.FreeFloating;
						default:
							return Placement.MoveAndSize;
					}
				}

				private static int FromPlacement(Placement placement)
				{
					switch (placement)
					{
						case Placement.Move:
							return 2;
						case Placement.FreeFloating:
							return 3;
						default:
							return 0;
					}
				}

				/// <summary>
				/// The shape type that the object type and the drawing's shape type give.
				/// </summary>
				internal static ShapeType ToShapeType(ControlEnums.ObjType objType, int kind)
				{
					switch (objType)
					{
						case ControlEnums.ObjType.Comment:
							return ShapeType.Comment;
						case ControlEnums.ObjType.Line:
							return ShapeType.Line;
						case ControlEnums.ObjType.Text:
							return ShapeType.TextBox;
						case ControlEnums.ObjType.Picture:
							return ShapeType.Picture;
						case ControlEnums.ObjType.Chart:
							return ShapeType.Chart;
						case ControlEnums.ObjType.Polygon:
							return ShapeType.FreeForm;
						case ControlEnums.ObjType.Rectangle:
						case ControlEnums.ObjType.Oval:
						case ControlEnums.ObjType.Arc:
							return ShapeType.AutoShape;
						case ControlEnums.ObjType.MSODrawing:
							if (kind == LineKind)
							{
								return ShapeType.Line;
							}
							if (kind == TextBoxKind)
							{
								return ShapeType.TextBox;
							}
							if (kind == PictureFrameKind)
							{
								return ShapeType.Picture;
							}
							return ShapeType.AutoShape;
						default:
							return ShapeType.FormControl;
					}
				}

				#endregion

				#region Writing

				/// <summary>
				/// Writes the shapes as the sheet's drawing records, each shape followed by its
				/// object record and its text record; a chart's object record is followed by the
				/// chart's substream.
				/// </summary>
				internal static void WriteShapes(ShapeCollection shapes, ChunkStream.ChunkCursor cursor)
				{
					BiffRecordWriter writer = cursor.Source;
					int drawingId = shapes.Workbook.GetOrCreateChartState(true).GetDrawingId(shapes.Worksheet);
					int baseId = drawingId << 10;
					int count = 0;
					int lastId = 0;
					for (int i = 0; i < shapes.Count; i++)
					{
						ShapeImpl shape = shapes.GetAt(i);
						if (IsWritten(shape))
						{
							count++;
							lastId = Math.Max(lastId, shape.MsoID);
						}
					}
					writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MsoDrawing);
					cursor.BeginOffsetScope(ChunkStream.ChunkKind.KindF002, 0);
					cursor.WriteHeader(ChunkStream.ChunkKind.KindF008, 0, drawingId);
					cursor.WriteInt(count + 1);
					cursor.WriteInt(baseId + lastId);
					cursor.AdvanceOffset();
					cursor.BeginOffsetScope(ChunkStream.ChunkKind.KindF003, 0);
					cursor.BeginOffsetScope(ChunkStream.ChunkKind.KindF004, 0);
					cursor.WriteHeader(ChunkStream.ChunkKind.KindF009, 1, 0);
					cursor.WriteZeros(16);
					cursor.AdvanceOffset();
					cursor.WriteHeader(ChunkStream.ChunkKind.KindF00A, 2, 0);
					cursor.WriteInt(baseId);
					cursor.WriteInt(GroupFlag | PatriarchFlag);
					cursor.AdvanceOffset();
					cursor.PopOffsetScope();
					int written = 0;
					for (int i = 0; i < shapes.Count; i++)
					{
						ShapeImpl shape = shapes.GetAt(i);
						if (!IsWritten(shape))
						{
							continue;
						}
						if (written++ != 0)
						{
							writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MsoDrawing);
						}
						WriteShape(shape, cursor, baseId);
					}
					cursor.PopOffsetScope();
					cursor.PopOffsetScope();
					// The note records of the comments follow the drawing.
					for (int i = 0; i < shapes.Count; i++)
					{
						ShapeImpl shape = shapes.GetAt(i);
						ShapeNote note = shape.Note;
						if (note != null && IsWritten(shape))
						{
							note.WriteBinary(writer, shape.ObjID);
						}
					}
				}

				private static bool IsWritten(ShapeImpl shape)
				{
					return !shape.deleted;
				}

				private static int GetShapeKind(ShapeImpl shape)
				{
					switch (shape.type)
					{
						case ShapeType.AutoShape:
						{
							int index = Array.IndexOf(autoShapeTypes, shape.autoShapeType);
							return index >= 0 ? autoShapeKinds[index] : 1;
						}
						case ShapeType.Line:
							return LineKind;
						case ShapeType.Picture:
							return PictureFrameKind;
						case ShapeType.FormControl:
						case ShapeType.Chart:
							return HostControlKind;
						default:
							return TextBoxKind;
					}
				}

				/// <summary>
				/// One shape container: the shape record, the properties, the cell anchor and the
				/// client data, then the object record and, with text, the text box and text
				/// records. The container's length is filled in once its last record is written.
				/// </summary>
				private static void WriteShape(ShapeImpl shape, ChunkStream.ChunkCursor cursor, int baseId)
				{
					BiffRecordWriter writer = cursor.Source;
					cursor.BeginOffsetScope(ChunkStream.ChunkKind.KindF004, 0);
					cursor.WriteHeader(ChunkStream.ChunkKind.KindF00A, 2, GetShapeKind(shape));
					cursor.WriteInt(baseId + shape.MsoID);
					int flags = HaveAnchorFlag | HaveShapeTypeFlag;
					if (shape.horizontalFlip)
					{
						flags |= HorizontalFlipFlag;
					}
					if (shape.verticalFlip)
					{
						flags |= VerticalFlipFlag;
					}
					cursor.WriteInt(flags);
					cursor.AdvanceOffset();
					shape.properties.Flush(shape.type == ShapeType.Picture);
					PropertyBag.GradientStopOps.Serializer.Write(shape.properties, cursor);
					ShapeAnchor anchor = shape.anchor;
					cursor.WriteHeader(ChunkStream.ChunkKind.KindF010, 0, 0);
					cursor.WriteShort(FromPlacement(shape.placement));
					WriteCorner(cursor, anchor.Column1, 1024);
					WriteCorner(cursor, anchor.Row1, 256);
					WriteCorner(cursor, anchor.Column2, 1024);
					WriteCorner(cursor, anchor.Row2, 256);
					cursor.AdvanceOffset();
					cursor.WriteHeader(ChunkStream.ChunkKind.KindF011, 0, 0);
					cursor.AdvanceOffset();
					writer.FinishRecord();
					shape.obj.SaveTo(writer);
					if (shape.type == ShapeType.Chart)
					{
						shape.GetChart().WriteChartBody(writer, true);
					}
					TextBody text = shape.text;
					if (text != null && shape.type != ShapeType.Picture)
					{
						writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MsoDrawing);
						if (!text.HasChunkRecord())
						{
							text.SetChunkRecord(new ChunkStream.ChunkRecord(0, ChunkStream.ChunkKind.KindF00D, new byte[4], 0));
						}
						TextBody.TextBodyWriter.WriteState(text, cursor);
					}
					cursor.PopOffsetScope();
				}

				/// <summary>
				/// A corner coordinate as the cell index and the offset into the cell in parts of
				/// the cell.
				/// </summary>
				private static void WriteCorner(ChunkStream.ChunkCursor cursor, double position, int parts)
				{
					int index = (int)position;
					int offset = (int)Math.Round((position - index) * parts);
					if (offset >= parts)
					{
						index++;
						offset = 0;
					}
					cursor.WriteShort(index);
					cursor.WriteShort(offset);
				}

				#endregion
			}

			/// <summary>
			/// The object record of the shape whose client data was read last: it gives the
			/// shape's object type and settings, and the shape joins the sheet. A chart joins when
			/// its substream, which follows, is read.
			/// </summary>
			internal void ReadObject(BiffRecordWriter reader)
			{
				ChunkStream.ChunkCursor cursor = reader.PrimaryBuffer();
				ShapeImpl shape = cursor.lastShape;
				cursor.lastShape = null;
				if (shape == null)
				{
					return;
				}
				shape.obj = new ControlEnums(reader, shape);
				ShapeContext context = cursor.ShapeContext;
				int kind = context != null ? context.ShapeKind : 0;
				shape.type = ShapeDataReader.ToShapeType(shape.obj.GetObjType(), kind);
				switch (shape.obj.GetObjType())
				{
					case ControlEnums.ObjType.Oval:
						shape.autoShapeType = AutoShapeType.Oval;
						break;
					case ControlEnums.ObjType.Arc:
						shape.autoShapeType = AutoShapeType.Arc;
						break;
					case ControlEnums.ObjType.Rectangle:
						shape.autoShapeType = AutoShapeType.Rectangle;
						break;
				}
				if (shape.type == ShapeType.Chart)
				{
					cursor.lastShape = shape;
					return;
				}
				if (shape.type == ShapeType.Picture)
				{
					int index;
					PropertyBag blip = shape.properties.Find(PropertyBag.LinePropertyId.Id0104, out index);
					if (blip != null && blip.GetCatalogEntry() != null)
					{
						shape.picture = new PictureShapeImpl(shape, blip.GetCatalogEntry());
					}
				}
				if (shape.type == ShapeType.Comment)
				{
					shape.placement = Placement.FreeFloating;
				}
				shape.originalWidth = shape.Width;
				shape.originalHeight = shape.Height;
				Insert(shape, shapes.Count);
			}

			/// <summary>
			/// The text record of the shape whose text box was read last.
			/// </summary>
			internal void ReadText(BiffRecordWriter reader)
			{
				ChunkStream.ChunkCursor cursor = reader.PrimaryBuffer();
				ShapeImpl shape = cursor.lastShape;
				cursor.lastShape = null;
				if (shape == null || shape.text == null)
				{
					return;
				}
				shape.text.ReadBinary(reader);
			}

			/// <summary>
			/// A note record: the cell, the flags and the author of the comment whose object id it
			/// names.
			/// </summary>
			internal void ReadNote(BiffRecordWriter reader)
			{
				int row = reader.ReadUInt16();
				int column = reader.ReadUInt16();
				ShapeNote.CommentFlags flags = (ShapeNote.CommentFlags)reader.ReadUInt16();
				int objectId = reader.ReadUInt16();
				reader.ReadRangeOperand(ref reader.textBuffer);
				string author = reader.textBuffer.ToString();
				ShapeImpl shape = FindByObjectId(objectId);
				if (shape == null)
				{
					return;
				}
				ShapeNote note = shape.Note;
				if (note != null)
				{
					note.Initialize(row, column, flags, author);
					shape.visible = (flags & ShapeNote.CommentFlags.Visible2) != 0;
				}
			}

			/// <summary>
			/// A chart substream of the sheet, read into the chart shape whose object record came
			/// last; without one the caller skips the substream.
			/// </summary>
			internal bool ReadChart(BiffRecordWriter reader)
			{
				ChunkStream.ChunkCursor cursor = reader.PrimaryBuffer();
				ShapeImpl shape = cursor.lastShape;
				if (shape == null || shape.type != ShapeType.Chart)
				{
					return false;
				}
				cursor.lastShape = null;
				ChartAdapter chart = new ChartAdapter(Worksheet, shape);
				chart.ReadChartBody(reader);
				shape.SetChart(chart);
				shape.originalWidth = shape.Width;
				shape.originalHeight = shape.Height;
				Insert(shape, Count);
				return true;
			}
		}
	}
}
