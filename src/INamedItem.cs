/// <summary>
/// Anything that carries a name that can be read and replaced.
/// </summary>
internal interface INamedItem
{
    string Name { get; set; }
}
