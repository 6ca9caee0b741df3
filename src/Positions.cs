using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// RC4 encryption state of one Workbook stream (the FILEPASS record). The stream is enciphered in
/// 1024-byte blocks, each with its own key made from the password hash and the block number, and
/// the keystream position of a byte is its offset in the stream. Record headers and the bodies of
/// BOF and INTERFACEHDR records stay plain but still use up keystream.
/// </summary>
internal class Positions
{
	/// <summary>
	/// The two RC4 flavours of FILEPASS. Rc4 (version 1.1) derives its keys with MD5, Rc4CryptoApi
	/// (versions 2.2 to 4.2) with SHA-1. A workbook written with a new password uses Rc4CryptoApi;
	/// one read with Rc4 keeps Rc4 while its password is unchanged.
	/// </summary>
	internal enum ContinuationKind
	{
		Rc4,
		Rc4CryptoApi
	}

	/// <summary>
	/// The stream offset of bytes that are patched after their record was enciphered.
	/// </summary>
	internal struct ContinuationPointer
	{
		internal int position;
	}

	private const int BlockSize = 1024;

	private const int SaltSize = 16;

	private const string CryptoProviderName = "Microsoft Enhanced Cryptographic Provider v1.0";

	/// <summary>
	/// The password the file format uses when a workbook is encrypted without one (a protected
	/// workbook structure), and the one tried when a file is opened without a password.
	/// </summary>
	internal static readonly RecordSource DefaultKey = new RecordSource("VelvetSweatshop");

	internal Positions.ContinuationKind Kind;

	private byte[] passwordHash;

	private int keySize;

	private byte[] filePass;

	private IBufferWriter cipher;

	private int block;

	private int position;

	/// <summary>
	/// Reads a FILEPASS body and checks the password against its verifier. Without a password the
	/// default key is tried; a password that does not match throws the locale's invalid password
	/// message, which callers recognise to ask for one.
	/// </summary>
	internal Positions(int start, byte[] data, int offset, int length, RecordSource key, CalculationSettings settings)
	{
		if (RecordSource.AreEqual(key, null))
		{
			key = Positions.DefaultKey;
		}
		if (length < 6 || ArrayUtil.ReadUInt16(data, offset) != 1)
		{
			Positions.ThrowUnsupported();
		}
		int major = ArrayUtil.ReadUInt16(data, offset + 2);
		int minor = ArrayUtil.ReadUInt16(data, offset + 4);
		int end = offset + length;
		byte[] salt = new byte[SaltSize];
		byte[] verifier = new byte[16];
		byte[] verifierHash;
		if (major == 1 && minor == 1)
		{
			if (length < 54)
			{
				Positions.ThrowUnsupported();
			}
			this.Kind = Positions.ContinuationKind.Rc4;
			Array.Copy(data, offset + 6, salt, 0, SaltSize);
			Array.Copy(data, offset + 22, verifier, 0, 16);
			verifierHash = new byte[16];
			Array.Copy(data, offset + 38, verifierHash, 0, 16);
		}
		else if (minor == 2 && major >= 2 && major <= 4)
		{
			this.Kind = Positions.ContinuationKind.Rc4CryptoApi;
			int headerSize = (int)ArrayUtil.ReadUInt32(data, offset + 10);
			int header = offset + 14;
			if (headerSize < 32 || header + headerSize + 60 > end)
			{
				Positions.ThrowUnsupported();
			}
			// A key size of zero stands for 40 bits.
			this.keySize = (int)ArrayUtil.ReadUInt32(data, header + 16);
			if (this.keySize == 0)
			{
				this.keySize = 40;
			}
			int verifierStart = header + headerSize;
			if (this.keySize < 40 || this.keySize > 128 || this.keySize % 8 != 0 || ArrayUtil.ReadUInt32(data, verifierStart) != SaltSize || ArrayUtil.ReadUInt32(data, verifierStart + 36) != 20)
			{
				Positions.ThrowUnsupported();
			}
			Array.Copy(data, verifierStart + 4, salt, 0, SaltSize);
			Array.Copy(data, verifierStart + 20, verifier, 0, 16);
			verifierHash = new byte[20];
			Array.Copy(data, verifierStart + 40, verifierHash, 0, 20);
		}
		else
		{
			Positions.ThrowUnsupported();
			return;
		}
		this.DerivePasswordHash(key, salt);
		IBufferWriter check = this.CreateCipher(0);
		check.Decrypt(verifier, 0, verifier.Length);
		check.Decrypt(verifierHash, 0, verifierHash.Length);
		byte[] expected = this.HashVerifier(verifier);
		for (int i = 0; i < expected.Length; i++)
		{
			if (expected[i] != verifierHash[i])
			{
				throw new InvalidOperationException(settings.InvalidPasswordMessage);
			}
		}
		this.block = -1;
		this.position = start + length;
	}

