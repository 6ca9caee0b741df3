/*
 * Reads and writes Open XML spreadsheet packages for a workbook, including packages wrapped in a
 * password-protected compound file. On load, OpenReadOnly opens a package. OpenEncryptedPackage
 * does the same after it checks the password and decrypts. LoadWorkbook then follows the package's
 * officeDocument relationship to the workbook part and passes readers for it and its theme, styles
 * and shared-strings parts to the Workbook2 constructor. On save, CreateWriter opens a new
 * package, and SaveWorkbook creates the workbook part, then drains a first-in-first-out queue of
 * part-writing tasks, where writing one part can enqueue more, and finally closes the package.
 * ReadEncryptionInfo and WriteEncryptionInfo share CreateAlgorithm, which turns a password and a
 * 16-byte salt into a Rijndael key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using SpreadsheetGear;
using SpreadsheetGear.Extensions;
using SpreadsheetGear.IO.Packaging;

/// <summary>
/// One instance serves either a single load or a single save. Its fields hold the open package, the
/// workbook part and counters used while naming new parts.
/// </summary>
internal class NameScope : IDisposable
{
    /// <summary>
    /// Created by the first QueueXmlPart or QueueStreamPart call. SaveWorkbook empties it in order.
    /// </summary>
    private Queue<PartWriteTask> pendingParts;
    /// <summary>
    /// Created on first use of PartEntries. Keyed by part Uri.
    /// </summary>
    private Dictionary<Uri, DrawingTypes.CatalogEntry> partEntries;
    /// <summary>
    /// Set only by CreateWriter. IsMacroEnabled compares it to the macro-enabled format, which
    /// picks the workbook content type on save.
    /// </summary>
    private FileFormat fileFormat;

    internal const string EncryptedPackage = "EncryptedPackage";
    internal const string EncryptionInfo = "EncryptionInfo";
    private IPackage package;
    private Stream sourceStream;
    private WorkbookContext workbookSet;
    private Workbook2 parentWorkbook;
    /// <summary>
    /// Filled in WriteWorkbook from CollectUsedIndices. While it is null, MapSheetId returns
    /// indexes unchanged.
    /// </summary>
    private int[] sharedStringMap;
    private BackgroundWorkQueue workQueue;
    private Uri workbookUri;
    private IPackagePart workbookPart;
    /// <summary>
    /// Incremented before use, so the first drawing part is numbered 1.
    /// </summary>
    private int drawingCount;
    private int chartCount;
    private ChartBuilder2 chartCache;
    private LayoutState drawingCache;
    private int[] sheetIndexes;
    internal TrackedListRegistry exportContext;

    /// <summary>
    /// Releases the package and the work queue, then sets both to null so a second call does
    /// nothing. The source stream is left open.
    /// </summary>
    public void Dispose()
    {
        if (package != null)
        {
            package.Dispose();
            package = null;
        }
        if (workQueue != null)
        {
            workQueue.Dispose();
            workQueue = null;
        }
    }

    internal CalculationSettings Kind
    {
        // Always returns the default settings, whatever the scope holds.
        get { return CalculationSettings.Default; }
    }

    internal Workbook2 Workbook
    {
        get { return parentWorkbook; }
        set { parentWorkbook = value; }
    }

    internal BackgroundWorkQueue Resources
    {
        get { return workQueue; }
    }

    internal IPackagePart WorkbookPart
    {
        get { return workbookPart; }
    }

    internal WorkbookContext Options
    {
        get { return workbookSet; }
    }

    /// <summary>
    /// On success the caller owns the returned scope and must dispose it. If any step throws, the
    /// queue and package made so far are released and the exception is rethrown, so nothing leaks.
    /// </summary>
    internal static NameScope CreateWriter(Stream stream, Workbook2 workbook, FileFormat fileFormat)
    {
        IPackage openedPackage = null;
        BackgroundWorkQueue queue = null;
        try
        {
            queue = new BackgroundWorkQueue();
            openedPackage = GetFactory().OpenPackage(stream, FileMode.Create, FileAccess.ReadWrite, workbook.GetCalcSettings());
            NameScope result = new NameScope(openedPackage, workbook.owningSet, queue, stream)
            {
                parentWorkbook = workbook,
                fileFormat = fileFormat
            };
            return result;
        }
        catch
        {
            if (queue != null)
            {
                queue.Dispose();
            }
            if (openedPackage != null)
            {
                openedPackage.Close();
            }
            throw;
        }
    }

    internal static bool HasZipSignature(byte[] data)
    {
        // Compares the first four bytes against fixed values. The caller must ensure data has at
        // least four elements; OpenEncryptedPackage checks data.Length first.
        return data[0] == 80 && data[1] == 75 && data[2] == 3 && data[3] == 4;
    }

    internal static NameScope OpenEncryptedPackage(CompoundFileReader compoundFile, CompoundStorage encryptionInfo, WorkbookContext context)
    {
        // Throws if the EncryptionInfo header is rejected or the password does not match, so the
        // decryptor is only built from a verified key.
        ICryptoTransform cryptoTransform = ReadEncryptionInfo(encryptionInfo, context.openPassword, context).CreateDecryptor();
        CompoundStorage stream = compoundFile.OpenStream("EncryptedPackage", 0);
        byte[] sizeBytes = new byte[8];
        // The stream begins with an 8-byte little-endian plaintext length, followed by the
        // ciphertext. For example, a stream of 1,032 bytes allows a size of at most 1,024.
        stream.Read(sizeBytes, 0, 8);
        long size = BitConverter.ToInt64(sizeBytes, 0);
        if (size < 0 || size > stream.Length - 8)
        {
            ThrowInvalidEncryption();
        }
        CryptoStream cryptoStream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read);
        // The size read above is the exact package length. Any cipher padding after it is left
        // unread.
        byte[] data = new byte[size];
        cryptoStream.Read(data, 0, data.Length);
        // Content that does not start with the expected signature yields null rather than an
        // exception.
        if (data.Length >= 4 && HasZipSignature(data))
        {
            return OpenReadOnly(new MemoryStream(data), context);
        }
        return null;
    }

    private static void ThrowInvalidEncryption()
    {
        throw new IOException("Unsupported or invalid Open XML encryption.");
    }

    private static SymmetricAlgorithm ReadEncryptionInfo(Stream stream, RecordSource key, WorkbookContext context)
    {
        // With no key supplied, Positions.DefaultKey is used, so files protected with that default
        // key open without a password.
        if (RecordSource.AreEqual(key, null))
        {
            key = Positions.DefaultKey;
        }
        long length = stream.Length;
        byte[] buffer = new byte[4];
        stream.Read(buffer, 0, 4);
        ushort majorVersion = BitConverter.ToUInt16(buffer, 0);
        ushort minorVersion = BitConverter.ToUInt16(buffer, 2);
        // The first four bytes hold two 16-bit version numbers. Major must be 3 or 4 and minor
        // must be 2; WriteEncryptionInfo writes 4 and 2.
        if ((majorVersion != 3 && majorVersion != 4) || minorVersion != 2)
        {
            ThrowInvalidEncryption();
        }
        stream.Read(buffer, 0, 4);
        uint flags = BitConverter.ToUInt32(buffer, 0);
        if (flags != 36u)
        {
            ThrowInvalidEncryption();
        }
        stream.Read(buffer, 0, 4);
        int headerSize = BitConverter.ToInt32(buffer, 0);
        // The header is at least 20 bytes, because five 32-bit fields are read from offsets 0 to
        // 16. It must also fit after the 12 bytes already read.
        if (headerSize < 20 || headerSize > length - 12)
        {
            ThrowInvalidEncryption();
        }
        byte[] header = new byte[headerSize];
        stream.Read(header, 0, headerSize);
        uint headerFlags = BitConverter.ToUInt32(header, 0);
        // The flags inside the header must repeat the 32-bit value read just before the header
        // size.
        if (flags != headerFlags)
        {
            ThrowInvalidEncryption();
        }
        if (BitConverter.ToUInt32(header, 4) != 0u)
        {
            ThrowInvalidEncryption();
        }
        uint algorithmId = BitConverter.ToUInt32(header, 8);
        // Three algorithm ids are accepted. The key-size check below ties each one to a single key
        // size.
        if (algorithmId != 26126u)
        {
            if (algorithmId != 26127u)
            {
                if (algorithmId != 26128u)
                {
                    ThrowInvalidEncryption();
                }
            }
        }
        if (BitConverter.ToUInt32(header, 12) != 32772u)
        {
            ThrowInvalidEncryption();
        }
        int keySize = BitConverter.ToInt32(header, 16);
        // The valid pairs are 128 bits with 26126, 192 with 26127 and 256 with 26128. Any other
        // size, or a mismatched pair, is rejected.
        if (keySize != 256)
        {
            if (keySize != 128)
            {
                if (keySize != 192)
                {
                    ThrowInvalidEncryption();
                }
                else
                {
                    if (algorithmId != 26127u)
                    {
                        ThrowInvalidEncryption();
                    }
                }
            }
            else
            {
                if (algorithmId != 26126u)
                {
                    ThrowInvalidEncryption();
                }
            }
        }
        else
        {
            if (algorithmId != 26128u)
            {
                ThrowInvalidEncryption();
            }
        }
        // The verifier block is whatever follows the 12 leading bytes and the header. With the
        // 140-byte header that WriteEncryptionInfo writes, a 224-byte stream gives 224 - 140 - 12
        // = 72, the only size accepted.
        int verifierSize = (int)length - headerSize - 12;
        byte[] verifier = new byte[verifierSize];
        stream.Read(verifier, 0, verifierSize);
        if (verifierSize != 72)
        {
            ThrowInvalidEncryption();
        }
        // Verifier layout: a salt size of 16 at offset 0, the salt at 4 to 19, the encrypted
        // verifier at 20 to 35, a hash size of 20 at 36 and the encrypted hash at 40 to 71.
        if (BitConverter.ToUInt32(verifier, 0) != 16u)
        {
            ThrowInvalidEncryption();
        }
        byte[] encryptedVerifier = new byte[16];
        Array.Copy(verifier, 20, encryptedVerifier, 0, 16);
        if (BitConverter.ToUInt32(verifier, 36) != 20u)
        {
            ThrowInvalidEncryption();
        }
        byte[] encryptedVerifierHash = new byte[32];
        Array.Copy(verifier, 40, encryptedVerifierHash, 0, 32);
        using (Sha1Hasher hasher = CreateHasher())
        {
            // Offset 4 points CreateAlgorithm at the salt inside the verifier block.
            SymmetricAlgorithm result = CreateAlgorithm(hasher, verifier, 4, key, keySize);
            ICryptoTransform cryptoTransform = result.CreateDecryptor();
            byte[] plainVerifier = new byte[16];
            byte[] plainVerifierHash = new byte[32];
            cryptoTransform.TransformBlock(encryptedVerifier, 0, 16, plainVerifier, 0);
            cryptoTransform.TransformBlock(encryptedVerifierHash, 0, 32, plainVerifierHash, 0);
            byte[] expectedHash = HashVerifier(hasher, plainVerifier);
            // Only as many bytes as the computed hash has are compared. The rest of the 32-byte
            // decrypted block is ignored. Any mismatch means a wrong password.
            for (int i = 0; i < expectedHash.Length; i++)
            {
                if (expectedHash[i] != plainVerifierHash[i])
                {
                    throw new InvalidOperationException(context.method_79().InvalidPasswordMessage);
                }
            }
            return result;
        }
    }

    private static Sha1Hasher CreateHasher()
    {
        return Sha1Hasher.Create();
    }

    private static byte[] DeriveKeyHash(Sha1Hasher hasher, byte[] input)
    {
        // The first hash is stored at offset 4 of a 24-byte buffer so that bytes 0 to 3 can carry
        // the loop counter.
        byte[] hash = hasher.ComputeHash(input);
        byte[] buffer = hasher.PadLastBlock(24);
        Array.Copy(hash, 0, buffer, 4, hash.Length);
        for (int i = 0; i < 50000; i++)
        {
            // Each of the 50,000 rounds writes the counter little-endian into bytes 0 to 3. For
            // example, i = 0x010203 gives 03, 02, 01, 00.
            buffer[0] = (byte)i;
            buffer[1] = (byte)(i >> 8);
            buffer[2] = (byte)(i >> 16);
            buffer[3] = (byte)(i >> 24);
            hasher.ResetAndDigest(24, buffer, 4);
        }
        // After the loop, the 20 bytes at offset 4 move to offset 0 and bytes 20 to 23 are zeroed
        // before the final digest into hash.
        Array.Copy(buffer, 4, buffer, 0, 20);
        buffer[23] = 0;
        buffer[22] = 0;
        buffer[21] = 0;
        buffer[20] = 0;
        hasher.ResetAndDigest(24, hash, 0);
        return hash;
    }

    private static byte[] HashVerifier(Sha1Hasher hasher, byte[] verifier)
    {
        return hasher.ComputeHash(verifier);
    }

    private static SymmetricAlgorithm CreateAlgorithm(Sha1Hasher hasher, byte[] salt, int offset, RecordSource key, int keySize)
    {
        KeyDerivationState state = new KeyDerivationState();
        state.salt = salt;
        state.offset = offset;
        state.hashProvider = hasher;
        state.derivedKey = null;
        // UseKey must call OnKeyReady before it returns, because derivedKey is read right after
        // and is null until then.
        key.UseKey(new RecordSource.KeyCallback(state.OnKeyReady));
        byte[] innerPad = new byte[]
        {
            54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
            54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
            54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
            54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54
        };
        // Each derived-key byte is XORed into the front of the 64-byte block. Bytes past the key's
        // length keep their fixed value.
        for (int i = 0; i < state.derivedKey.Length; i++)
        {
            innerPad[i] ^= state.derivedKey[i];
        }
        byte[] outerPad = new byte[]
        {
            92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
            92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
            92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
            92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92
        };
        for (int j = 0; j < state.derivedKey.Length; j++)
        {
            outerPad[j] ^= state.derivedKey[j];
        }
        // The block is twice the derived key's length. The code assumes the two hashes fit into
        // it; keyBytes then takes its first keySize / 8 bytes, 16 for 128 bits and 32 for 256.
        byte[] combined = new byte[state.derivedKey.Length * 2];
        byte[] innerHash = state.hashProvider.ComputeHash(innerPad);
        byte[] outerHash = state.hashProvider.ComputeHash(outerPad);
        Array.Copy(innerHash, combined, innerHash.Length);
        Array.Copy(outerHash, 0, combined, innerHash.Length, outerHash.Length);
        byte[] keyBytes = new byte[keySize / 8];
        Array.Copy(combined, keyBytes, keySize / 8);
        Rijndael rijndael = Rijndael.Create();
        rijndael.KeySize = keySize;
        rijndael.Key = keyBytes;
        // ECB with no padding: callers must pass whole cipher blocks. The verifier code uses 16
        // and 32 bytes, and EncryptedPackageWriter pads the package with zeros.
        rijndael.Mode = CipherMode.ECB;
        rijndael.Padding = PaddingMode.None;
        return rijndael;
    }

    private static SymmetricAlgorithm WriteEncryptionInfo(Stream stream, RecordSource key)
    {
        byte[] buffer = new byte[4];
        // Writes version 4.2 as two little-endian 16-bit values, which ReadEncryptionInfo accepts.
        buffer[0] = 4;
        buffer[2] = 2;
        stream.Write(buffer, 0, 4);
        buffer[0] = 36;
        buffer[2] = 0;
        stream.Write(buffer, 0, 4);
        // Header size is 140 bytes. The verifier brings the stream to 12 + 140 + 72 = 224 bytes.
        buffer[0] = 140;
        stream.Write(buffer, 0, 4);
        byte[] header = new byte[140];
        // Little-endian fields that match ReadEncryptionInfo's checks: flags 36 at offset 0,
        // algorithm 14 + 102 * 256 = 26126 at offset 8, 4 + 128 * 256 = 32772 at offset 12, and
        // key size 128 at offset 16, the size that algorithm id requires.
        header[0] = 36;
        header[8] = 14;
        header[9] = 102;
        header[12] = 4;
        header[13] = 128;
        header[16] = 128;
        header[20] = 24;
        string text = "Microsoft Enhanced RSA and AES Cryptographic Provider";
        // Each character is written as two bytes, low byte first, starting at offset 32. The 53
        // characters fill offsets 32 to 137, and bytes 138 and 139 stay zero.
        for (int i = 0; i < text.Length; i++)
        {
            header[32 + i * 2] = (byte)text[i];
        }
        stream.Write(header, 0, header.Length);
        byte[] verifier = new byte[72];
        SymmetricAlgorithm result;
        using (Sha1Hasher hasher = CreateHasher())
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        {
            verifier[0] = 16;
            byte[] salt = new byte[16];
            // A fresh random salt and verifier are drawn on every save, so two saves with the same
            // password produce different EncryptionInfo bytes.
            random.GetBytes(salt);
            Array.Copy(salt, 0, verifier, 4, 16);
            byte[] plainVerifier = new byte[16];
            random.GetBytes(plainVerifier);
            byte[] plainVerifierHash = new byte[32];
            result = CreateAlgorithm(hasher, salt, 0, key, 128);
            ICryptoTransform cryptoTransform = result.CreateEncryptor();
            byte[] encryptedVerifier = new byte[16];
            byte[] encryptedVerifierHash = new byte[32];
            byte[] hash = hasher.ComputeHash(plainVerifier);
            // The hash is copied into a zeroed 32-byte block, so it can be encrypted as two whole
            // 16-byte cipher blocks.
            Array.Copy(hash, 0, plainVerifierHash, 0, hash.Length);
            cryptoTransform.TransformBlock(plainVerifier, 0, 16, encryptedVerifier, 0);
            cryptoTransform.TransformBlock(plainVerifierHash, 0, 32, encryptedVerifierHash, 0);
            Array.Copy(encryptedVerifier, 0, verifier, 20, 16);
            verifier[36] = 20;
            Array.Copy(encryptedVerifierHash, 0, verifier, 40, 32);
        }
        stream.Write(verifier, 0, verifier.Length);
        return result;
    }

    /// <summary>
    /// Unlike CreateWriter, any failure is swallowed after cleanup and null is returned, so callers
    /// must test for null.
    /// </summary>
    internal static NameScope OpenReadOnly(Stream stream, WorkbookContext context)
    {
        IPackage openedPackage = null;
        BackgroundWorkQueue queue = null;
        try
        {
            queue = new BackgroundWorkQueue();
            openedPackage = GetFactory().OpenPackage(stream, FileMode.Open, FileAccess.Read, context.method_79());
            NameScope result = new NameScope(openedPackage, context, queue, stream);
            return result;
        }
        catch
        {
            if (queue != null)
            {
                queue.Dispose();
            }
            if (openedPackage != null)
            {
                openedPackage.Close();
            }
            return null;
        }
    }

    internal static ElementReader CreateWritePart(string name, Workbook2 workbook)
    {
        // The scope has no package, work queue or source stream, so members such as GetPackagePart
        // or OpenPartReader cannot be used through it.
        return new ElementReader(new NameScope(null, workbook.owningSet, null, null)
        {
            parentWorkbook = workbook
        }, name);
    }

    /// <summary>
    /// A reader over one XML part held in memory, with no package (the default theme).
    /// </summary>
    internal static ElementReader CreatePartReader(System.IO.Stream stream, Workbook2 workbook)
    {
        return new ElementReader(new NameScope(null, workbook.owningSet, null, null)
        {
            parentWorkbook = workbook
        }, null, stream);
    }

    internal bool TryParseDouble(string text, out double value)
    {
        return XmlReaderWrapper.TryParseDouble(text, out value);
    }

    internal ElementReader OpenPartReader()
    {
        // LoadWorkbookPart must have found the workbook part first, otherwise workbookPart is null
        // here.
        Stream stream = new BufferedPipeStream(workbookPart.GetStreamReader(), false, workQueue, sourceStream);
        return new ElementReader(this, workbookPart, stream);
    }

    internal IPackagePart GetPackagePart(Uri uri)
    {
        return package.GetPart(uri);
    }

    internal void LoadWorkbookPart()
    {
        // Resolves the officeDocument relationship against the package root. If there is no such
        // relationship, workbookPart stays null and LoadWorkbook reports a corrupt document.
        IPackageRelationship packageRelationship = package.GetRelationshipByType(OfficeDocumentRelationshipType);
        if (packageRelationship != null)
        {
            workbookUri = package.ResolvePartUri(new Uri("/", UriKind.Relative), packageRelationship.TargetUri);
            workbookPart = package.GetPart(workbookUri);
        }
    }

    internal Workbook2 LoadWorkbook(WorkbookContext context, string name, bool readVba)
    {
        LoadWorkbookPart();
        if (workbookPart != null)
        {
            bool macroEnabled = false;
            // The assignment inside the condition runs only when the first comparison fails, so
            // macroEnabled is true only for the macro-enabled content type. Any other content type
            // falls through to ThrowCorruptDocument.
            if (workbookPart.ContentType == WorkbookContentType || (macroEnabled = workbookPart.ContentType == MacroWorkbookContentType))
            {
                ElementReader themeReader = OpenRelatedPart(workbookPart, ThemeRelationshipType);
                ElementReader stylesReader = OpenRelatedPart(workbookPart, StylesRelationshipType);
                ElementReader sharedStringsReader = OpenRelatedPart(workbookPart, SharedStringsRelationshipType);
                Stream vbaStream = null;
                if (macroEnabled)
                {
                    // For a macro-enabled part, context.ReadVBA overrides the readVba argument
                    // when it is false. For other parts, readVba passes through unchanged.
                    if (context.ReadVBA)
                    {
                        vbaStream = OpenRelatedStream(workbookPart, VbaProjectRelationshipType);
                    }
                    else
                    {
                        readVba = false;
                    }
                }
                ElementReader workbookReader = OpenPartReader();
                Workbook2 result;
                try
                {
                    result = new Workbook2(context, name, readVba, workbookReader, themeReader, stylesReader, sharedStringsReader, vbaStream, macroEnabled);
                }
                finally
                {
                    if (themeReader != null)
                    {
                        themeReader.Dispose();
                    }
                    if (stylesReader != null)
                    {
                        stylesReader.Dispose();
                    }
                    if (sharedStringsReader != null)
                    {
                        sharedStringsReader.Dispose();
                    }
                    if (workbookReader != null)
                    {
                        workbookReader.Dispose();
                    }
                }
                return result;
            }
        }
        ThrowCorruptDocument();
        return null;
    }

    internal Stream OpenRelatedStream(IPackagePart part, string relationshipType)
    {
        // A missing relationship returns null. A relationship whose target part is absent is
        // treated as corruption and throws.
        IPackageRelationship packageRelationship = part.GetRelationshipByType(relationshipType);
        if (packageRelationship != null)
        {
            Uri uri = package.ResolvePartUri(part.Uri, packageRelationship.TargetUri);
            part = package.GetPart(uri);
            if (part != null)
            {
                return part.GetStreamReader();
            }
            ThrowCorruptDocument();
        }
        return null;
    }

    internal ElementReader OpenRelatedPart(IPackagePart part, string relationshipType)
    {
        IPackageRelationship packageRelationship = part.GetRelationshipByType(relationshipType);
        if (packageRelationship != null)
        {
            Uri uri = package.ResolvePartUri(part.Uri, packageRelationship.TargetUri);
            part = package.GetPart(uri);
            if (part != null)
            {
                Stream stream = new BufferedPipeStream(part.GetStreamReader(), false, workQueue, sourceStream);
                return new ElementReader(this, part, stream);
            }
            ThrowCorruptDocument();
        }
        return null;
    }

    internal Uri ResolvePartUri(Uri sourceUri, Uri targetUri)
    {
        return package.ResolvePartUri(sourceUri, targetUri);
    }

    internal ElementReader OpenRelationshipPart(IPackagePart part, string relationshipId, out IPackagePart relatedPart)
    {
        // Unlike OpenRelatedPart, the relationship id must exist. GetRelationship's result is used
        // without a null check.
        IPackageRelationship packageRelationship = part.GetRelationship(relationshipId);
        Uri uri = package.ResolvePartUri(part.Uri, packageRelationship.TargetUri);
        part = package.GetPart(uri);
        relatedPart = part;
        if (part != null)
        {
            Stream stream = new BufferedPipeStream(part.GetStreamReader(), false, workQueue, sourceStream);
            return new ElementReader(this, part, stream);
        }
        ThrowCorruptDocument();
        return null;
    }

    internal IPackageRelationship FindRelationship(IPackagePart part, string relationshipId)
    {
        return part.GetRelationship(relationshipId);
    }

    internal int GetSheetIndex(int index)
    {
        return sheetIndexes[index];
    }

    internal void ThrowCorruptDocument()
    {
        throw new IOException("Corrupt OpenXML document.");
    }

    internal void ThrowIoError(string message)
    {
        throw new IOException(message);
    }

    internal void ThrowUnsupportedDocument()
    {
        throw new IOException("Unsupported OpenXML document.");
    }

    internal void SaveWorkbook()
    {
        // The calculation context's parent points at this scope only while saving. The finally
        // block clears it, along with the context, even if writing fails.
        workbookSet.calcEngine.Context.State.set_Parent(this);
        try
        {
            parentWorkbook.AttachChartWriter(this);
            // The workbook is always written as xl/workbook.xml with relationship id rId1 from the
            // package root.
            workbookUri = package.CreatePartUri(new Uri(WorkbookFolder + "workbook.xml", UriKind.Relative));
            package.CreateRelationship(workbookUri, OfficeDocumentRelationshipType, "rId1");
            workbookPart = package.CreatePart(workbookUri, IsMacroEnabled() ? MacroWorkbookContentType : WorkbookContentType);
            QueueXmlPart(workbookPart, WriteWorkbook);
            // Count is checked on every pass, so tasks queued while another part is being written,
            // such as the sheets queued by WriteWorkbook, are also written before the package is
            // closed.
            while (pendingParts.Count != 0)
            {
                pendingParts.Dequeue().WritePart(this);
            }
            package.Close();
        }
        finally
        {
            parentWorkbook.DetachChartWriter();
            workbookSet.calcEngine.Context.State.set_Parent(null);
            workbookSet.calcEngine.Context.State.set_Context(null);
        }
    }

    internal IPackagePart CreatePackagePart(string partName, string contentType)
    {
        Uri partUri = new Uri(partName, UriKind.Relative);
        return package.CreatePart(partUri, contentType);
    }

    internal void QueueXmlPart(IPackagePart part, Action<ElementWriter2> write)
    {
        if (pendingParts == null)
        {
            // Initial capacity 1 because the first task queued is usually just the workbook part,
            // and the queue grows as parts add more.
            pendingParts = new Queue<PartWriteTask>(1);
        }
        pendingParts.Enqueue(new XmlPartWriteTask(part, write));
    }

    internal void QueueStreamPart(IPackagePart part, Action<Stream> write)
    {
        if (pendingParts == null)
        {
            pendingParts = new Queue<PartWriteTask>(1);
        }
        pendingParts.Enqueue(new StreamPartWriteTask(part, write));
    }

    internal void QueueRelatedXmlPart(IPackagePart part, string partName, string relationshipType, string contentType, string relationshipId, Action<ElementWriter2> write)
    {
        // The relationship and the new part are created now, but the content is written only when
        // SaveWorkbook dequeues the task.
        IPackagePart relatedPart = part.CreateRelatedPart(partName, relationshipType, contentType, relationshipId);
        QueueXmlPart(relatedPart, write);
    }

    internal void QueueRelatedStreamPart(IPackagePart part, string partName, string relationshipType, string contentType, string relationshipId, Action<Stream> write)
    {
        IPackagePart relatedPart = part.CreateRelatedPart(partName, relationshipType, contentType, relationshipId);
        QueueStreamPart(relatedPart, write);
    }

    internal string CreateRelationshipId(int index)
    {
        // Turns a zero-based index into a one-based id, for example 0 gives "rId1".
        return "rId" + (index + 1);
    }

    private NameScope(IPackage package, WorkbookContext workbookSet, BackgroundWorkQueue workQueue, Stream sourceStream)
    {
        this.package = package;
        this.workbookSet = workbookSet;
        this.workQueue = workQueue;
        this.sourceStream = sourceStream;
    }

    private static SpreadsheetGear.Extensions.Factory GetFactory()
    {
        SpreadsheetGear.Extensions.Factory factory = SpreadsheetGear.Extensions.Factory.GetFactory();
        if (factory == null)
        {
            // Reading and writing packages depend on that extension factory, so its absence is
            // reported here before any stream is touched.
            throw new InvalidOperationException("Unable to read and write Open XML workbooks because SpreadsheetGear.Extensions.Dotnet3.dll can not be loaded.");
        }
        return factory;
    }

    internal Dictionary<Uri, DrawingTypes.CatalogEntry> PartEntries
    {
        get
        {
            // Created lazily, so a scope that never reaches this property allocates no dictionary.
            if (this.partEntries == null)
            {
                this.partEntries = new Dictionary<Uri, DrawingTypes.CatalogEntry>();
            }
            return this.partEntries;
        }
    }

    internal FileFormat FileFormat
    {
        get { return this.fileFormat; }
    }

    internal bool IsMacroEnabled()
    {
        FileFormat format = this.fileFormat;
        return format == FileFormat.OpenXMLWorkbookMacroEnabled;
    }

    internal int MapSheetId(int index)
    {
        // Before WriteWorkbook fills the map, or when no map was produced, indexes map to
        // themselves.
        if (sharedStringMap == null)
        {
            return index;
        }
        return sharedStringMap[index];
    }

    internal ChartBuilder2 ChartCache
    {
        get
        {
            if (chartCache == null)
            {
                chartCache = new ChartBuilder2();
            }
            return chartCache;
        }
    }

    internal LayoutState DrawingCache
    {
        get
        {
            if (drawingCache == null)
            {
                drawingCache = new LayoutState();
            }
            return drawingCache;
        }
    }

    internal string NextDrawingPartName()
    {
        string[] parts = new string[]
        {
            WorkbookFolder,
            "drawings/drawing",
            null,
            null
        };
        int index = 2;
        NameScope scope = this;
        // The counter is bumped before it is formatted, so successive calls give
        // xl/drawings/drawing1.xml, drawing2.xml and so on. Chart names below follow the same
        // pattern.
        int count = drawingCount + 1;
        scope.drawingCount = count;
        parts[index] = count.ToString();
        parts[3] = ".xml";
        return string.Concat(parts);
    }

    internal string NextChartPartName()
    {
        string[] parts = new string[]
        {
            WorkbookFolder,
            "charts/chart",
            null,
            null
        };
        int index = 2;
        NameScope scope = this;
        int count = chartCount + 1;
        scope.chartCount = count;
        parts[index] = count.ToString();
        parts[3] = ".xml";
        return string.Concat(parts);
    }

    internal int[] SheetIndexes
    {
        get { return sheetIndexes; }
        set { sheetIndexes = value; }
    }

    private static string AddName(NameTable nameTable, string name)
    {
        return nameTable.Add(name);
    }

    internal static XmlReaderSettings CreateXmlReaderSettings()
    {
        // All readers built from these settings share one name table preloaded with the namespace
        // strings. Several constants have the same value; NameTable.Add returns the existing atom,
        // so the repeats add no entries.
        NameTable nameTable = new NameTable();
        AddName(nameTable, ChartNamespace);
        AddName(nameTable, DrawingNamespace);
        AddName(nameTable, MarkupCompatibilityNamespace);
        AddName(nameTable, SpreadsheetDrawingNamespace);
        AddName(nameTable, SpreadsheetMlNamespace);
        AddName(nameTable, ContentTypesNamespace);
        AddName(nameTable, PackageRelationshipsNamespace);
        AddName(nameTable, RelationshipsNamespace);
        AddName(nameTable, SpreadsheetMlNamespaceTwo);
        AddName(nameTable, SpreadsheetMlNamespaceThree);
        AddName(nameTable, DrawingMainNamespace);
        AddName(nameTable, SpreadsheetMlNamespaceFour);
        AddName(nameTable, SpreadsheetMlNamespaceFive);
        return new XmlReaderSettings
        {
            NameTable = nameTable
        };
    }

    private void WriteWorkbook(ElementWriter2 writer)
    {
        // CreateRelationshipId(i) below gives sheet i the id rId(i + 1), so N sheets use rId1 to
        // rIdN. The writer is passed N + 1.
        writer.SetRelId(Workbook.GetSheetCount() + 1);
        writer.AddPartWithNewId(workbookPart, WorkbookFolder + "theme/theme1.xml", ThemeRelationshipType, ThemeContentType, new Action<ElementWriter2>(parentWorkbook.WriteTheme));
        writer.AddPartWithNewId(workbookPart, WorkbookFolder + "styles.xml", StylesRelationshipType, StylesContentType, new Action<ElementWriter2>(parentWorkbook.WriteStyleSheet));
        NameScope.SharedStringsState state = new NameScope.SharedStringsState();
        state.owner = this;
        state.stringCount = 0;
        state.uniqueCount = 0u;
        // The returned map becomes sharedStringMap for MapSheetId. The two counts are stored in
        // the state object, so the delegate can use them later when the queued part is written.
        sharedStringMap = Workbook.GetVbaReaderState().CollectUsedIndices(ref state.stringCount, ref state.uniqueCount);
        // No strings means no shared-strings part and no relationship to it.
        if (state.stringCount != 0)
        {
            writer.AddPartWithNewId(workbookPart, WorkbookFolder + "sharedStrings.xml", SharedStringsRelationshipType, SharedStringsContentType, new Action<ElementWriter2>(state.WriteSharedStrings));
        }
        // A VBA project is written only when the save format is macro-enabled. A workbook holding
        // VBA that is saved in another format drops it.
        if (IsMacroEnabled() && parentWorkbook.HasVbaProject())
        {
            writer.AddStreamPart(workbookPart, WorkbookFolder + "vbaProject.bin", VbaProjectRelationshipType, VbaProjectContentType, new Action<Stream>(parentWorkbook.WriteVbaProject));
        }
        int worksheetCount = 0;
        int chartsheetCount = 0;
        // Worksheets and chart sheets are numbered separately, but the relationship id uses the
        // overall index. For example, [worksheet, chart, worksheet] becomes worksheets/sheet1.xml
        // as rId1, chartsheets/sheet1.xml as rId2 and worksheets/sheet2.xml as rId3.
        for (int i = 0; i < Workbook.GetSheetCount(); i++)
        {
            string folder;
            string number;
            string relationshipType;
            string contentType;
            Action<ElementWriter2> action;
            switch (parentWorkbook.GetSheetByIndex(i).Type)
            {
                case SheetType.Chart:
                    folder = "chartsheets/sheet";
                    number = (++chartsheetCount).ToString();
                    relationshipType = ChartsheetRelationshipType;
                    contentType = ChartsheetContentType;
                    action = new Action<ElementWriter2>(parentWorkbook.GetSheetByIndex(i).WriteChartsheet);
                    break;
                case SheetType.VisualBasicModule:
                    // VBA module sheets get no part, yet their index still uses an rId number, so
                    // the ids can have gaps.
                    continue;
                default:
                    folder = "worksheets/sheet";
                    number = (++worksheetCount).ToString();
                    relationshipType = WorksheetRelationshipType;
                    contentType = WorksheetContentType;
                    action = new Action<ElementWriter2>(parentWorkbook.GetSheetByIndex(i).WriteWorksheet);
                    break;
            }
            QueueRelatedXmlPart(workbookPart, WorkbookFolder + folder + number + ".xml", relationshipType, contentType, CreateRelationshipId(i), action);
        }
        // The workbook's own XML is written last, after every related part has been queued.
        parentWorkbook.WriteWorkbookPart(writer);
    }

    internal const string ChartContentType = "application/vnd.openxmlformats-officedocument.drawingml.chart+xml";

    internal const string ChartsheetContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.chartsheet+xml";

    internal const string DrawingContentType = "application/vnd.openxmlformats-officedocument.drawing+xml";

    internal const string EmfContentType = "image/x-emf";

    internal const string ExternalLinkContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml";

    internal const string JpegContentType = "image/jpeg";

    internal const string PngContentType = "image/png";

    internal const string RelationshipsContentType = "application/vnd.openxmlformats-package.relationships+xml";

    internal const string SharedStringsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml";
    internal const string StylesContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml";
    internal const string ThemeContentType = "application/vnd.openxmlformats-officedocument.theme+xml";
    internal const string VbaProjectContentType = "application/vnd.ms-office.vbaProject";
    internal const string XmlContentType = "application/xml";
    internal const string WmfContentType = "image/x-wmf";
    internal const string WorkbookContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml";
    internal const string MacroWorkbookContentType = "application/vnd.ms-excel.sheet.macroEnabled.main+xml";
    internal const string BinaryMacroWorkbookContentType = "application/vnd.ms-excel.sheet.binary.macroEnabled.main";
    internal const string WorksheetContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml";
    internal const string ChartRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart";
    internal const string ChartsheetRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chartsheet";
    internal const string DrawingRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing";
    internal const string ExternalLinkStartupRelationshipType = "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlStartup";
    internal const string ExternalLinkPathMissingRelationshipType = "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlPathMissing";
    internal const string ExternalLinkPathRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath";
    internal const string ExternalLinkLibraryRelationshipType = "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlLibrary";
    internal const string ExternalLinkRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLink";
    internal const string ImageRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image";
    internal const string HyperlinkRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";
    internal const string OleObjectRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject";
    internal const string SharedStringsRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";
    internal const string StylesRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
    internal const string ThemeRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme";
    internal const string VbaProjectRelationshipType = "http://schemas.microsoft.com/office/2006/relationships/vbaProject";
    internal const string OfficeDocumentRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

    internal const string WorksheetRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";

    /// <summary>
    /// Prefix for every part name this class builds.
    /// </summary>
    internal static readonly string WorkbookFolder = "xl/";

    internal static readonly string ChartNamespace = "http://schemas.openxmlformats.org/drawingml/2006/chart";

    internal static readonly string SpreadsheetNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    internal static readonly string DrawingNamespace = "http://schemas.openxmlformats.org/drawingml/2006/main";

    internal static readonly string MarkupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    internal static readonly string SpreadsheetDrawingNamespace = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";

    internal static readonly string SpreadsheetMlNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    internal static readonly string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

    internal static readonly string ContentTypesNamespace = "http://schemas.openxmlformats.org/package/2006/content-types";

    internal static readonly string PackageRelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";

    internal static readonly string SpreadsheetMlNamespaceTwo = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    internal static readonly string SpreadsheetMlNamespaceThree = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    internal static readonly string DrawingMainNamespace = "http://schemas.openxmlformats.org/drawingml/2006/main";

    internal static readonly string SpreadsheetMlNamespaceFour = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    internal static readonly string SpreadsheetMlNamespaceFive = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    /// <summary>
    /// Writes an encrypted package into a new compound file on the given stream. The EncryptionInfo
    /// stream and the cipher are set up once, either by Run or by the first WriteEncrypted.
    /// </summary>
    internal class EncryptedPackageWriter : IInitializable
    {
        private Stream stream;

        private RecordSource key;

        private CompoundFileReader compoundFile;

        private ICryptoTransform encryptor;

        private CompoundStorage packageStream;

        private CryptoStream cryptoStream;

        /// <summary>
        /// Volatile so that Run can test it without the lock. EnsureInitialized checks it again
        /// under the lock.
        /// </summary>
        private volatile bool initialized;

        internal EncryptedPackageWriter(Stream stream, RecordSource key)
        {
            this.stream = stream;
            this.key = key;
        }

        internal void EnsureInitialized()
        {
            NameScope.EncryptedPackageWriter writer = this;
            // Locking on the instance makes a concurrent Run and WriteEncrypted build the compound
            // file only once.
            lock (writer)
            {
                if (!initialized)
                {
                    initialized = true;
                    compoundFile = CompoundFileReader.Create(stream);
                    CompoundStorage infoStream = compoundFile.CreateStream("EncryptionInfo", 0);
                    SymmetricAlgorithm symmetricAlgorithm = NameScope.WriteEncryptionInfo(infoStream, key);
                    // EncryptionInfo is closed before the package stream is created, so its bytes
                    // are complete first.
                    infoStream.Close();
                    encryptor = symmetricAlgorithm.CreateEncryptor();
                    packageStream = compoundFile.CreateStream("EncryptedPackage", 0);
                    cryptoStream = new CryptoStream(packageStream, encryptor, CryptoStreamMode.Write);
                }
            }
        }

        internal void WriteEncrypted(ChunkStream2 content)
        {
            EnsureInitialized();
            // The 8-byte plaintext length goes to the package stream directly, ahead of the cipher
            // stream, matching what OpenEncryptedPackage reads before decrypting.
            byte[] bytes = BitConverter.GetBytes(content.Length);
            packageStream.Write(bytes, 0, 8);
            long length = content.Length;
            content.WriteContentsTo(cryptoStream, true);
            // Zero-fills to a whole block, because the cipher uses no padding. With a 16-byte
            // block, a 100-byte package gives 16 - 4 = 12 zero bytes, and a 96-byte package gives
            // 16, which means none.
            int padding = 16 - (int)(length % encryptor.InputBlockSize);
            if (padding < 16)
            {
                while (padding > 0)
                {
                    cryptoStream.WriteByte(0);
                    padding--;
                }
            }
            // Closing the cipher stream flushes the last block before the compound file is
            // committed.
            cryptoStream.Close();
            compoundFile.Commit();
        }

        void IInitializable.Run()
        {
            if (!initialized)
            {
                EnsureInitialized();
            }
        }
    }

    /// <summary>
    /// A queued part and the callback that fills it. SaveWorkbook calls WritePart once, in the
    /// order of queueing.
    /// </summary>
    private abstract class PartWriteTask
    {
        protected IPackagePart part;
        internal abstract void WritePart(NameScope scope);

        internal PartWriteTask(IPackagePart part)
        {
            this.part = part;
        }
    }

    private class XmlPartWriteTask : PartWriteTask
    {
        private Action<ElementWriter2> action;

        internal XmlPartWriteTask(IPackagePart part, Action<ElementWriter2> action)
            : base(part)
        {
            this.action = action;
        }

        internal override void WritePart(NameScope scope)
        {
            // The XML writer is disposed before FinishCreatingStream, so all buffered output
            // reaches the part first.
            Stream stream = new BufferedPipeStream(part.CreateStream(), true, scope.workQueue, scope.sourceStream);
            using (ElementWriter2 writer = new ElementWriter2(scope, part, XmlWriter.Create(stream), stream, 1))
            {
                action(writer);
            }
            part.FinishCreatingStream();
        }
    }

    private class StreamPartWriteTask : NameScope.PartWriteTask
    {
        private Action<Stream> action;

        internal StreamPartWriteTask(IPackagePart part, Action<Stream> action)
            : base(part)
        {
            this.action = action;
        }

        internal override void WritePart(NameScope scope)
        {
            // Binary parts get the raw part stream, with no XML writer or buffering.
            using (Stream stream = part.CreateStream())
            {
                action(stream);
            }
            part.FinishCreatingStream();
        }
    }

    /// <summary>
    /// Carries the salt and hasher into the key callback and holds its result for CreateAlgorithm.
    /// </summary>
    private sealed class KeyDerivationState
    {
        public byte[] salt;

        public int offset;

        public byte[] derivedKey;

        public Sha1Hasher hashProvider;

        internal void OnKeyReady(byte[] key)
        {
            // Input is the 16 salt bytes from offset followed by the key bytes. It is cleared
            // after hashing so the plain key does not stay in this buffer.
            byte[] input = new byte[16 + key.Length];
            Array.Copy(salt, offset, input, 0, 16);
            Array.Copy(key, 0, input, 16, key.Length);
            derivedKey = NameScope.DeriveKeyHash(hashProvider, input);
            Array.Clear(input, 0, input.Length);
        }
    }

    /// <summary>
    /// Keeps the counts from WriteWorkbook until the queued shared-strings part is written.
    /// </summary>
    private sealed class SharedStringsState
    {
        public int stringCount;

        public uint uniqueCount;

        public NameScope owner;

        internal void WriteSharedStrings(ElementWriter2 writer)
        {
            owner.parentWorkbook.GetVbaReaderState().WriteSharedStrings(writer, stringCount, uniqueCount);
        }
    }
}
