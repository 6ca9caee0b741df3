/*
 * Weekdays numbered from Sunday 0 through Saturday 6.
 */
using System.Runtime;

internal enum Weekday2
{
	Sunday = 0,
	Monday = 1,
	Tuesday = 2,
	Wednesday = 3,
	Thursday = 4,
	Friday = 5,
	Saturday = 6
}
