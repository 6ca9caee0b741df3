/// <summary>
/// An empty internal class that declares no fields, methods or state.
/// </summary>
internal class ParserDefaults
{
}
