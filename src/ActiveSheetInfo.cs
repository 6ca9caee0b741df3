internal class ActiveSheetInfo
{
	internal ActiveSheetInfo(object owner) { }
}
