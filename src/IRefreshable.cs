/*
 * Declares two parameterless void calls, Refresh and Reset, for implementers to provide.
 */
using System.Runtime;

internal interface IRefreshable
{
	void Refresh();

	void Reset();
}
