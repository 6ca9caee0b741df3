using System.Collections.Generic;
using SpreadsheetGear;

/// <summary>
/// The views (workbook windows) open on a workbook set, most recently activated first, and the
/// active one. Host events of the set are passed on to every view's controller.
/// </summary>
internal class WorkbookStateManager
{
	private WorkbookSetContext context;
	private List<IApplicationWindow> windows = new List<IApplicationWindow>();
	private IApplicationWindow activeWindow;
	private IApplicationWindow changingWindow;

	internal WorkbookStateManager(WorkbookSetContext context)
	{
		this.context = context;
	}

	internal IApplicationWindow GetActiveWindow()
	{
		return activeWindow;
	}

	internal bool HasActiveWindow()
	{
		return activeWindow != null;
	}

	internal List<IApplicationWindow> GetWindows()
	{
		return windows;
	}

	/// <summary>
	/// Makes the window the active one and moves it to the front.
	/// </summary>
	internal void Activate(IApplicationWindow window)
	{
		windows.Remove(window);
		windows.Insert(0, window);
		activeWindow = window;
	}

	/// <summary>
	/// The window stays open but is no longer the active one.
	/// </summary>
	internal void Deactivate(IApplicationWindow window)
	{
		if (activeWindow == window)
		{
			activeWindow = null;
		}
	}

	internal void Remove(IApplicationWindow window)
	{
		windows.Remove(window);
		Deactivate(window);
		if (changingWindow == window)
		{
			changingWindow = null;
		}
	}

	/// <summary>
	/// The window between its WindowInfoChanging and WindowInfoChanged events; null outside them.
	/// </summary>
	internal void SetChangingWindow(IApplicationWindow window)
	{
		changingWindow = window;
	}

	/// <summary>
	/// The most recently activated window that shows the workbook; null when none does.
	/// </summary>
	internal IApplicationWindow GetWindow(IWorkbook workbook)
	{
		foreach (IApplicationWindow window in windows)
		{
			if (window.GetDisplayedWorkbook() == workbook)
			{
				return window;
			}
		}
		return null;
	}

	/// <summary>
	/// The state of the most recently activated window that shows the worksheet; null when none
	/// does.
	/// </summary>
	internal ActiveSheetInfo GetSheetInfo(IWorksheet worksheet)
	{
		foreach (IApplicationWindow window in windows)
		{
			ActiveSheetInfo info = window.GetActiveSheetInfo();
			if (info != null && info.GetSheet() == worksheet)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// While the workbook set is suspended, every view defers its refresh until the set resumes.
	/// </summary>
	internal void DeferRefresh()
	{
		foreach (IApplicationWindow window in windows)
		{
			window.GetViewController().DeferRefresh();
		}
	}

	/// <summary>
	/// Passes a host event to every view. A notice that arrives while a window changes its window
	/// info is marked as coming from that window.
	/// </summary>
	internal void DispatchEvent(object sender, HostEventArgs e)
	{
		if (changingWindow != null && e.GetWindow() == null)
		{
			e.SetWindow(changingWindow);
		}
		IApplicationWindow[] targets = windows.ToArray();
		foreach (IApplicationWindow window in targets)
		{
			window.OnHostChanged(sender, e);
		}
	}
}
