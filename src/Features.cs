/*
 * Feature bits Sort, Filter, Group and Print, so all four together make 15.
 */
using System;
using System.Runtime;

[Flags]
internal enum Features
{
	NoneFeature = 0,
	Sort = 1,
	Filter = 2,
	Group = 4,
	Print = 8
}
