internal partial class FormulaNodes
{
	/// <summary>
	/// Finds whether some link of class1182_0 is bound to another workbook that is open, whose
	/// values are then the ones to keep with the links.
	/// </summary>
	internal sealed class OpenLinkedBookCheck
	{
		internal ExternalLink.ExternalLinkCollection class1182_0;

		internal bool bool_0;

		internal void method_0(ExternalLink link)
		{
			if (link.LinkedBook() != null && link.LinkedBook() != this.class1182_0.GetManager())
			{
				this.bool_0 = true;
			}
		}
	}
}
