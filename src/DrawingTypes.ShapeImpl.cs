internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		internal enum PopState
		{
		}

		internal class ControlShape
		{
		}

		internal class PictureShapeImpl
		{
		}

		internal class Class1402
		{
		}

		internal class ShapeCollection
		{
			internal static class ShapeDataReader
			{
			}

			internal static class Class1371
			{
			}
		}
	}
}
