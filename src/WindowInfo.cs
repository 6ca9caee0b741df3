/// <summary>
/// Abstract drawing backend that creates ViewMetrics and lays out cells. GetFactory returns the
/// notifier's own WindowInfo when both the notifier and that value are non-null, and otherwise a
/// process-wide default. GetDefaultFactory builds that default once, using a null check, a lock on
/// the static LoadErrorMessage string and a second null check, so concurrent first callers share
/// one instance. CreateFactory returns a single cached SG.Drawing.Gdi.FactoryImpl, constructing it
/// on first call.
/// </summary>
internal abstract class WindowInfo
{
	private static WindowInfo defaultFactory;

	private static WindowInfo cachedFactory;

	internal abstract ViewMetrics CreateContext();

	internal abstract bool TryLayoutCell(ViewMetrics metrics, bool flag, int index, CellFormat format);

	internal static WindowInfo GetFactory(FactoryType type, IWorkbookNotifier notifier)
	{
		if (notifier != null)
		{
			WindowInfo factory = notifier.GetWindowInfo();
			if (factory != null)
			{
				return factory;
			}
		}
		return WindowInfo.GetDefaultFactory();
	}

	internal static WindowInfo GetDefaultFactory()
	{
		if (WindowInfo.defaultFactory == null)
		{
			lock (WindowInfo.LoadErrorMessage)
			{
				if (WindowInfo.defaultFactory == null)
				{
					WindowInfo.defaultFactory = WindowInfo.CreateFactory(WindowInfo.defaultFactoryType, true);
				}
			}
		}
		return WindowInfo.defaultFactory;
	}

	private static WindowInfo CreateFactory(FactoryType type, bool throwOnError)
	{
		if (WindowInfo.cachedFactory == null)
		{
			WindowInfo.cachedFactory = new SG.Drawing.Gdi.FactoryImpl();
		}
		return WindowInfo.cachedFactory;
	}

	protected WindowInfo()
	{
	}

	private const string DrawingAssemblyName = "MinoDex.Drawing.dll";

	private const string WpfAssemblyName = "MinoDex.Windows.WPF.dll";

	private const string GdiFactoryTypeName = "SG.Drawing.Gdi.FactoryImpl";

	private const string XamlFactoryTypeName = "SG.Drawing.Xaml.FactoryImpl";

    private static FactoryType defaultFactoryType = FactoryType.GDIPLUS;

    private static string LoadErrorMessage = "Unable to load a SpreadsheetGear assembly containing graphics capabilities.";
}
