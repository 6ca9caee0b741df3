using System.Collections.Generic;
using System.Text;

internal partial class FormulaNodes
{
	internal sealed partial class ExternalLink
	{
		/// <summary>
		/// Gives the link the sheets named, in order, as read with a BIFF SUPBOOK record.
		/// </summary>
		internal void SetSheetNames(List<CharBuffer> names)
		{
			ExternalLink.SelectionItem[] items = new ExternalLink.SelectionItem[names.Count];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = new ExternalLink.SelectionItem(this, names[i], i);
			}
			this.sheetLinks = items;
		}

		internal sealed partial class ExternalLinkCollection
		{
			/// <summary>
			/// The marker of a SUPBOOK record for the workbook's own sheets.
			/// </summary>
			private const int OwnSheetsMarker = 1025;

			/// <summary>
			/// The marker of a SUPBOOK record for add-in function names.
			/// </summary>
			private const int AddInMarker = 14849;

			/// <summary>
			/// The link of the SUPBOOK record read last, which the EXTERNNAME records after it
			/// belong to.
			/// </summary>
			private ExternalLink lastRead;

			/// <summary>
			/// Reads a SUPBOOK record: the sheet count, then either a marker for this workbook's
			/// own sheets or for add-in names, or the encoded path of another workbook (or the
			/// application and topic of a DDE or OLE link) followed by its sheet names. The link is
			/// listed in the reader's tracker, in file order, for the EXTERNSHEET record.
			/// </summary>
			internal ExternalLink method_38(BiffRecordWriter reader)
			{
				int sheetCount = reader.ReadUInt16();
				int length = reader.ReadUInt16();
				ExternalLink link;
				if (length == OwnSheetsMarker)
				{
					link = this.GetManager().GetThisSheetEntry(false);
				}
				else if (length == AddInMarker)
				{
					link = this.GetManager().GetThisSheetEntry(true);
				}
				else
				{
					CharBuffer path = new CharBuffer(length);
					reader.ReadContinuedValues(length, reader.ReadByte(), ref path);
					List<CharBuffer> names = new List<CharBuffer>(sheetCount);
					for (int i = 0; i < sheetCount; i++)
					{
						CharBuffer name = new CharBuffer(0);
						reader.ReadRangeOperand(ref name);
						names.Add(name);
					}
					string text = path.ToString();
					link = this.Take();
					if (text.Length != 0 && text[0] != '\u0001' && text.IndexOf(ExternalLink.SentinelChar) > 0)
					{
						// A DDE or OLE link names the application and the topic, split by the
						// sentinel; whether it is OLE is told by the names that follow.
						int split = text.IndexOf(ExternalLink.SentinelChar);
						DdeOleLinkSource source = new DdeOleLinkSource();
						source.Application = text.Substring(0, split);
						source.Topic = text.Substring(split + 1);
						link.SetLinkSource(source);
					}
					else
					{
						link.LoadLink(ExternalLinkCollection.DecodePath(text), null, false, false, false, false);
						link.SetSheetNames(names);
					}
					link = this.Swap(link);
				}
				reader.Tracker.Items733.AddAndInit(link);
				this.lastRead = link;
				return link;
			}

			/// <summary>
			/// Reads an EXTERNNAME record into the names of the link read last: the options, the
			/// sheet of a defined name (counted from 1, 0 for the workbook), and the name. An OLE
			/// flag marks the link's source as OLE. Add-in names evaluate to #REF! until a function
			/// of that name is found.
			/// </summary>
			internal void method_39(BiffRecordWriter reader)
			{
				ExternalLink link = this.lastRead;
				if (link == null)
				{
					reader.OnEndOfData();
					return;
				}
				int options = reader.ReadUInt16();
				int sheet = reader.ReadUInt16();
				reader.ReadUInt16();
				int length = reader.ReadByte();
				CharBuffer name = new CharBuffer(length);
				reader.ReadContinuedValues(length, reader.ReadByte(), ref name);
				AreaReference.LinkedNameKind kind = AreaReference.LinkedNameKind.DefinedName;
				int sheetIndex = sheet - 1;
				if (link.HasLinkSource())
				{
					kind = AreaReference.LinkedNameKind.LinkItem;
					sheetIndex = 0;
					if ((options & 8) != 0)
					{
						link.LinkSource().bool_0 = true;
					}
				}
				FormulaNode formula = null;
				if (link.IsAttached() && link.AutoUpdate())
				{
					formula = this.GetStorage().GetError(SpreadsheetGear.ValueError.Ref);
					sheetIndex = -1;
				}
				AreaReference.ItemSetDeltaRecord names = link.GetOrCreateCacheData();
				names.Keep(names.method_24(sheetIndex, new FormulaCursor(this.GetClock(), name), formula, null, kind));
			}

			/// <summary>
			/// Before workbook closes: every link to it keeps its path (and, when the book holding
			/// the link saves link values, the values of its sheets), and the books that use it are
			/// brought up to date once.
			/// </summary>
			internal void method_40(Workbook2 workbook)
			{
				bool updated = false;
				ExternalLink[] links = this.ValuesUnordered;
				for (int i = 0; i < links.Length; i++)
				{
					links[i].DetachFromBook(workbook, ref updated);
				}
			}

