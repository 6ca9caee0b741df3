/*
 * Loads one shared toolkit factory from a file beside this assembly, once per process, and
 * initializes it with each caller's context. Register installs a factory directly, which also
 * stops Create from loading the file.
 */
using System;
using System.Reflection;

internal abstract class SilverlightToolkitFactory
{
	private static SilverlightToolkitFactory instance;

	private static bool loadAttempted;

	private static string loadErrorMessage;

	static SilverlightToolkitFactory()
	{
		loadErrorMessage = "Unable to load the Silverlight Toolkit.";
	}

	internal abstract void Initialize(WorkbookSetContext context);

	internal static SilverlightToolkitFactory Create(WorkbookSetContext context)
	{
		Exception ex = null;
		if (!loadAttempted)
		{
			lock (loadErrorMessage)
			{
				if (!loadAttempted)
				{
					try
					{
						string codeBase = typeof(SilverlightToolkitFactory).Assembly.CodeBase;
						int num = codeBase.LastIndexOf('/');
						if (num >= 0)
						{
							codeBase = codeBase.Substring(0, num + 1);
						}
						Assembly assembly = Assembly.LoadFrom(codeBase + "SpreadsheetGear.Windows.Silverlight.Toolkit.dll");
						if (assembly != null)
						{
							// CreateInstance gives null when the type is absent and the cast gives
							// null for a wrong type; either null still goes to Register, so Create
							// then throws.
							Register(assembly.CreateInstance("SG.Windows.Silverlight.Toolkit.FactoryImpl") as SilverlightToolkitFactory);
						}
					}
					catch (Exception ex2)
					{
						ex = ex2;
					}
					finally
					{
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
		instance.Initialize(context);
		return instance;
	}

	internal static void Register(SilverlightToolkitFactory factory)
	{
		// Once the load is marked as done, a later Create uses this factory, and it throws if the
		// factory is null.
		loadAttempted = true;
		instance = factory;
	}
}
