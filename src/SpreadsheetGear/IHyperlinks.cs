namespace SpreadsheetGear
{
	public interface IHyperlinks
	{
		IHyperlink this[int index] { get; }
		int Count { get; }
		/// <summary>
		/// The string arguments map to Address, SubAddress, ScreenTip and TextToDisplay, in that
		/// order.
		/// </summary>
		IHyperlink Add(IRange range, string address, string subAddress, string screenTip, string textToDisplay);
		void Delete();
	}
}
