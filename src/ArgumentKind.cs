/// <summary>
/// The class a function argument or result is taken in while a formula is parsed: Value,
/// Reference or Array, and the finer kinds of the function tables. A formula starts in the kind
/// whose number is its CalcMode2.
/// </summary>
internal enum ArgumentKind
{
	const_0,
	const_1,
	const_2,
	Value,
	Reference,
	Array,
	const_6,
	const_7,
	const_8,
	const_9,
	const_10,
	const_11,
	/// <summary>Any argument: a reference, an array or a value.</summary>
	Any,
	const_13,
	const_14,
	const_15,
}
