using System;
using System.Globalization;
using System.IO;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		internal partial class ShapeCollection
		{
			/// <summary>
			/// Reads and writes the shapes of a worksheet as its drawing part: one anchor element
			/// per shape, with the shape (sp, cxnSp, pic or a chart's graphicFrame) between the cell
			/// markers and the client data.
			/// </summary>
			internal static class DrawingPart
			{
				/// <summary>
				/// English metric units in one point.
				/// </summary>
				private const double EmuPerPoint = 12700.0;

				/// <summary>
				/// The preset geometry names, in the order of ShapeDataReader.autoShapeTypes.
				/// </summary>
				private static readonly string[] presetNames = new string[]
				{
					"rect", "parallelogram", "trapezoid", "diamond",
					"ellipse", "arc", "triangle", "rtTriangle",
					"octagon", "hexagon", "pentagon", "plus",
					"rightArrow", "leftArrow", "upArrow", "downArrow",
					"leftRightArrow", "upDownArrow", "rightArrowCallout",
					"leftArrowCallout", "upArrowCallout", "downArrowCallout",
					"leftRightArrowCallout", "upDownArrowCallout", "flowChartManualInput",
					"flowChartOffpageConnector", "flowChartPreparation", "flowChartConnector",
					"flowChartProcess", "flowChartDecision", "flowChartInputOutput",
					"flowChartManualOperation", "flowChartExtract", "flowChartMerge",
					"flowChartCollate", "flowChartSort"
				};

				#region Reading

				/// <summary>
				/// The state of one anchor element while it is read.
				/// </summary>
				private sealed class AnchorReader
				{
					internal ElementReader reader;

					internal ShapeCollection shapes;

					internal Placement placement;

					internal bool hasFrom;

					internal bool hasTo;

					internal double fromColumn;

					internal double fromRow;

					internal double toColumn;

					internal double toRow;

					internal double left;

					internal double top;

					internal double width;

					internal double height;

					internal ShapeImpl shape;

					private int column;

					private long columnOffset;

					private int row;

					private long rowOffset;

					private string chartId;

					private string imageId;

					/// <summary>
					/// The offset, extent, child offset and child extent (x then y each) of the
					/// transform read last, in points.
					/// </summary>
					private double[] frame = new double[8];

					/// <summary>
					/// Inside a group, the map from its child coordinates to the sheet: scale x, scale
					/// y, shift x, shift y (points); null outside a group.
					/// </summary>
					private double[] group;

					internal void ReadRoot()
					{
						string name = reader.GetLocalName();
						switch (name)
						{
							case "twoCellAnchor":
							case "oneCellAnchor":
							case "absoluteAnchor":
								ReadAnchor(name);
								return;
							default:
								reader.SkipElement();
								return;
						}
					}

					private void ReadAnchor(string kind)
					{
						// Each anchor gets fresh marker, extent and transform state but shares the
						// reader and the collection.
						AnchorReader anchor = new AnchorReader();
						anchor.reader = reader;
						anchor.shapes = shapes;
						// The element kind sets the default placement; an editAs attribute read
						// next overrides it.
						anchor.placement = kind == "twoCellAnchor" ? Placement.MoveAndSize : (kind == "oneCellAnchor" ? Placement.Move : Placement.FreeFloating);
						reader.ReadAttributes(new ReaderCallback(anchor.ReadAnchorAttribute));
						reader.ReadChildren(NameScope.SpreadsheetDrawingNamespace, new ReaderCallback(anchor.ReadAnchorChild));
					}

					private void ReadAnchorAttribute()
					{
						if (reader.GetLocalName() != "editAs")
						{
							reader.SkipAttribute();
							return;
						}
						switch (reader.ReadString())
						{
							case "oneCell":
								placement = Placement.Move;
								return;
							case "absolute":
								placement = Placement.FreeFloating;
								return;
							default:
								// Any other editAs value, including twoCell, means move and size.
								placement = Placement.MoveAndSize;
								return;
						}
					}

					private void ReadAnchorChild()
					{
						switch (reader.GetLocalName())
						{
							case "from":
								ReadMarker();
								hasFrom = true;
								// Converted at once, because the next marker reuses the column and
								// row fields.
								fromColumn = ToColumn(column, columnOffset);
								fromRow = ToRow(row, rowOffset);
								return;
							case "to":
								ReadMarker();
								hasTo = true;
								toColumn = ToColumn(column, columnOffset);
								toRow = ToRow(row, rowOffset);
								return;
							case "pos":
								left = ReadEmuAttribute("x");
								top = ReadEmuAttribute("y");
								reader.SkipElement();
								return;
							case "ext":
								width = ReadEmuAttribute("cx");
								height = ReadEmuAttribute("cy");
								reader.SkipElement();
								return;
							case "sp":
								// NewShape uses the markers or position and extent read so far, so
								// they must come before the shape element within the anchor.
								shape = NewShape(ShapeType.AutoShape, ControlEnums.ObjType.MSODrawing);
								ReadShapeElement();
								return;
							case "cxnSp":
								shape = NewShape(ShapeType.Line, ControlEnums.ObjType.Line);
								ReadShapeElement();
								return;
							case "pic":
								shape = NewShape(ShapeType.Picture, ControlEnums.ObjType.Picture);
								ReadShapeElement();
								// A picture without a blip, relationship target or part is kept
								// without an image.
								if (imageId != null)
								{
									byte[] data = ReadRelatedBytes(imageId);
									if (data != null)
									{
										CatalogEntry entry = shapes.Workbook.GetOrCreateChartState(true).AddPicture(data);
										shape.SetPicture(new PictureShapeImpl(shape, entry));
									}
								}
								return;
							case "grpSp":
							{
								// The outer map is restored once the group ends, so a nested
								// group's map never applies to the siblings that follow it.
								double[] outer = group;
								reader.ReadChildren(NameScope.SpreadsheetDrawingNamespace, new ReaderCallback(ReadGroupChild));
								group = outer;
								return;
							}
							case "grpSpPr":
							{
								reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(ReadGroupProperty));
								// A nested group is placed through its outer group's map; a
								// top-level group is placed through the anchor's markers or
								// position and extent.
								double[] bounds = group != null ? MapFrame() : AnchorBounds();
								double scaleX = frame[6] != 0.0 ? bounds[2] / frame[6] : 0.0;
								double scaleY = frame[7] != 0.0 ? bounds[3] / frame[7] : 0.0;
								// Maps child coordinates onto the group's sheet bounds. Scale is
								// the sheet extent over the child extent, and shift is the sheet
								// origin less the scaled child offset. E.g. child offset 0, child
								// extent 100 and sheet left 50, width 200 give scale 2 and shift
								// 50, so a child x of 10 lands at 70. A zero child extent gives
								// scale 0, and every child collapses onto the shift point.
								group = new double[] { scaleX, scaleY, bounds[0] - frame[4] * scaleX, bounds[1] - frame[5] * scaleY };
								return;
							}
							case "graphicFrame":
								shape = NewShape(ShapeType.Chart, ControlEnums.ObjType.Chart);
								// The frame's graphic is a DrawingML element among the frame's own children.
								reader.ReadChildren(null, new ReaderCallback(ReadShapeChild));
								if (chartId != null)
								{
									ChartAdapter chart = new ChartAdapter(shapes.Worksheet, shape);
									using (ElementReader part = reader.OpenRelatedPart(chartId))
									{
										chart.ReadChartSpace(part);
									}
									shape.SetChart(chart);
								}
								return;
							case "clientData":
								// Client data before any shape is skipped; there is nothing to
								// apply it to.
								if (shape != null)
								{
									reader.ReadAttributes(new ReaderCallback(ReadClientDataAttribute));
								}
								reader.SkipElement();
								return;
							default:
								reader.SkipElement();
								return;
						}
					}

					/// <summary>
					/// A member of a group is a shape of its own, placed where the group's transform
					/// puts it on the sheet.
					/// </summary>
					private void ReadGroupChild()
					{
						// Compared after reading to tell whether this member created a shape.
						ShapeImpl last = shape;
						bool nested = reader.GetLocalName() == "grpSp";
						// Cleared per member, so a member without a transform reads as all zero
						// instead of reusing the previous member's offset and extent.
						frame = new double[8];
						ReadAnchorChild();
						// Only a shape created by this member is re-anchored. A nested group
						// creates no shape of its own, and its members were already placed by its
						// own map.
						if (shape != last && !nested)
						{
							Worksheet2.ColumnOutline info = shapes.Worksheet.GetWindowInfo();
							double[] bounds = MapFrame();
							shape.anchor = new ShapeAnchor(info.PointsToColumn(bounds[0]), info.PointsToRow(bounds[1]), info.PointsToColumn(bounds[0] + bounds[2]), info.PointsToRow(bounds[1] + bounds[3]));
						}
					}

					/// <summary>
					/// The sheet bounds (left, top, width, height in points) of the offset and extent
					/// read last, through the group's map.
					/// </summary>
					private double[] MapFrame()
					{
						// E.g. map {2, 2, 50, 10} and offset (10, 5) with extent (20, 20) give
						// left 70, top 20, width 40 and height 40.
						return new double[] { group[2] + frame[0] * group[0], group[3] + frame[1] * group[1], frame[2] * group[0], frame[3] * group[1] };
					}

					/// <summary>
					/// The sheet bounds of the anchor read so far, in points.
					/// </summary>
					private double[] AnchorBounds()
					{
						Worksheet2.ColumnOutline info = shapes.Worksheet.GetWindowInfo();
						// Without markers (an absolute anchor), the pos and ext values are used.
						double x = hasFrom ? info.ColumnToPoints(fromColumn) : left;
						double y = hasFrom ? info.RowToPoints(fromRow) : top;
						return new double[] { x, y, hasTo ? info.ColumnToPoints(toColumn) - x : width, hasTo ? info.RowToPoints(toRow) - y : height };
					}

					/// <summary>
					/// Of a group's properties only the transform is read: the group itself is no shape.
					/// </summary>
					private void ReadGroupProperty()
					{
						if (reader.GetLocalName() == "xfrm")
						{
							reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(ReadTransformChild));
							return;
						}
						reader.SkipElement();
					}

					private void ReadTransformChild()
					{
						// Index 0 to 3 fills frame slots 2i and 2i+1. Offsets read x and y;
						// extents read cx and cy. E.g. chExt (index 3) fills frame[6] and
						// frame[7].
						int index = Array.IndexOf(new string[] { "off", "ext", "chOff", "chExt" }, reader.GetLocalName());
						if (index >= 0)
						{
							frame[2 * index] = ReadEmuAttribute(index % 2 == 0 ? "x" : "cx");
							frame[2 * index + 1] = ReadEmuAttribute(index % 2 == 0 ? "y" : "cy");
						}
						reader.SkipElement();
					}

					private void ReadClientDataAttribute()
					{
						switch (reader.GetLocalName())
						{
							case "fLocksWithSheet":
								shape.obj.SetLocked(reader.ReadBool());
								return;
							case "fPrintsWithSheet":
								shape.obj.SetPrintable(reader.ReadBool());
								return;
							default:
								reader.SkipAttribute();
								return;
						}
					}

					private double ReadEmuAttribute(string name)
					{
						string text = reader.GetReader().GetAttribute(name);
						long value;
						// A missing or non-integer value reads as 0. 12700 units make one point,
						// so 25400 gives 2.
						if (text == null || !long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
						{
							return 0.0;
						}
						return value / EmuPerPoint;
					}

					private void ReadMarker()
					{
						// Reset so that a marker missing a child reads 0 there, not the previous
						// marker's value.
						column = 0;
						columnOffset = 0;
						row = 0;
						rowOffset = 0;
						reader.ReadChildren(NameScope.SpreadsheetDrawingNamespace, new ReaderCallback(ReadMarkerChild));
					}

					private void ReadMarkerChild()
					{
						string name = reader.GetLocalName();
						string text = reader.ReadElementText();
						long value;
						// On a parse failure, value is left at 0, so a malformed marker child
						// reads as 0.
						long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
						switch (name)
						{
							case "col":
								column = (int)value;
								return;
							case "colOff":
								columnOffset = value;
								return;
							case "row":
								row = (int)value;
								return;
							case "rowOff":
								rowOffset = value;
								return;
						}
					}

					/// <summary>
					/// The fractional column of a marker: the offset into the cell is a share of the
					/// cell's width.
					/// </summary>
					private double ToColumn(int index, long offset)
					{
						Worksheet2.ColumnOutline info = shapes.Worksheet.GetWindowInfo();
						// The offset in points is added to the column's start and turned back into
						// a fractional column. E.g. 127000 units add 10 points.
						return info.PointsToColumn(info.ColumnToPoints(index) + offset / EmuPerPoint);
					}

					private double ToRow(int index, long offset)
					{
						Worksheet2.ColumnOutline info = shapes.Worksheet.GetWindowInfo();
						return info.PointsToRow(info.RowToPoints(index) + offset / EmuPerPoint);
					}

					/// <summary>
					/// A new shape at the anchor read so far: the from marker, then the to marker or
					/// the extent, or the position and extent of an absolute anchor.
					/// </summary>
					private ShapeImpl NewShape(ShapeType type, ControlEnums.ObjType objType)
					{
						Worksheet2.ColumnOutline info = shapes.Worksheet.GetWindowInfo();
						if (!hasFrom)
						{
							// An absolute anchor takes its from cell from the position.
							fromColumn = info.PointsToColumn(left);
							fromRow = info.PointsToRow(top);
						}
						if (!hasTo)
						{
							// Without a to marker, the extent is added to the from point. E.g.
							// from at 100 points with width 50 ends at the column holding 150
							// points.
							toColumn = info.PointsToColumn(info.ColumnToPoints(fromColumn) + width);
							toRow = info.PointsToRow(info.RowToPoints(fromRow) + height);
						}
						ShapeAnchor anchor = new ShapeAnchor(fromColumn, fromRow, toColumn, toRow);
						ShapeImpl result = new ShapeImpl(shapes, shapes.NextShapeId(), type, objType, shapes.Worksheet.NextObjectId(), anchor);
						result.placement = placement;
						// Appended, so shapes keep the order of the file.
						shapes.Insert(result, shapes.Count);
						return result;
					}

					private void ReadShapeElement()
					{
						reader.ReadChildren(NameScope.SpreadsheetDrawingNamespace, new ReaderCallback(ReadShapeChild));
					}

					private void ReadShapeChild()
					{
						switch (reader.GetLocalName())
						{
							case "nvSpPr":
							case "nvCxnSpPr":
							case "nvPicPr":
							case "nvGraphicFramePr":
								reader.ReadChildren(NameScope.SpreadsheetDrawingNamespace, new ReaderCallback(ReadNonVisualChild));
								return;
							case "spPr":
								reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(ReadShapeProperty));
								return;
							case "style":
							{
								ShapeStyle style = new ShapeStyle();
								style.ReadStyle(reader);
								shape.Style = style;
								return;
							}
							case "txBody":
							{
								TextBody text = new TextBody(shape, null);
								shape.SetTextBody(text);
								text.BindToSource(reader);
								return;
							}
							case "blipFill":
								reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(ReadBlipFillChild));
								return;
							case "graphic":
								reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(ReadGraphicChild));
								return;
							// A graphic frame's transform is its own child rather than inside
							// spPr.
							case "xfrm":
								ReadShapeProperty();
								return;
							default:
								reader.SkipElement();
								return;
						}
					}

					private void ReadNonVisualChild()
					{
						switch (reader.GetLocalName())
						{
							case "cNvPr":
								reader.ReadAttributes(new ReaderCallback(ReadNonVisualAttribute));
								reader.SkipElement();
								return;
							case "cNvSpPr":
								reader.ReadAttributes(new ReaderCallback(ReadShapeKindAttribute));
								reader.SkipElement();
								return;
							default:
								reader.SkipElement();
								return;
						}
					}

					private void ReadNonVisualAttribute()
					{
						switch (reader.GetLocalName())
						{
							case "name":
								shape.name = reader.ReadString();
								return;
							case "hidden":
								shape.visible = !reader.ReadBool();
								return;
							default:
								reader.SkipAttribute();
								return;
						}
					}

					private void ReadShapeKindAttribute()
					{
						if (reader.GetLocalName() == "txBox" && reader.ReadBool())
						{
							shape.type = ShapeType.TextBox;
							// Replaces the object NewShape created with a text object under the
							// same object id.
							shape.obj = new ControlEnums(shape, ControlEnums.ObjType.Text, shape.ObjID, ControlEnums.ShapeFlags.LockedPrintableBit14);
						}
					}

					private void ReadShapeProperty()
					{
						switch (reader.GetLocalName())
						{
							case "xfrm":
								reader.ReadAttributes(new ReaderCallback(ReadTransformAttribute));
								reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(ReadTransformChild));
								return;
							case "prstGeom":
							{
								string preset = reader.GetReader().GetAttribute("prst");
								// presetNames and ShapeDataReader.autoShapeTypes are paired by
								// index; both must keep the same order and length.
								int index = preset == null ? -1 : Array.IndexOf(presetNames, preset);
								// Only auto shapes take a preset; an unknown preset leaves the
								// type NewShape gave.
								if (index >= 0 && shape.type == ShapeType.AutoShape)
								{
									shape.autoShapeType = ShapeDataReader.autoShapeTypes[index];
								}
								reader.SkipElement();
								return;
							}
							case "noFill":
							case "solidFill":
							case "gradFill":
							case "blipFill":
							case "pattFill":
							case "grpFill":
								shape.properties.ReadFill(reader);
								return;
							case "ln":
								shape.properties.ReadLine(reader);
								return;
							default:
								reader.SkipElement();
								return;
						}
					}

					private void ReadTransformAttribute()
					{
						switch (reader.GetLocalName())
						{
							case "flipH":
								shape.horizontalFlip = reader.ReadBool();
								return;
							case "flipV":
								shape.verticalFlip = reader.ReadBool();
								return;
							default:
								reader.SkipAttribute();
								return;
						}
					}

					private void ReadBlipFillChild()
					{
						if (reader.GetLocalName() == "blip")
						{
							imageId = reader.GetReader().GetAttribute("embed", NameScope.RelationshipsNamespace);
						}
						reader.SkipElement();
					}

					private void ReadGraphicChild()
					{
						if (reader.GetLocalName() == "graphicData")
						{
							reader.ReadChildren(NameScope.ChartNamespace, new ReaderCallback(ReadGraphicDataChild));
							return;
						}
						reader.SkipElement();
					}

					private void ReadGraphicDataChild()
					{
						if (reader.GetLocalName() == "chart")
						{
							chartId = reader.GetReader().GetAttribute("id", NameScope.RelationshipsNamespace);
						}
						reader.SkipElement();
					}

					/// <summary>
					/// The bytes of the part the relationship points to, or null when there is
					/// none.
					/// </summary>
					private byte[] ReadRelatedBytes(string relationshipId)
					{
						Uri target = reader.ResolveRelationshipTarget(relationshipId);
						if (target == null)
						{
							return null;
						}
						SpreadsheetGear.IO.Packaging.IPackagePart part = reader.Context.GetPackagePart(target);
						if (part == null)
						{
							return null;
						}
						using (Stream stream = part.GetStreamReader())
						using (MemoryStream copy = new MemoryStream())
						{
							stream.CopyTo(copy);
							return copy.ToArray();
						}
					}
				}

				/// <summary>
				/// Adds the shapes of the drawing part the reader stands on.
				/// </summary>
				internal static void Read(ShapeCollection shapes, ElementReader reader)
				{
					AnchorReader state = new AnchorReader();
					state.reader = reader;
					state.shapes = shapes;
					// Only a wsDr root is read; each of its children is handled by ReadRoot.
					reader.ReadRootElement("wsDr", NameScope.SpreadsheetDrawingNamespace, new ReaderCallback(state.ReadRoot));
				}

				#endregion

				#region Writing

				/// <summary>
				/// Writes the drawing part of the shapes; comments, form controls and internal
				/// shapes are not drawing part shapes and are left out.
				/// </summary>
				internal static void Write(ShapeCollection shapes, ElementWriter2 writer)
				{
					writer.WriteStartElementWithPrefix("xdr", "wsDr", NameScope.SpreadsheetDrawingNamespace);
					// Declared on the root so the xdr and a prefixes of every element below
					// resolve.
					writer.Writer().WriteAttributeString("xmlns", "xdr", null, NameScope.SpreadsheetDrawingNamespace);
					writer.Writer().WriteAttributeString("xmlns", "a", null, NameScope.DrawingNamespace);
					for (int i = 0; i < shapes.Count; i++)
					{
						ShapeImpl shape = shapes.GetAt(i);
						switch (shape.type)
						{
							case ShapeType.AutoShape:
							case ShapeType.TextBox:
							case ShapeType.Line:
							case ShapeType.Picture:
							case ShapeType.Chart:
								// Internal shapes are left out, even those of a drawing part type.
								if (!shape.obj.IsInternalShape())
								{
									WriteAnchor(shape, writer);
								}
								break;
						}
					}
					writer.CloseElement();
				}

				private static void WriteAnchor(ShapeImpl shape, ElementWriter2 writer)
				{
					// Always written as a two-cell anchor. Placement goes into editAs, and move
					// and size writes none, which the reader takes as move and size.
					writer.WriteStartNsElement("xdr", "twoCellAnchor");
					switch (shape.placement)
					{
						case Placement.Move:
							writer.WriteStringAttribute("editAs", "oneCell");
							break;
						case Placement.FreeFloating:
							writer.WriteStringAttribute("editAs", "absolute");
							break;
					}
					Worksheet2.ColumnOutline info = shape.Worksheet.GetWindowInfo();
					ShapeAnchor anchor = shape.GetAnchor();
					WriteMarker(writer, "from", info, anchor.Column1, anchor.Row1);
					WriteMarker(writer, "to", info, anchor.Column2, anchor.Row2);
					switch (shape.type)
					{
						case ShapeType.Line:
							WriteShape(shape, writer, "cxnSp", "nvCxnSpPr", "cNvCxnSpPr");
							break;
						case ShapeType.Picture:
							WritePicture(shape, writer);
							break;
						case ShapeType.Chart:
							WriteChartFrame(shape, writer);
							break;
						default:
							WriteShape(shape, writer, "sp", "nvSpPr", "cNvSpPr");
							break;
					}
					writer.WriteStartNsElement("xdr", "clientData");
					// Written only when false, so a locked, printable shape has client data
					// without attributes.
					if (!shape.Locked)
					{
						writer.WriteBoolAttribute("fLocksWithSheet", false);
					}
					if (!shape.PrintObject)
					{
						writer.WriteBoolAttribute("fPrintsWithSheet", false);
					}
					writer.CloseElement();
					writer.CloseElement();
				}

				/// <summary>
				/// A cell marker: the cell index and the offset into the cell, in English metric
				/// units.
				/// </summary>
				private static void WriteMarker(ElementWriter2 writer, string name, Worksheet2.ColumnOutline info, double column, double row)
				{
					// The cast truncates, e.g. column 2.25 gives index 2. The offset is the point
					// distance from column 2's start, in units: if column 2 is 48 points wide, 12
					// points give 152400.
					int columnIndex = (int)column;
					int rowIndex = (int)row;
					long columnOffset = (long)Math.Round((info.ColumnToPoints(column) - info.ColumnToPoints(columnIndex)) * EmuPerPoint);
					long rowOffset = (long)Math.Round((info.RowToPoints(row) - info.RowToPoints(rowIndex)) * EmuPerPoint);
					writer.WriteStartNsElement("xdr", name);
					writer.WriteNsTextElement("xdr", "col", columnIndex.ToString(CultureInfo.InvariantCulture));
					writer.WriteNsTextElement("xdr", "colOff", columnOffset.ToString(CultureInfo.InvariantCulture));
					writer.WriteNsTextElement("xdr", "row", rowIndex.ToString(CultureInfo.InvariantCulture));
					writer.WriteNsTextElement("xdr", "rowOff", rowOffset.ToString(CultureInfo.InvariantCulture));
					writer.CloseElement();
				}

				private static void WriteNonVisual(ShapeImpl shape, ElementWriter2 writer, string element, string kindElement)
				{
					writer.WriteStartNsElement("xdr", element);
					writer.WriteStartNsElement("xdr", "cNvPr");
					writer.WriteIntAttribute("id", shape.ID);
					writer.WriteStringAttribute("name", shape.Name);
					if (!shape.visible)
					{
						writer.WriteBoolAttribute("hidden", true);
					}
					writer.CloseElement();
					writer.WriteStartNsElement("xdr", kindElement);
					if (shape.type == ShapeType.TextBox)
					{
						writer.WriteBoolAttribute("txBox", true);
					}
					writer.CloseElement();
					writer.CloseElement();
				}

				/// <summary>
				/// The transform: the flips, the offset and the extent of the shape in English
				/// metric units.
				/// </summary>
				private static void WriteTransform(ShapeImpl shape, ElementWriter2 writer, string prefix)
				{
					writer.WriteStartNsElement(prefix, "xfrm");
					if (shape.horizontalFlip)
					{
						writer.WriteBoolAttribute("flipH", true);
					}
					if (shape.verticalFlip)
					{
						writer.WriteBoolAttribute("flipV", true);
					}
					writer.WriteStartNsElement("a", "off");
					writer.WriteStringAttribute("x", ToEmu(shape.Left));
					writer.WriteStringAttribute("y", ToEmu(shape.Top));
					writer.CloseElement();
					writer.WriteStartNsElement("a", "ext");
					writer.WriteStringAttribute("cx", ToEmu(shape.Width));
					writer.WriteStringAttribute("cy", ToEmu(shape.Height));
					writer.CloseElement();
					writer.CloseElement();
				}

				private static string ToEmu(double points)
				{
					// Rounded to whole units, e.g. 1.5 points give 19050.
					return ((long)Math.Round(points * EmuPerPoint)).ToString(CultureInfo.InvariantCulture);
				}

				private static void WritePresetGeometry(ElementWriter2 writer, string preset)
				{
					writer.WriteStartNsElement("a", "prstGeom");
					writer.WriteStringAttribute("prst", preset);
					writer.WriteStartNsElement("a", "avLst");
					writer.CloseElement();
					writer.CloseElement();
				}

				/// <summary>
				/// An auto shape, text box or line: its geometry, fill and line, style and text.
				/// </summary>
				private static void WriteShape(ShapeImpl shape, ElementWriter2 writer, string element, string nonVisualElement, string kindElement)
				{
					writer.WriteStartNsElement("xdr", element);
					if (element == "sp")
					{
						// Only sp gets the empty macro and textlink attributes.
						writer.WriteStringAttribute("macro", "");
						writer.WriteStringAttribute("textlink", "");
					}
					WriteNonVisual(shape, writer, nonVisualElement, kindElement);
					writer.WriteStartNsElement("xdr", "spPr");
					WriteTransform(shape, writer, "a");
					string preset;
					if (shape.type == ShapeType.Line)
					{
						preset = "line";
					}
					else if (shape.type == ShapeType.TextBox)
					{
						preset = "rect";
					}
					else
					{
						// Maps the type back through the shared index; a type with no preset name
						// is written as rect.
						int index = Array.IndexOf(ShapeDataReader.autoShapeTypes, shape.autoShapeType);
						preset = index >= 0 ? presetNames[index] : "rect";
					}
					WritePresetGeometry(writer, preset);
					// Lines get no fill, only a line.
					if (shape.type != ShapeType.Line)
					{
						shape.properties.WriteFill(writer);
					}
					shape.properties.WriteLine(writer);
					writer.CloseElement();
					if (shape.style != null)
					{
						shape.style.WriteStyle(writer);
					}
					// Text is written only for sp; a connector's text is dropped.
					if (shape.text != null && element == "sp")
					{
						shape.text.WriteLines(writer, "xdr", "txBody");
					}
					writer.CloseElement();
				}

				/// <summary>
				/// A picture: its image is written once a save into a part of its own, which the
				/// blip refers to.
				/// </summary>
				private static void WritePicture(ShapeImpl shape, ElementWriter2 writer)
				{
					writer.WriteStartNsElement("xdr", "pic");
					WriteNonVisual(shape, writer, "nvPicPr", "cNvPicPr");
					writer.WriteStartNsElement("xdr", "blipFill");
					CatalogEntry entry = shape.picture != null ? shape.picture.GetEntry() : null;
					// A picture without a catalog entry gets a blip fill without a blip.
					if (entry != null)
					{
						string relationshipId = shape.owner.Workbook.GetOrCreateChartState(true).GetImageRelationship(writer, entry);
						writer.WriteStartNsElement("a", "blip");
						// The r prefix is declared on the blip itself, since the root declares
						// only xdr and a.
						writer.Writer().WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);
						writer.Writer().WriteAttributeString("r", "embed", NameScope.RelationshipsNamespace, relationshipId);
						writer.CloseElement();
					}
					writer.WriteStartNsElement("a", "stretch");
					writer.WriteStartNsElement("a", "fillRect");
					writer.CloseElement();
					writer.CloseElement();
					writer.CloseElement();
					writer.WriteStartNsElement("xdr", "spPr");
					WriteTransform(shape, writer, "a");
					WritePresetGeometry(writer, "rect");
					shape.properties.WriteLine(writer);
					writer.CloseElement();
					writer.CloseElement();
				}

				/// <summary>
				/// A chart: the frame refers to the chart part, written with the drawing part.
				/// </summary>
				private static void WriteChartFrame(ShapeImpl shape, ElementWriter2 writer)
				{
					writer.WriteStartNsElement("xdr", "graphicFrame");
					writer.WriteStringAttribute("macro", "");
					WriteNonVisual(shape, writer, "nvGraphicFramePr", "cNvGraphicFramePr");
					// A graphic frame's transform is in the xdr namespace, unlike the a:xfrm
					// inside spPr; the reader expects it there.
					WriteTransform(shape, writer, "xdr");
					writer.WriteStartNsElement("a", "graphic");
					writer.WriteStartNsElement("a", "graphicData");
					writer.WriteStringAttribute("uri", NameScope.ChartNamespace);
					ChartAdapter chart = shape.GetChart();
					if (chart != null)
					{
						// The chart part is added through AddPart with this id, and the chart
						// writes itself into it. A frame without a chart keeps an empty
						// graphicData.
						string relationshipId = writer.NextRelationshipId();
						writer.WriteStartElementWithPrefix("c", "chart", NameScope.ChartNamespace);
						writer.Writer().WriteAttributeString("xmlns", "c", null, NameScope.ChartNamespace);
						writer.Writer().WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);
						writer.Writer().WriteAttributeString("r", "id", NameScope.RelationshipsNamespace, relationshipId);
						writer.CloseElement();
						writer.AddPart(writer.PackageContext().NextChartPartName(), NameScope.ChartRelationshipType, NameScope.ChartContentType, relationshipId, new Action<ElementWriter2>(chart.WriteChartSpace));
					}
					writer.CloseElement();
					writer.CloseElement();
					writer.CloseElement();
				}

				#endregion
			}
		}
	}
}
