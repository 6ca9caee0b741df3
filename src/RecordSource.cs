using System;
using System.Text;

/// <summary>
/// Holds a password as the key bytes the ciphers use (UTF-16LE, two bytes a character). The bytes
/// are only handed out through UseKey, and Dispose clears them.
/// </summary>
internal class RecordSource : IDisposable
{
	internal delegate void KeyCallback(byte[] key);

	private byte[] key;

	internal RecordSource(string password)
	{
		this.key = Encoding.Unicode.GetBytes(password);
	}

	/// <summary>
	/// Returns null for a null or empty password, which means "no password". The caller's string
	/// reference is cleared so the plain text is not kept around.
	/// </summary>
	internal static RecordSource FromPassword(ref string password)
	{
		RecordSource result = null;
		if (!string.IsNullOrEmpty(password))
		{
			result = new RecordSource(password);
		}
		password = null;
		return result;
	}

	/// <summary>
	/// Two holders are equal when both are null or both hold the same password.
	/// </summary>
	internal static bool AreEqual(RecordSource first, RecordSource second)
	{
		if (first == second)
		{
			return true;
		}
		if (first == null || second == null)
		{
			return false;
		}
		return first.Equals(second);
	}

	internal static bool NotEquals(RecordSource first, RecordSource second)
	{
		return !AreEqual(first, second);
	}

	/// <summary>
	/// Passes a copy of the key bytes to the callback and clears the copy when it returns.
	/// </summary>
	internal void UseKey(RecordSource.KeyCallback callback)
	{
		byte[] copy = (byte[])this.key.Clone();
		try
		{
			callback(copy);
		}
		finally
		{
			Array.Clear(copy, 0, copy.Length);
		}
	}

	public override bool Equals(object obj)
	{
		RecordSource other = obj as RecordSource;
		if (other == null || other.key.Length != this.key.Length)
		{
			return false;
		}
		for (int i = 0; i < this.key.Length; i++)
		{
			if (this.key[i] != other.key[i])
			{
				return false;
			}
		}
		return true;
	}

	public override int GetHashCode()
	{
		int hash = this.key.Length;
		for (int i = 0; i < this.key.Length; i++)
		{
			hash = hash * 31 + this.key[i];
		}
		return hash;
	}

	public void Dispose()
	{
		Array.Clear(this.key, 0, this.key.Length);
	}
}
