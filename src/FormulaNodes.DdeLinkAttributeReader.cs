internal partial class FormulaNodes
{
	/// <summary>
	/// Reads the attributes of a ddeLink element into the link source: the service and the
	/// topic.
	/// </summary>
	internal sealed class DdeLinkAttributeReader
	{
		internal ElementReader class2_0;

		internal DdeOleLinkSource class1243_0;

		internal void method_0()
		{
			switch (this.class2_0.GetLocalName())
			{
			case "ddeService":
				this.class1243_0.Application = this.class2_0.GetReader().Value;
				break;
			case "ddeTopic":
				this.class1243_0.Topic = this.class2_0.GetReader().Value;
				break;
			}
		}
	}
}
