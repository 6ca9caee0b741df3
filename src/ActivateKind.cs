internal enum ActivateKind
{
}
