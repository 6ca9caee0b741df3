using System.Runtime;

/// <summary>
/// Unsorted is zero, so an unassigned value means no sort is applied.
/// </summary>
internal enum SortOrder2
{
	Unsorted = 0,
	Ascending = 1,
	Descending = 2,
	Custom = 3,
	// How a list of drawn elements leaves its context (UIElement.UIList.RemoveUIElements).
	RemoveEnd = 1,
	RemoveEndDispose = 2,
	RemoveIndividual = 3
}
