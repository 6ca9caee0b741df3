internal enum WorkbookEmptyKind
{
}
