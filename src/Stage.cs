/*
 * Five stages, ordered from Draft 0 to Archived 4.
 */
using System.Runtime;

internal enum Stage
{
	Draft = 0,
	Review = 1,
	Approved = 2,
	Published = 3,
	Archived = 4
}
