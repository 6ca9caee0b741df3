internal partial class FormulaNodes
{
	/// <summary>
	/// Writes each link as an externalLink part and an externalReference to it. The links are
	/// numbered from 1 in the order written, which is the number formulas use for them; int_0
	/// counts them, and the externalReferences element is opened before the first. The
	/// workbook's own entry is not written.
	/// </summary>
	internal sealed class ExternalReferencesWriter
	{
		internal ElementWriter2 partWriter;

		internal int int_0;

		internal void method_0(ExternalLink link)
		{
			// The workbook's own entry stands for its own sheets and is not an external link.
			if (link.IsAttached())
			{
				return;
			}
			if (this.int_0 == 1)
			{
				this.partWriter.WriteStartElement("externalReferences");
			}
			link.method_2(this.int_0 - 1);
			string relationshipId = this.partWriter.NextRelationshipId();
			this.partWriter.AddPart(NameScope.WorkbookFolder + "externalLinks/externalLink" + this.int_0 + ".xml", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLink", "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml", relationshipId, new System.Action<ElementWriter2>(link.WriteExternalLink));
			this.partWriter.WriteStartElement("externalReference");
			this.partWriter.Writer().WriteAttributeString("r", "id", NameScope.RelationshipsNamespace, relationshipId);
			this.partWriter.CloseElement();
			this.int_0++;
		}
	}
}
