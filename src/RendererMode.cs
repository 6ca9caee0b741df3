internal enum RendererMode
{
	/// <summary>
	/// The only member, and so also the enum's zero value.
	/// </summary>
	Default
}
