internal partial class FormulaNodes
{
	/// <summary>
	/// Reads the sheetData elements of a sheetDataSet element: the cached values of the link's
	/// sheet whose index is sheetId.
	/// </summary>
	internal sealed class SheetDataSetReader
	{
		internal ExternalLink class733_0;

		internal ElementReader class2_0;

		internal void method_0()
		{
			if (this.class2_0.GetLocalName() != "sheetData")
			{
				return;
			}
			string text = this.class2_0.GetReader().GetAttribute("sheetId");
			int sheetId;
			if (text != null && XmlReaderWrapper.TryParseInt(text, out sheetId) && sheetId >= 0 && sheetId < this.class733_0.SheetCount())
			{
				this.class733_0.GetSheetLinkAt(sheetId).ReadCachedValues(this.class2_0);
			}
		}
	}
}
