/*
 * Two answers, with No 0 as the default and Yes 1.
 */
using System.Runtime;

internal enum YesNo
{
	No = 0,
	Yes = 1
}
