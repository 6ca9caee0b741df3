internal class RecordedShape
{
	internal RecordedShape(object a, int b, int c, int d, int e) { }
}