	/// <summary>
	/// Prepares a new FILEPASS for key with a random salt and verifier; WriteFilePass writes it.
	/// </summary>
	internal Positions(Positions.ContinuationKind kind, int start, RecordSource key)
	{
		this.Kind = kind;
		this.keySize = 128;
		byte[] salt = new byte[SaltSize];
		byte[] verifier = new byte[16];
		using (RandomNumberGenerator random = RandomNumberGenerator.Create())
		{
			random.GetBytes(salt);
			random.GetBytes(verifier);
		}
		this.DerivePasswordHash(key, salt);
		byte[] verifierHash = this.HashVerifier(verifier);
		IBufferWriter encryptor = this.CreateCipher(0);
		encryptor.Encrypt(verifier, 0, verifier.Length);
		encryptor.Encrypt(verifierHash, 0, verifierHash.Length);
		if (kind == Positions.ContinuationKind.Rc4)
		{
			this.filePass = new byte[54];
			ArrayUtil.WriteUInt16(this.filePass, 0, 1);
			ArrayUtil.WriteUInt16(this.filePass, 2, 1);
			ArrayUtil.WriteUInt16(this.filePass, 4, 1);
			Array.Copy(salt, 0, this.filePass, 6, SaltSize);
			Array.Copy(verifier, 0, this.filePass, 22, 16);
			Array.Copy(verifierHash, 0, this.filePass, 38, 16);
		}
		else
		{
			// The header is eight 4-byte fields and the provider name with its terminating zero
			// in UTF-16LE; the verifier part is salt size, salt, verifier, hash size and hash.
			int headerSize = 32 + (CryptoProviderName.Length + 1) * 2;
			this.filePass = new byte[14 + headerSize + 60];
			ArrayUtil.WriteUInt16(this.filePass, 0, 1);
			ArrayUtil.WriteUInt16(this.filePass, 2, 2);
			ArrayUtil.WriteUInt16(this.filePass, 4, 2);
			ArrayUtil.WriteUInt32(this.filePass, 6, 4u);
			ArrayUtil.WriteUInt32(this.filePass, 10, (uint)headerSize);
			int header = 14;
			ArrayUtil.WriteUInt32(this.filePass, header, 4u);
			ArrayUtil.WriteUInt32(this.filePass, header + 8, 26625u);
			ArrayUtil.WriteUInt32(this.filePass, header + 12, 32772u);
			ArrayUtil.WriteUInt32(this.filePass, header + 16, (uint)this.keySize);
			ArrayUtil.WriteUInt32(this.filePass, header + 20, 1u);
			for (int i = 0; i < CryptoProviderName.Length; i++)
			{
				ArrayUtil.WriteUInt16(this.filePass, header + 32 + i * 2, CryptoProviderName[i]);
			}
			int verifierStart = header + headerSize;
			ArrayUtil.WriteUInt32(this.filePass, verifierStart, SaltSize);
			Array.Copy(salt, 0, this.filePass, verifierStart + 4, SaltSize);
			Array.Copy(verifier, 0, this.filePass, verifierStart + 20, 16);
			ArrayUtil.WriteUInt32(this.filePass, verifierStart + 36, 20u);
			Array.Copy(verifierHash, 0, this.filePass, verifierStart + 40, 20);
		}
		this.block = -1;
		this.position = start + this.filePass.Length;
	}

	/// <summary>
	/// Writes the FILEPASS body prepared by the constructor into the open record.
	/// </summary>
	internal void WriteFilePass(BiffRecordWriter writer)
	{
		writer.WriteByteArray(this.filePass);
	}

	/// <summary>
	/// A record starts; its four header bytes stay plain. The header always follows the previous
	/// record directly, so the keystream position is kept here rather than taken from
	/// headerPosition, which is a buffer offset when reading.
	/// </summary>
	internal void BeginRecord(int headerPosition, int length)
	{
		this.Process(null, 0, 4);
	}

	/// <summary>
	/// A record body that stays plain.
	/// </summary>
	internal void SkipBody(int length)
	{
		this.Process(null, 0, length);
	}

	internal void EncryptBody(byte[] data, int start, int end)
	{
		this.Process(data, start, end - start);
	}

	internal void DecryptBody(byte[] data, int start, int end)
	{
		this.Process(data, start, end - start);
	}

	/// <summary>
	/// Points offset bytes past the start of the record being written, counting its header.
	/// </summary>
	internal Positions.ContinuationPointer GetPointer(int offset)
	{
		Positions.ContinuationPointer pointer;
		pointer.position = this.position + offset;
		return pointer;
	}

