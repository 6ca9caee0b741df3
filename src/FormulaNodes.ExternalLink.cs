/*
 * Keeps a workbook's links to other workbooks and to DDE or OLE sources, holds them in a pooled
 * collection, and reads and writes them as externalLink parts. Every link is built on an item from
 * Take, filled in, then handed to Swap, and callers use the link Swap returns from then on. A book
 * link keeps an array of sheet items whose positions follow the sheet order of the linked book:
 * insert, move and remove calls shift that array, and RefreshSheetLinks matches it again by sheet
 * identity or name once the book is open. Identity for the pool comes from GetHashCode and
 * IsEquivalentTo, which read the book, path and three flags. Two numeric function nodes that check
 * their argument count sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

internal partial class FormulaNodes
{
	internal partial class NumericFunction : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// When CheckCountRange returns true for the range 1 to 255, the state gets the Name error
		/// and the fallback value is returned; otherwise the result is 0.0.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (this.CheckCountRange(ref A_0, 1, 255))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return this.ComputeFallback(ref A_0, 0);
			}
			return 0.0;
		}

		private double ComputeFallback(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0.0;
		}
	}

	internal class LimitedNumericFunction : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Passes the Number and flag_15 flags to the base node together with the caller's kind,
		/// arguments and node.
		/// </summary>
		internal LimitedNumericFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}

		/// <summary>
		/// The number written is whatever ReadDouble returns, so on the error path the writer
		/// receives the fallback value.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		/// <summary>
		/// Only marks the Name error on the state; the sink is not written here.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int A_1, ResultSink sink)
		{
			if (this.CheckCountRange(ref state, 1, 5))
			{
				state.set_Error(SpreadsheetGear.ValueError.Name);
			}
		}

		/// <summary>
		/// Both branches write the result, but on the error path the error is set first so that the
		/// slot is written from a state that already holds it.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot A_1)
		{
			if (this.CheckCountRange(ref state, 1, 5))
			{
				state.set_Error(SpreadsheetGear.ValueError.Name);
				state.WriteResult(ref A_1);
			}
			else
			{
				state.WriteResult(ref A_1);
			}
		}

		/// <summary>
		/// Same as the wider variant but with an allowed count of 1 to 5.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (this.CheckCountRange(ref A_0, 1, 5))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return this.ComputeFallback(ref A_0, 0);
			}
			return 0.0;
		}

		private double ComputeFallback(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0.0;
		}
	}

	[DefaultMember("Item")]
	internal sealed partial class ExternalLink : PooledItem<ExternalLink, ExternalLink.ExternalLinkCollection>, IKeyedSet<ExternalLink>
	{
		[DefaultMember("Item")]
		internal sealed partial class ExternalLinkCollection : PooledItem<ExternalLink, ExternalLink.ExternalLinkCollection>.LocalPool
		{
			/// <summary>
			/// Duplicates are allowed in the underlying pool, so equivalence of links is settled
			/// through Take and Swap rather than by the pool refusing entries.
			/// </summary>
			internal ExternalLinkCollection(Workbook2 book) : base(book, 0) {
				this.AllowDuplicates = true;
			}

			/// <summary>
			/// Visits every link in no set order; the finder fills two candidates, and the one in
			/// class733_0 wins over fileNameMatch; null when neither was set.
			/// </summary>
			internal ExternalLink FindLink(FormulaCursor cursor)
			{
				LinkFinder finder = new LinkFinder();
				finder.struct103_0 = cursor;
				finder.class733_0 = null;
				finder.fileNameMatch = null;
				this.ForEachUnordered(new Action<ExternalLink>(finder.method_0));
				if (finder.class733_0 == null)
				{
					return finder.fileNameMatch;
				}
				return finder.class733_0;
			}

			/// <summary>
			/// Hands the book and the new sheet index to every link; the per-link work is done in
			/// the action's callback.
			/// </summary>
			internal void InsertSheetInAll(Workbook2 book, int A_1)
			{
				InsertSheetAction action = new InsertSheetAction();
				action.class720_0 = book;
				action.int_0 = A_1;
				this.ForEachUnordered(new Action<ExternalLink>(action.method_0));
			}

			/// <summary>
			/// Hands the book and the from and to sheet indices to every link through the action's
			/// callback.
			/// </summary>
			internal void MoveSheetInAll(Workbook2 book, int A_1, int A_2)
			{
				MoveSheetAction action = new MoveSheetAction();
				action.class720_0 = book;
				action.int_0 = A_1;
				action.int_1 = A_2;
				this.ForEachUnordered(new Action<ExternalLink>(action.method_0));
			}

			/// <summary>
			/// Hands the book and the first and last removed indices to every link through the
			/// action's callback.
			/// </summary>
			internal void RemoveSheetInAll(Workbook2 book, int A_1, int A_2)
			{
				RemoveSheetsAction action = new RemoveSheetsAction();
				action.class720_0 = book;
				action.int_0 = A_1;
				action.int_1 = A_2;
				this.ForEachUnordered(new Action<ExternalLink>(action.method_0));
			}

			/// <summary>
			/// The delegate is created on the first call and cached in a static field, so later
			/// calls reuse it.
			/// </summary>
			internal void BeginUpdateAll()
			{
				this.ForEachUnordered(be.nw ?? (be.nw = new Action<ExternalLink>(be.nv.method_0)));
			}

			/// <summary>
			/// The flag starts false and is set only by the callback, so it is read after every
			/// link has been visited.
			/// </summary>
			internal bool AnyLinkNeedsUpdate()
			{
				OpenLinkedBookCheck check = new OpenLinkedBookCheck();
				check.class1182_0 = this;
				check.bool_0 = false;
				this.ForEachUnordered(new Action<ExternalLink>(check.method_0));
				return check.bool_0;
			}

			internal void EndUpdateAll()
			{
				// The collection's own step runs before the links are visited.
				this.method_8();
				this.ForEachUnordered(be.nx ?? (be.nx = new Action<ExternalLink>(be.nv.method_1)));
			}

			internal void ResetAll2()
			{
				// As in EndUpdateAll, the collection's own step runs before each link is visited.
				this.method_9();
				this.ForEachUnordered(be.ny ?? (be.ny = new Action<ExternalLink>(be.nv.method_2)));
			}

			internal ExternalLink AddDdeLink(DdeOleLinkSource A_0)
			{
				// The source is set before Swap, because Swap works on the filled-in link.
				ExternalLink link = this.Take();
				link.SetLinkSource(A_0);
				return this.Swap(link);
			}

			internal ExternalLink AddWorkbookLink(Workbook2 book, bool A_1, bool A_2, bool A_3, bool A_4)
			{
				ExternalLink link = this.Take();
				// No path is passed, so LoadLink takes the path from the book; the last argument
				// asks LoadLink not to refresh sheets.
				link.LoadLink(null, book, A_1, A_2, A_3, A_4);
				return this.Swap(link);
			}

			/// <summary>
			/// The link to the workbook that the text at the cursor names and that is not open: the
			/// link already held for that path, or else a new one.
			/// </summary>
			internal ExternalLink AddPathLink(FormulaCursor cursor)
			{
				ExternalLink found = this.FindLink(cursor);
				if (found != null)
				{
					return found;
				}
				ExternalLink link = this.Take();
				link.LoadLink(cursor.ToString(), null, false, false, false, false);
				return this.Swap(link);
			}

			internal ExternalLink AddLinkCopy(ExternalLink A_0)
			{
				ExternalLink link = this.Take();
				// A DDE or OLE link is copied by giving the new link the copy of the source that
				// method_0 returns.
				if (A_0.HasLinkSource())
				{
					link.SetLinkSource(A_0.linkSource.method_0());
				}
				else
				{
					Workbook2 book = A_0.LinkedBook();
					PathSplitter reference = A_0.GetBookReference();
					// A book that is not open, or that belongs to a different registry, is looked
					// up again by path in this collection's registry; a hit replaces both the book
					// and the reference.
					if (book == null || A_0.Registry() != this.GetRegistry())
					{
						book = this.GetRegistry().FindWorkbook(reference.DirectoryBuffer);
						if (book != null)
						{
							reference = book.method_30();
						}
					}
					// The copy counts as attached only when the book is this collection's own
					// workbook, and auto update is kept only for such a link; KeepAlive is copied
					// as it is.
					bool flag = book == link.Manager();
					link.LoadLink(reference.Path, book, flag, flag && A_0.AutoUpdate(), A_0.KeepAlive(), false);
				}
				ExternalLink result = this.Swap(link);
				// Sheet names are copied from the source only when Count2 on the kept link is
				// zero.
				if (result.Count2() == 0u)
				{
					result.CopySheetLinks(A_0);
				}
				return result;
			}

			/// <summary>
			/// Called by the pool when it needs a fresh item; the link starts with the shared empty
			/// sheet array.
			/// </summary>
			internal override ExternalLink CreateValue()
			{
				return new ExternalLink(this);
			}

			internal void RefreshAllCaches()
			{
				this.ForEachUnordered(be.nz ?? (be.nz = new Action<ExternalLink>(be.nv.method_3)));
			}

			internal void LoadLinkCollection(ElementReader xmlReader)
			{
				ExternalReferencesReader reader = new ExternalReferencesReader();
				reader.class1182_0 = this;
				reader.class2_0 = xmlReader;
				// Each child element is passed to the reader's callback, which uses this
				// collection to create links.
				reader.class2_0.ReadChildren(new ReaderCallback(reader.method_0));
			}

			internal void WriteAllLinks(ElementWriter2 xmlWriter)
			{
				ExternalReferencesWriter writer = new ExternalReferencesWriter();
				writer.partWriter = xmlWriter;
				// The counter starts at 1; a change during the walk means an element was opened,
				// and it is closed only then.
				writer.int_0 = 1;
				base.ForEachValue(new Action<ExternalLink>(writer.method_0));
				if (writer.int_0 != 1)
				{
					writer.partWriter.CloseElement();
				}
			}

			internal void LoadExternalLinks(ElementReader xmlReader)
			{
				ExternalLinkPartReader reader = new ExternalLinkPartReader();
				reader.class1182_0 = this;
				reader.class2_0 = xmlReader;
				// The root element must be externalLink in the SpreadsheetML namespace; its
				// children go to the part reader.
				reader.class2_0.MoveToRootElement();
				reader.class2_0.ReadRootElement("externalLink", NameScope.SpreadsheetMlNamespace, new ReaderCallback(reader.method_0));
			}

			internal void LoadDdeLinks(ElementReader xmlReader)
			{
				DdeLinkAttributeReader reader = new DdeLinkAttributeReader();
				reader.class2_0 = xmlReader;
				// Attributes are read into a new source before the link exists; the link is
				// swapped and registered in the export context before its cache reads the rest of
				// the element, so the cache belongs to the link that is kept.
				reader.class1243_0 = new DdeOleLinkSource();
				reader.class2_0.ReadAttributes(new ReaderCallback(reader.method_0));
				ExternalLink link = this.Take();
				link.SetLinkSource(reader.class1243_0);
				reader.class2_0.Context.exportContext.Items733.AddAndInit(link = this.Swap(link));
				link.GetOrCreateCacheData().method_26(reader.class2_0);
			}

			internal void LoadOleLinks(ElementReader xmlReader)
			{
				OleLinkAttributeReader reader = new OleLinkAttributeReader();
				reader.class2_0 = xmlReader;
				reader.class1243_0 = new DdeOleLinkSource();
				// IsOleLink reads this flag, so it is set before the attributes are read to mark
				// the source as OLE.
				reader.class1243_0.bool_0 = true;
				reader.class2_0.ReadAttributes(new ReaderCallback(reader.method_0));
				ExternalLink link = this.Take();
				link.SetLinkSource(reader.class1243_0);
				reader.class2_0.Context.exportContext.Items733.AddAndInit(link = this.Swap(link));
				link.GetOrCreateCacheData().method_28(reader.class2_0);
			}

			internal void LoadExternalLinkPart(ElementReader xmlReader)
			{
				ExternalBookReader reader = new ExternalBookReader();
				reader.class2_0 = xmlReader;
				// The r:id attribute names the package relationship whose external target holds
				// the linked book's path.
				string attribute = reader.class2_0.GetReader().GetAttribute("id", NameScope.RelationshipsNamespace);
				SpreadsheetGear.IO.Packaging.IPackageRelationship packageRelationship = reader.class2_0.GetRelationship(attribute);
				string text = packageRelationship.GetExternalTarget();
				string relationshipType;
				if ((relationshipType = packageRelationship.RelationshipType) != null)
				{
					// For the standard path type and the library type, a file URI prefix is
					// stripped, and a rooted path that starts with a slash gets a drive.
					if (relationshipType == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath" || relationshipType == "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlLibrary")
					{
						if (text.StartsWith("file:///"))
						{
							text = text.Substring(8);
						}
						else if (text.StartsWith("/"))
						{
							string fullName = this.GetManager().FullName;
							// The drive comes from this workbook's own full name when it starts
							// with a letter and a colon; for "c:\books\a.xlsx" and "/data/b.xlsx"
							// the text becomes "c:\data\b.xlsx", keeping the original case of the
							// drive.
							if (fullName != null && fullName.Length > 2 && fullName[1] == ':')
							{
								char c = this.GetClock().ToUpper(fullName[0]);
								if (c >= 'A' && c <= 'Z')
								{
									text = fullName.Substring(0, 2) + text;
								}
							}
							// Slashes become backslashes even when no drive was found.
							text = text.Replace('/', '\\');
						}
					}
					else if (relationshipType != "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlPathMissing" && relationshipType == "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlStartup")
					{
						// The startup type stores a path relative to the registry's startup
						// folder, so that folder is put in front; WriteExternalBook strips it on
						// save.
						text = this.GetRegistry().StartupPath + text;
					}
				}
				// The link is created with the path alone, no book and all flags false, then
				// swapped and registered before its children are read, so child data lands on the
				// kept link.
				reader.class733_0 = this.Take();
				reader.class733_0.LoadLink(text, null, false, false, false, false);
				reader.class2_0.Context.exportContext.Items733.AddAndInit(reader.class733_0 = this.Swap(reader.class733_0));
				reader.class2_0.ReadChildren(new ReaderCallback(reader.method_0));
			}
		}
		internal const char SentinelChar = '\u0003';

		/// <summary>
		/// Created on demand by GetOrCreateCacheData; it stays null until then.
		/// </summary>
		private AreaReference.ItemSetDeltaRecord linkCache;

		private bool autoUpdate;

		private bool keepAlive;

		private bool isAttached;

		/// <summary>
		/// Null for DDE and OLE links; set by LoadLink, DetachFromBook and RefreshSheetLinks for
		/// book links.
		/// </summary>
		private PathSplitter bookReference;

		/// <summary>
		/// A non-null value marks this as a DDE or OLE link instead of a book link.
		/// </summary>
		private DdeOleLinkSource linkSource;

		/// <summary>
		/// Never null once constructed; position i holds the item for sheet i of the linked book
		/// while that book is open.
		/// </summary>
		private ExternalLink.SelectionItem[] sheetLinks;

		/// <summary>
		/// Null while the target book is not in this registry; a path-only link then relies on
		/// bookReference.
		/// </summary>
		private Workbook2 linkedBook;

		/// <summary>
		/// Shared by every link with no sheets, so a fresh or cleared link does not allocate.
		/// </summary>
		private static ExternalLink.SelectionItem[] emptySheetLinks = new ExternalLink.SelectionItem[0];

		internal ExternalLink(ExternalLink.ExternalLinkCollection links) : base(links)
		{
			this.sheetLinks = ExternalLink.emptySheetLinks;
		}

		internal ExternalLink.SelectionItem GetSheetLinkAt(int A_0)
		{
			return this.sheetLinks[A_0];
		}

		/// <summary>
		/// A name counts only when it matches and the cursor is then at the end; a partial match
		/// rewinds the cursor so the next name starts from the same place.
		/// </summary>
		internal ExternalLink.SelectionItem FindSheetLink(FormulaCursor cursor)
		{
			int position = cursor.GetPosition();
			ExternalLink.SelectionItem[] items = this.sheetLinks;
			for (int j = 0; j < items.Length; j++)
			{
				ExternalLink.SelectionItem item = items[j];
				CharBuffer name = item.method_7();
				if (cursor.TryMatchText(ref name))
				{
					if (cursor.IsEnd())
					{
						return item;
					}
					cursor.SetPosition(position);
				}
			}
			return null;
		}

		/// <summary>
		/// As FindSheetLink, but a link to a book that is not open takes a sheet it does not know
		/// yet as its next sheet: the sheet reads #REF! until the book opens and RefreshSheetLinks
		/// matches it by name.
		/// </summary>
		internal ExternalLink.SelectionItem FindOrAddSheetLink(FormulaCursor cursor)
		{
			// A new item is added only when no name matched, the book is not open, the link is not
			// attached and a path exists; the cursor is rewound because the search may have moved
			// it. With 3 items the new one goes in slot 3 with index 3.
			int position = cursor.GetPosition();
			ExternalLink.SelectionItem item = this.FindSheetLink(cursor);
			if (item != null || this.linkedBook != null || this.isAttached || !this.HasBookReference())
			{
				return item;
			}
			cursor.SetPosition(position);
			int count = this.sheetLinks.Length;
			ExternalLink.SelectionItem[] array = new ExternalLink.SelectionItem[count + 1];
			ArrayUtil.CopyElements(this.sheetLinks, array, count);
			array[count] = new ExternalLink.SelectionItem(this, new CharBuffer(cursor.ToString()), count);
			this.sheetLinks = array;
			return array[count];
		}

		internal DdeOleLinkSource LinkSource()
		{
			return this.linkSource;
		}

		internal AreaReference.ItemSetDeltaRecord CacheData()
		{
			return this.linkCache;
		}

		/// <summary>
		/// True when a reference exists and its HasDirectory is set; WriteExternalBook uses this to
		/// choose between a path and a missing-path relationship.
		/// </summary>
		internal bool HasOpenBook()
		{
			return this.GetBookReference() != null && this.GetBookReference().HasDirectory;
		}

		internal bool AutoUpdate()
		{
			return this.autoUpdate;
		}

		internal bool HasBookReference()
		{
			return this.bookReference != null;
		}

		/// <summary>
		/// Both the DDE and OLE tests need a source; without one the link is a book link.
		/// </summary>
		internal bool IsDdeLink()
		{
			return this.linkSource != null && this.linkSource.method_12();
		}

		internal bool HasLinkSource()
		{
			return this.linkSource != null;
		}

		internal bool IsOleLink()
		{
			return this.linkSource != null && this.linkSource.bool_0;
		}

		internal bool KeepAlive()
		{
			return this.keepAlive;
		}

		internal bool IsAttached()
		{
			return this.isAttached;
		}

		internal override ExternalLink GetItem()
		{
			return this;
		}

		internal PathSplitter GetBookReference()
		{
			if (this.bookReference == null)
			{
				return null;
			}
			return this.bookReference;
		}

		internal int SheetCount()
		{
			return this.sheetLinks.Length;
		}

		internal Workbook2 LinkedBook()
		{
			return this.linkedBook;
		}

		/// <summary>
		/// Acts only for the linked book. Inserting at 1 into [a,b,c] gives [a,new,b,c], with b and
		/// c renumbered to 2 and 3.
		/// </summary>
		internal void InsertSheet(Workbook2 book, int A_1)
		{
			if (this.linkedBook == book)
			{
				ExternalLink.SelectionItem[] array = new ExternalLink.SelectionItem[this.sheetLinks.Length + 1];
				if (A_1 != 0)
				{
					ArrayUtil.CopyElementsAt(this.sheetLinks, 0, array, 0, A_1);
				}
				array[A_1] = new ExternalLink.SelectionItem(this, book.GetSheetByIndex(A_1), A_1);
				for (int i = A_1 + 1; i < array.Length; i++)
				{
					ExternalLink.SelectionItem item = this.sheetLinks[i - 1];
					item.method_6(i);
					array[i] = item;
				}
				this.sheetLinks = array;
			}
		}

		/// <summary>
		/// Rotates the range between the two positions. From 1 to 3: slot 1 takes old 2, slot 2
		/// takes old 3, and the moved item goes to 3; from 3 to 1 the step is -1 and the shift runs
		/// the other way. Every item touched is renumbered.
		/// </summary>
		internal void MoveSheet(Workbook2 book, int A_1, int A_2)
		{
			if (this.linkedBook == book)
			{
				ExternalLink.SelectionItem moved = this.sheetLinks[A_1];
				int num = Math.Sign(A_2 - A_1);
				int num2 = A_1;
				while (num2 != A_2)
				{
					ExternalLink.SelectionItem next = this.sheetLinks[num2 + num];
					next.method_6(num2);
					this.sheetLinks[num2] = next;
					num2 += num;
				}
				moved.method_6(A_2);
				this.sheetLinks[A_2] = moved;
			}
		}

		/// <summary>
		/// Removes A_1 to A_2 inclusive. Removing 1 to 2 from five items keeps 0, moves old 3 and 4
		/// to 1 and 2, then renumbers the whole array.
		/// </summary>
		internal void RemoveSheets(Workbook2 book, int A_1, int A_2)
		{
			if (this.linkedBook == book)
			{
				ExternalLink.SelectionItem[] array = new ExternalLink.SelectionItem[this.sheetLinks.Length - (A_2 - A_1 + 1)];
				if (A_1 != 0)
				{
					ArrayUtil.CopyElementsAt(this.sheetLinks, 0, array, 0, A_1);
				}
				if (A_2 + 1 < this.sheetLinks.Length)
				{
					ArrayUtil.CopyElementsAt(this.sheetLinks, A_2 + 1, array, A_1, this.sheetLinks.Length - (A_2 + 1));
				}
				this.sheetLinks = array;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].method_6(i);
				}
			}
		}

		internal override void Reset()
		{
			// The pool's own reset runs first, then every field of the link is cleared.
			base.Reset();
			this.ClearState();
		}

		private void ClearState()
		{
			this.linkCache = null;
			this.bookReference = null;
			this.linkSource = null;
			for (int i = 0; i < this.sheetLinks.Length; i++)
			{
				// Each sheet item gets method_0 before the array is swapped for the shared empty
				// one.
				this.sheetLinks[i].method_0();
			}
			this.sheetLinks = ExternalLink.emptySheetLinks;
			this.linkedBook = null;
			this.autoUpdate = (this.keepAlive = (this.isAttached = false));
		}

		internal override void Attach(ExternalLink link)
		{
		}

		/// <summary>
		/// Walks sheets A_1 to A_2 inclusive. The four state fields are saved and put back before
		/// each later sheet, so every sheet starts from the same state; the first sheet is always
		/// evaluated, even when A_1 is greater than A_2.
		/// </summary>
		internal void EvaluateSheets(ref CalcEngine.EvalState state, int A_1, int A_2)
		{
			int depth = state.ReferenceDepth;
			int argumentCount = state.ArgumentCount;
			int rowEnd = state.RowEnd;
			int columnEnd = state.ColumnEnd;
			this.GetSheetLinkAt(A_1).method_11(ref state);
			while (++A_1 <= A_2)
			{
				state.ReferenceDepth = depth;
				state.ArgumentCount = argumentCount;
				state.RowEnd = rowEnd;
				state.ColumnEnd = columnEnd;
				this.GetSheetLinkAt(A_1).method_11(ref state);
			}
		}

		internal bool MatchesReference(PathSplitter path, Workbook2 book, bool A_2, bool A_3, bool A_4)
		{
			// Never matches a DDE or OLE link. Attached links compare only their flags, not the
			// book; other links must also name the same book through SameBook.
			return !this.HasLinkSource() && this.isAttached == A_2 && (A_2 || this.SameBook(this.linkedBook, this.bookReference, book, path)) && this.autoUpdate == A_3 && this.KeepAlive() == A_4;
		}

		internal bool SameBook(Workbook2 A_0, PathSplitter A_1, Workbook2 A_2, PathSplitter A_3)
		{
			// Two open books compare by identity; one open book is checked against the other
			// side's path with FindSheetByReference; two paths are compared with BufferMatchesPath
			// in this link's registry.
			if (A_0 != null)
			{
				if (A_2 != null)
				{
					return A_0 == A_2;
				}
				return A_0.FindSheetByReference(A_3.DirectoryBuffer, false);
			}
			else
			{
				if (A_2 != null)
				{
					return A_2.FindSheetByReference(A_1.DirectoryBuffer, false);
				}
				return Workbook2.BufferMatchesPath(this.Registry(), A_1.DirectoryBuffer, A_3.DirectoryBuffer, false);
			}
		}

		public override int GetHashCode()
		{
			// An open book mixes its base hash into the seed 7; a path link uses the path hash;
			// both then mix in a distinct prime for each flag state. A DDE or OLE link uses only
			// its source's hash, so its flags play no part.
			int num = 7;
			if (this.linkedBook != null)
			{
				num = Hashing.Mix2(num, this.linkedBook.GetBaseHashCode());
			}
			else
			{
				if (this.bookReference != null)
				{
					num = this.bookReference.DirectoryBuffer.GetHash();
					return Hashing.Mix4(num, this.isAttached ? 11 : 17, this.autoUpdate ? 19 : 23, this.keepAlive ? 29 : 31);
				}
				return this.linkSource.GetHashCode();
			}
			return Hashing.Mix4(num, this.isAttached ? 11 : 17, this.autoUpdate ? 19 : 23, this.keepAlive ? 29 : 31);
		}

		internal bool IsEquivalentTo(ExternalLink link)
		{
			// Source links compare only with source links through method_1 and this link's clock;
			// book links compare only with book links through MatchesReference, using the other
			// link's fields.
			if (this.HasLinkSource())
			{
				return link.HasLinkSource() && this.linkSource.method_1(link.linkSource, this.Clock());
			}
			return !link.HasLinkSource() && this.MatchesReference(link.bookReference, link.linkedBook, link.IsAttached(), link.autoUpdate, link.keepAlive);
		}

		bool IKeyedSet<ExternalLink>.IsEquivalentTo(ExternalLink link)
		{
			return this.IsEquivalentTo(link);
		}

		/// <summary>
		/// Does nothing when no cache has been created yet.
		/// </summary>
		internal void BeginUpdate()
		{
			if (this.linkCache != null)
			{
				this.linkCache.method_8();
			}
		}

		internal void EndUpdate()
		{
			if (this.linkCache != null)
			{
				this.linkCache.method_9();
			}
		}

		/// <summary>
		/// Walks A_1 to A_2 inclusive like EvaluateSheets, but the state is not restored between
		/// sheets.
		/// </summary>
		internal void RefreshSheets(ref CalcEngine.EvalState state, int A_1, int A_2)
		{
			this.GetSheetLinkAt(A_1).method_12(ref state);
			while (++A_1 <= A_2)
			{
				this.GetSheetLinkAt(A_1).method_12(ref state);
			}
		}

		internal ExternalLink.SelectionItem GetSheetLink(Worksheet2 sheet)
		{
			// Relies on each item's position matching its sheet's Index in the linked book.
			return this.sheetLinks[sheet.Index];
		}

		internal void SetLinkSource(DdeOleLinkSource A_0)
		{
			this.linkSource = A_0;
			this.MarkDirty();
		}

		/// <summary>
		/// A_0 is the path, A_2 attached, A_3 auto update, A_4 keep alive, and A_5 asks for an
		/// immediate sheet refresh. A book from another registry is not linked directly: its Name
		/// becomes the path, and it is kept only to supply sheet names.
		/// </summary>
		internal void LoadLink(string A_0, Workbook2 book, bool A_2, bool A_3, bool A_4, bool A_5)
		{
			Workbook2 otherBook = null;
			if (book != null && book.owningSet != this.Registry())
			{
				A_0 = book.Name;
				otherBook = book;
				book = null;
			}
			if (book != null)
			{
				this.bookReference = book.method_30();
			}
			else
			{
				this.bookReference = new PathSplitter();
				this.bookReference.Path = A_0;
			}
			this.linkedBook = book;
			this.autoUpdate = A_3;
			this.keepAlive = A_4;
			this.isAttached = A_2;
			this.MarkDirty();
			if (A_5)
			{
				this.RefreshSheetLinks();
				// Names come from the other book only when the refresh found no sheets, which
				// happens when the book is not open in this registry.
				if (this.SheetCount() == 0 && this.HasBookReference() && otherBook != null)
				{
					this.InitializeSheetLinks(otherBook);
				}
			}
		}

		internal bool SearchSheets(ref CalcEngine.EvalState state, int A_1, int A_2, ResultWriter writer)
		{
			// writer.Flags holds the current sheet index and is raised to at least A_1; it is a
			// byte, so the cast keeps the index in that type.
			if (writer.Flags < A_1)
			{
				writer.Flags = (byte)A_1;
			}
			// Continues while the item's method_20 returns true: true at the last sheet A_2, else
			// the next sheet starts again at the first row and start column of the area; false as
			// soon as method_20 returns false.
			while (this.GetSheetLinkAt(writer.Flags).method_20(ref state, writer))
			{
				if (writer.Flags == A_2)
				{
					return true;
				}
				writer.Flags += 1;
				writer.Row = writer.FirstRow;
				writer.Column = writer.ColStart;
			}
			return false;
		}

		internal AreaReference.ItemSetDeltaRecord GetOrCreateCacheData()
		{
			if (this.linkCache == null)
			{
				this.linkCache = new AreaReference.ItemSetDeltaRecord(this);
			}
			return this.linkCache;
		}

		internal void ClearSheetCaches()
		{
			ExternalLink.SelectionItem[] array = this.sheetLinks;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].method_17();
			}
		}

		/// <summary>
		/// The whole sheet array is replaced by the items the reader collected, in document order.
		/// </summary>
		internal void LoadSheetLinks(ElementReader xmlReader)
		{
			SheetNamesReader reader = new SheetNamesReader();
			reader.class733_0 = this;
			reader.class2_0 = xmlReader;
			reader.sheetItems = new List<ExternalLink.SelectionItem>();
			reader.class2_0.ReadChildren(new ReaderCallback(reader.method_0));
			this.sheetLinks = reader.sheetItems.ToArray();
		}

		internal void LoadLinkReferences(ElementReader xmlReader)
		{
			SheetDataSetReader reader = new SheetDataSetReader();
			reader.class733_0 = this;
			reader.class2_0 = xmlReader;
			reader.class2_0.ReadChildren(new ReaderCallback(reader.method_0));
		}

		internal void WriteExternalLink(ElementWriter2 writer)
		{
			writer.Writer().WriteStartElement("externalLink", NameScope.SpreadsheetMlNamespace);
			// DDE is tested before OLE, and only a link with neither becomes an externalBook
			// element.
			if (this.IsDdeLink())
			{
				this.WriteDdeLink(writer);
			}
			else if (this.IsOleLink())
			{
				this.WriteOleLink(writer);
			}
			else
			{
				this.WriteExternalBook(writer);
			}
			writer.CloseElement();
		}

		internal void WriteDdeLink(ElementWriter2 writer)
		{
			writer.WriteStartElement("ddeLink");
			// Both writers use linkCache directly, so the cache must exist before a DDE or OLE
			// link is saved.
			this.linkSource.method_9(writer);
			this.linkCache.method_27(writer);
			writer.CloseElement();
		}

		internal void WriteOleLink(ElementWriter2 writer)
		{
			writer.WriteStartElement("oleLink");
			this.linkSource.method_10(writer);
			this.linkCache.method_29(writer);
			writer.CloseElement();
		}

		internal void WriteExternalBook(ElementWriter2 writer)
		{
			writer.Writer().WriteStartElement("externalBook");
			// The relationship id is taken first, so the relationship and the r:id attribute share
			// it.
			string text = writer.NextRelationshipId();
			string text2 = this.GetBookReference().Path;
			if (this.HasOpenBook())
			{
				string startupPath = this.Registry().StartupPath;
				// A path under the startup folder is saved without that folder, e.g. startup
				// "C:\XLStart\" and "C:\XLStart\b.xlsx" give "b.xlsx"; other paths are made
				// relative to this workbook's full name.
				if (startupPath.Length > 0 && text2.StartsWith(startupPath))
				{
					text2 = text2.Substring(startupPath.Length);
					writer.AddExternalRelationship(text2, "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlStartup", text);
				}
				else
				{
					text2 = ElementWriter2.ResolveUri(text2, this.Manager().FullName);
					writer.AddExternalRelationship(text2, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath", text);
				}
			}
			else
			{
				// Without a directory the raw path is saved with the missing-path relationship
				// type.
				writer.AddExternalRelationship(text2, "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlPathMissing", text);
			}
			writer.Writer().WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);
			writer.Writer().WriteAttributeString("r", "id", null, text);
			// sheetNames is written only when there are sheets, one entry per item in array order.
			if (this.SheetCount() != 0)
			{
				writer.WriteStartElement("sheetNames");
				for (int i = 0; i < this.SheetCount(); i++)
				{
					writer.WriteStartElement("sheetName");
					writer.WriteBufferAttributeCopy("val", this.GetSheetLinkAt(i).method_7());
					writer.CloseElement();
				}
				writer.CloseElement();
			}
			if (this.linkCache != null)
			{
				this.linkCache.method_31(writer);
			}
			// Cached values are saved only when SaveLinkValues is set; sheetDataSet is opened at
			// the first item with a sheet, and sheetId is the item's array position.
			if (this.Manager().SaveLinkValues)
			{
				bool flag = false;
				for (int j = 0; j < this.SheetCount(); j++)
				{
					WorksheetBase sheet = this.GetSheetLinkAt(j).method_4();
					if (sheet != null)
					{
						if (!flag)
						{
							writer.WriteStartElement("sheetDataSet");
							flag = true;
						}
						writer.WriteStartElement("sheetData");
						writer.WriteIntAttribute("sheetId", j);
						sheet.WriteExternalSheetData(writer);
						writer.CloseElement();
					}
				}
				if (flag)
				{
					writer.CloseElement();
				}
			}
			writer.CloseElement();
		}

		internal override void OnReleased()
		{
			this.ClearState();
		}

		/// <summary>
		/// Acts only for this book. The fields that GetHashCode reads change only between
		/// ReleaseAll and Restore. A_1 is shared across a pass, so UpdateLinks runs once for the
		/// first matching link and is skipped for the rest.
		/// </summary>
		internal void DetachFromBook(Workbook2 book, ref bool A_1)
		{
			if (this.linkedBook == book)
			{
				uint num = this.ReleaseAll();
				if (!A_1)
				{
					book.GetCalcEngine().Context.StateRef.UpdateLinks(this.Manager(), book);
					A_1 = true;
				}
				// The link falls back to a path built from the closing book's full name, and every
				// sheet item loses its sheet.
				this.bookReference = new PathSplitter();
				this.bookReference.Path = book.FullName;
				this.linkedBook = null;
				for (int i = 0; i < this.sheetLinks.Length; i++)
				{
					this.sheetLinks[i].method_15(null);
				}
				if (this.linkCache != null)
				{
					this.linkCache.method_23(book);
				}
				this.Restore(num);
			}
		}

		internal bool FindMatchingSheet(ref CalcEngine.EvalState state, int A_1, int A_2, FormulaNode node, EvalMode mode)
		{
			// Returns false when the book is not open; otherwise tries sheets from A_1 until
			// ApplyCellFilter succeeds, and returns false past A_2.
			if (this.LinkedBook() != null)
			{
				while (!this.GetSheetLinkAt(A_1).method_9().ApplyCellFilter(ref state, node, mode))
				{
					if (++A_1 > A_2)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same saving and restoring of the four state fields as EvaluateSheets, but each sheet
		/// runs method_22.
		/// </summary>
		internal void PrecalculateSheets(ref CalcEngine.EvalState state, int A_1, int A_2)
		{
			int depth = state.ReferenceDepth;
			int argumentCount = state.ArgumentCount;
			int rowEnd = state.RowEnd;
			int columnEnd = state.ColumnEnd;
			this.GetSheetLinkAt(A_1).method_22(ref state);
			while (++A_1 <= A_2)
			{
				state.ReferenceDepth = depth;
				state.ArgumentCount = argumentCount;
				state.RowEnd = rowEnd;
				state.ColumnEnd = columnEnd;
				this.GetSheetLinkAt(A_1).method_22(ref state);
			}
		}

		internal void RefreshSheetLinks()
		{
			if (this.HasBookReference())
			{
				var updated = false;
				// A path link that is neither attached nor open looks for its book in the
				// registry; on a hit, reference and book are swapped in between ReleaseAll and
				// Restore, then that book's set recalculates dirty cells.
				if (this.IsAttached() == false && this.linkedBook == null) {
					var newBook = this.Registry().FindWorkbook(this.bookReference.DirectoryBuffer);
					if (newBook != null) {
						var prevIndex = this.ReleaseAll();
						this.bookReference = newBook.method_30();
						this.linkedBook = newBook;
						this.Restore(prevIndex);
						newBook.owningSet.calcEngine.RecalculateDirty2();
					}
				}
				if (this.linkedBook != null)
				{
					int count = this.linkedBook.Sheets.Count;
					// The new and old arrays start as the same array; a separate one is made when
					// the count differs or when a slot first fails to match.
					var newLinkSheets = this.sheetLinks;
					var oldLinkSheets = newLinkSheets;
					int oldCount = oldLinkSheets.Length;

					if (count != oldCount) {
						newLinkSheets = new ExternalLink.SelectionItem[count];
					}

					int foundSheets = 0;

					for (int i = 0; i < count; i++)
					{
						var sheet = this.linkedBook.GetSheetByIndex(i);

						ExternalLink.SelectionItem linkSheet;
						if (i < oldCount)
						{
							linkSheet = oldLinkSheets[i];
							if (linkSheet != null)
							{
								if (sheet == linkSheet.method_9())
								{
									// A match was found at the same index. No update is required.
									oldLinkSheets[i] = null;
									newLinkSheets[i] = linkSheet;
									foundSheets++;
									continue;
								}
								else if (linkSheet.method_9() == null && sheet.IsSameCellText(linkSheet.method_7()))
								{
									// Name matches but Sheet is null and used to be a match.
									oldLinkSheets[i] = null;
									newLinkSheets[i] = linkSheet;
									linkSheet.method_15(sheet);
									foundSheets++;
									continue;
								}
							}
							updated = true;
						}

						// At the first mismatch in a same-size array, a new array gets the prefix
						// matched so far, and those old slots are cleared so the search below
						// cannot take them again.
						if (newLinkSheets == oldLinkSheets)
						{
							newLinkSheets = new ExternalLink.SelectionItem[count];
							if (i != 0)
							{
								ArrayUtil.CopyElements(oldLinkSheets, newLinkSheets, i);
								for (int k = 0; k < i; k++) {
									oldLinkSheets[k] = null;
								}
							}
						}

						ExternalLink.SelectionItem linkSheet2;
						// Searches all remaining old items, by sheet identity first and then by
						// name, and renumbers the hit to i. For old [A,B,C] and book [A,C]: A
						// stays at 0, C moves from 2 to 1, and B is left over.
						for (int j = 0; j < oldCount; j++)
						{
							linkSheet2 = oldLinkSheets[j];
							if (linkSheet2 != null)
							{
								if (sheet == linkSheet2.method_9())
								{
									oldLinkSheets[j] = null;
									linkSheet2.method_6(i);
									newLinkSheets[i] = linkSheet2;
									foundSheets++;
									break;
								}
								else if (sheet.IsSameCellText(linkSheet2.method_7()))
								{
									oldLinkSheets[j] = null;
									linkSheet2.method_6(i);
									newLinkSheets[i] = linkSheet2;
									linkSheet2.method_15(sheet);
									foundSheets++;
									break;
								}
							}
						}

						// A sheet with no old item gets a new one.
						if (newLinkSheets[i] == null)
						{
							newLinkSheets[i] = new ExternalLink.SelectionItem(this, sheet, i);
						}
					}

					this.sheetLinks = newLinkSheets;
					// Items never matched get index -1 and set updated, which, like any mismatch
					// above, refreshes the workbook's names and styles.
					if (foundSheets < oldCount)
					{
						for (int i = 0; i < oldLinkSheets.Length; i++) {
							var linkSheet = oldLinkSheets[i];
							if (linkSheet != null) {
								linkSheet.method_6(-1);
								updated = true;
							}
						}
					}
					if (updated)
					{
						this.Manager().RefreshNamesAndStyles();
					}
				}
				else if (this.sheetLinks != null)
				{
					// With no open book, every item keeps its name but loses its sheet.
					foreach (var ls in this.sheetLinks)
						ls.method_15(null);
				}
				if (this.CacheData() != null)
				{
					this.CacheData().method_25();
				}
			}
		}

		internal void CopySheetLinks(ExternalLink link)
		{
			if (this.HasBookReference())
			{
				// Refreshes first; names from the other link are copied, position for position,
				// only when the refresh left no items.
				this.RefreshSheetLinks();
				if (sheetLinks.Length == 0)
				{
					int num = link.SheetCount();
					ExternalLink.SelectionItem[] array = new ExternalLink.SelectionItem[num];
					for (int i = 0; i < num; i++)
					{
						array[i] = new ExternalLink.SelectionItem(this, link.GetSheetLinkAt(i).method_7(), i);
					}
					this.sheetLinks = array;
				}
			}
		}

		/// <summary>
		/// Builds one item per sheet from the sheet names alone, in the book's order.
		/// </summary>
		internal void InitializeSheetLinks(Workbook2 book)
		{
			int num = book.GetSheetCount();
			ExternalLink.SelectionItem[] array = new ExternalLink.SelectionItem[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = new ExternalLink.SelectionItem(this, book.GetSheetByIndex(i).SheetName(), i);
			}
			this.sheetLinks = array;
		}

		internal void OnLoaded()
		{
		}
	}
}
