internal static class Class1345
{
}
