/// <summary>
/// Error values as the binary file format stores them in cell records and formulas. The public
/// ValueError numbers its members differently, so Worksheet2.ToValueError and ToErrorCode map
/// between the two.
/// </summary>
internal enum ErrorCode
{
	Null = 0,
	Div0 = 7,
	Value = 15,
	Ref = 23,
	Name = 29,
	Num = 36,
	NA = 42
}
