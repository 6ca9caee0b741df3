using System.Collections.Generic;

internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		/// <summary>
		/// The state of reading one sheet's drawing records, which the binary file spreads over
		/// several records with the object and text records of each shape between them.
		/// </summary>
		internal sealed class ShapeContext
		{
			/// <summary>
			/// A group of the drawing: its child coordinate space and where that space lies on
			/// the sheet, in points.
			/// </summary>
			internal sealed class GroupFrame
			{
				internal int ScopeDepth;

				internal int Left;

				internal int Top;

				internal int Right;

				internal int Bottom;

				internal double SheetLeft;

				internal double SheetTop;

				internal double SheetWidth;

				internal double SheetHeight;
			}

			private readonly ShapeCollection shapes;

			internal readonly List<GroupFrame> Groups = new List<GroupFrame>();

			/// <summary>
			/// The frame of the group whose shape record is being read, until its anchor is known.
			/// </summary>
			internal GroupFrame PendingGroup;

			/// <summary>
			/// The shape type of the last shape record read.
			/// </summary>
			internal int ShapeKind;

			internal ShapeContext(ShapeCollection shapes)
			{
				this.shapes = shapes;
			}

			internal ShapeCollection Shapes
			{
				get { return shapes; }
			}

			internal Worksheet2 GetWorksheet()
			{
				return shapes.Worksheet;
			}
		}
	}
}
