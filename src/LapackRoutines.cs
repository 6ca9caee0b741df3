internal static class LapackRoutines
{
}
