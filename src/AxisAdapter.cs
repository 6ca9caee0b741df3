internal class AxisAdapter
{
	internal abstract class AxisScale
	{
		internal abstract class CategoryScaleBase : AxisScale
		{
			internal class CategoryAxisScale : CategoryScaleBase
			{
			}
		}

		internal class NumericAxisScale : AxisScale
		{
		}
	}

	internal class AxisTitleWrapper
	{
	}

	internal class TickLabelFormat
	{
	}

	internal class Class1700
	{
	}
}
