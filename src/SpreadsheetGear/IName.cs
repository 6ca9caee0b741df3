namespace SpreadsheetGear
{
	public interface IName
	{
		string Comment { get; set; }
		int Index { get; }
		string Name { get; set; }
		string RefersTo { get; set; }
		string RefersToR1C1 { get; set; }
		/// <summary>
		/// Read-only; change the target through RefersTo or RefersToR1C1.
		/// </summary>
		IRange RefersToRange { get; }
		bool Visible { get; set; }
		void Delete();
	}
}
