/// <summary>
/// Plain holder of dialog options, passed to components through EventRegistry: the node or object
/// to navigate to, the control to focus, and the saved tree state to restore.
/// </summary>
internal class DialogArgs
{
	#region Public Properties

	/// <summary>
	/// An explicit navigation comes from the user or the caller; restored tree state does not
	/// override its target.
	/// </summary>
	internal bool IsExplicit()
	{
		return isExplicit;
	}

	internal void SetExplicit(bool value)
	{
		isExplicit = value;
	}

	internal bool ShouldBeginEdit()
	{
		return beginEdit;
	}

	internal void SetBeginEdit(bool value)
	{
		beginEdit = value;
	}

	internal bool ShouldExpand()
	{
		return expand;
	}

	internal void SetExpand(bool value)
	{
		expand = value;
	}

	internal bool IsVisible()
	{
		return visible;
	}

	internal void SetVisible(bool value)
	{
		visible = value;
	}

	internal string GetFocusControlName()
	{
		return focusControlName;
	}

	internal void SetFocusControlName(string value)
	{
		focusControlName = value;
	}

	internal object GetTarget()
	{
		return target;
	}

	internal void SetTarget(object value)
	{
		target = value;
	}

	internal TreeViewState GetTreeViewState()
	{
		return treeViewState;
	}

	internal void SetTreeViewState(TreeViewState value)
	{
		treeViewState = value;
	}

	#endregion

	#region Private Variables

	private bool isExplicit, beginEdit, expand, visible;
	private string focusControlName;
	private object target;
	private TreeViewState treeViewState;

	#endregion

	#region Public Methods

	/// <summary>
	/// Sets every field except the tree view state, which stays null until SetTreeViewState is
	/// called.
	/// </summary>
	internal static DialogArgs Create(
		object target, string focusControlName,
		bool expand, bool beginEdit, bool isExplicit,
		bool visible)
	{
		DialogArgs args = new DialogArgs();
		args.SetTarget(target);
		args.SetFocusControlName(focusControlName);
		args.SetExpand(expand);
		args.SetBeginEdit(beginEdit);
		args.SetExplicit(isExplicit);
		args.SetVisible(visible);
		return args;
	}

	#endregion
}
