using System.Collections.Generic;

internal partial class FormulaNodes
{
	/// <summary>
	/// Reads the sheetName elements of a sheetNames element: each val becomes the next sheet of
	/// the link, numbered in the order read.
	/// </summary>
	internal sealed class SheetNamesReader
	{
		internal ExternalLink class733_0;

		internal ElementReader class2_0;

		internal List<ExternalLink.SelectionItem> sheetItems;

		internal void method_0()
		{
			if (this.class2_0.GetLocalName() != "sheetName")
			{
				return;
			}
			string name = this.class2_0.GetReader().GetAttribute("val") ?? "";
			this.sheetItems.Add(new ExternalLink.SelectionItem(this.class733_0, new CharBuffer(name), this.sheetItems.Count));
		}
	}
}
