/*
 * Two view states, with Hidden 0 as the default and Visible 1.
 */
using System.Runtime;

internal enum ViewState
{
	Hidden = 0,
	Visible = 1
}
