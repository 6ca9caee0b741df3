/*
 * Supplies a CellEditor through Pages and a ShapeEditor through Header.
 */
using System.Runtime;

internal interface IPageSource
{
	CellEditor Pages();

	ShapeEditor Header();
}