			/// <summary>
			/// After a BIFF save, the numbers given to the links for it are dropped.
			/// </summary>
			internal void method_42()
			{
				this.method_10();
			}

			/// <summary>
			/// Writes a SUPBOOK record for each link, numbering the links in that order for the
			/// EXTERNSHEET record, each followed by an EXTERNNAME record for each of its names,
			/// numbered from 1 the same way.
			/// </summary>
			internal void method_43(BiffRecordWriter writer)
			{
				ExternalLink[] links = this.GetSortedValues();
				for (int i = 0; i < links.Length; i++)
				{
					ExternalLink link = links[i];
					link.method_2(i);
					writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SupBook);
					if (link.IsAttached())
					{
						writer.WriteUInt16(link.AutoUpdate() ? 1 : this.GetManager().GetSheetCount());
						writer.WriteUInt16(link.AutoUpdate() ? AddInMarker : OwnSheetsMarker);
					}
					else
					{
						CharBuffer path = new CharBuffer(link.HasLinkSource() ? link.LinkSource().Application + ExternalLink.SentinelChar + link.LinkSource().Topic : ExternalLinkCollection.EncodePath(link.GetBookReference().Path));
						writer.WriteUInt16(link.HasLinkSource() ? 0 : link.SheetCount());
						writer.WriteCellRange(ref path);
						if (!link.HasLinkSource())
						{
							for (int j = 0; j < link.SheetCount(); j++)
							{
								CharBuffer name = link.GetSheetLinkAt(j).method_7();
								writer.WriteCellRange(ref name);
							}
						}
					}
					writer.FinishRecord();
					if (link.CacheData() != null)
					{
						ExternalLinkCollection.WriteNames(writer, link);
					}
				}
			}

			private static void WriteNames(BiffRecordWriter writer, ExternalLink link)
			{
				AreaReference[] names = link.CacheData().GetSortedValues();
				for (int i = 0; i < names.Length; i++)
				{
					AreaReference area = names[i];
					area.method_2(i);
					writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ExternName);
					writer.WriteUInt16((link.HasLinkSource() && link.IsOleLink()) ? 8 : 0);
					writer.WriteUInt16((area.Kind() == AreaReference.LinkedNameKind.DefinedName && area.SheetIndex() >= 0) ? area.SheetIndex() + 1 : 0);
					writer.WriteUInt16(0);
					CharBuffer name = area.NameText();
					writer.WriteByte(name.Length());
					int wide = name.IsCompressible() ? 0 : 1;
					writer.WriteByte(wide);
					writer.WriteCellValues(ref name, name.Length(), wide);
					if (!link.HasLinkSource())
					{
						// The name's formula is written as #REF!: a reference token of two bytes.
						writer.WriteUInt16(2);
						writer.WriteByte(28);
						writer.WriteByte(23);
					}
					writer.FinishRecord();
				}
			}

			/// <summary>
			/// Turns the encoded path of a SUPBOOK record into a file path: a leading 1 starts the
			/// encoding; then 1 and a letter is a drive, 2 the root of the drive, 3 a folder
			/// separator, 4 the parent folder, 5 and a length a volume, and 6, 7, 8 the start-up
			/// and library folders (left out).
			/// </summary>
			internal static string DecodePath(string text)
			{
				if (text.Length == 0 || text[0] != '\u0001')
				{
					return text;
				}
				StringBuilder path = new StringBuilder(text.Length);
				int i = 1;
				while (i < text.Length)
				{
					char c = text[i++];
					switch (c)
					{
					case '\u0001':
						if (i < text.Length)
						{
							char drive = text[i++];
							path.Append(drive == '@' ? "\\\\" : drive + ":\\");
						}
						break;
					case '\u0002':
					case '\u0003':
						path.Append('\\');
						break;
					case '\u0004':
						path.Append("..\\");
						break;
					case '\u0005':
						if (i < text.Length)
						{
							int count = text[i++];
							path.Append(text, i, System.Math.Min(count, text.Length - i));
							i += count;
						}
						break;
					case '\u0006':
					case '\u0007':
					case '\u0008':
						break;
					default:
						path.Append(c);
						break;
					}
				}
				return path.ToString();
			}

			/// <summary>
			/// The encoded form of a file path, as DecodePath reads it.
			/// </summary>
			internal static string EncodePath(string path)
			{
				StringBuilder text = new StringBuilder(path.Length + 2);
				text.Append('\u0001');
				int i = 0;
				if (path.StartsWith("\\\\"))
				{
					text.Append("\u0001@");
					i = 2;
				}
				else if (path.Length >= 3 && path[1] == ':' && (path[2] == '\\' || path[2] == '/'))
				{
					text.Append('\u0001').Append(path[0]);
					i = 3;
				}
				for (; i < path.Length; i++)
				{
					char c = path[i];
					text.Append((c == '\\' || c == '/') ? '\u0003' : c);
				}
				return text.ToString();
			}
		}
	}
}
