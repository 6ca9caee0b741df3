/*
 * Yes, No and Cancel are numbered implicitly from zero, so Yes is the default.
 */
using System.Runtime;

internal enum Choice
{
	Yes,
	No,
	Cancel
}
