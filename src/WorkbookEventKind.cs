internal enum WorkbookEventKind
{
}
