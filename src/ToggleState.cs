internal enum ToggleState
{
}
