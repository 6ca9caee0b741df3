/// <summary>
/// Applies the value of a bound input control, as when the user presses Enter or leaves it.
/// </summary>
internal delegate void ActionHandler(object sender, System.EventArgs e);
