namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>
	/// Lets a struct member return a reference to one of the struct's own fields (the compiler
	/// reads this attribute by name; net48 does not ship it).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
	internal sealed class UnscopedRefAttribute : Attribute
	{
	}
}
