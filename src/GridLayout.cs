internal class GridLayout
{
	internal GridLayout(object owner) { }
}
