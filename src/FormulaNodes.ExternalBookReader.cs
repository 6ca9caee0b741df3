internal partial class FormulaNodes
{
	/// <summary>
	/// Reads the children of an externalBook element into its link: the sheet names, the defined
	/// names and the cached sheet values.
	/// </summary>
	internal sealed class ExternalBookReader
	{
		internal ElementReader class2_0;

		internal ExternalLink class733_0;

		internal void method_0()
		{
			switch (this.class2_0.GetLocalName())
			{
			case "sheetNames":
				this.class733_0.LoadSheetLinks(this.class2_0);
				break;
			case "definedNames":
				this.class733_0.GetOrCreateCacheData().ReadDefinedNames(this.class2_0);
				break;
			case "sheetDataSet":
				this.class733_0.LoadLinkReferences(this.class2_0);
				break;
			}
		}
	}
}
