/*
 * Extends IWindowBounds with a row count, a row key, a row label and a setter for the count.
 */
using System.Drawing.Drawing2D;
using System.Runtime;
using System.Runtime.CompilerServices;

internal interface IRowStore : IWindowBounds
{
	[SpecialName]
	int RowCount();

	[SpecialName]
	string RowKey();

	[SpecialName]
	string RowLabel();

	void SetRowCount(int count);
}
