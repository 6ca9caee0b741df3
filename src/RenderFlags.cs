/*
 * Render bits Shadow 1 and Glow 2, so both together make 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum RenderFlags
{
	NoneRender = 0,
	Shadow = 1,
	Glow = 2
}
