/// <summary>
/// Checks a password typed into the input dialog; setting Cancel rejects it.
/// </summary>
internal delegate void PasswordRequestHandler(object sender, PasswordEventArgs e);
