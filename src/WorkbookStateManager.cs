internal class WorkbookStateManager
{
	internal WorkbookStateManager(object owner) { }
}
