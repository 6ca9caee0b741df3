/*
 * Effect bits from 1 to 8; AllEffect is 255, which sets all eight low bits.
 */
using System;
using System.Runtime;

[Flags]
internal enum EffectFlags
{
	NoneEffect = 0,
	Blur = 1,
	Reflect = 2,
	Bevel = 4,
	Emboss = 8,
	AllEffect = 255
}
