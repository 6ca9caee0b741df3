/*
 * Six speeds, with Stopped 0 as the default, rising to Max 5.
 */
using System.Runtime;

internal enum Speed
{
	Stopped = 0,
	Crawl = 1,
	Slow = 2,
	Normal = 3,
	Fast = 4,
	Max = 5
}
