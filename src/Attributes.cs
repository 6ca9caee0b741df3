/*
 * Flag values where Primary, left implicit after 0, takes the same value 1 as Alias.
 */
using System;
using System.Runtime;

[Flags]
internal enum Attributes
{
	NoneAttr = 0,
	Primary,
	Alias = 1
}
