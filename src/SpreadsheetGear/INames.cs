namespace SpreadsheetGear
{
	public interface INames
	{
		/// <summary>
		/// Looked up by position or by name; Add can also take a ReferenceStyle for refersTo.
		/// </summary>
		IName this[int index] { get; }
		IName this[string name] { get; }
		int Count { get; }
		IName Add(string name, string refersTo);
		IName Add(string name, string refersTo, ReferenceStyle referenceStyle);
		bool Contains(IName name);
	}
}
