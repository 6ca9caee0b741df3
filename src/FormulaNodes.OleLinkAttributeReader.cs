internal partial class FormulaNodes
{
	/// <summary>
	/// Reads the attributes of an oleLink element into the link source: the program id, and the
	/// linked file named by the relationship id.
	/// </summary>
	internal sealed class OleLinkAttributeReader
	{
		internal ElementReader class2_0;

		internal DdeOleLinkSource class1243_0;

		internal void method_0()
		{
			if (this.class2_0.GetLocalName() == "progId")
			{
				this.class1243_0.Application = this.class2_0.GetReader().Value;
			}
			else if (this.class2_0.GetLocalName() == "id" && this.class2_0.GetReader().NamespaceURI == NameScope.RelationshipsNamespace)
			{
				this.class1243_0.Topic = this.class2_0.GetExternalTarget(this.class2_0.GetReader().Value);
			}
		}
	}
}
