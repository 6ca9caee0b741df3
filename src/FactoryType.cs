/// <summary>
/// The drawing back end a view or image draws with.
/// </summary>
internal enum FactoryType
{
	Gdi,
	GDIPLUS
}
