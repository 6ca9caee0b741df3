internal class RowCache
{
	internal RowCache(object owner) { }
}
