/*
 * Carries an entered password through a cancelable event; handlers set Cancel to reject it.
 */
using System.ComponentModel;

internal class PasswordEventArgs : CancelEventArgs
{
    private string password;

    internal string ReadPassword()
    {
        return this.password;
    }
    internal void WritePassword(string value)
    {
        this.password = value;
    }
}
