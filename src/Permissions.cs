/*
 * Permission bits View 1, Edit 2 and Admin 4; View with Edit is 3.
 */
using System;
using System.Runtime;

[Flags]
internal enum Permissions
{
	NonePerm = 0,
	View = 1,
	Edit = 2,
	Admin = 4
}
