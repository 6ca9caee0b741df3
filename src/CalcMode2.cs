/// <summary>
/// Where a formula lives: a cell, a defined name or other object, or an array formula. A data
/// validation list is parsed as List.
/// </summary>
internal enum CalcMode2
{
	Cell,
	Normal,
	Array,
	List,
}
