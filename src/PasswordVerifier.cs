using System;

/// <summary>
/// The 16-bit password verifier that sheet and workbook protection store.
/// </summary>
internal static class PasswordVerifier
{
    /// <summary>
    /// The verifier of the password held by key: over the characters from last to first, the
    /// value is rotated left by one within 15 bits and the character is XORed in; the result is
    /// XORed with the length and 0xCE4B. With lowBytes set each character counts only with its
    /// low byte.
    /// </summary>
    internal static int ComputeVerifier(RecordSource key, bool lowBytes)
    {
        int verifier = 0;
        key.UseKey(delegate(byte[] bytes)
        {
            int length = bytes.Length / 2;
            for (int i = length - 1; i >= 0; i--)
            {
                int c = lowBytes ? bytes[i * 2] : bytes[i * 2] | bytes[i * 2 + 1] << 8;
                verifier = ((verifier & 0x4000) != 0 ? 1 : 0) | ((verifier << 1) & 0x7FFF);
                verifier ^= c;
            }
            verifier = ((verifier & 0x4000) != 0 ? 1 : 0) | ((verifier << 1) & 0x7FFF);
            verifier ^= length ^ 0xCE4B;
        });
        return verifier;
    }
}
