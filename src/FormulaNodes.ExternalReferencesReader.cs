internal partial class FormulaNodes
{
	/// <summary>
	/// Reads the externalReferences element of a workbook part: each externalReference names,
	/// by relationship id, the part of one link, which is read into class1182_0.
	/// </summary>
	internal sealed class ExternalReferencesReader
	{
		internal ExternalLink.ExternalLinkCollection class1182_0;

		internal ElementReader class2_0;

		internal void method_0()
		{
			if (this.class2_0.GetLocalName() != "externalReference")
			{
				return;
			}
			string relationshipId = this.class2_0.GetReader().GetAttribute("id", NameScope.RelationshipsNamespace);
			using (ElementReader part = this.class2_0.OpenRelatedPart(relationshipId))
			{
				this.class1182_0.LoadExternalLinks(part);
			}
		}
	}
}
