internal enum ReferenceKind
{
	Surface,
	Points,
	Rectangle
}
