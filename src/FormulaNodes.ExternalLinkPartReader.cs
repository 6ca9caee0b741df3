internal partial class FormulaNodes
{
	/// <summary>
	/// Reads the child of an externalLink part's root: an externalBook, a ddeLink or an oleLink,
	/// each read into class1182_0.
	/// </summary>
	internal sealed class ExternalLinkPartReader
	{
		internal ExternalLink.ExternalLinkCollection class1182_0;

		internal ElementReader class2_0;

		internal void method_0()
		{
			switch (this.class2_0.GetLocalName())
			{
			case "externalBook":
				this.class1182_0.LoadExternalLinkPart(this.class2_0);
				break;
			case "ddeLink":
				this.class1182_0.LoadDdeLinks(this.class2_0);
				break;
			case "oleLink":
				this.class1182_0.LoadOleLinks(this.class2_0);
				break;
			}
		}
	}
}
