/*
 * Stores drawing-shape formatting as a sorted, sparse list of numbered 32-bit properties, and
 * converts that list to and from a binary chunk stream and higher-level fill and line objects.
 * PropertyBag holds one entry: a header with a 14-bit id and complex or blip flags, a raw 32-bit
 * value, and optional payload bytes or a shared catalog entry. GradientStopOps is the list itself.
 * It keeps entries ordered by id through binary search, drops any value equal to the default that
 * GroupInfo supplies for that id, and builds FillFormat2 and LineFormat2 views lazily, which Flush
 * writes back into the list. Its Serializer reads all fixed 6-byte entries of a chunk before their
 * payloads, and writes entries split over up to three chunk kinds according to GroupInfo's id
 * bounds and bit masks. Color values pass through XlsColorStop, which tells RGB, palette and
 * scheme references apart and follows scheme references to other properties of the same list.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal class PropertyBag
{
  /// <summary>
  /// Flag bit marking a stored color as a palette index rather than RGB. ToPaletteRef(5) yields
  /// 0x08000005, and ToColor treats a value as a palette reference only when its whole top byte
  /// equals this flag.
  /// </summary>
  internal static uint PaletteFlag;

  /// <summary>
  /// Packs the 14-bit property id with the complex and blip-reference flags in its top two bits.
  /// Being a struct, it is copied by value into every clone.
  /// </summary>
  private PropertyHeader header;

  /// <summary>
  /// The 32-bit payload. It is a plain number, a 16.16 fixed value, packed booleans with their used
  /// markers in the high half, or a color reference; for complex entries it is the byte length of
  /// data.
  /// </summary>
  private uint rawValue;

  /// <summary>
  /// Holds null, a byte[] payload for complex entries, or a DrawingTypes.CatalogEntry for blip
  /// references. Clone and the serializer choose their path by its runtime type.
  /// </summary>
  private object data;

  /// <summary>
  /// Indexed directly by the numeric id. Sized 1990 so that every id up to LastId (0x7C5, which is
  /// 1989) fits. Slots for unregistered ids hold a zeroed PropertyInfo whose kind reads as Type00.
  /// </summary>
  internal static PropertyInfo[] propertyInfos;

  /// <summary>
  /// Shared default entries that GradientStopOps.Get returns for ids absent from a list. They are
  /// filled here by Register and lazily by GradientStopOps.GetDefault, so a result of Get whose
  /// IsDefault is true must not be modified: every list would see the change.
  /// </summary>
  internal static Dictionary<LinePropertyId, DefaultProperty> defaults;

  /// <summary>
  /// Leaves rawValue at zero and both header flags clear. InsertNew uses this and then lets the
  /// caller store the value.
  /// </summary>
  internal PropertyBag(LinePropertyId id)
  {
    this.header.SetId(id);
  }

  internal PropertyBag(LinePropertyId id, uint value)
  {
    this.header.SetId(id);
    this.rawValue = value;
  }

  /// <summary>
  /// Marks the header as a blip reference so that Release and the serializer treat data as a
  /// catalog entry. The entry's reference count is not changed here.
  /// </summary>
  internal PropertyBag(LinePropertyId id, DrawingTypes.CatalogEntry entry)
  {
    this.header.InitBlip(id);
    this.data = entry;
  }

  /// <summary>
  /// Sets both top header bits, so IsComplex is true and IsBlipReference is false. rawValue records
  /// the payload length that the serializer writes ahead of the bytes; a null array throws.
  /// </summary>
  internal PropertyBag(LinePropertyId id, byte[] bytes)
  {
    this.header.InitComplex(id);
    this.rawValue = (uint) bytes.Length;
    this.data = bytes;
  }

  /// <summary>
  /// Used by Clone and the reader to rebuild an entry from an existing header. The header is copied
  /// by value, while data is shared by reference.
  /// </summary>
  internal PropertyBag(PropertyHeader header, uint value, object data)
  {
    this.header = header;
    this.rawValue = value;
    this.data = data;
  }

  /// <summary>
  /// Runs before any PropertyBag member is used. Each Register call asks GroupInfo for the id's
  /// default, so GroupInfo's static tables are built during this constructor.
  /// </summary>
  static PropertyBag()
  {
    PaletteFlag = 0x8000000;
    propertyInfos = new PropertyInfo[1990];
    defaults = new Dictionary<LinePropertyId, DefaultProperty>();
    // Each id is registered only once, because Dictionary.Add throws on a duplicate key. Every id
    // registered as Booleans has all six low bits set (0x7F, 0xBF, 0x1BF and so on), which is the
    // slot GetGroupBooleans computes.
    Register(LinePropertyId.Id0004, PropertyKind.Type03);
    Register(LinePropertyId.Id007F, PropertyKind.Booleans);
    Register(LinePropertyId.Id0080, PropertyKind.Type01);
    Register(LinePropertyId.Id0081, PropertyKind.Type04);
    Register(LinePropertyId.Id0082, PropertyKind.Type04);
    Register(LinePropertyId.Id0083, PropertyKind.Type04);
    Register(LinePropertyId.Id0084, PropertyKind.Type04);
    Register(LinePropertyId.Id0085, PropertyKind.Type13);
    Register(LinePropertyId.Id0087, PropertyKind.Type15);
    Register(LinePropertyId.Id0088, PropertyKind.Type18);
    Register(LinePropertyId.Id0089, PropertyKind.Type16);
    Register(LinePropertyId.Id008A, PropertyKind.Type06);
    Register(LinePropertyId.Id008B, PropertyKind.Type19);
    Register(LinePropertyId.Id00BF, PropertyKind.Booleans);
    Register(LinePropertyId.Id00C0, PropertyKind.String);
    Register(LinePropertyId.Id00C3, PropertyKind.Type03);
    Register(LinePropertyId.Id00C5, PropertyKind.String);
    Register(LinePropertyId.Id00FF, PropertyKind.Booleans);
    Register(LinePropertyId.Id0100, PropertyKind.Type03);
    Register(LinePropertyId.Id0101, PropertyKind.Type03);
    Register(LinePropertyId.Id0102, PropertyKind.Type03);
    Register(LinePropertyId.Id0103, PropertyKind.Type03);
    Register(LinePropertyId.Id0104, PropertyKind.Type05);
    Register(LinePropertyId.Id0105, PropertyKind.String);
    Register(LinePropertyId.Id0106, PropertyKind.Type24);
    Register(LinePropertyId.Id0107, PropertyKind.Type10);
    Register(LinePropertyId.Id0108, PropertyKind.Type03);
    Register(LinePropertyId.Id0109, PropertyKind.Type03);
    Register(LinePropertyId.Id010B, PropertyKind.Type01);
    Register(LinePropertyId.Id010C, PropertyKind.Type10);
    Register(LinePropertyId.Id010D, PropertyKind.Type10);
    Register(LinePropertyId.Id010E, PropertyKind.Type10);
    Register(LinePropertyId.Id013F, PropertyKind.Booleans);
    Register(LinePropertyId.Id0142, PropertyKind.Type03);
    Register(LinePropertyId.Id0143, PropertyKind.Type03);
    Register(LinePropertyId.Id0144, PropertyKind.Type12);
    Register(LinePropertyId.Id0145, PropertyKind.Type11);
    Register(LinePropertyId.Id0146, PropertyKind.Type11);
    Register(LinePropertyId.Id0147, PropertyKind.Type01);
    Register(LinePropertyId.Id0148, PropertyKind.Type01);
    Register(LinePropertyId.Id0149, PropertyKind.Type01);
    Register(LinePropertyId.Id014A, PropertyKind.Type01);
    Register(LinePropertyId.Id0151, PropertyKind.Type01);
    Register(LinePropertyId.Id0158, PropertyKind.Type01);
    Register(LinePropertyId.Id017F, PropertyKind.Booleans);
    Register(LinePropertyId.Id0180, PropertyKind.Type29);
    Register(LinePropertyId.Id0181, PropertyKind.Type10);
    Register(LinePropertyId.Id0182, PropertyKind.Type03);
    Register(LinePropertyId.Id0183, PropertyKind.Type10);
    Register(LinePropertyId.Id0184, PropertyKind.Type03);
    Register(LinePropertyId.Id0185, PropertyKind.Type10);
    Register(LinePropertyId.Id0186, PropertyKind.Type05);
    Register(LinePropertyId.Id0187, PropertyKind.String);
    Register(LinePropertyId.Id0188, PropertyKind.Type24);
    Register(LinePropertyId.Id0189, PropertyKind.Type04);
    Register(LinePropertyId.Id018A, PropertyKind.Type04);
    Register(LinePropertyId.Id018B, PropertyKind.Type03);
    Register(LinePropertyId.Id018C, PropertyKind.Type01);
    Register(LinePropertyId.Id018D, PropertyKind.Type03);
    Register(LinePropertyId.Id018E, PropertyKind.Type03);
    Register(LinePropertyId.Id018F, PropertyKind.Type03);
    Register(LinePropertyId.Id0190, PropertyKind.Type03);
    Register(LinePropertyId.Id0191, PropertyKind.Type01);
    Register(LinePropertyId.Id0192, PropertyKind.Type01);
    Register(LinePropertyId.Id0193, PropertyKind.Type01);
    Register(LinePropertyId.Id0194, PropertyKind.Type01);
    Register(LinePropertyId.Id0195, PropertyKind.Type28);
    Register(LinePropertyId.Id0196, PropertyKind.Type01);
    Register(LinePropertyId.Id0197, PropertyKind.Type11);
    Register(LinePropertyId.Id0198, PropertyKind.Type01);
    Register(LinePropertyId.Id0199, PropertyKind.Type01);
    Register(LinePropertyId.Id019A, PropertyKind.Type01);
    Register(LinePropertyId.Id019B, PropertyKind.Type01);
    Register(LinePropertyId.Id019C, PropertyKind.Type30);
    Register(LinePropertyId.Id01BF, PropertyKind.Booleans);
    Register(LinePropertyId.Id01C0, PropertyKind.Type10);
    Register(LinePropertyId.Id01C1, PropertyKind.Type03);
    Register(LinePropertyId.Id01C2, PropertyKind.Type10);
    Register(LinePropertyId.Id01C3, PropertyKind.Type10);
    Register(LinePropertyId.Id01C4, PropertyKind.Type32);
    Register(LinePropertyId.Id01C5, PropertyKind.Type05);
    Register(LinePropertyId.Id01C6, PropertyKind.String);
    Register(LinePropertyId.Id01C7, PropertyKind.Type24);
    Register(LinePropertyId.Id01C8, PropertyKind.Type04);
    Register(LinePropertyId.Id01C9, PropertyKind.Type04);
    Register(LinePropertyId.Id01CA, PropertyKind.Type28);
    Register(LinePropertyId.Id01CB, PropertyKind.Type04);
    Register(LinePropertyId.Id01CC, PropertyKind.Type03);
    Register(LinePropertyId.Id01CD, PropertyKind.Type31);
    Register(LinePropertyId.Id01CE, PropertyKind.Type33);
    Register(LinePropertyId.Id01CF, PropertyKind.Type11);
    Register(LinePropertyId.Id01D0, PropertyKind.Type34);
    Register(LinePropertyId.Id01D1, PropertyKind.Type34);
    Register(LinePropertyId.Id01D2, PropertyKind.Type35);
    Register(LinePropertyId.Id01D3, PropertyKind.Type36);
    Register(LinePropertyId.Id01D4, PropertyKind.Type35);
    Register(LinePropertyId.Id01D5, PropertyKind.Type36);
    Register(LinePropertyId.Id01D7, PropertyKind.Type38);
    Register(LinePropertyId.Id01FF, PropertyKind.Booleans);
    Register(LinePropertyId.Id0200, PropertyKind.Type27);
    Register(LinePropertyId.Id0201, PropertyKind.Type10);
    Register(LinePropertyId.Id0202, PropertyKind.Type10);
    Register(LinePropertyId.Id0203, PropertyKind.Type10);
    Register(LinePropertyId.Id0204, PropertyKind.Type03);
    Register(LinePropertyId.Id0205, PropertyKind.Type04);
    Register(LinePropertyId.Id0206, PropertyKind.Type04);
    Register(LinePropertyId.Id0207, PropertyKind.Type04);
    Register(LinePropertyId.Id0208, PropertyKind.Type04);
    Register(LinePropertyId.Id0209, PropertyKind.Type03);
    Register(LinePropertyId.Id020A, PropertyKind.Type03);
    Register(LinePropertyId.Id020B, PropertyKind.Type03);
    Register(LinePropertyId.Id020C, PropertyKind.Type03);
    Register(LinePropertyId.Id020D, PropertyKind.Type03);
    Register(LinePropertyId.Id020E, PropertyKind.Type03);
    Register(LinePropertyId.Id020F, PropertyKind.Type03);
    Register(LinePropertyId.Id0210, PropertyKind.Type01);
    Register(LinePropertyId.Id0211, PropertyKind.Type01);
    Register(LinePropertyId.Id023F, PropertyKind.Booleans);
    Register(LinePropertyId.Id027F, PropertyKind.Booleans);
    Register(LinePropertyId.Id0280, PropertyKind.Type03);
    Register(LinePropertyId.Id0281, PropertyKind.Type03);
    Register(LinePropertyId.Id0282, PropertyKind.Type01);
    Register(LinePropertyId.Id0283, PropertyKind.Type04);
    Register(LinePropertyId.Id0284, PropertyKind.Type04);
    Register(LinePropertyId.Id0285, PropertyKind.Type04);
    Register(LinePropertyId.Id0286, PropertyKind.Type01);
    Register(LinePropertyId.Id0287, PropertyKind.Type10);
    Register(LinePropertyId.Id0288, PropertyKind.Type10);
    Register(LinePropertyId.Id02BF, PropertyKind.Booleans);
    Register(LinePropertyId.Id02C0, PropertyKind.Type03);
    Register(LinePropertyId.Id02C1, PropertyKind.Type03);
    Register(LinePropertyId.Id02C2, PropertyKind.Type01);
    Register(LinePropertyId.Id02C3, PropertyKind.Type01);
    Register(LinePropertyId.Id02C4, PropertyKind.Type01);
    Register(LinePropertyId.Id02C5, PropertyKind.Type03);
    Register(LinePropertyId.Id02C6, PropertyKind.Type03);
    Register(LinePropertyId.Id02C7, PropertyKind.Type03);
    Register(LinePropertyId.Id02C8, PropertyKind.Type04);
    Register(LinePropertyId.Id02C9, PropertyKind.Type25);
    Register(LinePropertyId.Id02CA, PropertyKind.Type03);
    Register(LinePropertyId.Id02CB, PropertyKind.Type04);
    Register(LinePropertyId.Id02CC, PropertyKind.Type04);
    Register(LinePropertyId.Id02CD, PropertyKind.Type04);
    Register(LinePropertyId.Id02CE, PropertyKind.Type01);
    Register(LinePropertyId.Id02CF, PropertyKind.Type01);
    Register(LinePropertyId.Id02D0, PropertyKind.Type03);
    Register(LinePropertyId.Id02D1, PropertyKind.Type01);
    Register(LinePropertyId.Id02D2, PropertyKind.Type03);
    Register(LinePropertyId.Id02D3, PropertyKind.Type01);
    Register(LinePropertyId.Id02D4, PropertyKind.Type01);
    Register(LinePropertyId.Id02D5, PropertyKind.Type01);
    Register(LinePropertyId.Id02D6, PropertyKind.Type03);
    Register(LinePropertyId.Id02D7, PropertyKind.Type01);
    Register(LinePropertyId.Id02D8, PropertyKind.Type01);
    Register(LinePropertyId.Id02D9, PropertyKind.Type01);
    Register(LinePropertyId.Id02DA, PropertyKind.Type03);
    Register(LinePropertyId.Id02FF, PropertyKind.Booleans);
    Register(LinePropertyId.Id0303, PropertyKind.Type17);
    Register(LinePropertyId.Id0304, PropertyKind.Type14);
    Register(LinePropertyId.Id033F, PropertyKind.Booleans);
    Register(LinePropertyId.Id0341, PropertyKind.Type20);
    Register(LinePropertyId.Id0342, PropertyKind.Type04);
    Register(LinePropertyId.Id0343, PropertyKind.Type22);
    Register(LinePropertyId.Id0344, PropertyKind.Type04);
    Register(LinePropertyId.Id0345, PropertyKind.Type04);
    Register(LinePropertyId.Id037F, PropertyKind.Booleans);
    Register(LinePropertyId.Id0380, PropertyKind.String);
    Register(LinePropertyId.Id0381, PropertyKind.String);
    Register(LinePropertyId.Id0382, PropertyKind.Type09);
    Register(LinePropertyId.Id0383, PropertyKind.Type11);
    Register(LinePropertyId.Id0384, PropertyKind.Type04);
    Register(LinePropertyId.Id0385, PropertyKind.Type04);
    Register(LinePropertyId.Id0386, PropertyKind.Type04);
    Register(LinePropertyId.Id0387, PropertyKind.Type04);
    Register(LinePropertyId.Id0388, PropertyKind.Type01);
    Register(LinePropertyId.Id03BF, PropertyKind.Booleans);
  }

  /// <summary>
  /// Records the id's kind for GetString and Merge and creates its shared DefaultProperty. For
  /// example, Id0085 sits in group 2 at index 5, so its default is read from group02Defaults[5],
  /// which is 2.
  /// </summary>
  private static void Register(LinePropertyId id, PropertyKind kind)
  {
    PropertyInfo info = new PropertyInfo(id, kind);
    propertyInfos[(ushort) id] = info;
    DefaultProperty property = new DefaultProperty(id, GradientStopOps.GetDefaultValue(id));
    defaults.Add(id, property);
  }

  /// <summary>
  /// Puts red in the low byte, green in the next and blue in the third, leaving the top byte zero
  /// so that ToColor reads the value back as RGB. For example, (0x12, 0x34, 0x56) gives 0x00563412.
  /// </summary>
  [Obsolete("Use Property.List.SetColor()")]
  internal static uint ToColorRef(Color color)
  {
    return (uint) (color.R | (color.G << 8) | (color.B << 16));
  }

  /// <summary>
  /// Any top byte other than exactly 0x08 is decoded as RGB from the three low bytes. With the flag
  /// present, the low 24 bits are a palette index: 0x40 and 0x41 pass through, 80 returns the
  /// InfoBG system color, and any other index above 0x41 is clamped to 0x41. So 0x08000005 reads
  /// palette entry 5, and 0x08000060 reads entry 0x41.
  /// </summary>
  [Obsolete("Use Property.List.GetColor()")]
  internal static Color ToColor(Workbook2 workbook, uint value)
  {
    if ((value & 0xFF000000) != PaletteFlag)
      return Color.FromArgb((int) (value & 0xFF), (int) ((value >> 8) & 0xFF), (int) ((value >> 16) & 0xFF));
    value &= 0xFFFFFF;
    if (((value >= 0x40) && (value != 0x40)) && (value != 0x41))
    {
      if (value == 80)
        return SystemColors.InfoBG;
      value = 0x41;
    }
    return workbook.GetPaletteColor((int) value);
  }

  /// <summary>
  /// ORs the flag without masking the index, so the index must fit in 24 bits. Index 5 gives
  /// 0x08000005.
  /// </summary>
  internal static uint ToPaletteRef(int index)
  {
    return (PaletteFlag | ((uint) index));
  }

  [Obsolete("Use Property.List.GetColor()")]
  internal Color GetColor(Workbook2 workbook)
  {
    return ToColor(workbook, this.rawValue);
  }

  /// <summary>
  /// Returns -1 only when the top byte is zero. Any other top byte, not just the palette flag,
  /// returns the low 24 bits.
  /// </summary>
  internal int GetPaletteIndex()
  {
    if ((this.rawValue & 0xFF000000) == 0)
      return -1;
    return (((int) this.rawValue) & 0xFFFFFF);
  }

  /// <summary>
  /// Uses the same packing as ToColorRef, so the stored value is later read back as RGB.
  /// </summary>
  internal void SetColor(Color color)
  {
    this.rawValue = (uint) (color.R | (color.G << 8) | (color.B << 16));
  }

  internal void SetPaletteIndex(int index)
  {
    this.rawValue = ToPaletteRef(index);
  }

  /// <summary>
  /// Returns null when data holds bytes or nothing rather than a catalog entry.
  /// </summary>
  internal DrawingTypes.CatalogEntry GetCatalogEntry()
  {
    return (this.data as DrawingTypes.CatalogEntry);
  }

  /// <summary>
  /// Reads the value as signed 16.16 fixed point; the multiplier is 1/65536. For example,
  /// 0x00018000 gives 1.5 and 0xFFFF0000 gives -1.0.
  /// </summary>
  internal static double FixedToDouble(uint value)
  {
    return (((int) value) * 1.52587890625E-05);
  }

  /// <summary>
  /// Inverse of FixedToDouble, using Math.Round's default round-half-to-even. For example, 0.5
  /// gives 0x8000, and -1.0 passes through int to 0xFFFF0000.
  /// </summary>
  internal static uint DoubleToFixed(double value)
  {
    return (uint) (int) Math.Round(value * 65536.0);
  }

  internal static float FixedToFloat(uint value)
  {
    return (((int) value) * 1.5258789E-05F);
  }

  /// <summary>
  /// Multiplies in single precision before widening to double for rounding. Otherwise it matches
  /// DoubleToFixed: 0.25f gives 0x4000.
  /// </summary>
  internal static uint FloatToFixed(float value)
  {
    return (uint) (int) Math.Round((double) (value * 65536f));
  }

  /// <summary>
  /// Treats the value as unsigned and divides by 12700. So 25400 gives 2.0 and 12700 gives 1.0.
  /// </summary>
  internal static double EmuToPoints(uint value)
  {
    return (value / 12700.0);
  }

  /// <summary>
  /// Rounds to the nearest whole unit. For example, 0.5 gives 6350 and 1.25 gives 15875.
  /// </summary>
  internal static uint PointsToEmu(double value)
  {
    return (uint) Math.Round(value * 12700.0);
  }

  internal double GetDouble()
  {
    return FixedToDouble(this.rawValue);
  }

  internal void SetDouble(double value)
  {
    this.rawValue = DoubleToFixed(value);
  }

  internal float GetFloat()
  {
    return FixedToFloat(this.rawValue);
  }

  internal void SetFloat(float value)
  {
    this.rawValue = FloatToFixed(value);
  }

  /// <summary>
  /// Wraps the complex payload in a counted-record reader. Null data yields a reader with no
  /// records, and data that is not a byte array throws InvalidCastException from the cast.
  /// </summary>
  internal XlsRecordReader GetRecordReader()
  {
    return new XlsRecordReader((byte[]) this.data);
  }

  internal bool IsComplex()
  {
    return this.header.IsComplex();
  }

  /// <summary>
  /// Sets the complex flag and stores the payload length. The serializer writes this length in the
  /// fixed part and the bytes later, so it must equal the data array's length.
  /// </summary>
  internal void SetComplexLength(int length)
  {
    this.header.SetComplex(true);
    this.rawValue = (uint) length;
  }

  internal LinePropertyId GetId()
  {
    return this.header.GetId();
  }

  /// <summary>
  /// Decodes only ids registered as String. The payload is read as little-endian UTF-16 with the
  /// last code unit dropped: 6 bytes give two characters, 7 bytes also give two, and an empty array
  /// gives an empty string. Unregistered ids, other kinds and non-byte data all return null.
  /// </summary>
  internal string GetString()
  {
    int infoIndex = (ushort) this.GetId();
    if (infoIndex >= propertyInfos.Length)
      return null;
    PropertyInfo info = propertyInfos[infoIndex];
    if (info.GetKind() == PropertyKind.String)
    {
      byte[] bytes = this.data as byte[];
      if (bytes != null)
      {
        char[] chars = new char[Math.Max(0, (bytes.Length / 2) - 1)]; // exclude the null terminating character
        for (int i = 0; i < chars.Length; i++)
          chars[i] = (char) (bytes[i * 2] | (bytes[(i * 2) + 1] << 8));
        return new string(chars);
      }
    }
    return null;
  }

  /// <summary>
  /// Encodes little-endian UTF-16 and adds two zero bytes, so "AB" becomes the 6 bytes 41 00 42 00
  /// 00 00. The buffer length is stored as the complex length. A null text throws, which
  /// GradientStopOps.SetString avoids by removing the entry instead.
  /// </summary>
  internal void SetString(string text)
  {
    byte[] buffer = new byte[(text.Length + 1) * 2];
    for (int i = 0; i < text.Length; i++)
    {
      char c = text[i];
      buffer[i * 2] = (byte) c;
      buffer[(i * 2) + 1] = (byte) (c >> 8);
    }
    this.data = buffer;
    this.SetComplexLength(buffer.Length);
  }

  internal int GetInt()
  {
    return (int) this.rawValue;
  }

  internal void SetInt(int value)
  {
    this.rawValue = (uint) value;
  }

  internal uint GetUInt()
  {
    return this.rawValue;
  }

  internal void SetUInt(uint value)
  {
    this.rawValue = value;
  }

  internal uint GetRawValue()
  {
    return this.rawValue;
  }

  internal void SetRawValue(uint value)
  {
    this.rawValue = value;
  }

  /// <summary>
  /// A catalog entry from another workbook is first imported into the target's blip store. In
  /// either case the entry gains one reference, so Release on the original and on the clone each
  /// balance one AddRef. Byte payloads are shared with the original, not copied.
  /// </summary>
  internal PropertyBag Clone(Workbook2 source, Workbook2 target)
  {
    object value = this.data;
    DrawingTypes.CatalogEntry entry = value as DrawingTypes.CatalogEntry;
    if (entry != null)
    {
      if (target != source)
      {
        entry = target.GetOrCreateChartState(true).GetBlipStore().Import(entry);
        value = entry;
      }
      entry.AddRef();
    }
    return new PropertyBag(this.header, this.rawValue, value);
  }

  /// <summary>
  /// Only entries flagged as blip references hold a counted catalog entry; other entries have
  /// nothing to release.
  /// </summary>
  internal void Release()
  {
    if (this.header.IsBlipReference())
      ((DrawingTypes.CatalogEntry) this.data).Release();
  }

  /// <summary>
  /// True only for the shared instances from the defaults table. It tells callers of Get that no
  /// stored entry was found.
  /// </summary>
  internal bool IsDefault()
  {
    return (this is DefaultProperty);
  }

  /// <summary>
  /// Groups are runs of 64 ids, and the group is the id shifted right by six. For example, 0x1BF
  /// falls in group 6, since 447 divided by 64 is 6 with a remainder.
  /// </summary>
  internal static PropertyGroup GetGroup(LinePropertyId id)
  {
    return (PropertyGroup) (ushort) ((ushort) id >> 6);
  }

  internal static LinePropertyId GetGroupStart(PropertyGroup group)
  {
    return (LinePropertyId) (ushort) ((ushort) group << 6);
  }

  /// <summary>
  /// Gives the group's last non-boolean id, one below its boolean slot. Group 4 gives 0x13E.
  /// </summary>
  internal static LinePropertyId GetGroupLastValue(PropertyGroup group)
  {
    return (LinePropertyId) (ushort) ((((ushort) group << 6) | 63) - 1);
  }

  /// <summary>
  /// Index 63 of each group holds that group's packed boolean flags. Group 7 gives 0x1FF.
  /// </summary>
  internal static LinePropertyId GetGroupBooleans(PropertyGroup group)
  {
    return (LinePropertyId) (ushort) (((ushort) group << 6) | 63);
  }

  internal static int GetIndexInGroup(LinePropertyId id)
  {
    return (ushort) id & 63;
  }

  /// <summary>
  /// Tests whether all six low bits are set, the same condition as GetIndexInGroup returning 63.
  /// </summary>
  internal static bool IsBooleans(LinePropertyId id)
  {
    return (id & LinePropertyId.Id003F) == LinePropertyId.Id003F;
  }

  #region == Class ComplexDataReader ==

  /// <summary>
  /// Reads complex payloads after all fixed entries of a chunk, never taking more bytes than the
  /// cursor still has.
  /// </summary>
  internal class ComplexDataReader
  {
    /// <summary>
    /// For most ids the declared length is clamped to the available bytes and written back to
    /// rawValue, so the length and the data agree. Id0146 instead also takes every surplus byte
    /// beyond the declared complex total, without changing rawValue, and sets remaining to zero so
    /// no later entry gets the surplus. Example: declared 10 with 70 surplus bytes reads up to 80
    /// bytes.
    /// </summary>
    internal static void ReadComplexData(PropertyBag property, ChunkStream.ChunkCursor cursor, ref int remaining)
    {
      if (property.IsComplex())
      {
        if (property.GetId() != LinePropertyId.Id0146)
        {
          int length = ClampLength(property.rawValue, cursor);
          if (length != property.rawValue)
            property.rawValue = (uint) length;
          property.data = cursor.ReadBytes(length);
        }
        else
        {
          property.data = cursor.ReadBytes(ClampLength(property.rawValue + remaining, cursor));
          remaining = 0;
        }
      }
    }

    /// <summary>
    /// Clamps the length to the range 0 through Available, treating a negative Available as zero. A
    /// length of 50 with 20 bytes available gives 20.
    /// </summary>
    private static int ClampLength(long length, ChunkStream.ChunkCursor cursor)
    {
      return (int) Math.Max(0L, Math.Min(length, Math.Max(0, cursor.Available)));
    }
  }

  #endregion

  #region == Class GradientStopOps ==

  /// <summary>
  /// Kept sorted by ascending id, which Find's binary search relies on. Setters and Merge keep at
  /// most one entry per id, and setters drop values equal to the group default, so only non-default
  /// values are stored and written.
  /// </summary>
  [DefaultMember("Item")]
  internal class GradientStopOps : List<PropertyBag>
  {
    /// <summary>
    /// Set by MarkLoaded and by the reader. It decides whether lazily built fill and line views are
    /// read from the stored properties or taken from the owner's style.
    /// </summary>
    private bool loadedFromFile;

    /// <summary>
    /// Supplies the workbook and style and receives OnFormatChanged calls. The parameterless
    /// constructor casts the list itself, so that constructor works only on a type that also
    /// implements IWorkbookContext.
    /// </summary>
    private IWorkbookContext owner;

    /// <summary>
    /// Lazily built view of the fill properties. It stays null until GetFill, ReadFill, SetNoFill,
    /// SetFillColor or CopyFrom creates it.
    /// </summary>
    private FillFormat2 fill;

    /// <summary>
    /// Records where the fill view came from. Loaded means it was read from these properties, so
    /// Flush does not write it back. Inherited means it was copied from the style, so WriteFill
    /// skips it. Explicit means code set it, and it is written both ways.
    /// </summary>
    private FormatState fillState;

    private LineFormat2 line;

    /// <summary>
    /// Same meaning as fillState, applied to the line view: Flush skips Loaded and WriteLine skips
    /// Inherited.
    /// </summary>
    private FormatState lineState;

    internal GradientStopOps()
    {
      this.owner = (IWorkbookContext) (object) this;
    }

    internal GradientStopOps(IWorkbookContext owner)
    {
      this.owner = owner;
    }

    internal PropertyBag GetAt(int index)
    {
      return base[index];
    }

    /// <summary>
    /// Never returns null: an absent id yields the shared default entry for that id.
    /// </summary>
    internal PropertyBag Get(LinePropertyId id)
    {
      int index;
      return (this.Find(id, out index) ?? this.GetDefault(id));
    }

    /// <summary>
    /// Looks the id up without the lock first, then repeats the lookup under the lock so that two
    /// threads cannot both add the same id. Ids registered in the static constructor are found on
    /// the first lookup.
    /// </summary>
    internal PropertyBag GetDefault(LinePropertyId id)
    {
      DefaultProperty property;
      if (!PropertyBag.defaults.TryGetValue(id, out property))
      {
        lock (PropertyBag.defaults)
        {
          if (!PropertyBag.defaults.TryGetValue(id, out property))
          {
            property = new DefaultProperty(id, GetDefaultValue(id));
            PropertyBag.defaults.Add(id, property);
          }
        }
      }
      return property;
    }

    internal DrawingTypes.ShapeImpl GetShape()
    {
      return ((object) this.owner as DrawingTypes.ShapeImpl);
    }

    /// <summary>
    /// True when the owner is not a shape, or is a shape whose type is not Picture. ReadLine passes
    /// this to the line reader.
    /// </summary>
    internal bool IsNotPicture()
    {
      DrawingTypes.ShapeImpl shape = this.GetShape();
      return ((shape == null) || (shape.Type != ShapeType.Picture));
    }

    /// <summary>
    /// Reads bit 2 of the group 2 boolean entry with 16 as the defaults. Bit 2 is clear in 16, so
    /// an absent entry reads as false.
    /// </summary>
    internal bool GetAutoSize()
    {
      return this.GetBoolean(LinePropertyId.Id00BF, 2, 16);
    }

    /// <summary>
    /// Also keeps Id0085 in step. True writes 2, which equals that id's group default, so the entry
    /// is removed; false stores 1. The boolean store here uses the group's boolean default 0x10 as
    /// its baseline.
    /// </summary>
    internal void SetAutoSize(bool value)
    {
      this.SetBoolean(LinePropertyId.Id00BF, 2, value);
      if (value)
        this.SetValue(LinePropertyId.Id0085, 2);
      else
        this.SetValue(LinePropertyId.Id0085, 1);
    }

    /// <summary>
    /// Stops at the first item the predicate rejects; an empty collection returns true.
    /// </summary>
    internal static bool All(IWorksheetItems items, Predicate<GradientStopOps> predicate)
    {
      for (int count = items.Count, i = 0; i < count; i++)
        if (!predicate(items[i]))
          return false;
      return true;
    }

    /// <summary>
    /// Tests the line's fill instead of the shape fill when forLine is set. Either view is built on
    /// demand as a side effect.
    /// </summary>
    internal static bool AllFills(IWorksheetItems items, bool forLine, Predicate<FillFormat2> predicate)
    {
      return All(items, delegate(GradientStopOps item)
          {
            return predicate(forLine ? item.GetLine().GetFill() : item.GetFill());
          });
    }

    /// <summary>
    /// Each item is invalidated right after its action runs. This marks the touched view Explicit
    /// and notifies the owner, so the next Flush writes the change back.
    /// </summary>
    internal static void ForEachFill(IWorksheetItems items, bool forLine, Action<FillFormat2> action)
    {
      for (int count = items.Count, i = 0; i < count; i++)
      {
        GradientStopOps item = items[i];
        FillFormat2 fill = forLine ? item.GetLine().GetFill() : item.GetFill();
        action(fill);
        item.Invalidate(forLine ? MarkerStyle2.Line : MarkerStyle2.Fill);
      }
    }

    /// <summary>
    /// Same pattern as ForEachFill for the line view: the action runs, then the item is invalidated
    /// as Line.
    /// </summary>
    internal static void ForEachLine(IWorksheetItems items, Action<LineFormat2> action)
    {
      for (int count = items.Count, i = 0; i < count; i++)
      {
        GradientStopOps item = items[i];
        LineFormat2 line = item.GetLine();
        action(line);
        item.Invalidate(MarkerStyle2.Line);
      }
    }

    internal PropertyBag Find(LinePropertyId id)
    {
      int index;
      return this.Find(id, out index);
    }

    /// <summary>
    /// Binary search over ids. On a miss, index ends as the insertion point that keeps the order.
    /// With ids 10, 20 and 30, searching 25 leaves index 2 and searching 35 leaves index 3; on an
    /// empty list index is 0.
    /// </summary>
    internal PropertyBag Find(LinePropertyId id, out int index)
    {
      index = 0;
      int low = 0;
      for (int high = this.Count - 1; low <= high; )
      {
        index = (low + high) >> 1;
        PropertyBag property = this.GetAt(index);
        if (property.GetId() < id)
        {
          low = index + 1;
        }
        else
        {
          if (property.GetId() <= id)
            return property;
          high = index - 1;
        }
      }
      // The last midpoint probed may sit just below the missing id, so the index moves one place
      // up to land on the first larger entry.
      if (index < this.Count)
      {
        PropertyBag next = this.GetAt(index);
        if (id > next.GetId())
          index++;
      }
      return null;
    }

    [Obsolete("Should be using GetColor()")]
    internal Color GetColor(Workbook2 workbook, LinePropertyId id)
    {
      return this.Get(id).GetColor(workbook);
    }

    /// <summary>
    /// Removes the role's color id and each of its optional opacity and extension ids, releasing
    /// them, then stores the color resolved to plain RGB. If that raw value equals the group
    /// default, SetValue leaves no entry.
    /// </summary>
    internal void SetColor(Workbook2 workbook, XlsColorRole role, ColorValue color, ColorValue basis)
    {
      role.ForEach(new PropertyIdHandler(this.RemoveProperty));
      this.SetValue(role.ColorId, XlsColorStop.ToRaw(new XlsColorStop(workbook.GetThemeState(), color, basis)));
    }

    internal ColorValue GetColorValue(Workbook2 workbook, XlsColorRole role)
    {
      return this.GetColorBuilder(workbook, role).Build();
    }

    /// <summary>
    /// Resolves the stored color, following scheme references, then applies the role's opacity as
    /// 16.16 fixed point. A raw opacity of 0x8000 adds an alpha transform of 0.5. An absent opacity
    /// reads its group default; for Id0182 that is 65536, which is 1.0 and adds no transform.
    /// </summary>
    internal ColorValue.ColorBuilder GetColorBuilder(Workbook2 workbook, XlsColorRole role)
    {
      ColorValue.ColorBuilder result = XlsColorStop.FromRaw(this.Get(role.ColorId).rawValue).GetColorBuilder(this, workbook, 0);
      LinePropertyId? opacityId = role.OpacityId;
      if (opacityId.HasValue)
      {
        opacityId = role.OpacityId;
        float opacity = this.Get(opacityId.Value).GetFloat();
        if (opacity != 1f)
          result.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Alpha, opacity));
      }
      return result;
    }

    /// <summary>
    /// Only Line and Fill change a stored state; any other kind only reaches the owner's
    /// notification.
    /// </summary>
    internal void Invalidate(MarkerStyle2 kind)
    {
      switch (kind)
      {
        case MarkerStyle2.Line:
          this.lineState = FormatState.Explicit;
          break;
        case MarkerStyle2.Fill:
          this.fillState = FormatState.Explicit;
          break;
      }
      this.owner.OnFormatChanged(kind);
    }

    /// <summary>
    /// Once the fill view exists, its own state decides the answer. Before that, the answer is
    /// whether the list came from a file.
    /// </summary>
    internal bool IsFillFromFile()
    {
      if (this.fill != null)
        return (this.fillState == FormatState.Loaded);
      return this.loadedFromFile;
    }

    /// <summary>
    /// Built once and cached: from the stored properties when the list was loaded from file,
    /// otherwise from the owner's style if it has one. With neither, the new fill keeps the current
    /// fillState, which starts as Explicit, so Flush will write it.
    /// </summary>
    internal FillFormat2 GetFill()
    {
      if (this.fill == null)
      {
        this.fill = new FillFormat2();
        if (this.loadedFromFile)
        {
          this.fill.ReadFillFromXls(this);
          this.fillState = FormatState.Loaded;
        }
        else
        {
          ShapeStyle style = this.owner.Style;
          if (style != null)
          {
            style.ApplyFillStyle(this.owner.Workbook.GetThemeState(), this.fill);
            this.fillState = FormatState.Inherited;
          }
        }
      }
      return this.fill;
    }

    internal FillFormat2 GetFill(bool forLine)
    {
      if (!forLine)
        return this.GetFill();
      return this.GetLine().GetFill();
    }

    /// <summary>
    /// Mirrors GetFill for the line view and lineState, reading with ReadProperties or applying the
    /// style's line.
    /// </summary>
    internal LineFormat2 GetLine()
    {
      if (this.line == null)
      {
        this.line = new LineFormat2();
        if (this.loadedFromFile)
        {
          this.line.ReadProperties(this);
          this.lineState = FormatState.Loaded;
        }
        else
        {
          ShapeStyle style = this.owner.Style;
          if (style != null)
          {
            style.ApplyLineStyle(this.owner.Workbook.GetThemeState(), this.line);
            this.lineState = FormatState.Inherited;
          }
        }
      }
      return this.line;
    }

    internal double GetDouble(LinePropertyId id)
    {
      return this.Get(id).GetDouble();
    }

    /// <summary>
    /// Looks the id up by its index in its group's table. It falls back to the group's boolean
    /// default at index 63, and to zero past the end of the table.
    /// </summary>
    internal static uint GetDefaultValue(LinePropertyId id)
    {
      return GroupInfo.For(id).GetDefault(id);
    }

    /// <summary>
    /// Compares the value against the default converted from 16.16. An equal value removes any
    /// stored entry; other values are stored as fixed point. For a default of 65536, SetDouble(id,
    /// 1.0) removes the entry. Removal here does not call Release.
    /// </summary>
    internal void SetDouble(LinePropertyId id, double value)
    {
      int index;
      PropertyBag property = this.Find(id, out index);
      uint defaultValue = GetDefaultValue(id);
      bool isDefault = (value == PropertyBag.FixedToDouble(defaultValue));
      if (property != null)
      {
        if (isDefault)
          this.RemoveAt(index);
        else
          property.SetDouble(value);
      }
      else if (!isDefault)
      {
        property = this.InsertNew(id, index);
        property.SetDouble(value);
      }
    }

    internal void MarkLoaded()
    {
      this.loadedFromFile = true;
    }

    /// <summary>
    /// A null value removes the entry. Any other string, even an empty one, is stored as a complex
    /// payload with its terminator.
    /// </summary>
    internal void SetString(LinePropertyId id, string value)
    {
      int index;
      PropertyBag property = this.Find(id, out index);
      bool isNull = (value == null);
      if (property != null)
      {
        if (isNull)
          this.RemoveAt(index);
        else
          property.SetString(value);
      }
      else if (!isNull)
      {
        property = this.InsertNew(id, index);
        property.SetString(value);
      }
    }

    /// <summary>
    /// Appends when the id is above the last stored one, so adding entries in id order stays
    /// linear. Otherwise a missing id is inserted in place. For an id already present, a
    /// non-boolean entry keeps its value and the new one is dropped, while a registered Booleans
    /// entry is combined bit by bit.
    /// </summary>
    public void Merge(PropertyBag property)
    {
      if ((this.Count == 0) || (this.GetAt(this.Count - 1).GetId() < property.GetId()))
      {
        this.Add(property);
      }
      else
      {
        int index;
        PropertyBag existing = this.Find(property.GetId(), out index);
        if (existing == null)
          this.Insert(index, property);
        else if ((ushort) property.GetId() < PropertyBag.propertyInfos.Length && PropertyBag.propertyInfos[(ushort) property.GetId()].GetKind() == PropertyKind.Booleans)
        {
          // Bits that the existing entry marks as used win, and the rest come from the new value.
          // Existing 0x00040004 and new 0x00060002 give the mask 0x00040004 and the result
          // 0x00060006.
          uint current = existing.GetRawValue();
          uint mask = current & 0xFFFF0000;
          mask |= mask >> 16;
          existing.SetRawValue((current & mask) | (property.GetRawValue() & ~mask));
        }
      }
    }

    /// <summary>
    /// Inserts at Find's index even when the id is already present. That places the new entry just
    /// before the existing one rather than replacing it.
    /// </summary>
    internal void InsertSorted(PropertyBag property)
    {
      int index;
      this.Find(property.GetId(), out index);
      this.Insert(index, property);
    }

    /// <summary>
    /// Keeps the list sparse. A value equal to the group default removes any stored entry; anything
    /// else is stored in place or inserted at the sorted position. Removal here does not call
    /// Release, unlike RemoveProperty.
    /// </summary>
    internal void SetValue(LinePropertyId id, uint value)
    {
      int index;
      PropertyBag property = this.Find(id, out index);
      uint defaultValue = GetDefaultValue(id);
      bool isDefault = (value == defaultValue);
      if (property != null)
      {
        if (isDefault)
          this.RemoveAt(index);
        else
          property.rawValue = value;
      }
      else if (!isDefault)
      {
        property = this.InsertNew(id, index);
        property.rawValue = value;
      }
    }

    /// <summary>
    /// Reads a bit of the fill boolean entry Id01BF with 28 (0x1C) as the defaults, so Bit2, Bit3
    /// and Bit4 read true until stored otherwise. The overload with defaultValue passes all ones or
    /// zero instead, so every unset bit reads as that value.
    /// </summary>
    internal bool GetFillFlag(XlsFlagId flag)
    {
      return this.GetBoolean(LinePropertyId.Id01BF, (uint) flag, 28);
    }

    internal bool GetFillFlag(XlsFlagId flag, bool defaultValue)
    {
      return this.GetBoolean(LinePropertyId.Id01BF, (uint) flag, defaultValue ? uint.MaxValue : 0u);
    }

    /// <summary>
    /// Reads the line boolean entry Id01FF with 46 (0x2E) as the defaults, so Bit1, Bit2, Bit3 and
    /// Bit5 read true while unset.
    /// </summary>
    internal bool GetLineFlag(PropertyFlag flag)
    {
      return this.GetBoolean(LinePropertyId.Id01FF, (uint) flag, 46);
    }

    internal bool GetLineFlag(PropertyFlag flag, bool defaultValue)
    {
      return this.GetBoolean(LinePropertyId.Id01FF, (uint) flag, defaultValue ? uint.MaxValue : 0u);
    }

    /// <summary>
    /// The high 16 bits mark which low bits are set explicitly. Marked bits come from the stored
    /// value and the rest come from defaults; a default entry has no markers, so defaults decide
    /// entirely. Raw 0x00100000 with defaults 28 and mask 0x10 reads false, because bit 4 is marked
    /// but stored as zero.
    /// </summary>
    internal bool GetBoolean(LinePropertyId id, uint mask, uint defaults)
    {
      uint value = this.Get(id).rawValue;
      uint used = value >> 16;
      return ((((defaults & ~used) | (value & used)) & mask) != 0);
    }

    /// <summary>
    /// Same merge as GetBoolean, applied to all bits at once with no mask.
    /// </summary>
    internal uint GetBooleans(LinePropertyId id, uint defaults)
    {
      uint value = this.Get(id).rawValue;
      uint used = value >> 16;
      return ((defaults & ~used) | (value & used));
    }

    /// <summary>
    /// On a miss, Find's index points at the first entry above Id0147. So any stored id from Id0147
    /// through Id014E counts as geometry.
    /// </summary>
    internal bool HasGeometry()
    {
      int index;
      if (this.Find(LinePropertyId.Id0147, out index) != null)
        return true;
      if ((index < this.Count) && (this.GetAt(index).GetId() <= LinePropertyId.Id014E))
        return true;
      return false;
    }

    /// <summary>
    /// Uses 28 as the baseline. Setting Bit4 true with no stored entry gives (28 &amp; ~0x10) |
    /// 0x10 | 0x100000 = 0x0010001C, which differs from 28 and is therefore stored.
    /// </summary>
    internal void SetFillFlag(XlsFlagId flag, bool value)
    {
      this.SetBoolean(LinePropertyId.Id01BF, (uint) flag, value, 28);
    }

    internal void SetFillFlag(XlsFlagId flag, bool value, bool defaultValue)
    {
      this.SetBooleanWithDefault(LinePropertyId.Id01BF, (uint) flag, value, 28, defaultValue);
    }

    internal void SetLineFlag(PropertyFlag flag, bool value)
    {
      this.SetBoolean(LinePropertyId.Id01FF, (uint) flag, value, 46);
    }

    internal void SetLineFlag(PropertyFlag flag, bool value, bool defaultValue)
    {
      this.SetBooleanWithDefault(LinePropertyId.Id01FF, (uint) flag, value, 46, defaultValue);
    }

    /// <summary>
    /// Uses the group's boolean default for the id as the baseline against which the result is
    /// compared.
    /// </summary>
    internal void SetBoolean(LinePropertyId id, uint mask, bool value)
    {
      this.SetBoolean(id, mask, value, GetDefaultValue(id));
    }

    /// <summary>
    /// Forces the flag's bit in the baseline to defaultValue, so the removal check compares against
    /// that choice.
    /// </summary>
    internal void SetBooleanWithDefault(LinePropertyId id, uint mask, bool value, uint defaults, bool defaultValue)
    {
      this.SetBoolean(id, mask, value, defaultValue ? defaults | mask : defaults & ~mask);
    }

    /// <summary>
    /// Clears the flag's low bit, sets it when value is true, and always sets its used marker in
    /// the high half, keeping all other bits and markers. Because the marker is always set, the
    /// entry is removed only when defaults already carries that marker and agrees on every other
    /// bit.
    /// </summary>
    internal void SetBoolean(LinePropertyId id, uint mask, bool value, uint defaults)
    {
      int index;
      uint keep = ~mask;
      uint bits = (value ? mask : 0) | (mask << 16);
      PropertyBag property = this.Find(id, out index);
      uint result = ((property != null) ? property.rawValue : defaults) & keep | bits;
      bool isDefault = (result == defaults);
      if (property != null)
      {
        if (isDefault)
          this.RemoveAt(index);
        else
          property.rawValue = result;
      }
      else if (!isDefault)
      {
        property = this.InsertNew(id, index);
        property.rawValue = result;
      }
    }

    /// <summary>
    /// The caller supplies a sorted position from Find and sets the value afterwards; the new entry
    /// starts with a zero value.
    /// </summary>
    internal PropertyBag InsertNew(LinePropertyId id, int index)
    {
      PropertyBag property = new PropertyBag(id);
      this.Insert(index, property);
      return property;
    }

    /// <summary>
    /// Goes through Merge, so for an id already present only a Booleans entry changes.
    /// </summary>
    internal void AddValue(LinePropertyId id, uint value)
    {
      this.Merge(new PropertyBag(id, value));
    }

    /// <summary>
    /// Properties are cloned across workbooks and merged into this list's existing entries, so
    /// non-boolean ids already present keep their values. The fill and line views are copied
    /// through their CopyFrom, or set to null, to match the source, and their states are copied
    /// too.
    /// </summary>
    internal void CopyFrom(GradientStopOps source)
    {
      this.loadedFromFile = source.loadedFromFile;
      for (int i = 0; i < source.Count; i++)
        this.Merge(source.GetAt(i).Clone(source.GetWorkbook(), this.GetWorkbook()));
      if (source.fill != null)
      {
        if (this.fill == null)
          this.fill = new FillFormat2();
        this.fill.CopyFrom(source.fill);
      }
      else
        this.fill = null;
      this.fillState = source.fillState;
      if (source.line != null)
      {
        if (this.line == null)
          this.line = new LineFormat2();
        this.line.CopyFrom(source.line);
      }
      else
        this.line = null;
      this.lineState = source.lineState;
    }

    /// <summary>
    /// Drops the catalog references held by entries but leaves the entries in the list.
    /// </summary>
    internal void ReleaseAll()
    {
      for (int i = 0; i < this.Count; i++)
        this.GetAt(i).Release();
    }

    /// <summary>
    /// Releases any held catalog entry before removing the entry, unlike the removal in SetValue.
    /// </summary>
    internal void RemoveProperty(LinePropertyId id)
    {
      int index;
      PropertyBag property = this.Find(id, out index);
      if (property != null)
      {
        property.Release();
        this.RemoveAt(index);
      }
    }

    internal bool IsSameFill(GradientStopOps other)
    {
      return false;
    }

    internal bool IsSameLine(GradientStopOps other)
    {
      return false;
    }

    /// <summary>
    /// Removes every stored id of the group, from its first id through its boolean slot.
    /// </summary>
    internal void ClearGroup(PropertyGroup group)
    {
      this.ClearRange(PropertyBag.GetGroupStart(group), PropertyBag.GetGroupBooleans(group));
    }

    /// <summary>
    /// start is the first entry at or above first. end is last's own index when present, otherwise
    /// one below its insertion point. With stored ids 0x181 and 0x200, clearing 0x180 through 0x1BF
    /// gives start 0 and end 0, removing only 0x181. Each removed entry is released first.
    /// </summary>
    internal void ClearRange(LinePropertyId first, LinePropertyId last)
    {
      int start;
      this.Find(first, out start);
      if (start < this.Count)
      {
        int end;
        if (this.Find(last, out end) == null)
          --end;
        if (start <= end)
        {
          for (int i = start; i <= end; i++)
            this.GetAt(i).Release();
          this.RemoveRange(start, end - start + 1);
        }
      }
    }

    /// <summary>
    /// Writes the views back into the property list. For lists not loaded from file, both views are
    /// built first so the style's values get stored. Views marked Loaded are skipped because the
    /// properties already hold them, and skipLine leaves the line properties untouched.
    /// </summary>
    internal void Flush(bool skipLine)
    {
      if (!this.loadedFromFile)
      {
        if (this.fill == null)
          this.GetFill();
        if (this.line == null && !skipLine)
          this.GetLine();
      }
      if (this.fill != null && this.fillState != FormatState.Loaded)
        this.fill.ApplyFill(this, this.owner.Style == null ? null : this.owner.Style.GetColor(XlsColorRole.Fill, this.GetWorkbook().GetThemeState()));
      if (!skipLine && this.line != null && this.lineState != FormatState.Loaded)
        this.line.WriteProperties(this);
    }

    internal void ReadLine(ElementReader reader)
    {
      this.ReadLine(reader, 0);
    }

    /// <summary>
    /// Resets an existing line view or creates a new one, then reads one element into it. The
    /// return value comes from the line reader.
    /// </summary>
    internal bool ReadLine(ElementReader reader, int depth)
    {
      if (this.line == null)
        this.line = new LineFormat2();
      else
        this.line.Reset();
      return this.line.ReadElement(reader, depth, this.IsNotPicture());
    }

    /// <summary>
    /// Replaces any earlier line settings with just a raw width.
    /// </summary>
    internal void SetLineWidth(int width)
    {
      if (this.line == null)
        this.line = new LineFormat2();
      else
        this.line.Reset();
      this.line.SetRawWidth(width);
    }

    internal void WriteLine(ElementWriter2 writer)
    {
      this.WriteLine(writer, 0);
    }

    /// <summary>
    /// A list loaded from file builds its line view from the properties first so that it can be
    /// written. A line inherited from the style is not written.
    /// </summary>
    internal void WriteLine(ElementWriter2 writer, int depth)
    {
      if (this.loadedFromFile)
        this.GetLine();
      if (this.line != null && this.lineState != FormatState.Inherited)
        this.line.WriteCore(writer, false, depth);
    }

    /// <summary>
    /// Resets an existing fill with ToNoFill before reading into it, or creates a new fill.
    /// </summary>
    internal void ReadFill(ElementReader reader)
    {
      if (this.fill == null)
        this.fill = new FillFormat2();
      else
        this.fill.ToNoFill();
      this.fill.ReadFill(reader);
    }

    /// <summary>
    /// Resets or creates the fill view, then sets it to no fill through ResetNoFill.
    /// </summary>
    internal void SetNoFill()
    {
      if (this.fill == null)
        this.fill = new FillFormat2();
      else
        this.fill.ToNoFill();
      this.fill.ResetNoFill();
    }

    /// <summary>
    /// Same rule as WriteLine: a file-loaded list builds its fill first, and an inherited fill is
    /// not written.
    /// </summary>
    internal void WriteFill(ElementWriter2 writer)
    {
      if (this.loadedFromFile)
        this.GetFill();
      if (this.fill != null && this.fillState != FormatState.Inherited)
        this.fill.WriteFill(writer);
    }

    /// <summary>
    /// Prefers the fill view; without one it reads the properties directly. It returns true with
    /// noFill set when bit 0x10 of Id01BF is off; that bit defaults to on because 28 includes it.
    /// Otherwise it returns false, with the color from Id0181 and an index taken either from the
    /// palette bits or from the workbook's closest palette color.
    /// </summary>
    internal bool GetFillColor(ref Color color, ref int index, out bool noFill)
    {
      Workbook2 workbook = this.owner.Workbook;
      if (this.fill != null)
        return this.fill.ResolveColor(workbook, ref color, ref index, out noFill);
      if (!this.GetBoolean(LinePropertyId.Id01BF, 16, 28))
      {
        noFill = true;
        return true;
      }
      noFill = false;
      uint value = this.Get(LinePropertyId.Id0181).GetRawValue();
      color = PropertyBag.ToColor(this.GetWorkbook(), value);
      // Any set palette bit counts here, and the index is the value with only that bit cleared.
      if ((value & PropertyBag.PaletteFlag) != 0)
        index = (int) value & ~(int) PropertyBag.PaletteFlag;
      else
        index = workbook.FindClosestColorIndex(color);
      return false;
    }

    /// <summary>
    /// Replaces the fill view and marks it Explicit; Flag.Clear asks FillFormat2.Create for a clear
    /// fill.
    /// </summary>
    internal void SetFillColor(Color color, Flag fillFlag)
    {
      bool clear = (fillFlag == Flag.Clear);
      this.fill = FillFormat2.Create(color, clear);
      this.fillState = FormatState.Explicit;
    }

    /// <summary>
    /// Converts the line view, built if needed, into a legacy weight, color, palette index and
    /// pattern.
    /// </summary>
    internal void GetLineFormat(ref Color color, ref int index, ref LineDashStyle2 pattern, ref Compare2 weight)
    {
      LineFormat2 line = this.GetLine();

      // Buckets the width in quarter steps. Below 0.5 gives Less, 0.5 up to 1.5 gives Equal, 1.5
      // up to 2.5 gives Greater, and anything else gives Above. So 0.75 (3) is Equal, 2.0 (8) is
      // Greater and 3.0 (12) is Above.
      switch ((int) (line.GetWidth() * 4.0))
      {
        case 0:
        case 1:
          weight = Compare2.Less;
          break;

        case 2:
        case 3:
        case 4:
        case 5:
          weight = Compare2.Equal;
          break;

        case 6:
        case 7:
        case 8:
        case 9:
          weight = Compare2.Greater;
          break;

        default:
          weight = Compare2.Above;
          break;
      }

      // Color, index and pattern come only from a line that has a fill. A line without one reports
      // None and leaves color and index as passed in.
      if (line.GetFill().HasFill)
      {
        Workbook2 workbook = this.GetWorkbook();
        color = line.GetColor(workbook.GetThemeState());
        index = workbook.FindClosestColorIndex(color);

        // Several dash styles collapse into one pattern. SetLineFormat maps each pattern back to
        // one member of its group, so Dot round-trips through SysDash and Dash through LongDash.
        switch (line.GetDashStyle())
        {
          case LineDashStyle.Dash:
          case LineDashStyle.LongDash:
            pattern = LineDashStyle2.Dash;
            break;

          case LineDashStyle.DashDotDot:
          case LineDashStyle.LongDashDotDot:
            pattern = LineDashStyle2.DashDotDot;
            break;

          case LineDashStyle.RoundDot:
          case LineDashStyle.SquareDot:
          case LineDashStyle.SysDash:
          case LineDashStyle.SysDot:
            pattern = LineDashStyle2.Dot;
            break;

          case LineDashStyle.DashDot:
          case LineDashStyle.LongDashDot:
          case LineDashStyle.SysDashDot:
            pattern = LineDashStyle2.DashDot;
            break;

          default:
            pattern = LineDashStyle2.Solid;
            break;
        }
      }
      else
      {
        pattern = LineDashStyle2.None;
      }
    }

    /// <summary>
    /// Always builds a new line view, discarding earlier line settings, and marks it Explicit. None
    /// keeps the width but sets no fill; the other patterns set a dash style, the width and a solid
    /// color.
    /// </summary>
    internal void SetLineFormat(Color color, LineDashStyle2 pattern, Compare2 weight)
    {
      LineFormat2 line = new LineFormat2();
      this.line = line;
      double width = ChartPositionHelper.GetLineWeight(weight);

      if (pattern == LineDashStyle2.None)
      {
        line.SetWidth(width);
        line.GetFill().SetNoFill();
      }
      else
      {
        LineDashStyle dashStyle;

        switch (pattern)
        {
          case LineDashStyle2.Dash:
            dashStyle = LineDashStyle.LongDash;
            break;

          case LineDashStyle2.Dot:
            dashStyle = LineDashStyle.SysDash;
            break;

          case LineDashStyle2.DashDot:
            dashStyle = LineDashStyle.LongDashDot;
            break;

          case LineDashStyle2.DashDotDot:
            dashStyle = LineDashStyle.LongDashDotDot;
            break;

          default:
            dashStyle = LineDashStyle.Solid;
            break;
        }

        line.Initialize(dashStyle, width, new ColorValue(color));
      }

      this.lineState = FormatState.Explicit;
    }

    /// <summary>
    /// Returns null when there is no owner.
    /// </summary>
    internal Workbook2 GetWorkbook()
    {
      if (this.owner == null)
        return null;
      return this.owner.Workbook;
    }

    internal class Serializer
    {
      /// <summary>
      /// Parses one chunk whose Subtype is the entry count. It first reads that many fixed entries
      /// of a 2-byte header and a 4-byte value, then the complex payloads in entry order, then
      /// skips any bytes left. Entries already in the list stay and new ones merge in. Cached views
      /// are dropped (the line only when keepLine is false) so they are rebuilt from the
      /// properties.
      /// </summary>
      internal static void Read(GradientStopOps list, ChunkStream.ChunkCursor cursor, IWorkbookContext context, bool keepLine)
      {
        list.fill = null;
        if (!keepLine)
          list.line = null;
        list.loadedFromFile = true;
        int count = cursor.Subtype;
        list.Capacity = list.Count + count;
        // Keeps entries in file order, including ones not added to the list, so the payload pass
        // can match each payload to its entry.
        PropertyBag[] read = new PropertyBag[count];
        int complexLength = 0;
        for (int i = 0; i < count; i++)
        {
          PropertyHeader header = PropertyHeader.FromRaw(cursor.ReadShort());
          uint value = cursor.ReadUInt();
          object data = null;
          if (header.IsComplex())
            complexLength += (int) value;
          else if (header.IsBlipReference() && value != 0)
          {
            DrawingTypes drawingGroup = cursor.Source.GetBook().GetOrCreateChartState(false);
            DrawingTypes.CatalogEntry entry = drawingGroup.blipStore.GetEntry((int) value - 1);
            entry.AddRef();
            data = entry;
            if (entry.IsExternal())
              list.GetShape().NotifyPictureReference();
          }
          PropertyBag property = null;
          // A boolean entry that is already stored merges into it instead of being added again.
          // Low bits the new value marks as used are cleared, then its markers and its marked bits
          // are ORed in. Existing 0x00010001 and new 0x00020002 give 0x00030003.
          if (PropertyBag.IsBooleans(header.GetId()))
          {
            // Boolean entries may not carry complex or blip flags. The cursor is told, but reading
            // continues.
            if (header.IsComplex() || header.IsBlipReference())
              cursor.ReportError();
            property = list.Find(header.GetId());
            if (property != null)
            {
              property.SetRawValue(property.GetRawValue() & ~(value >> 16));
              property.SetRawValue(property.GetRawValue() | ((value & 0xFFFF0000) | (value & (value >> 16))));
            }
          }
          if (property == null)
          {
            property = new PropertyBag(header, value, data);
            if (property.GetId() == LinePropertyId.Id010B && !property.IsComplex())
              context.NotifyPictureReference();
            // A blip entry with index 0 is kept only in read, not in the list.
            if (!header.IsBlipReference() || value != 0)
              list.Merge(property);
          }
          read[i] = property;
        }
        if (complexLength != 0)
        {
          // remaining counts the bytes past the declared payload total; ComplexDataReader hands
          // them to Id0146.
          int remaining = cursor.Available - complexLength;
          for (int j = 0; j < count; j++)
          {
            PropertyBag complex = read[j];
            if (complex.IsComplex())
              ComplexDataReader.ReadComplexData(complex, cursor, ref remaining);
          }
        }
        if (cursor.Available != 0)
          cursor.SkipBytes(cursor.Available);
      }

      /// <summary>
      /// Each entry is classified into up to three parts by its group's id bounds and bit masks.
      /// Each non-empty part is written as its own chunk, with its 6-byte entries first and then
      /// its payloads, both in list order.
      /// </summary>
      internal static void Write(GradientStopOps list, ChunkStream.ChunkCursor cursor)
      {
        int count = list.Count;
        if (count != 0)
        {
          int[] partCounts = new int[3];
          int[] parts = new int[count];
          for (int i = 0; i < count; i++)
          {
            PropertyBag property = list.GetAt(i);
            // parts[i] gets bit (1 << part) for each part the entry belongs to, and partCounts
            // counts the entries of each part.
            GroupInfo.For(property.GetId()).Classify(property, ref parts[i], partCounts);
          }
          for (int part = 0; part < 3; part++)
          {
            if (partCounts[part] != 0)
            {
              // Parts 0, 1 and 2 go to chunk kinds KindF00B, KindF121 and KindF122, each with 3
              // and the part's entry count as header arguments.
              switch (part)
              {
                case 0:
                  cursor.WriteHeader(ChunkStream.ChunkKind.KindF00B, 3, partCounts[part]);
                  break;

                case 1:
                  cursor.WriteHeader(ChunkStream.ChunkKind.KindF121, 3, partCounts[part]);
                  break;

                case 2:
                  cursor.WriteHeader(ChunkStream.ChunkKind.KindF122, 3, partCounts[part]);
                  break;
              }
              bool hasComplex = false;
              for (int k = 0; k < count; k++)
              {
                PropertyBag property = list.GetAt(k);
                if ((parts[k] & (1 << part)) != 0)
                {
                  cursor.WriteShort(PropertyHeader.ToRaw(property.header));
                  LinePropertyId id = property.GetId();
                  // A boolean entry that appears in several parts writes only the bits of this
                  // part and the earlier ones. With group 4's masks 0x000F and 0x0030, raw
                  // 0x00210021 is written as 0x00010001 in part 0 and unchanged in part 1.
                  if (PropertyBag.IsBooleans(id))
                    cursor.WriteUInt(property.rawValue & GroupInfo.For(id).GetCumulativeMask(part));
                  else
                  {
                    object data = property.data;
                    if (data == null)
                      cursor.WriteUInt(property.rawValue);
                    else if (data is byte[])
                    {
                      cursor.WriteUInt(property.rawValue);
                      hasComplex = true;
                      // Bit (8 << part) marks entries whose payload must follow this part's fixed
                      // entries. It stays clear of the membership bits 1, 2 and 4.
                      parts[k] |= 8 << part;
                    }
                    else
                    {
                      DrawingTypes.CatalogEntry entry = (DrawingTypes.CatalogEntry) data;
                      // A catalog entry is written as its store index plus one, matching the
                      // 1-based index that Read expects.
                      cursor.WriteInt(entry.GetIndex() + 1);
                    }
                  }
                }
              }
              if (hasComplex)
              {
                for (int l = 0; l < count; l++)
                  if ((parts[l] & (8 << part)) != 0)
                  {
                    byte[] bytes = list.GetAt(l).data as byte[];
                    cursor.WriteBytes(bytes);
                  }
              }
              cursor.AdvanceOffset();
            }
          }
        }
      }
    }

    /// <summary>
    /// Explicit is zero, so a fresh list starts with both views treated as set by code.
    /// </summary>
    private enum FormatState : byte
    {
      Explicit,

      Loaded,

      Inherited
    }
  }

  #endregion

  #region == Struct XlsColorRole ==

  /// <summary>
  /// Groups the ids that together describe one color: the color itself, plus an optional opacity
  /// and two optional extension ids. SetColor clears all of them before storing.
  /// </summary>
  internal struct XlsColorRole
  {
    private XlsColorRole(LinePropertyId colorId, LinePropertyId? opacityId, LinePropertyId? extId, LinePropertyId? extModId)
    {
      ColorId = colorId;
      OpacityId = opacityId;
      ExtId = extId;
      ExtModId = extModId;
    }

    /// <summary>
    /// Calls the handler with the color id first, then with each optional id that is present.
    /// </summary>
    internal void ForEach(PropertyIdHandler handler)
    {
      handler(ColorId);
      LinePropertyId? id = OpacityId;
      if (id.HasValue)
        handler(OpacityId.Value);
      id = ExtId;
      if (id.HasValue)
        handler(ExtId.Value);
      id = ExtModId;
      if (id.HasValue)
        handler(ExtModId.Value);
    }

    internal readonly LinePropertyId ColorId;

    internal readonly LinePropertyId? OpacityId;

    internal readonly LinePropertyId? ExtId;

    internal readonly LinePropertyId? ExtModId;

    internal static readonly XlsColorRole Fill = new XlsColorRole(LinePropertyId.Id0181, LinePropertyId.Id0182, LinePropertyId.Id019E, LinePropertyId.Id01A0);

    internal static readonly XlsColorRole FillBack = new XlsColorRole(LinePropertyId.Id0183, LinePropertyId.Id0184, LinePropertyId.Id01A2, LinePropertyId.Id01A4);

    internal static readonly XlsColorRole Line = new XlsColorRole(LinePropertyId.Id01C0, LinePropertyId.Id01C1, LinePropertyId.Id01D9, LinePropertyId.Id01DB);

    /// <summary>
    /// LineBack shares Line's opacity id, Id01C1.
    /// </summary>
    internal static readonly XlsColorRole LineBack = new XlsColorRole(LinePropertyId.Id01C2, LinePropertyId.Id01C1, LinePropertyId.Id01DD, LinePropertyId.Id01DF);

    internal static readonly XlsColorRole Shadow = new XlsColorRole(LinePropertyId.Id0201, LinePropertyId.Id0204, LinePropertyId.Id0212, LinePropertyId.Id0214);
  }

  #endregion

  #region == Class XlsRecordReader ==

  /// <summary>
  /// Reads a counted array payload: a 6-byte header of element count, a skipped field and element
  /// size, followed by fixed-size elements.
  /// </summary>
  internal class XlsRecordReader
  {
    private readonly BinaryReader reader;

    private readonly ushort count;

    private readonly ushort elementSize;

    private readonly long start;

    private readonly long end;

    internal XlsRecordReader(byte[] bytes)
    {
      this.reader = new BinaryReader(new MemoryStream(bytes ?? Empty, false));
      if (this.reader.BaseStream.Length < 6L)
      {
        this.elementSize = 0;
        this.count = 0;
        this.end = 0L;
        this.start = 0L;
      }
      else
      {
        this.count = this.reader.ReadUInt16();
        this.reader.ReadUInt16();
        this.elementSize = this.reader.ReadUInt16();
        this.start = this.reader.BaseStream.Position;
        if (this.elementSize == 0)
          this.end = this.start;
        else
          this.end = this.start + this.elementSize * Math.Min(this.count, (this.reader.BaseStream.Length - this.start) / this.elementSize);
      }
    }

    internal void Reset()
    {
      this.reader.BaseStream.Seek(this.start, SeekOrigin.Begin);
    }

    /// <summary>
    /// Checks only the current position against end, so each item must read exactly elementSize
    /// bytes for later items to line up. Reset returns to the first element.
    /// </summary>
    internal bool ReadNext(IRecordItem item)
    {
      if (this.reader.BaseStream.Position < this.end)
      {
        item.Read(this.reader);
        return true;
      }
      return false;
    }

    private static readonly byte[] Empty = new byte[0];
  }

  #endregion

  #region == Class XlsRecordBuilder ==

  /// <summary>
  /// Produces the layout that XlsRecordReader reads, storing the capacity in the header field the
  /// reader skips.
  /// </summary>
  internal class XlsRecordBuilder
  {
    private byte[] buffer;

    private BinaryWriter writer;

    private ushort count;

    private readonly ushort capacity;

    private ushort elementSize;

    internal XlsRecordBuilder(int capacity)
    {
      this.capacity = (ushort) capacity;
      this.count = 0;
    }

    /// <summary>
    /// The first item fixes the element size and allocates room for capacity items in a fixed-size
    /// MemoryStream, so adding more items than capacity throws.
    /// </summary>
    internal void Add(IRecordItem item)
    {
      if (this.buffer == null)
      {
        this.elementSize = item.GetSize();
        this.buffer = new byte[6 + (this.elementSize * this.capacity)];
        this.writer = new BinaryWriter(new MemoryStream(this.buffer));
        this.writer.Write(this.count);
        this.writer.Write(this.capacity);
        this.writer.Write(this.elementSize);
      }
      item.Write(this.writer);
      ++this.count;
    }

    /// <summary>
    /// Needs at least one Add first, since the writer is created there. It rewrites the count at
    /// offset 0 and moves the writer back to the end of the items so that later Adds append. The
    /// returned array is the builder's own buffer at full capacity length, with unused slots left
    /// zero.
    /// </summary>
    internal byte[] ToArray()
    {
      this.writer.BaseStream.Seek(0L, SeekOrigin.Begin);
      this.writer.Write(this.count);
      this.writer.BaseStream.Seek(6 + (this.elementSize * this.count), SeekOrigin.Begin);
      return this.buffer;
    }
  }

  #endregion

  #region == Class XlsRecordItem ==

  /// <summary>
  /// An 8-byte element: a raw color stop followed by a 16.16 position, matching GetSize.
  /// </summary>
  internal class XlsRecordItem : IRecordItem
  {
    private XlsColorStop color;

    private float position;

    internal XlsColorStop GetColor()
    {
      return this.color;
    }

    private void SetColor(XlsColorStop value)
    {
      this.color = value;
    }

    internal float GetPosition()
    {
      return this.position;
    }

    private void SetPosition(float value)
    {
      this.position = value;
    }

    public ushort GetSize()
    {
      return 8;
    }

    void IRecordItem.Read(BinaryReader reader)
    {
      this.SetColor(XlsColorStop.FromRaw(reader.ReadUInt32()));
      // Positions round-trip through 16.16 fixed point, so 0.5 is stored as 32768 and 0.25 as
      // 16384.
      this.SetPosition(GradientPosition.ToFloat(GradientPosition.FromRaw(reader.ReadUInt32())));
    }

    void IRecordItem.Write(BinaryWriter writer)
    {
      writer.Write(XlsColorStop.ToRaw(this.GetColor()));
      writer.Write(GradientPosition.ToRaw(GradientPosition.FromFloat(this.GetPosition())));
    }

    internal XlsRecordItem Init(XlsColorStop color, float position)
    {
      this.SetColor(color);
      this.SetPosition(position);
      return this;
    }
  }

  #endregion

  #region == Struct GradientPosition ==

  internal struct GradientPosition
  {
    private readonly int value;

    internal GradientPosition(uint value)
    {
      this.value = (int) value;
    }

    public static GradientPosition FromRaw(uint value)
    {
      return new GradientPosition(value);
    }

    public static uint ToRaw(GradientPosition position)
    {
      return (uint) position.value;
    }

    /// <summary>
    /// Adds 0.5 before truncating, which rounds non-negative values to the nearest unit: 0.25 gives
    /// 16384.5 and then 16384. ToFloat reads the bits as signed.
    /// </summary>
    public static GradientPosition FromFloat(float value)
    {
      return new GradientPosition((uint) ((value * 65536f) + 0.5f));
    }

    public static float ToFloat(GradientPosition position)
    {
      return position.value / 65536f;
    }

    public static GradientPosition FromDouble(double value)
    {
      return new GradientPosition((uint) ((value * 65536.0) + 0.5));
    }

    public static double ToDouble(GradientPosition position)
    {
      return (position.value / 65536.0);
    }

    public static bool AreEqual(GradientPosition left, GradientPosition right)
    {
      return (left.value == right.value);
    }

    public static bool AreNotEqual(GradientPosition left, GradientPosition right)
    {
      return (left.value != right.value);
    }

    public override bool Equals(object obj)
    {
      return (obj is GradientPosition && (this.value == ((GradientPosition) obj).value));
    }

    public override int GetHashCode()
    {
      return this.value;
    }
  }

  #endregion

  #region == Class RgbColorRef ==

  /// <summary>
  /// Red, green and blue occupy the three low bytes. Bit 0x08000000 marks a palette index, which
  /// shares the low byte with red.
  /// </summary>
  internal class RgbColorRef
  {
    private uint rawValue;

    internal RgbColorRef(XlsColorStop stop)
    {
      this.rawValue = XlsColorStop.ToRaw(stop);
    }

    /// <summary>
    /// rawValue starts at zero, so the top byte stays clear and XlsColorStop.GetKind reports Rgb.
    /// </summary>
    internal RgbColorRef(ColorContext context, ColorValue color, ColorValue basis)
    {
      Color resolved = color.Resolve(context, basis);
      this.SetRed(resolved.R);
      this.SetGreen(resolved.G);
      this.SetBlue(resolved.B);
    }

    public static uint ToRaw(RgbColorRef color)
    {
      return color.rawValue;
    }

    internal bool IsPaletteIndex()
    {
      return ((this.rawValue & 0x8000000) != 0);
    }

    /// <summary>
    /// Turning the flag on also clears the green and blue bytes, keeping the low byte as the index.
    /// </summary>
    internal void SetPaletteIndex(bool value)
    {
      if (value)
        this.rawValue = (this.rawValue & 0xFF0000FF) | 0x8000000;
      else
        this.rawValue &= 0xF7FFFFFF;
    }

    internal int GetIndex()
    {
      return (int) this.rawValue & 0xFF;
    }

    /// <summary>
    /// The value is ORed in without masking, so it must stay within 0 to 255; SetRed follows the
    /// same rule.
    /// </summary>
    internal void SetIndex(int value)
    {
      this.rawValue = (this.rawValue & 0xFFFFFF00) | (uint) value;
    }

    internal int GetRed()
    {
      return (int) this.rawValue & 0xFF;
    }

    internal void SetRed(int value)
    {
      this.rawValue = (this.rawValue & 0xFFFFFF00) | (uint) value;
    }

    internal int GetGreen()
    {
      return ((int) this.rawValue & 0xFF00) >> 8;
    }

    internal void SetGreen(int value)
    {
      this.rawValue = (this.rawValue & 0xFFFF00FF) | (uint) (value << 8);
    }

    internal int GetBlue()
    {
      return ((int) this.rawValue & 0xFF0000) >> 16;
    }

    internal void SetBlue(int value)
    {
      this.rawValue = (this.rawValue & 0xFF00FFFF) | (uint) (value << 16);
    }
  }

  #endregion

  #region == Struct ShadeType ==

  /// <summary>
  /// Five low flag bits and a 16-bit parameter in the high half.
  /// </summary>
  internal struct ShadeType
  {
    public static readonly uint Default;

    private uint rawValue;

    /// <summary>
    /// Works out to 0x40000006, from gamma (2) and sigma (4) with parameter 0x4000; group06Defaults
    /// uses this value.
    /// </summary>
    static ShadeType()
    {
      ShadeType type = default(ShadeType);
      type.SetGamma(true);
      type.SetSigma(true);
      type.SetParameter(0x4000);
      Default = ToRaw(type);
    }

    internal ShadeType(uint value)
    {
      this.rawValue = value;
    }

    public static ShadeType FromRaw(uint value)
    {
      return new ShadeType(value);
    }

    public static uint ToRaw(ShadeType type)
    {
      return type.rawValue;
    }

    internal bool IsNone()
    {
      return ((this.rawValue & 1) != 0);
    }

    internal void SetNone(bool value)
    {
      if (value)
        this.rawValue |= 1;
      else
        this.rawValue &= 0xFFFFFFFE;
    }

    internal bool IsGamma()
    {
      return ((this.rawValue & 2) != 0);
    }

    internal void SetGamma(bool value)
    {
      if (value)
        this.rawValue |= 2;
      else
        this.rawValue &= 0xFFFFFFFD;
    }

    internal bool IsSigma()
    {
      return ((this.rawValue & 4) != 0);
    }

    internal void SetSigma(bool value)
    {
      if (value)
        this.rawValue |= 4;
      else
        this.rawValue &= 0xFFFFFFFB;
    }

    internal bool IsBand()
    {
      return ((this.rawValue & 8) != 0);
    }

    internal void SetBand(bool value)
    {
      if (value)
        this.rawValue |= 8;
      else
        this.rawValue &= 0xFFFFFFF7;
    }

    internal bool IsOneColor()
    {
      return ((this.rawValue & 0x10) != 0);
    }

    internal void SetOneColor(bool value)
    {
      if (value)
        this.rawValue |= 0x10;
      else
        this.rawValue &= 0xFFFFFFEF;
    }

    internal ushort GetParameter()
    {
      return (ushort) (this.rawValue >> 16);
    }

    internal void SetParameter(ushort value)
    {
      this.rawValue = (this.rawValue & 0xFFFF) | ((uint) value << 16);
    }
  }

  #endregion

  #region == Class SchemeColorRef ==

  /// <summary>
  /// The low byte is either a system color index below 240 or a scheme source from 240 to 247. Bits
  /// 8 to 12 hold a modifier and bits 16 to 23 its amount.
  /// </summary>
  internal class SchemeColorRef
  {
    private uint rawValue;

    internal SchemeColorRef(XlsColorStop stop)
    {
      this.rawValue = XlsColorStop.ToRaw(stop);
    }

    public static uint ToRaw(SchemeColorRef color)
    {
      return color.rawValue;
    }

    internal bool IsSystemColor()
    {
      return (this.rawValue & 0xFF) < 240;
    }

    internal int GetSystemIndex()
    {
      return (int) this.rawValue & 0xFF;
    }

    internal void SetSystemIndex(int value)
    {
      this.rawValue = (this.rawValue & 0xFFFFFF00) | (uint) value;
    }

    internal bool IsSchemeReference()
    {
      return ((this.rawValue & 0xFF) >= 240) && ((this.rawValue & 0xFF) <= 0xF7);
    }

    internal SchemeSource GetSource()
    {
      return (SchemeSource) (this.rawValue & 0xFF);
    }

    internal void SetSource(SchemeSource value)
    {
      this.rawValue = (this.rawValue & 0xFFFFFF00) | (uint) value;
    }

    /// <summary>
    /// visited records the sources already followed, so a chain that loops back stops with null. C#
    /// masks an int shift count to five bits, so sources 240 to 247 use bits 16 to 23. Current and
    /// any unknown source also give null.
    /// </summary>
    internal XlsColorRole? Resolve(GradientStopOps list, ref int visited)
    {
      if ((visited & (1 << (int) this.GetSource())) != 0)
        return null;
      visited |= 1 << (int) this.GetSource();
      switch (this.GetSource())
      {
        case SchemeSource.FillColor:
          return XlsColorRole.Fill;

        case SchemeSource.LineOrFillColor:
          // LineOrFillColor and FillOrLineColor pick their role from a flag stored in the same
          // list.
          return list.GetLineFlag(PropertyFlag.Bit3) ? XlsColorRole.Line : XlsColorRole.Fill;

        case SchemeSource.LineColor:
          return XlsColorRole.Line;

        case SchemeSource.ShadowColor:
          return XlsColorRole.Shadow;

        case SchemeSource.FillBackColor:
          return XlsColorRole.FillBack;

        case SchemeSource.LineBackColor:
          return XlsColorRole.LineBack;

        case SchemeSource.FillOrLineColor:
          return list.GetFillFlag(XlsFlagId.Bit4) ? XlsColorRole.Fill : XlsColorRole.Line;

        default:
          return null;
      }
    }

    internal SchemeModifier GetModifier()
    {
      return (SchemeModifier) (this.rawValue & 0x1F00);
    }

    internal void SetModifier(SchemeModifier value)
    {
      this.rawValue = (this.rawValue & 0xFFFFE0FF) | (uint) value;
    }

    internal int GetModifierValue()
    {
      return ((int) this.rawValue & 0xFF0000) >> 16;
    }

    internal void SetModifierValue(int value)
    {
      this.rawValue = (this.rawValue & 0xFF00FFFF) | (uint) (value << 16);
    }

    internal enum SchemeSource : uint
    {
      FillColor = 0xF0,

      LineOrFillColor = 0xF1,

      LineColor = 0xF2,

      ShadowColor = 0xF3,

      Current = 0xF4,

      FillBackColor = 0xF5,

      LineBackColor = 0xF6,

      FillOrLineColor = 0xF7
    }

    /// <summary>
    /// Modifier values sit in bits 8 to 12, matching GetModifier's 0x1F00 mask.
    /// </summary>
    internal enum SchemeModifier : uint
    {
      None,

      Darken = 0x100,

      Lighten = 0x200,

      AddGray = 0x300,

      SubtractGray = 0x400,

      ReverseSubtractGray = 0x500,

      Threshold = 0x600
    }
  }

  #endregion

  #region == Struct XlsColorStop ==

  internal struct XlsColorStop
  {
    private uint rawValue;

    internal XlsColorStop(uint value)
    {
      this.rawValue = value;
    }

    internal XlsColorStop(ColorContext context, ColorValue color, ColorValue basis)
    {
      this.rawValue = RgbColorRef.ToRaw(new RgbColorRef(context, color, basis));
    }

    public static XlsColorStop FromRaw(uint value)
    {
      return new XlsColorStop(value);
    }

    public static uint ToRaw(XlsColorStop stop)
    {
      return stop.rawValue;
    }

    public static XlsColorStop FromRgb(RgbColorRef color)
    {
      return new XlsColorStop(RgbColorRef.ToRaw(color));
    }

    public static RgbColorRef ToRgb(XlsColorStop stop)
    {
      return new RgbColorRef(FromRaw(stop.rawValue));
    }

    public static XlsColorStop FromScheme(SchemeColorRef color)
    {
      return new XlsColorStop(SchemeColorRef.ToRaw(color));
    }

    public static SchemeColorRef ToScheme(XlsColorStop stop)
    {
      return new SchemeColorRef(FromRaw(stop.rawValue));
    }

    /// <summary>
    /// A top byte of 0xFF is invalid. Otherwise, 0x10000000 alone gives Scheme; none of the bits,
    /// or only the palette bit 0x08000000, gives Rgb; and any other combination of the three tested
    /// bits is Invalid.
    /// </summary>
    internal ColorRefKind GetKind()
    {
      if ((this.rawValue & 0xFF000000) == 0xFF000000)
        return ColorRefKind.Invalid;
      switch (this.rawValue & 0x19000000)
      {
        case 0x10000000:
          return ColorRefKind.Scheme;

        case 0:
        case 0x8000000:
          return ColorRefKind.Rgb;
      }
      return ColorRefKind.Invalid;
    }

    internal ColorValue GetColor(GradientStopOps list, Workbook2 workbook)
    {
      return this.GetColor(list, workbook, 0);
    }

    internal ColorValue.ColorBuilder GetColorBuilder(GradientStopOps list, Workbook2 workbook)
    {
      return this.GetColorBuilder(list, workbook, 0);
    }

    internal ColorValue GetColor(GradientStopOps list, Workbook2 workbook, int visited)
    {
      return this.GetColorBuilder(list, workbook, visited).Build();
    }

    /// <summary>
    /// Invalid kinds and unresolvable scheme references return the default builder.
    /// </summary>
    internal ColorValue.ColorBuilder GetColorBuilder(GradientStopOps list, Workbook2 workbook, int visited)
    {
      ColorValue.ColorBuilder result = default(ColorValue.ColorBuilder);
      switch (this.GetKind())
      {
        case ColorRefKind.Rgb:
          RgbColorRef rgb = ToRgb(this);
          result = new ColorValue.ColorBuilder(rgb.IsPaletteIndex() ? workbook.GetPaletteColor(rgb.GetIndex()) : Color.FromArgb(rgb.GetRed(), rgb.GetGreen(), rgb.GetBlue()));
          break;

        case ColorRefKind.Scheme:
          SchemeColorRef scheme = ToScheme(this);
          // System indexes past the 21-entry table fall to the scheme check, which fails below
          // 240, so they also yield the default builder.
          if (scheme.IsSystemColor() && scheme.GetSystemIndex() < systemColors.Length)
            result = new ColorValue.ColorBuilder(Color.FromKnownColor(systemColors[scheme.GetSystemIndex()]));
          else if (scheme.IsSchemeReference())
          {
            // Example: the fill stores a scheme reference to LineColor and the line stores one to
            // FillColor. Resolving the fill follows to the line, then back to the fill, then meets
            // the already visited LineColor source and stops with the default builder.
            XlsColorRole? role = scheme.Resolve(list, ref visited);
            if (role.HasValue)
            {
              XlsColorStop source = FromRaw(list.Get(role.Value.ColorId).rawValue);

              result = source.GetColorBuilder(list, workbook, visited);
              // A modifier's transform is wrapped between Gamma and InverseGamma. Only Darken and
              // Lighten add a transform, scaling the amount from 0–255 to 0–1, so 128 becomes
              // about 0.502. Other modifiers add only the gamma pair.
              if (scheme.GetModifier() != SchemeColorRef.SchemeModifier.None)
              {
                result.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Gamma));
                switch (scheme.GetModifier())
                {
                  case SchemeColorRef.SchemeModifier.Darken:
                    result.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Shade, scheme.GetModifierValue() / 255f));
                    break;
                  case SchemeColorRef.SchemeModifier.Lighten:
                    result.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Tint, scheme.GetModifierValue() / 255f));
                    break;
                }
                result.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.InverseGamma));
              }
            }
          }
          break;
      }
      return result;
    }

    internal enum ColorRefKind
    {
      Rgb,

      Scheme,

      Reserved,

      Invalid
    }

    /// <summary>
    /// Indexed by the system color index from the low byte; the table has 21 entries.
    /// </summary>
    private static readonly Color.KnownColor[] systemColors = new Color.KnownColor[] { Color.KnownColor.ButtonFace, Color.KnownColor.WindowText, Color.KnownColor.Menu, Color.KnownColor.Highlight, Color.KnownColor.HighlightText, Color.KnownColor.ActiveCaptionText, Color.KnownColor.ActiveCaption, Color.KnownColor.ButtonHighlight, Color.KnownColor.ButtonShadow, Color.KnownColor.ControlText, Color.KnownColor.GrayText, Color.KnownColor.InactiveCaption, Color.KnownColor.InactiveCaptionText, Color.KnownColor.Info, Color.KnownColor.InfoText, Color.KnownColor.MenuText, Color.KnownColor.ScrollBar, Color.KnownColor.Window, Color.KnownColor.WindowFrame, Color.KnownColor.ButtonHighlight, Color.KnownColor.ControlLight };
  }

  #endregion

  #region == Struct PropertyHeader ==

  /// <summary>
  /// The low 14 bits are the id. Bit 15 marks complex, and bit 14 with bit 15 clear marks a blip
  /// reference, so 0xC000 counts as complex only.
  /// </summary>
  internal struct PropertyHeader
  {
    private ushort bits;

    internal PropertyHeader(ushort bits)
    {
      this.bits = bits;
    }

    public static PropertyHeader FromRaw(ushort bits)
    {
      return new PropertyHeader(bits);
    }

    public static ushort ToRaw(PropertyHeader header)
    {
      return header.bits;
    }

    internal LinePropertyId GetId()
    {
      return (LinePropertyId) (this.bits & 0x3FFF);
    }

    /// <summary>
    /// Keeps the two flag bits. The id is not masked, so it must fit in 14 bits.
    /// </summary>
    internal void SetId(LinePropertyId id)
    {
      this.bits = (ushort) ((this.bits & 0xC000) | ((ushort) id));
    }

    internal bool IsBlipReference()
    {
      return ((this.bits & 0xC000) == 0x4000);
    }

    /// <summary>
    /// Clears the complex bit as well as setting or clearing the blip bit.
    /// </summary>
    internal void SetBlipReference(bool value)
    {
      this.bits = (ushort) (this.bits & 0x3FFF);
      if (value)
        this.bits = (ushort) (this.bits | 0x4000);
    }

    internal bool IsComplex()
    {
      return ((this.bits & 0x8000) != 0);
    }

    /// <summary>
    /// Clearing affects only a plain complex header; a header with both top bits set keeps them.
    /// </summary>
    internal void SetComplex(bool value)
    {
      if (value)
        this.bits = (ushort) (this.bits | 0x8000);
      else if ((this.bits & 0xC000) == 0x8000)
        this.bits = (ushort) (this.bits & 0x3FFF);
    }

    internal void InitBlip(LinePropertyId id)
    {
      this.bits = (ushort) (((ushort) id) | 0x4000);
    }

    internal void InitComplex(LinePropertyId id)
    {
      this.bits = (ushort) (((ushort) id) | 0xC000);
    }
  }

  #endregion

  #region == Class DefaultProperty ==

  /// <summary>
  /// Marker subclass for the shared default entries; IsDefault tests for it.
  /// </summary>
  internal class DefaultProperty : PropertyBag
  {
    internal DefaultProperty(LinePropertyId id, uint value)
      : base(id, value)
    {
    }
  }

  #endregion

  #region == Struct PropertyInfo ==

  /// <summary>
  /// Compact record of an id and its kind; a zeroed instance reports Type00.
  /// </summary>
  internal struct PropertyInfo
  {
    private short id;

    private byte kind;

    internal PropertyInfo(LinePropertyId id, PropertyKind kind)
    {
      this.id = (short) ((ushort) id);
      this.kind = (byte) ((int) kind);
    }

    internal LinePropertyId GetId()
    {
      return (LinePropertyId) ((ushort) this.id);
    }

    internal PropertyKind GetKind()
    {
      return (PropertyKind) this.kind;
    }
  }

  #endregion

  #region == Class GroupInfo ==

  /// <summary>
  /// One instance per group of 64 ids. It holds the defaults by index, the default for the boolean
  /// slot, and the split of ids and boolean bits into the serializer's three parts.
  /// </summary>
  internal class GroupInfo
  {
    private static readonly GroupInfo[] groups;

    private static readonly uint[] group00Defaults;

    private static readonly uint[] group01Defaults;

    private static readonly uint[] group02Defaults;

    private static readonly uint[] group03Defaults;

    private static readonly uint[] group04Defaults;

    private static readonly uint[] group05Defaults;

    private static readonly uint[] group06Defaults;

    private static readonly uint[] group07Defaults;

    private static readonly uint[] group08Defaults;

    private static readonly uint[] group09Defaults;

    private static readonly uint[] group0ADefaults;

    private static readonly uint[] group0BDefaults;

    private static readonly uint[] group0CDefaults;

    private static readonly uint[] group0DDefaults;

    private static readonly uint[] group0EDefaults;

    private static readonly uint[] group0FDefaults;

    private static readonly uint[] group10Defaults;

    private static readonly uint[] group14Defaults;

    private static readonly uint[] group15Defaults;

    private static readonly uint[] group16Defaults;

    private static readonly uint[] group17Defaults;

    private static readonly uint[] group18Defaults;

    private static readonly uint[] group1ADefaults;

    private static readonly uint[] group1CDefaults;

    private static readonly uint[] group1EDefaults;

    private static readonly uint[] group1FDefaults;

    private readonly PropertyGroup group;

    /// <summary>
    /// Upper id bounds for parts 0 and 1, and the group's last non-boolean id for part 2. Classify
    /// puts an id in the first part whose bound it does not exceed.
    /// </summary>
    private readonly LinePropertyId[] lastIds = new LinePropertyId[3];

    /// <summary>
    /// Boolean bits for each part. Part 2 gets every bit of the low 16 not given to parts 0 or 1.
    /// </summary>
    private readonly uint[] masks = new uint[3];

    private readonly uint[] values;

    private readonly uint booleanDefault;

    /// <summary>
    /// Groups 15 through 18 share the group 07 table. Groups not registered here are created empty
    /// on first use by For.
    /// </summary>
    static GroupInfo()
    {
      group00Defaults = new uint[] { 0u, 0u, 1u, 1u, 0u, 0u };
      group01Defaults = new uint[0];
      group02Defaults = new uint[] { 0u, 91440u, 45720u, 91440u, 45720u, 2u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u };
      group03Defaults = new uint[] { 0u, 0u, 1u, 2359296u, 65536u, 0u, 0u };
      group04Defaults = new uint[] { 0u, 0u, 0u, 0u, 0u, 0u, 0u, uint.MaxValue, 65536u, 0u, 0u, 0u, 268435700u, 536870912u, 536870912u, 0u, 0u, 0u, 0u, 0u, 0u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue };
      group05Defaults = new uint[] { 0u, 0u, 21600u, 21600u, 1u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 2147483648u, 2147483648u, 0u, 0u, 0u, 1u };
      group06Defaults = new uint[] { 0u, 16777215u, 65536u, 16777215u, 65536u, 536870912u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, ShadeType.Default, 0u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue, uint.MaxValue };
      group07Defaults = new uint[] { 0u, 65536u, 16777215u, 536870912u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 9525u, 524288u, 0u, 0u, 0u, 0u, 0u, 1u, 1u, 1u, 1u, 2u, 2u, 0u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue, uint.MaxValue };
      group08Defaults = new uint[] { 0u, 8421504u, 13355979u, 536870912u, 65536u, 25400u, 25400u, 0u, 0u, 65536u, 0u, 0u, 65536u, 0u, 0u, 256u, 0u, 0u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue, uint.MaxValue };
      group09Defaults = new uint[] { 1u, 0u, 0u, 65536u, 0u, 0u, 65536u, 0u, 0u, 256u, 32768u, 32768u };
      group0ADefaults = new uint[] { 0u, 65536u, 5u, 12700u, 0u, 457200u, 0u, 268435703u, 536870912u, uint.MaxValue, uint.MaxValue, 536870912u, 0u, uint.MaxValue };
      group0BDefaults = new uint[] { 0u, 0u, 100u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 30000u, 1250000u, 4293717296u, 9000000u, 32768u, 4294934528u, 4286119936u, 50u, 20000u, 50000u, 0u, 10000u, 38000u, 4294917296u, 0u, 10000u, 38000u };
      group0CDefaults = new uint[] { 0u, 0u, 0u, 3u, 1u, 1u, 1u, 0u, 0u, 255u, uint.MaxValue, 255u, 0u };
      group0DDefaults = new uint[] { 0u, 7600u, 0u, 3u, 114300u, 0u };
      group0EDefaults = new uint[] { 0u, 0u, 0u, 0u, 114300u, 0u, 114300u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 1u, 3u, 1u, 3u, 1000u, 0u, 0u, 0u, 0u, 1u, 0u, 0u, uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u };
      group0FDefaults = new uint[] { 0u, 0u, 1u, 1u, 0u, 0u };
      group10Defaults = new uint[15];
      group14Defaults = new uint[] { 4095u, 65535u, 0u, 0u, 0u, 65536u, 65536u, uint.MaxValue, 0u, 65536u };
      group15Defaults = group07Defaults;
      group16Defaults = group07Defaults;
      group17Defaults = group07Defaults;
      group18Defaults = group07Defaults;
      group1ADefaults = new uint[3];
      group1CDefaults = new uint[1];
      group1EDefaults = new uint[9];
      group1FDefaults = new uint[] { 0u, 0u, 4294957295u, 4294957295u, 1u, 1u };

      // Sized 0x100 because a 14-bit id shifted right by six gives groups up to 0xFF.
      groups = new GroupInfo[0x100];
      Register(PropertyGroup.Group00, group00Defaults, 0, 0, 0, LinePropertyId.Id0005);
      Register(PropertyGroup.Group01, group01Defaults, 0, 0x1ff, 0);
      Register(PropertyGroup.Group02, group02Defaults, 0x10, 0x1ff, 0, LinePropertyId.Id008B);
      Register(PropertyGroup.Group03, group03Defaults, 0, 0xffff, 0, LinePropertyId.Id00C5);
      Register(PropertyGroup.Group04, group04Defaults, 0, 15, 0x30, LinePropertyId.Id0111, LinePropertyId.Id0112);
      Register(PropertyGroup.Group05, group05Defaults, 0x39, 0x3f, 0, LinePropertyId.Id0158);
      Register(PropertyGroup.Group06, group06Defaults, 0x1c, 0x1f, 0, LinePropertyId.Id019C);
      Register(PropertyGroup.Group07, group07Defaults, 0x2e, 0x1f, 0, LinePropertyId.Id01D7);
      Register(PropertyGroup.Group08, group08Defaults, 0, 3, 0, LinePropertyId.Id0211);
      Register(PropertyGroup.Group09, group09Defaults, 0, 1, 0, LinePropertyId.Id024B);
      Register(PropertyGroup.Group0A, group0ADefaults, 0, 3, 0, LinePropertyId.Id0288);
      Register(PropertyGroup.Group0B, group0BDefaults, 0x16, 0x1f, 0, LinePropertyId.Id02DA);
      Register(PropertyGroup.Group0C, group0CDefaults, 0, 0x3f, 0, LinePropertyId.Id0306);
      Register(PropertyGroup.Group0D, group0DDefaults, 0x10, 0x7f, 0, LinePropertyId.Id0345);
      Register(PropertyGroup.Group0E, group0EDefaults, 0x8201, 0x7f, 0, LinePropertyId.Id0388);
      Register(PropertyGroup.Group0F, group0FDefaults, 0, 7, 0, LinePropertyId.Id03C5);
      Register(PropertyGroup.Group10, group10Defaults, 0);
      Register(PropertyGroup.Group14, group14Defaults, 2);
      Register(PropertyGroup.Group15, group15Defaults, 0x2e);
      Register(PropertyGroup.Group16, group16Defaults, 0x2e);
      Register(PropertyGroup.Group17, group17Defaults, 0x2e);
      Register(PropertyGroup.Group18, group18Defaults, 0x2e);
      Register(PropertyGroup.Group1A, group1ADefaults, 0);
      Register(PropertyGroup.Group1C, group1CDefaults, 4);
      Register(PropertyGroup.Group1E, group1EDefaults, 8);
      Register(PropertyGroup.Group1F, group1FDefaults, 0);
    }

    /// <summary>
    /// The shorter overloads pass Id0000 as both part bounds, so every non-boolean id of groups
    /// above 0 falls to part 2. This three-argument form also leaves both masks zero, which sends
    /// every boolean bit to part 2.
    /// </summary>
    private static void Register(PropertyGroup group, uint[] values, uint booleanDefault)
    {
      Register(group, values, booleanDefault, 0, 0, LinePropertyId.Id0000, LinePropertyId.Id0000);
    }

    private static void Register(PropertyGroup group, uint[] values, uint booleanDefault, uint mask0, uint mask1)
    {
      Register(group, values, booleanDefault, mask0, mask1, LinePropertyId.Id0000, LinePropertyId.Id0000);
    }

    private static void Register(PropertyGroup group, uint[] values, uint booleanDefault, uint mask0, uint mask1, LinePropertyId lastId)
    {
      Register(group, values, booleanDefault, mask0, mask1, lastId, lastId);
    }

    private static void Register(PropertyGroup group, uint[] values, uint booleanDefault, uint mask0, uint mask1, LinePropertyId lastId0, LinePropertyId lastId1)
    {
      groups[(ushort) group] = new GroupInfo(group, values, booleanDefault, mask0, mask1, lastId0, lastId1);
    }

    /// <summary>
    /// masks[2] is the complement within 16 bits: group 4, with 0x000F and 0x0030, gets 0xFFC0.
    /// </summary>
    private GroupInfo(PropertyGroup group, uint[] values, uint booleanDefault, uint mask0, uint mask1, LinePropertyId lastId0, LinePropertyId lastId1)
    {
      this.group = group;
      this.lastIds[0] = lastId0;
      this.lastIds[1] = lastId1;
      this.lastIds[2] = PropertyBag.GetGroupLastValue(group);
      this.masks[0] = mask0;
      this.masks[1] = mask1;
      this.masks[2] = 0xFFFF ^ (mask0 | mask1);
      this.values = values;
      this.booleanDefault = booleanDefault;
    }

    internal LinePropertyId GetLastId(int part)
    {
      return this.lastIds[part];
    }

    internal uint GetMask(int part)
    {
      return this.masks[part];
    }

    /// <summary>
    /// Index 5 of group 2 reads group02Defaults[5]. An index past the table returns 0 unless it is
    /// 63.
    /// </summary>
    internal uint GetDefault(LinePropertyId id)
    {
      int index = PropertyBag.GetIndexInGroup(id);
      if (index < this.values.Length)
        return this.values[index];
      if (index == 0x3f)
        return this.booleanDefault;
      return 0;
    }

    /// <summary>
    /// A boolean entry joins each part whose mask overlaps its used markers in the high half, so it
    /// may be written in several chunks, or in none if no bit is marked. Any other id joins exactly
    /// one part, because its index is at most 62 and part 2's bound is index 62.
    /// </summary>
    internal void Classify(PropertyBag property, ref int parts, int[] counts)
    {
      LinePropertyId id = property.GetId();
      if (PropertyBag.IsBooleans(id))
      {
        uint value = property.GetRawValue();
        for (int i = 0; i < 3; i++)
        {
          if ((value & (this.masks[i] << 0x10)) != 0)
          {
            counts[i]++;
            parts |= 1 << i;
          }
        }
        return;
      }
      for (int i = 0; i < 3; i++)
      {
        if (id <= this.lastIds[i])
        {
          counts[i]++;
          parts |= 1 << i;
          return;
        }
      }
    }

    /// <summary>
    /// Unions the masks of this part and all lower parts and repeats them in the high half. Part 1
    /// of group 4 gives 0x003F003F.
    /// </summary>
    internal uint GetCumulativeMask(int part)
    {
      uint mask = 0;
      do
      {
        mask |= this.masks[part];
      }
      while (part-- > 0);
      return (mask | (mask << 0x10));
    }

    /// <summary>
    /// An unknown group gets an empty entry on first use, so every id in it defaults to zero.
    /// </summary>
    internal static GroupInfo For(LinePropertyId id)
    {
      PropertyGroup group = PropertyBag.GetGroup(id);
      GroupInfo info = groups[(ushort) group];
      if (info == null)
      {
        info = groups[(ushort) group] = new GroupInfo(group, new uint[0], 0, 0, 0, LinePropertyId.Id0000, LinePropertyId.Id0000);
      }
      return info;
    }
  }

  #endregion

  internal delegate void PropertyIdHandler(LinePropertyId id);

  #region == Enums ==

  /// <summary>
  /// LowMask and HighMask equal group 04's two part masks.
  /// </summary>
  [Flags]
  internal enum BlipFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    LowMask = 15,
    HighMask = 0x30,
    Default = 0
  }

  [Flags]
  internal enum ThreeDObjectFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    All = 3,
    None = 0,
    Default = 0
  }

  /// <summary>
  /// Default 0x16 equals group 0B's boolean default.
  /// </summary>
  [Flags]
  internal enum ThreeDStyleFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    All = 0x1f,
    None = 0,
    Default = 0x16
  }

  /// <summary>
  /// Default 0x10 equals the boolean default of groups 02 and 0D.
  /// </summary>
  [Flags]
  internal enum CalloutFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    All = 0x7f,
    None = 0,
    Default = 0x10
  }

  [Flags]
  internal enum DiagramFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Default = 2
  }

  /// <summary>
  /// Default 0x1C equals the 28 used as fill-flag defaults and group 06's boolean default.
  /// </summary>
  [Flags]
  internal enum XlsFlagId : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    All = 0x1f,
    None = 0,
    Default = 0x1c
  }

  /// <summary>
  /// Default 0x39 equals group 05's boolean default.
  /// </summary>
  [Flags]
  internal enum GeometryFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    All = 0x3f,
    None = 0,
    Default = 0x39
  }

  [Flags]
  internal enum GeoTextFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    Bit7 = 0x80,
    Bit8 = 0x100,
    Bit9 = 0x200,
    Bit10 = 0x400,
    Bit11 = 0x800,
    Bit12 = 0x1000,
    Bit13 = 0x2000,
    Bit14 = 0x4000,
    Bit15 = 0x8000,
    All = 0xffff,
    None = 0,
    Default = 0
  }

  /// <summary>
  /// Default 0x8201 equals group 0E's boolean default and includes bit 15; All (0x7F) equals that
  /// group's second mask.
  /// </summary>
  [Flags]
  internal enum GroupShapeFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    Bit7 = 0x80,
    Bit8 = 0x100,
    Bit9 = 0x200,
    Bit10 = 0x400,
    Bit11 = 0x800,
    Bit12 = 0x1000,
    Bit13 = 0x2000,
    Bit14 = 0x4000,
    Bit15 = 0x8000,
    All = 0x7f,
    None = 0,
    Default = 0x8201
  }

  [Flags]
  internal enum ExtendedFlagsA : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Default = 4
  }

  /// <summary>
  /// Default 0x2E equals the 46 used as line-flag defaults and the boolean default of groups 07 and
  /// 15 to 18.
  /// </summary>
  [Flags]
  internal enum PropertyFlag : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    Bit7 = 0x80,
    Bit8 = 0x100,
    Bit9 = 0x200,
    All = 0x1f,
    None = 0,
    Default = 0x2e
  }

  [Flags]
  internal enum PerspectiveFlags : uint
  {
    Bit0 = 1,
    All = 1,
    None = 0,
    Default = 0
  }

  /// <summary>
  /// Ids are 14-bit values, matching PropertyHeader's mask, and LastId sizes propertyInfos. An id
  /// whose low six bits are all set is its group's boolean entry.
  /// </summary>
  internal enum LinePropertyId : ushort
  {
    Id0000 = 0x0,
    Id0001 = 0x1,
    Id0002 = 0x2,
    Id0003 = 0x3,
    Id0004 = 0x4,
    Id0005 = 0x5,
    Id003F = 0x3f,
    Id007F = 0x7f,
    Id0080 = 0x80,
    Id0081 = 0x81,
    Id0082 = 0x82,
    Id0083 = 0x83,
    Id0084 = 0x84,
    Id0085 = 0x85,
    Id0086 = 0x86,
    Id0087 = 0x87,
    Id0088 = 0x88,
    Id0089 = 0x89,
    Id008A = 0x8a,
    Id008B = 0x8b,
    Id008C = 0x8c,
    Id008D = 0x8d,
    Id00BF = 0xbf,
    Id00C0 = 0xc0,
    Id00C2 = 0xc2,
    Id00C3 = 0xc3,
    Id00C4 = 0xc4,
    Id00C5 = 0xc5,
    Id00C6 = 0xc6,
    Id00FF = 0xff,
    Id0100 = 0x100,
    Id0101 = 0x101,
    Id0102 = 0x102,
    Id0103 = 0x103,
    Id0104 = 0x104,
    Id0105 = 0x105,
    Id0106 = 0x106,
    Id0107 = 0x107,
    Id0108 = 0x108,
    Id0109 = 0x109,
    Id010B = 0x10b,
    Id010C = 0x10c,
    Id010D = 0x10d,
    Id010E = 0x10e,
    Id010F = 0x10f,
    Id0110 = 0x110,
    Id0111 = 0x111,
    Id0112 = 0x112,
    Id0115 = 0x115,
    Id0116 = 0x116,
    Id0117 = 0x117,
    Id0118 = 0x118,
    Id0119 = 0x119,
    Id011A = 0x11a,
    Id011B = 0x11b,
    Id011C = 0x11c,
    Id011D = 0x11d,
    Id011E = 0x11e,
    Id011F = 0x11f,
    Id013F = 0x13f,
    Id0140 = 0x140,
    Id0141 = 0x141,
    Id0142 = 0x142,
    Id0143 = 0x143,
    Id0144 = 0x144,
    Id0145 = 0x145,
    Id0146 = 0x146,
    Id0147 = 0x147,
    Id0148 = 0x148,
    Id0149 = 0x149,
    Id014A = 0x14a,
    Id014B = 0x14b,
    Id014C = 0x14c,
    Id014D = 0x14d,
    Id014E = 0x14e,
    Id0151 = 0x151,
    Id0152 = 0x152,
    Id0153 = 0x153,
    Id0154 = 0x154,
    Id0155 = 0x155,
    Id0156 = 0x156,
    Id0157 = 0x157,
    Id0158 = 0x158,
    Id017F = 0x17f,
    Id0180 = 0x180,
    Id0181 = 0x181,
    Id0182 = 0x182,
    Id0183 = 0x183,
    Id0184 = 0x184,
    Id0185 = 0x185,
    Id0186 = 0x186,
    Id0187 = 0x187,
    Id0188 = 0x188,
    Id0189 = 0x189,
    Id018A = 0x18a,
    Id018B = 0x18b,
    Id018C = 0x18c,
    Id018D = 0x18d,
    Id018E = 0x18e,
    Id018F = 0x18f,
    Id0190 = 0x190,
    Id0191 = 0x191,
    Id0192 = 0x192,
    Id0193 = 0x193,
    Id0194 = 0x194,
    Id0195 = 0x195,
    Id0196 = 0x196,
    Id0197 = 0x197,
    Id0198 = 0x198,
    Id0199 = 0x199,
    Id019A = 0x19a,
    Id019B = 0x19b,
    Id019C = 0x19c,
    Id019E = 0x19e,
    Id019F = 0x19f,
    Id01A0 = 0x1a0,
    Id01A1 = 0x1a1,
    Id01A2 = 0x1a2,
    Id01A3 = 0x1a3,
    Id01A4 = 0x1a4,
    Id01A5 = 0x1a5,
    Id01A6 = 0x1a6,
    Id01A7 = 0x1a7,
    Id01BF = 0x1bf,
    Id01C0 = 0x1c0,
    Id01C1 = 0x1c1,
    Id01C2 = 0x1c2,
    Id01C3 = 0x1c3,
    Id01C4 = 0x1c4,
    Id01C5 = 0x1c5,
    Id01C6 = 0x1c6,
    Id01C7 = 0x1c7,
    Id01C8 = 0x1c8,
    Id01C9 = 0x1c9,
    Id01CA = 0x1ca,
    Id01CB = 0x1cb,
    Id01CC = 0x1cc,
    Id01CD = 0x1cd,
    Id01CE = 0x1ce,
    Id01CF = 0x1cf,
    Id01D0 = 0x1d0,
    Id01D1 = 0x1d1,
    Id01D2 = 0x1d2,
    Id01D3 = 0x1d3,
    Id01D4 = 0x1d4,
    Id01D5 = 0x1d5,
    Id01D6 = 0x1d6,
    Id01D7 = 0x1d7,
    Id01D9 = 0x1d9,
    Id01DA = 0x1da,
    Id01DB = 0x1db,
    Id01DC = 0x1dc,
    Id01DD = 0x1dd,
    Id01DE = 0x1de,
    Id01DF = 0x1df,
    Id01E0 = 0x1e0,
    Id01E1 = 0x1e1,
    Id01E2 = 0x1e2,
    Id01FF = 0x1ff,
    Id0200 = 0x200,
    Id0201 = 0x201,
    Id0202 = 0x202,
    Id0203 = 0x203,
    Id0204 = 0x204,
    Id0205 = 0x205,
    Id0206 = 0x206,
    Id0207 = 0x207,
    Id0208 = 0x208,
    Id0209 = 0x209,
    Id020A = 0x20a,
    Id020B = 0x20b,
    Id020C = 0x20c,
    Id020D = 0x20d,
    Id020E = 0x20e,
    Id020F = 0x20f,
    Id0210 = 0x210,
    Id0211 = 0x211,
    Id0212 = 0x212,
    Id0213 = 0x213,
    Id0214 = 0x214,
    Id0215 = 0x215,
    Id0216 = 0x216,
    Id0217 = 0x217,
    Id0218 = 0x218,
    Id0219 = 0x219,
    Id021A = 0x21a,
    Id021B = 0x21b,
    Id023F = 0x23f,
    Id0240 = 0x240,
    Id0241 = 0x241,
    Id0242 = 0x242,
    Id0243 = 0x243,
    Id0244 = 0x244,
    Id0245 = 0x245,
    Id0246 = 0x246,
    Id0247 = 0x247,
    Id0248 = 0x248,
    Id0249 = 0x249,
    Id024A = 0x24a,
    Id024B = 0x24b,
    Id027F = 0x27f,
    Id0280 = 0x280,
    Id0281 = 0x281,
    Id0282 = 0x282,
    Id0283 = 0x283,
    Id0284 = 0x284,
    Id0285 = 0x285,
    Id0286 = 0x286,
    Id0287 = 0x287,
    Id0288 = 0x288,
    Id0289 = 0x289,
    Id028A = 0x28a,
    Id028B = 0x28b,
    Id028C = 0x28c,
    Id028D = 0x28d,
    Id02BF = 0x2bf,
    Id02C0 = 0x2c0,
    Id02C1 = 0x2c1,
    Id02C2 = 0x2c2,
    Id02C3 = 0x2c3,
    Id02C4 = 0x2c4,
    Id02C5 = 0x2c5,
    Id02C6 = 0x2c6,
    Id02C7 = 0x2c7,
    Id02C8 = 0x2c8,
    Id02C9 = 0x2c9,
    Id02CA = 0x2ca,
    Id02CB = 0x2cb,
    Id02CC = 0x2cc,
    Id02CD = 0x2cd,
    Id02CE = 0x2ce,
    Id02CF = 0x2cf,
    Id02D0 = 0x2d0,
    Id02D1 = 0x2d1,
    Id02D2 = 0x2d2,
    Id02D3 = 0x2d3,
    Id02D4 = 0x2d4,
    Id02D5 = 0x2d5,
    Id02D6 = 0x2d6,
    Id02D7 = 0x2d7,
    Id02D8 = 0x2d8,
    Id02D9 = 0x2d9,
    Id02DA = 0x2da,
    Id02FF = 0x2ff,
    Id0301 = 0x301,
    Id0303 = 0x303,
    Id0304 = 0x304,
    Id0305 = 0x305,
    Id0306 = 0x306,
    Id0307 = 0x307,
    Id0309 = 0x309,
    Id030A = 0x30a,
    Id030B = 0x30b,
    Id030C = 0x30c,
    Id033F = 0x33f,
    Id0340 = 0x340,
    Id0341 = 0x341,
    Id0342 = 0x342,
    Id0343 = 0x343,
    Id0344 = 0x344,
    Id0345 = 0x345,
    Id037F = 0x37f,
    Id0380 = 0x380,
    Id0381 = 0x381,
    Id0382 = 0x382,
    Id0383 = 0x383,
    Id0384 = 0x384,
    Id0385 = 0x385,
    Id0386 = 0x386,
    Id0387 = 0x387,
    Id0388 = 0x388,
    Id038A = 0x38a,
    Id038D = 0x38d,
    Id038E = 0x38e,
    Id038F = 0x38f,
    Id0390 = 0x390,
    Id0391 = 0x391,
    Id0392 = 0x392,
    Id0393 = 0x393,
    Id0394 = 0x394,
    Id0395 = 0x395,
    Id0396 = 0x396,
    Id0397 = 0x397,
    Id0398 = 0x398,
    Id039A = 0x39a,
    Id039B = 0x39b,
    Id039C = 0x39c,
    Id039D = 0x39d,
    Id039E = 0x39e,
    Id039F = 0x39f,
    Id03A0 = 0x3a0,
    Id03A5 = 0x3a5,
    Id03A9 = 0x3a9,
    Id03AA = 0x3aa,
    Id03BF = 0x3bf,
    Id03C0 = 0x3c0,
    Id03C1 = 0x3c1,
    Id03C2 = 0x3c2,
    Id03C3 = 0x3c3,
    Id03C4 = 0x3c4,
    Id03C5 = 0x3c5,
    Id03FF = 0x3ff,
    Id0402 = 0x402,
    Id0403 = 0x403,
    Id0404 = 0x404,
    Id0405 = 0x405,
    Id0406 = 0x406,
    Id0407 = 0x407,
    Id0408 = 0x408,
    Id0409 = 0x409,
    Id040A = 0x40a,
    Id040B = 0x40b,
    Id040C = 0x40c,
    Id040D = 0x40d,
    Id040E = 0x40e,
    Id043F = 0x43f,
    Id0500 = 0x500,
    Id0501 = 0x501,
    Id0504 = 0x504,
    Id0505 = 0x505,
    Id0506 = 0x506,
    Id0507 = 0x507,
    Id0508 = 0x508,
    Id0509 = 0x509,
    Id053F = 0x53f,
    Id0540 = 0x540,
    Id0541 = 0x541,
    Id0542 = 0x542,
    Id0543 = 0x543,
    Id0544 = 0x544,
    Id0545 = 0x545,
    Id0546 = 0x546,
    Id0547 = 0x547,
    Id0548 = 0x548,
    Id0549 = 0x549,
    Id054A = 0x54a,
    Id054B = 0x54b,
    Id054C = 0x54c,
    Id054D = 0x54d,
    Id054E = 0x54e,
    Id054F = 0x54f,
    Id0550 = 0x550,
    Id0551 = 0x551,
    Id0552 = 0x552,
    Id0553 = 0x553,
    Id0554 = 0x554,
    Id0555 = 0x555,
    Id0556 = 0x556,
    Id0557 = 0x557,
    Id0559 = 0x559,
    Id055A = 0x55a,
    Id055B = 0x55b,
    Id055C = 0x55c,
    Id055D = 0x55d,
    Id055E = 0x55e,
    Id055F = 0x55f,
    Id0560 = 0x560,
    Id0561 = 0x561,
    Id0562 = 0x562,
    Id057F = 0x57f,
    Id0580 = 0x580,
    Id0581 = 0x581,
    Id0582 = 0x582,
    Id0583 = 0x583,
    Id0584 = 0x584,
    Id0585 = 0x585,
    Id0586 = 0x586,
    Id0587 = 0x587,
    Id0588 = 0x588,
    Id0589 = 0x589,
    Id058A = 0x58a,
    Id058B = 0x58b,
    Id058C = 0x58c,
    Id058D = 0x58d,
    Id058E = 0x58e,
    Id058F = 0x58f,
    Id0590 = 0x590,
    Id0591 = 0x591,
    Id0592 = 0x592,
    Id0593 = 0x593,
    Id0594 = 0x594,
    Id0595 = 0x595,
    Id0596 = 0x596,
    Id0597 = 0x597,
    Id0599 = 0x599,
    Id059A = 0x59a,
    Id059B = 0x59b,
    Id059C = 0x59c,
    Id059D = 0x59d,
    Id059E = 0x59e,
    Id059F = 0x59f,
    Id05A0 = 0x5a0,
    Id05A1 = 0x5a1,
    Id05A2 = 0x5a2,
    Id05BF = 0x5bf,
    Id05C0 = 0x5c0,
    Id05C1 = 0x5c1,
    Id05C2 = 0x5c2,
    Id05C3 = 0x5c3,
    Id05C4 = 0x5c4,
    Id05C5 = 0x5c5,
    Id05C6 = 0x5c6,
    Id05C7 = 0x5c7,
    Id05C8 = 0x5c8,
    Id05C9 = 0x5c9,
    Id05CA = 0x5ca,
    Id05CB = 0x5cb,
    Id05CC = 0x5cc,
    Id05CD = 0x5cd,
    Id05CE = 0x5ce,
    Id05CF = 0x5cf,
    Id05D0 = 0x5d0,
    Id05D1 = 0x5d1,
    Id05D2 = 0x5d2,
    Id05D3 = 0x5d3,
    Id05D4 = 0x5d4,
    Id05D5 = 0x5d5,
    Id05D6 = 0x5d6,
    Id05D7 = 0x5d7,
    Id05D9 = 0x5d9,
    Id05DA = 0x5da,
    Id05DB = 0x5db,
    Id05DC = 0x5dc,
    Id05DD = 0x5dd,
    Id05DE = 0x5de,
    Id05DF = 0x5df,
    Id05E0 = 0x5e0,
    Id05E1 = 0x5e1,
    Id05E2 = 0x5e2,
    Id05FF = 0x5ff,
    Id0600 = 0x600,
    Id0601 = 0x601,
    Id0602 = 0x602,
    Id0603 = 0x603,
    Id0604 = 0x604,
    Id0605 = 0x605,
    Id0606 = 0x606,
    Id0607 = 0x607,
    Id0608 = 0x608,
    Id0609 = 0x609,
    Id060A = 0x60a,
    Id060B = 0x60b,
    Id060C = 0x60c,
    Id060D = 0x60d,
    Id060E = 0x60e,
    Id060F = 0x60f,
    Id0610 = 0x610,
    Id0611 = 0x611,
    Id0612 = 0x612,
    Id0613 = 0x613,
    Id0614 = 0x614,
    Id0615 = 0x615,
    Id0616 = 0x616,
    Id0617 = 0x617,
    Id0619 = 0x619,
    Id061A = 0x61a,
    Id061B = 0x61b,
    Id061C = 0x61c,
    Id061D = 0x61d,
    Id061E = 0x61e,
    Id061F = 0x61f,
    Id0620 = 0x620,
    Id0621 = 0x621,
    Id0622 = 0x622,
    Id063F = 0x63f,
    Id0680 = 0x680,
    Id0681 = 0x681,
    Id0682 = 0x682,
    Id06BF = 0x6bf,
    Id0700 = 0x700,
    Id073F = 0x73f,
    Id0781 = 0x781,
    Id0782 = 0x782,
    Id0783 = 0x783,
    Id0784 = 0x784,
    Id0785 = 0x785,
    Id0786 = 0x786,
    Id0787 = 0x787,
    Id0788 = 0x788,
    Id07BF = 0x7bf,
    Id07C0 = 0x7c0,
    Id07C1 = 0x7c1,
    Id07C2 = 0x7c2,
    Id07C3 = 0x7c3,
    Id07C4 = 0x7c4,
    Id07C5 = 0x7c5,
    LastId = 0x7c5,
    IdMask = 0x3fff
  }

  /// <summary>
  /// Group numbers equal the id shifted right by six. The groups with no member here get an empty
  /// GroupInfo on demand.
  /// </summary>
  internal enum PropertyGroup : ushort
  {
    Group00,
    Group01,
    Group02,
    Group03,
    Group04,
    Group05,
    Group06,
    Group07,
    Group08,
    Group09,
    Group0A,
    Group0B,
    Group0C,
    Group0D,
    Group0E,
    Group0F,
    Group10,
    Group14 = 20,
    Group15,
    Group16,
    Group17,
    Group18,
    Group1A = 0x1a,
    Group1C = 0x1c,
    Group1E = 30,
    Group1F = 0x1f,
    LastGroup = 0x1f,
    Invalid = 0xff
  }

  /// <summary>
  /// Stored in PropertyInfo as a byte. GetString tests for String and Merge tests for Booleans.
  /// </summary>
  internal enum PropertyKind : int
  {
    Type00 = 0,
    Type01,
    Booleans,
    Type03,
    Type04,
    Type05,
    Type06,
    Type07,
    String,
    Type09,
    Type10,
    Type11,
    Type12,
    Type13,
    Type14,
    Type15,
    Type16,
    Type17,
    Type18,
    Type19,
    Type20,
    Type21,
    Type22,
    Type23,
    Type24,
    Type25,
    Type26,
    Type27,
    Type28,
    Type29,
    Type30,
    Type31,
    Type32,
    Type33,
    Type34,
    Type35,
    Type36,
    Type37,
    Type38
  }

  [Flags]
  internal enum ProtectionFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    Bit7 = 0x80,
    Bit8 = 0x100,
    Bit9 = 0x200,
    All = 0x1ff,
    None = 0,
    Default = 0
  }

  [Flags]
  internal enum ExtendedFlagsB : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    All = 7,
    None = 0,
    Default = 0
  }

  [Flags]
  internal enum ShadowFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    All = 3,
    None = 0,
    Default = 0
  }

  [Flags]
  internal enum ShapeFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    Bit5 = 0x20,
    Bit6 = 0x40,
    Bit7 = 0x80,
    Bit8 = 0x100,
    Bit9 = 0x200,
    All = 0x3f,
    None = 0,
    Default = 0
  }

  [Flags]
  internal enum ExtendedFlagsC : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Default = 8
  }

  [Flags]
  internal enum TextFlags : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Bit3 = 8,
    Bit4 = 0x10,
    All = 0x1ff,
    None = 0,
    Default = 0x10
  }

  [Flags]
  internal enum ExtendedFlagsD : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    None = 0,
    Default = 0,
    Empty = 0
  }

  [Flags]
  internal enum ExtendedFlagsE : uint
  {
    Bit0 = 1,
    Bit1 = 2,
    Bit2 = 4,
    Default = 0
  }

  [Flags]
  internal enum ExtendedFlagsF : uint
  {
    Bit0 = 1,
    Default = 0
  }

  #endregion

  #region == Interface IRecordItem ==

  /// <summary>
  /// GetSize must equal the bytes that Write emits and Read consumes. The builder sizes its buffer
  /// from the first item, and the reader advances only by what Read takes.
  /// </summary>
  internal interface IRecordItem
  {
    ushort GetSize();

    void Read(BinaryReader reader);

    void Write(BinaryWriter writer);
  }

  #endregion
}

#pragma warning restore 1591
