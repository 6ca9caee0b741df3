/// <summary>
/// Plain holder of dialog options, passed to components through EventRegistry.
/// </summary>
internal class DialogArgs
{
	#region Public Properties

	internal bool IsRelative()
	{
		return relative;
	}

	internal void SetRelative(bool value)
	{
		relative = value;
	}

	internal bool IsNested()
	{
		return nested;
	}

	internal void SetNested(bool value)
	{
		nested = value;
	}

	internal bool IsOptional()
	{
		return optional;
	}

	internal void SetOptional(bool value)
	{
		optional = value;
	}

	internal bool IsVisible()
	{
		return visible;
	}

	internal void SetVisible(bool value)
	{
		visible = value;
	}

	internal string GetName()
	{
		return name;
	}

	internal void SetName(string value)
	{
		name = value;
	}

	internal object GetTarget()
	{
		return target;
	}

	internal void SetTarget(object value)
	{
		target = value;
	}

	internal object GetSource()
	{
		return source;
	}

	internal void SetSource(object value)
	{
		source = value;
	}

	#endregion

	#region Private Variables

	private bool relative, nested, optional, visible;
	private string name;
	private object target, source;

	#endregion

	#region Public Methods

	/// <summary>
	/// Sets every field except the source, which stays null until SetSource is called.
	/// </summary>
	internal static DialogArgs Create(
		object target, string name,
		bool optional, bool nested, bool relative,
		bool visible)
	{
		DialogArgs args = new DialogArgs();
		args.SetTarget(target);
		args.SetName(name);
		args.SetOptional(optional);
		args.SetNested(nested);
		args.SetRelative(relative);
		args.SetVisible(visible);
		return args;
	}

	#endregion
}
