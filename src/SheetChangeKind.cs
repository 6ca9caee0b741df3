internal enum SheetChangeKind
{
}
