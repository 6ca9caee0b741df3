/*
 * Three zoom levels, with Small 0 as the default, then Medium 1 and Large 2.
 */
using System.Runtime;

internal enum ZoomLevel
{
	Small = 0,
	Medium = 1,
	Large = 2
}
