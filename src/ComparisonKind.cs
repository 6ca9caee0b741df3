/// <summary>
/// The operators of a custom AutoFilter criterion, as the filter menu and dialogs offer them.
/// </summary>
internal enum ComparisonKind
{
	BeginsWith,
	Contains,
	EndsWith,
	Equal,
	Greater,
	GreaterOrEqual,
	Less,
	LessOrEqual,
	None,
	NotBeginsWith,
	NotContains,
	NotEndsWith,
	NotEqual
}
