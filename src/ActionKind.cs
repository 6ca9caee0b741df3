/// <summary>
/// The kind of action a chart view is running: none, a keyboard action or a mouse action.
/// </summary>
internal enum ActionKind
{
	None,
	Keyboard,
	Mouse
}
