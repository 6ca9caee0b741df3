internal enum WorkbookSetChangeKind
{
}
