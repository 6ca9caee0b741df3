internal partial class DrawingTypes
{
	internal enum XlsGradientType
	{
	}

	internal enum DashCode
	{
	}

	internal enum ViewMode
	{
	}

	internal class CatalogEntry
	{
		internal class CatalogEntryRecord
		{
		}
	}

	internal static class Class1363
	{
	}
}
