/*
 * Tracks the IWindowBounds components open for one WorkbookSetContext, alongside a static,
 * process-wide map from type names to types filled by RegisterType. Names resolve through that
 * map, with one retry after asking the context for its view-state helper. Components are built by
 * reflection from a constructor taking the workbook set. CreateOfTypeWith shows a new instance
 * with Navigate, or calls Restore on an existing one of the same exact type. Register keeps at
 * most one component per exact runtime type, and status and host events are forwarded to every
 * listed component in list order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using SpreadsheetGear;

internal class EventRegistry
{
	#region Constructor

	internal EventRegistry(WorkbookSetContext context)
	{
		_context = context;
		_items = new List<IWindowBounds>();
	}

	#endregion

	#region Public Static Methods

	/// <summary>
	/// Keyed by the simple Type.Name, so types with the same name in different namespaces collide
	/// and the first one registered wins. The map is shared by every registry.
	/// </summary>
	static internal void RegisterType(Type type)
	{
		string typeName = type.Name;
		if (!_controlTypes.ContainsKey(typeName))
			_controlTypes.Add(typeName, type);
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Matches the exact runtime type, so an instance of a subclass does not replace its base
	/// type's entry.
	/// </summary>
	internal void Register(IWindowBounds control)
	{
		IWindowBounds imported = FindComponent(control.GetType());
		if (imported != null)
			Unregister(imported);
		_items.Add(control);
	}

	internal void CloseAll()
	{
		// Walks from the end, so a Close that removes its own component from the list does not
		// shift the items still to be visited.
		int i = ItemCount();
		while (i-- > 0)
			_items[i].Close();
	}

	/// <summary>
	/// Always builds a new, unregistered and un-navigated instance. The name must resolve, since a
	/// null type fails in CreateInstance.
	/// </summary>
	internal IWindowBounds GetComponent(string type)
	{
		return CreateInstance(LoadType(type, true));
	}

	internal IRowStore GetComponentAs(string type)
	{
		return (IRowStore)GetComponent(type);
	}

	internal IWindowBounds FindComponent(Type type)
	{
		for (int i = 0; i < ItemCount(); i++)
		{
			IWindowBounds control = _items[i];
			if (control.GetType() == type)
				return control;
		}
		return null;
	}

	internal Type FindType(string type)
	{
		Type t;
		_controlTypes.TryGetValue(type, out t);
		return t;
	}

	/// <summary>
	/// On a miss, asks the context for its view-state helper so more types can be registered, then
	/// looks again. Any exception there is swallowed, and a message appears only when debug is set
	/// and a debugger is attached. Returns null if the name is still unknown.
	/// </summary>
	internal Type LoadType(string type, bool debug)
	{
		Type ret = FindType(type);
		if (ret == null)
			try
			{
				// Try to lazy load the dll and its types.
				Context().GetViewStateHelper();
				ret = FindType(type);
			}
			catch
			{
				if (debug && System.Diagnostics.Debugger.IsAttached)
					Context().ShowMessage("Unable to load " +
						"MinoDex.Windows.Forms.Integration.dll " +
						"which contains Windows Forms and WPF integration capabilities.");
			}
		return ret;
	}

	internal List<string> GetComponentNames()
	{
		List<string> types = new List<string>();
		for (int i = 0; i < ItemCount(); i++)
			types.Add(_items[i].GetSettingsName());
		return types;
	}

	internal void Unregister(IWindowBounds control)
	{
		_items.Remove(control);
	}

	/// <summary>
	/// Unknown names quietly yield null. The first exception ends the loop and is ignored, and
	/// components already created stay as they are.
	/// </summary>
	internal void CreateFromNames(object owner, List<string> types)
	{
		try
		{
			foreach (string type in types)
				CreateNamed(owner, type, false);
		}
		catch (Exception)
		{
		}
	}

	internal IWindowBounds CreateNamed(object owner, string type, bool debug)
	{
		return CreateNamedWith(owner, type, null, debug);
	}

	internal IWindowBounds CreateOfType(object owner, Type type)
	{
		return CreateOfTypeWith(owner, type, null);
	}

	internal IWindowBounds CreateNamedWith(
		object owner, string type, DialogArgs cip, bool debug)
	{
		// Returns null for a name that does not resolve rather than throwing.
		Type t = LoadType(type, debug);
		if (t == null)
			return null;
		return CreateOfTypeWith(owner, t, cip);
	}

	/// <summary>
	/// A new instance is shown with Navigate(owner), while an existing one gets Restore. Neither
	/// is added to the list here.
	/// </summary>
	internal IWindowBounds CreateOfTypeWith(object owner, Type type, DialogArgs cip)
	{
		// Only the list of registered components is searched, so an instance from GetComponent or
		// from an earlier unregistered call is not found and a new one is built.
		IWindowBounds ctrl = FindComponent(type);
		if (ctrl == null)
		{
			ctrl = CreateInstance(type);
			if (cip != null)
				ctrl.SetPendingArgs(cip);
			ctrl.Navigate(owner);
			return ctrl;
		}
		else
		{
			if (cip != null)
				ctrl.SetPendingArgs(cip);
			ctrl.Restore();
			return ctrl;
		}
	}

	internal void DispatchEvent1(object sender, StatusEventArgs e)
	{
		for (int i = 0; i < ItemCount(); i++)
			_items[i].OnStatusChanged(sender, e);
	}

	internal void DispatchEvent2(object sender, HostEventArgs e)
	{
		for (int i = 0; i < ItemCount(); i++)
			_items[i].OnHostStateChanged(sender, e);
	}

	#endregion

	#region Private Properties

	private int ItemCount()
	{
		return _items.Count;
	}
	private WorkbookSetContext Context()
	{
		return _context;
	}
	private IWorkbookSet WorkbookSet()
	{
		return Context().GetWorkbookSet();
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Looks up a public or non-public instance constructor for the workbook set's runtime type. If
	/// none exists, GetConstructor returns null and the Invoke call fails.
	/// </summary>
	private IWindowBounds CreateInstance(Type type)
	{
		object[] args = new object[] { WorkbookSet() };
		Type[] types = new Type[args.Length];
		for (int argIdx = 0; argIdx < args.Length; argIdx++)
			types[argIdx] = args[argIdx].GetType();

		BindingFlags flags = BindingFlags.Instance |
			BindingFlags.Public | BindingFlags.NonPublic;
		return (IWindowBounds)type.GetConstructor(
			flags, null, types, null).Invoke(args);
	}

	#endregion

	#region Variables

	private WorkbookSetContext _context;
	private List<IWindowBounds> _items;
	private static readonly Dictionary<string, Type> _controlTypes = new Dictionary<string, Type>();

	#endregion
}
