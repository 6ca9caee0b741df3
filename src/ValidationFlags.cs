internal enum ValidationFlags
{
}
