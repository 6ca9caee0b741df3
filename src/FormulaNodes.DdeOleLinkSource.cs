internal partial class FormulaNodes
{
	/// <summary>
	/// The source of a DDE or OLE link: the server application (the DDE service, or the OLE
	/// program id) and the topic (the DDE topic, or the linked file). Formulas name such a link as
	/// application|topic!item.
	/// </summary>
	internal sealed class DdeOleLinkSource
	{
		/// <summary>True for an OLE link, false for a DDE link.</summary>
		internal bool bool_0;

		internal string Application;

		internal string Topic;

		internal DdeOleLinkSource()
		{
		}

		internal DdeOleLinkSource(FormulaCursor application, FormulaCursor topic)
		{
			this.Application = application.ToString();
			this.Topic = topic.ToString();
		}

		/// <summary>
		/// A copy, so a link copied into another workbook holds its own source.
		/// </summary>
		internal DdeOleLinkSource method_0()
		{
			DdeOleLinkSource copy = new DdeOleLinkSource();
			copy.bool_0 = this.bool_0;
			copy.Application = this.Application;
			copy.Topic = this.Topic;
			return copy;
		}

		/// <summary>
		/// Same kind, application and topic; names are compared without regard to case.
		/// </summary>
		internal bool method_1(DdeOleLinkSource other, CalculationSettings settings)
		{
			return this.bool_0 == other.bool_0 && settings.TextEquals(this.Application ?? "", other.Application ?? "") && settings.TextEquals(this.Topic ?? "", other.Topic ?? "");
		}

		/// <summary>
		/// Case is left out of the hash, as method_1 leaves it out of the comparison.
		/// </summary>
		public override int GetHashCode()
		{
			return Hashing.Mix3(this.bool_0 ? 11 : 17, (this.Application ?? "").ToUpperInvariant().GetHashCode(), (this.Topic ?? "").ToUpperInvariant().GetHashCode());
		}

		/// <summary>
		/// Writes the attributes of a ddeLink element.
		/// </summary>
		internal void method_9(ElementWriter2 writer)
		{
			writer.WriteStringAttribute("ddeService", this.Application ?? "");
			writer.WriteStringAttribute("ddeTopic", this.Topic ?? "");
		}

		/// <summary>
		/// Writes the attributes of an oleLink element; the linked file becomes an external
		/// relationship of the part.
		/// </summary>
		internal void method_10(ElementWriter2 writer)
		{
			string relationshipId = writer.NextRelationshipId();
			writer.AddExternalRelationship(this.Topic ?? "", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject", relationshipId);
			writer.Writer().WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);
			writer.Writer().WriteAttributeString("r", "id", null, relationshipId);
			writer.WriteStringAttribute("progId", this.Application ?? "");
		}

		/// <summary>
		/// True for a DDE link.
		/// </summary>
		internal bool method_12()
		{
			return !this.bool_0;
		}
	}
}
