using System.Runtime;

/// <summary>
/// Unsorted is zero, so an unassigned value means no sort is applied.
/// </summary>
internal enum SortOrder2
{
	Unsorted = 0,
	Ascending = 1,
	Descending = 2,
	Custom = 3
}
