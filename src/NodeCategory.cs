/// <summary>
/// The class band of a token kind (the kind masked with 0x60).
/// </summary>
internal enum NodeCategory
{
	Reference = 0x20,
	Value = 0x40,
	Array = 0x60,
}