	/// <summary>
	/// Enciphers bytes that replace bytes already enciphered at the pointer, with the keystream of
	/// that stream position; the current position is left alone.
	/// </summary>
	internal void EncryptAt(ref Positions.ContinuationPointer pointer, byte[] data, int offset, int count)
	{
		int at = pointer.position;
		while (count > 0)
		{
			int blockNumber = at / BlockSize;
			int length = Math.Min(count, (blockNumber + 1) * BlockSize - at);
			IBufferWriter patch = this.CreateCipher(blockNumber);
			patch.Skip(at - blockNumber * BlockSize);
			patch.Encrypt(data, offset, offset + length);
			at += length;
			offset += length;
			count -= length;
		}
	}

	/// <summary>
	/// Moves the keystream on by count bytes, enciphering data from start when data is given. A new
	/// key is made at each block boundary.
	/// </summary>
	private void Process(byte[] data, int start, int count)
	{
		while (count > 0)
		{
			int blockNumber = this.position / BlockSize;
			if (blockNumber != this.block)
			{
				this.cipher = this.CreateCipher(blockNumber);
				this.block = blockNumber;
				this.cipher.Skip(this.position - blockNumber * BlockSize);
			}
			int length = Math.Min(count, (blockNumber + 1) * BlockSize - this.position);
			if (data != null)
			{
				this.cipher.Encrypt(data, start, start + length);
			}
			else
			{
				this.cipher.Skip(length);
			}
			this.position += length;
			start += length;
			count -= length;
		}
	}

	/// <summary>
	/// Rc4 keeps the first 5 bytes of MD5 over sixteen copies of the first 5 bytes of MD5(password)
	/// followed by the salt; Rc4CryptoApi keeps SHA-1(salt + password).
	/// </summary>
	private void DerivePasswordHash(RecordSource key, byte[] salt)
	{
		byte[] password = null;
		key.UseKey(delegate (byte[] bytes)
		{
			password = (byte[])bytes.Clone();
		});
		try
		{
			if (this.Kind == Positions.ContinuationKind.Rc4)
			{
				using (MD5 md5 = MD5.Create())
				{
					byte[] first = md5.ComputeHash(password);
					byte[] buffer = new byte[16 * (5 + SaltSize)];
					for (int i = 0; i < 16; i++)
					{
						Array.Copy(first, 0, buffer, i * (5 + SaltSize), 5);
						Array.Copy(salt, 0, buffer, i * (5 + SaltSize) + 5, SaltSize);
					}
					this.passwordHash = new byte[5];
					Array.Copy(md5.ComputeHash(buffer), this.passwordHash, 5);
				}
			}
			else
			{
				byte[] input = new byte[SaltSize + password.Length];
				Array.Copy(salt, input, SaltSize);
				Array.Copy(password, 0, input, SaltSize, password.Length);
				using (Sha1Hasher hasher = Sha1Hasher.Create())
				{
					this.passwordHash = hasher.ComputeHash(input);
				}
				Array.Clear(input, 0, input.Length);
			}
		}
		finally
		{
			Array.Clear(password, 0, password.Length);
		}
	}

	private byte[] HashVerifier(byte[] verifier)
	{
		if (this.Kind == Positions.ContinuationKind.Rc4)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(verifier);
			}
		}
		using (Sha1Hasher hasher = Sha1Hasher.Create())
		{
			return hasher.ComputeHash(verifier);
		}
	}

	/// <summary>
	/// The block key is the hash of the password hash followed by the block number. Rc4 uses all 16
	/// bytes of the MD5; Rc4CryptoApi uses keySize / 8 bytes of the SHA-1, padded with zeros to the
	/// 16 bytes the cipher takes.
	/// </summary>
	private IBufferWriter CreateCipher(int blockNumber)
	{
		byte[] input = new byte[this.passwordHash.Length + 4];
		Array.Copy(this.passwordHash, input, this.passwordHash.Length);
		ArrayUtil.WriteUInt32(input, this.passwordHash.Length, (uint)blockNumber);
		byte[] key = new byte[16];
		if (this.Kind == Positions.ContinuationKind.Rc4)
		{
			using (MD5 md5 = MD5.Create())
			{
				Array.Copy(md5.ComputeHash(input), key, 16);
			}
		}
		else
		{
			using (Sha1Hasher hasher = Sha1Hasher.Create())
			{
				Array.Copy(hasher.ComputeHash(input), key, this.keySize / 8);
			}
		}
		return new Rc4Cipher(key);
	}

	private static void ThrowUnsupported()
	{
		throw new IOException("Unsupported or invalid Excel encryption.");
	}
}
