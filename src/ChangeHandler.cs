/// <summary>
/// Reports a validated change of a numeric input control.
/// </summary>
internal delegate void ChangeHandler(object sender, ChangeEventArgs e);
