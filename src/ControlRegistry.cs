/*
 * Keeps a list of options panels for one workbook set context, so callers can look a panel up by
 * its class and dispose them together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

internal class ControlRegistry
{
	private WorkbookSetContext context;

	private List<OptionsPanelBase> panels;

	internal ControlRegistry(WorkbookSetContext context)
	{
		this.context = context;
		this.panels = new List<OptionsPanelBase>();
	}

	internal int Count()
	{
		return this.panels.Count;
	}

	internal void DisposeAll()
	{
		// Disposes each panel but leaves it in the list, so Count and FindByType still see
		// disposed panels afterwards.
		for (int i = 0; i < this.Count(); i++)
		{
			this.panels[i].Dispose();
		}
	}

	internal void Add(OptionsPanelBase panel)
	{
		this.panels.Add(panel);
	}

	internal OptionsPanelBase FindByType(Type type)
	{
		for (int i = 0; i < this.Count(); i++)
		{
			OptionsPanelBase panel = this.panels[i];
			// Exact type match, so a subclass of the requested type is not returned; the first
			// match wins, and null means no panel of that type was added.
			if (panel.GetType() == type)
			{
				return panel;
			}
		}
		return null;
	}
}
