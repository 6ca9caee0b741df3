/*
 * Builds one shared implementation of the abstract dialog and designer services by reflection from
 * a fixed type name, caches it, and initializes it with each caller's context before returning it.
 * The load is attempted once per process, and if it yields nothing every Create call throws
 * InvalidOperationException.
 */
using SpreadsheetGear;
using System;
using System.Reflection;

internal abstract class IntegrationFactory
{
	private static IntegrationFactory instance;

	private static bool loadAttempted;

	private static string loadErrorMessage;

	private const string IntegrationAssemblyName = "MinoDex.Windows.Forms.Integration.dll";

	private const string FactoryTypeName = "SG.Windows.Forms.Integration.FactoryImpl";

	static IntegrationFactory()
	{
		loadErrorMessage = "Unable to load MinoDex.Windows.Forms.Integration.dll which contains Windows Forms and WPF integration capabilities.";
	}

	internal abstract IEditSession FindHostControl(object target);

	internal abstract IntRectangle GetPrimaryScreenBounds();

	internal abstract object GetOwnerWindow(object target);

	internal abstract void CreateDesigner(Pattern2 controlType, bool flag, IWorkbook workbook, out IApplicationWindow window, out object control);

	internal abstract void Initialize(WorkbookSetContext context);

	internal abstract ShapeKind PromptSaveWorkbook(WorkbookHolder holder);

	internal abstract bool ShowAboutDialog(object ownerWindow);

	internal abstract ShapeKind ShowInputDialog(PasswordRequestHandler handler, string prompt, bool confirm, out string value);

	internal abstract IWorkbookForm ShowWorkbookDesigner(IApplicationWindow window, object ownerWindow, object target, bool modal = false, bool showInTaskbar = true, bool reserved = false);

	internal void CreateEmptyDesigner(Pattern2 controlType, bool flag, out IApplicationWindow window, out object control)
	{
		CreateDesigner(controlType, flag, null,out window, out control);
	}

	internal static IntegrationFactory Create(WorkbookSetContext context)
	{
		Exception ex = null;
		if (!loadAttempted)
		{
			// The static message string serves as the lock object, and the second check keeps a
			// thread that waited here from loading again.
			lock (loadErrorMessage)
			{
				if (!loadAttempted)
				{
					try
					{
						Assembly assembly = typeof(IntegrationFactory).Assembly;
						// The type is looked up in this assembly first, and the separate file is
						// tried only when that gives null.
						instance = (assembly.CreateInstance("SG.Windows.Forms.Integration.FactoryImpl") as IntegrationFactory);
						if (instance == null)
						{
							string codeBase = assembly.CodeBase;
							// Cutting after the last '/' keeps the folder with its slash, so a
							// code base ending in "lib/Main.dll" becomes "lib/", and the file name
							// is appended to that.
							int num = codeBase.LastIndexOf('/');
							if (num >= 0)
							{
								codeBase = codeBase.Substring(0, num + 1);
							}
							Assembly assembly2 = Assembly.LoadFrom(codeBase + "MinoDex.Windows.Forms.Integration.dll");
							if (assembly2 != null)
							{
								instance = (assembly2.CreateInstance("SG.Windows.Forms.Integration.FactoryImpl") as IntegrationFactory);
							}
						}
					}
					catch (Exception ex2)
					{
						ex = ex2;
					}
					finally
					{
						// This is set even after a failure, so later calls never retry, and only
						// the call that failed adds the exception text to its message.
						loadAttempted = true;
					}
				}
			}
		}
		if (instance == null)
		{
			string text = loadErrorMessage;
			if (ex != null)
			{
				text = text + "\r\n\r\n" + ex.ToString();
			}
			throw new InvalidOperationException(text);
		}
		// Initialize runs on every call, so the shared instance holds the context of the latest
		// caller.
		instance.Initialize(context);
		return instance;
	}
}
