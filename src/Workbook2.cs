/*
 * Implements a workbook: its properties, password protection, the array of sheets, change
 * notifications, and reading and writing of BIFF8 records and Open XML workbook, style and calc
 * parts. Most public members start with EnsureNotClosed, which goes through the owning set.
 * Changes are reported through the Notify methods, most of which call MarkDirty to clear isSaved
 * and cachedSize before passing the event to the set's notifier when one exists. The first
 * sheetCount slots of sheetArray hold the live sheets in tab order; sheetsByName indexes them by
 * name, and the worksheets cache is invalidated whenever the array changes. Saving goes through
 * WriteToStream, and loading runs ReadBiff or ReadWorkbook from the constructors followed by
 * InitializeStyles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using SpreadsheetGear;
using SpreadsheetGear.Data;
using SpreadsheetGear.IO.Packaging;
using RecordType2 = BiffRecordWriter.RecordType2;
using SheetKind = BinaryBuffer.SheetKind;

#pragma warning disable 1591

[DefaultMember("Item")]
internal partial class Workbook2 : CalcBase, IWorkbook, IPrintable
{
	/// <summary>
	/// Returns the file name while the workbook belongs to a set. After Dispose2 clears owningSet,
	/// or when the name is empty, it returns the fixed "#InvalidIWorkbook!" text.
	/// </summary>
	public override string ToString()
	{
		if (owningSet != null)
		{
			string name = Name;
			if (name.Length != 0)
			{
				return name;
			}
		}
		return "#InvalidIWorkbook!";
	}

	/// <summary>
	/// Reflects the UsesElfs record that ReadBiff reads and WriteBiff writes back; nothing else
	/// here sets it.
	/// </summary>
	public bool IsStructureLocked()
	{
		return structureLocked;
	}

	#region IWorkbook Members

	/// <summary>
	/// Returns null when no window view exists; otherwise returns the sheet at the view's active
	/// tab.
	/// </summary>
	public ISheet ActiveSheet
	{
		get
		{
			EnsureNotClosed();
			if (windowInfo == null)
				return null;
			return windowInfo.ActiveSheet;
		}
	}

	public IWorksheet ActiveWorksheet
	{
		get
		{
			EnsureNotClosed();
			if (windowInfo == null)
				return null;
			return windowInfo.ActiveWorksheet;
		}
	}

	/// <summary>
	/// Created on first read while the workbook is in a set; the wrapper exposes palette slots 8 to
	/// 63.
	/// </summary>
	public IColors Colors
	{
		get
		{
			EnsureNotClosed();
			if (colors == null && owningSet != null)
				colors = new WorkbookColors(this);
			return colors;
		}
	}

	/// <summary>
	/// Read without EnsureNotClosed. It is set only while loading, from the BIFF DateMode record or
	/// the workbookPr date1904 attribute.
	/// </summary>
	public bool Date1904
	{
		get
		{
			return date1904;
		}
	}

	public DisplayDrawingObjects DisplayDrawingObjects
	{
		get
		{
			return displayDrawingObjects;
		}
		// Only the three listed values are accepted and anything else throws, but the check runs
		// only when the value differs from the current one.
		set
		{
			EnsureNotClosed();
			if (displayDrawingObjects != value)
			{
				switch (value)
				{
					case DisplayDrawingObjects.DisplayShapes:
					case DisplayDrawingObjects.Placeholders:
					case DisplayDrawingObjects.Hide:
						displayDrawingObjects = value;
						NotifyWorkbookChanged(EditOperation.DrawingObjects);
						return;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}
	}

	FileFormat IWorkbook.FileFormat => fileFormat;

	/// <summary>
	/// SaveToPath also sets this after a successful write. The setter marks hasPath, marks the calc
	/// engine for recalculation and recalculates its children, and only then reports FullName to
	/// listeners.
	/// </summary>
	public string FullName
	{
		get
		{
			return location.Path;
		}
		set
		{
			EnsureNotClosed();
			location.Path = value;
			hasPath = true;
			CalcEngine engine = GetCalcEngine();
			engine.MarkNeedsRecalc();
			engine.RecalculateChildren();
			NotifyWorkbookChanged(EditOperation.FullName);
		}
	}

	/// <summary>
	/// The file-name part of location; ToString and the DataSet names use it.
	/// </summary>
	public string Name
	{
		get
		{
			return location.FileName;
		}
	}

	public INames Names
	{
		get
		{
			return GetDefinedNamesState();
		}
	}

	public bool PrecisionAsDisplayed
	{
		get
		{
			return precisionAsDisplayed;
		}
		// A change is pushed to every live sheet through SetShowFlagA, and the calc tree is marked
		// dirty before listeners hear of it.
		set
		{
			EnsureNotClosed();
			if (precisionAsDisplayed != value)
			{
				precisionAsDisplayed = value;
				for (int i = 0; i < GetSheetCount(); i++)
				{
					GetSheetByIndex(i).SetShowFlagA(value);
				}
				MarkTreeDirty();
				NotifyWorkbookChanged(EditOperation.Options);
			}
		}
	}

	/// <summary>
	/// Stores key as the encryption key and clears the pending flag. Listeners are told only when
	/// the key differs or the flag was set, so passing the same key again with no pending flag does
	/// nothing.
	/// </summary>
	internal void SetLinkState(RecordSource key)
	{
		EnsureNotClosed();
		if (RecordSource.NotEquals(encryptionKey, key) || linkStatePending)
		{
			encryptionKey = key;
			linkStatePending = false;
			NotifyWorkbookChanged(EditOperation.Protection);
		}
	}

	/// <summary>
	/// Puts both values back without marking the workbook dirty or notifying anyone.
	/// </summary>
	internal void RestoreLinkState(RecordSource key, bool pending)
	{
		encryptionKey = key;
		linkStatePending = pending;
	}

	/// <summary>
	/// Hashes password (null or empty gives 0) and applies the flags only if something differs.
	/// Once a nonzero hash is stored, only the same password can change protection. Example: after
	/// protecting with "a", a call to Protect("b", ...) or Protect(null, ...) throws because the
	/// hashes differ.
	/// </summary>
	public void Protect(string password, bool protectStructure, bool protectWindows)
	{
		EnsureNotClosed();
		int hash;
		HashPassword(ref password, out hash);
		if (structureProtected != protectStructure || windowsProtected != protectWindows || passwordHash != hash)
		{
			if (passwordHash != 0 && passwordHash != hash)
			{
				throw new InvalidOperationException("Workbook is already protected with a password.");
			}
			structureProtected = protectStructure;
			windowsProtected = protectWindows;
			// The stored hash is narrowed to ushort; the same 16-bit value goes into the BIFF
			// Password record and the workbookPassword hex attribute.
			passwordHash = (ushort)hash;
			NotifyWorkbookChanged(EditOperation.Protection);
		}
	}

	/// <summary>
	/// Sets hash to 0 for null or empty text and otherwise to ComputePasswordHash. The caller's
	/// variable is set to null through ref, so the plain text is not left in it.
	/// </summary>
	private void HashPassword(ref string password, out int hash)
	{
		hash = 0;
		if (password != null)
		{
			if (password.Length != 0)
			{
				hash = Workbook2.ComputePasswordHash(password);
			}
			password = null;
		}
	}

	/// <summary>
	/// Clears both flags and the hash. When a nonzero hash is stored, the password must hash to the
	/// same value or it throws. When no hash is stored, any password, including null, succeeds.
	/// Nothing happens if the workbook has no protection at all.
	/// </summary>
	public void Unprotect(string password)
	{
		EnsureNotClosed();
		int hash;
		HashPassword(ref password, out hash);
		if (structureProtected || windowsProtected || passwordHash != 0)
		{
			if (passwordHash != 0 && passwordHash != hash)
			{
				throw new InvalidOperationException("Invalid password.");
			}
			windowsProtected = false;
			structureProtected = false;
			passwordHash = 0;
			NotifyWorkbookChanged(EditOperation.Protection);
		}
	}

	public bool ProtectStructure
	{
		get
		{
			return structureProtected;
		}
		set
		{
			EnsureNotClosed();
			// The flag can be changed only while no password hash is stored or while both flags
			// are already off.
			ThrowIfPasswordProtected();
			if (structureProtected != value)
			{
				structureProtected = value;
				NotifyWorkbookChanged(EditOperation.Protection);
			}
		}
	}

	private void ThrowIfPasswordProtected()
	{
		// Throws only when a hash exists and at least one lock flag is on. A stored hash with both
		// flags off still lets these setters turn protection on.
		if ((structureProtected | windowsProtected) && passwordHash != 0)
		{
			throw new InvalidOperationException("Unable to modify protection properties on password protected workboook.");
		}
	}

	public bool ProtectWindows
	{
		get
		{
			return windowsProtected;
		}
		set
		{
			EnsureNotClosed();
			ThrowIfPasswordProtected();
			if (windowsProtected != value)
			{
				windowsProtected = value;
				NotifyWorkbookChanged(EditOperation.Protection);
			}
		}
	}

	public bool ReadOnlyRecommended
	{
		get
		{
			return readOnlyRecommended;
		}
		set
		{
			EnsureNotClosed();
			if (readOnlyRecommended != value)
			{
				readOnlyRecommended = value;
				NotifyWorkbookChanged(EditOperation.Options);
			}
		}
	}

	/// <summary>
	/// Read from BIFF BookBool bit 0, inverted, and from workbookPr saveExternalLinkValues.
	/// WriteToStream reads it to decide whether links are refreshed after a save.
	/// </summary>
	public bool SaveLinkValues
	{
		get
		{
			return saveLinkValues;
		}
		set
		{
			EnsureNotClosed();
			if (saveLinkValues != value)
			{
				saveLinkValues = value;
				NotifyWorkbookChanged(EditOperation.Options);
			}
		}
	}

	/// <summary>
	/// Stored in BIFF BookBool bits 5 to 6 and in workbookPr updateLinks. Open XML writing leaves
	/// the attribute out for UserSetting.
	/// </summary>
	public UpdateLinks UpdateLinks
	{
		get
		{
			return updateLinks;
		}
		set
		{
			EnsureNotClosed();
			if (updateLinks != value)
			{
				updateLinks = value;
				NotifyWorkbookChanged(EditOperation.Options);
			}
		}
	}

	/// <summary>
	/// Created on first read while the workbook is in a set. After Dispose2 the field and the set
	/// are null, so the getter returns null.
	/// </summary>
	public ISheets Sheets
	{
		get
		{
			if (owningSet != null)
			{
				EnsureNotClosed();
				if (sheets == null)
				{
					sheets = new WorkbookSheets(this);
				}
			}
			return sheets;
		}
	}

	IStyles IWorkbook.Styles => styles;

	/// <summary>
	/// Calls ReleaseCalcState on each of the first sheetCount sheets; no calculation runs here.
	/// </summary>
	internal void RecalculateAllSheets()
	{
		for (int i = 0; i < sheetCount; i++)
		{
			sheetArray[i].ReleaseCalcState();
		}
	}

	/// <summary>
	/// Keeps the smallest nonzero level seen. A stored 0 means none yet, and a level of 0 is
	/// ignored. Example: calls with 3, 0, 5, 2 leave 2.
	/// </summary>
	internal void SetSmallestLevel(int level)
	{
		if (level != 0)
		{
			if (smallestLevel == 0 || level < smallestLevel)
			{
				smallestLevel = (byte)level;
			}
		}
	}

	internal int GetSmallestLevel()
	{
		return smallestLevel;
	}

	internal ItemEta.ItemEtaRecord GetStyles()
	{
		return styles;
	}

	SpreadsheetGear.Themes.ITheme IWorkbook.Theme => theme;

	internal PathSplitter method_30()
	{
		return location;
	}

	internal ColorContext GetThemeState()
	{
		return theme;
	}

	public IWorkbookWindowInfo WindowInfo
	{
		get
		{
			return windowInfo;
		}
	}

	public IWorkbookSet WorkbookSet => owningSet;

	public IWorksheets Worksheets
	{
		get
		{
			if (owningSet != null)
			{
				EnsureNotClosed();
				if (worksheets == null)
					worksheets = new WorkbookWorksheets(this);
			}
			return worksheets;
		}
	}

	/// <summary>
	/// Returns eight asterisks whatever password is set; the password itself is never stored.
	/// </summary>
	public string GetMaskedPassword()
	{
		return "********";
	}

	/// <summary>
	/// True when the FileSharing record read from BIFF carried a nonzero reservation value.
	/// </summary>
	public bool WriteReserved => writeReservation != 0;

	public string WriteReservedBy => writeReservedBy.ToString();

	/// <summary>
	/// Asks the set's notifier first. A listener that sets cancel stops the close and leaves the
	/// workbook open; otherwise Dispose2 tears it down.
	/// </summary>
	public void Close()
	{
		EnsureNotClosed();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier != null)
		{
			bool cancel = false;
			notifier.OnWorkbookClosing(this, ref cancel);
			if (cancel)
				return;
		}
		Dispose2();
	}

	/// <summary>
	/// Converts the ticks to a serial under the workbook's date system, then rejects serials that
	/// the system cannot represent.
	/// </summary>
	public double DateTimeToNumber(DateTime dateTime)
	{
		bool date1904 = Date1904;
		double num = DateHelper.SerialFromTicks(dateTime.Ticks, date1904);
		if (!DateHelper.IsValidSerial(num, date1904))
		{
			throw new ArgumentOutOfRangeException("DateTime cannot be represented as a date-time serial number.");
		}
		return num;
	}

	/// <summary>
	/// Validates the serial under the same date system before converting it back to ticks.
	/// </summary>
	public DateTime NumberToDateTime(double number)
	{
		bool date1904 = Date1904;
		if (!DateHelper.IsValidSerial(number, date1904))
		{
			throw new ArgumentOutOfRangeException("Invalid date-time serial number.");
		}
		return new DateTime(DateHelper.TicksFromSerial(number, date1904));
	}

	/// <summary>
	/// Builds one table per live sheet in tab order, each from the sheet's used range and named
	/// after the sheet. The DataSet itself is named after the workbook's file name.
	/// </summary>
	public System.Data.DataSet GetDataSet(GetDataFlags flags)
	{
		EnsureNotClosed();

		System.Data.DataSet dataSet = new System.Data.DataSet(this.Name);
		for (int index = 0; index < sheetCount; ++index)
		{
			Worksheet2 worksheet = this.sheetArray[index];
			System.Data.DataTable dataTable = worksheet.UsedRange.GetDataTable(flags);
			dataTable.TableName = worksheet.Name;
			dataSet.Tables.Add(dataTable);
		}

		return dataSet;
	}

	/// <summary>
	/// Parses reference as a formula relative to the active worksheet at row 0, column 0, in the
	/// set's reference style. The whole text must be consumed, or ArgumentException is thrown. The
	/// parsed node is AddRef'd while tables are built, and it is released in finally together with
	/// the engine's call stack on every path.
	/// </summary>
	public System.Data.DataSet GetDataSet(string reference, GetDataFlags flags)
	{
		EnsureNotClosed();

		// The text is loaded into the set's shared scratch buffer, which the cursor reads, so
		// nothing may write that buffer until parsing is done.
		this.owningSet.scratchBuffer.method_56(reference);
		FormulaCursor cursor = new FormulaCursor(this.owningSet.method_79(), this.owningSet.scratchBuffer);
		FormulaNodes.FormulaNode node = null;
		try
		{
			Worksheet2 worksheet = this.GetActiveWorksheetState();
			node = this.GetCalcEngine().EvaluateInternal(ref cursor, worksheet, 0, 0, CalcMode2.Normal, this.owningSet.GetReferenceStyle(), worksheet, CalcEngine.CellLocation.ParseMode.Suspended, false, false, false, false);
			if (node != null)
			{
				node.AddRef();
				// Trailing whitespace is allowed; any other leftover text rejects the reference.
				cursor.SkipWhitespace();
				if (cursor.IsEnd())
				{
					System.Data.DataSet dataSet = new System.Data.DataSet(Name);
					AddDataSetTables(dataSet, worksheet, node, flags);
					return dataSet;
				}
			}
			throw new ArgumentException("Invalid DataSet reference.");
		}
		finally
		{
			if (node != null)
				node.vmethod_49(GetCalcEngine());
			GetCalcEngine().ReleaseCallStack();
		}
	}
	#endregion IWorkbook Members

	#region Save/Close

	/// <summary>
	/// Writes to the current FullName in fileFormat, which loading and each successful stream write
	/// update.
	/// </summary>
	public void Save()
	{
		SaveAs(FullName, fileFormat);
	}

	/// <summary>
	/// Installs a key derived from password for this save and keeps it afterwards, so later saves
	/// stay encrypted. If the save fails, the previous key and pending flag are restored before the
	/// exception propagates.
	/// </summary>
	public void SaveAs(string path, FileFormat fileFormat, string password)
	{
		RecordSource previousKey = this.encryptionKey;
		bool previousPending = this.linkStatePending;
		this.encryptionKey = RecordSource.FromPassword(ref password);
		this.linkStatePending = false;
		try
		{
			SaveToPath(null, null, path, fileFormat);
		}
		catch
		{
			this.encryptionKey = previousKey;
			this.linkStatePending = previousPending;
			throw;
		}
	}

	public void SaveAs(string path, FileFormat fileFormat)
	{
		SaveToPath(null, null, path, fileFormat);
	}

	/// <summary>
	/// Creates or truncates path with exclusive access. If writing throws, the partial file is
	/// deleted. Only after a successful write is FullName changed, the workbook marked saved and
	/// the notifier told.
	/// </summary>
	internal void SaveToPath(Worksheet2 sheet, Worksheet2.CellArea range, string path, FileFormat format)
	{
		EnsureNotClosed();
		FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 512);
		bool flag = false;
		try
		{
			WriteToStream(sheet, range, fileStream, format);
			// FullName is set inside the try block, so if that setter throws, the flag stays false
			// and the file is deleted as well.
			FullName = path;
			flag = true;
		}
		finally
		{
			fileStream.Dispose();
			if (!flag)
			{
				File.Delete(path);
			}
		}
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		isSaved = true;
		if (notifier != null)
		{
			notifier.OnWorkbookActivated(this);
		}
	}

	public byte[] SaveToMemory(FileFormat fileFormat)
	{
		return SaveToByteArray(null, null, fileFormat);
	}

	/// <summary>
	/// Uses the same key handling as the password overload of SaveAs: the key is kept on success
	/// and restored on failure.
	/// </summary>
	public byte[] SaveToMemory(FileFormat fileFormat, string password)
	{
		EnsureNotClosed();
		RecordSource previousKey = this.encryptionKey;
		bool previousPending = this.linkStatePending;
		this.encryptionKey = RecordSource.FromPassword(ref password);
		this.linkStatePending = false;
		try
		{
			return SaveToByteArray(null, null, fileFormat);
		}
		catch
		{
			this.encryptionKey = previousKey;
			this.linkStatePending = previousPending;
			throw;
		}
	}

	/// <summary>
	/// Writes into a chunked in-memory stream, marks the workbook saved, and returns the stream's
	/// bytes as an array.
	/// </summary>
	internal byte[] SaveToByteArray(Worksheet2 sheet, Worksheet2.CellArea range, FileFormat format)
	{
		EnsureNotClosed();
		ChunkStream2 stream = new ChunkStream2();
		WriteToStream(sheet, range, stream, format);
		isSaved = true;
		return stream.ToArray();
	}

	/// <summary>
	/// No range check is made. The index must be below sheetCount to get a live sheet; slots beyond
	/// that may hold null or sheets that were never appended.
	/// </summary>
	internal Worksheet2 GetSheetByIndex(int index)
	{
		return sheetArray[index];
	}

	/// <summary>
	/// Looks the name up in sheetsByName; RegisterSheet and UnregisterSheet keep that index in step
	/// with sheetArray.
	/// </summary>
	internal Worksheet2 GetSheetByName(CharBuffer name)
	{
		return this.sheetsByName.GetSheet(name);
	}

	internal Worksheet2 GetSheetByReference(FormulaCursor reference)
	{
		return this.sheetsByName.GetSheet(reference);
	}

	#endregion Save/Close

	internal Workbook2(WorkbookContext context, string path, bool hasPath)
		: this(context, path, hasPath, null, null)
	{
	}

	/// <summary>
	/// Delegates to the owning set's lock check; most public members and the nested wrappers call
	/// it first.
	/// </summary>
	internal void EnsureNotClosed()
	{
		owningSet.EnsureLock();
	}

	internal bool IsFormatSupported(FileFormat format)
	{
		return true;
	}

	internal void ValidateFormat(FileFormat format)
	{
		if (!IsFormatSupported(format))
		{
			throw new InvalidOperationException("Unable to save Open XML macro enabled workbook because this workbook was not loaded from an Open XML macro enabled workbook.");
		}
	}

	/// <summary>
	/// Returns a bold font at the set's default font name and size in twips; GetChartsCollection
	/// below is the same font without bold.
	/// </summary>
	internal CellFormat GetChartsTable()
	{
		return fontRecords.CreateFont(owningSet.GetDefaultFontSizeTwips(), CellFormat.FontFlags.Bold, owningSet.GetDefaultFontName());
	}

	internal CellFormat GetChartsCollection()
	{
		return fontRecords.CreateFont(owningSet.GetDefaultFontSizeTwips(), CellFormat.FontFlags.None, owningSet.GetDefaultFontName());
	}

	/// <summary>
	/// Makes sure normalStyle and defaultCellFormat exist after loading. With loaded formats, the
	/// first cell format is the base when it is a style format without a style key. When the first
	/// cell format is not a style format, the first style format is used instead: its style is
	/// adopted outright if method_39 holds, and a style format with no key becomes the base. In
	/// every other case the new normal style is built on a null base.
	/// </summary>
	internal void ReadPartsLayout(TrackedListRegistry registry)
	{
		if (normalStyle == null)
		{
			CellFormat2 format = null;
			if (registry != null && registry.Items739A.Count != 0)
			{
				format = registry.Items739A.method_0(0);
				if (!format.IsStyleXf())
				{
					format = null;
					if (registry.Items739B.Count != 0)
					{
						format = registry.Items739B.method_0(0);
						ItemEta style = format.Key();
						if (style != null)
						{
							if (style.method_39())
							{
								style.method_40();
								normalStyle = style;
								// An adopted style ends the method here, so the default cell
								// format step below does not run on this path.
								return;
							}
							format = null;
						}
					}
				}
				else if (format.Key() != null)
				{
					format = null;
				}
			}
			ItemEta newStyle = styles.CreateValue();
			newStyle.method_45(format);
			SetActiveSubstream(newStyle);
		}
		if (defaultCellFormat == null)
		{
			CellFormat2 cellFormat = method_70().CreateValue();
			cellFormat.ResetToDefault();
			SetChartsSubstream(cellFormat);
		}
	}

	/// <summary>
	/// Sets up the containers that every constructor path shares. The palette starts as the shared
	/// static default array and is copied only on its first change. sheetArray starts with one
	/// empty slot and grows on demand.
	/// </summary>
	private void Initialize(string path, bool hasPath)
	{
		location = new PathSplitter();
		this.hasPath = hasPath;
		workbookCodeName = CharBuffer.Empty;
		namesHelperA = new FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord(this);
		namesHelperB = new FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord(this);
		location.Path = path;
		names = new FormulaNodes.CellReference3.CellRecordInfo(this);
		palette = DefaultPalette;
		paletteObjects = DefaultPaletteObjects;
		saveLinkValues = true;
		externalLinks = new FormulaNodes.ExternalLink.ExternalLinkCollection(this);
		windowInfo = new WorkbookView2(this);
		writeReservedBy = new CharBuffer(0);
		sheetsByName = new Worksheet2.WorksheetCollection(this);
		sheetArray = new Worksheet2[1];
		theme = ColorContext.CreateDefault(this);
	}

	/// <summary>
	/// The final style step of each constructor path. It makes sure the normal style and default
	/// format exist, spans formatRanges over all rows, drops sheets that were created but never
	/// appended, and marks the workbook saved so a fresh load is not reported as modified.
	/// </summary>
	private void InitializeStyles(TrackedListRegistry registry)
	{
		ReadPartsLayout(registry);
		styles.method_22(false, true);
		formatRanges.Initialize(cellFormats, null, SpreadsheetLimits.MaxRowIndex);
		ResetSheetStates(false);
		isSaved = true;
	}

	internal Worksheet2 GetActiveWorksheetState()
	{
		return windowInfo.ActiveSheetInternal();
	}

	/// <summary>
	/// These four helpers read one part of the normal style's format, so they need ReadPartsLayout
	/// to have set normalStyle first.
	/// </summary>
	internal CellBorders GetChartSheetHelper()
	{
		return this.GetActiveSubstream().method_34().Border();
	}

	internal Fill2 GetPivotHelper()
	{
		return this.GetActiveSubstream().method_34().Fill();
	}

	internal CellFormat GetCellStyleHelper()
	{
		return this.GetActiveSubstream().method_34().Font();
	}

	internal NumberFormat2 GetDrawingHelper()
	{
		return this.GetActiveSubstream().method_34().NumberFormat();
	}

	internal FormulaNodes.CellReference3.CellRecordInfo GetDefinedNamesState()
	{
		return names;
	}

	internal FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord method_52()
	{
		return namesHelperA;
	}

	internal FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord GetNamesHelperB()
	{
		return namesHelperB;
	}

	internal CellFormat.ItemZetaRecord GetStyleCollection()
	{
		return fontRecords;
	}

	internal NumberFormat2.NumberFormatCache GetFontCollectionState()
	{
		return numberFormats;
	}

	/// <summary>
	/// The calc engine belongs to the set and is shared by all of its workbooks.
	/// </summary>
	internal CalcEngine GetCalcEngine()
	{
		return owningSet.calcEngine;
	}

	/// <summary>
	/// Returns the directory part of the workbook's location.
	/// </summary>
	internal CharBuffer GetDefaultSheetName()
	{
		return location.DirectoryBuffer;
	}

	/// <summary>
	/// Returns hasPath, which the constructors set and the FullName setter turns on.
	/// </summary>
	internal bool GetModifiedFlag()
	{
		return this.hasPath;
	}

	/// <summary>
	/// Returns whether the location has a directory part.
	/// </summary>
	internal bool GetCalcPending()
	{
		return location.HasDirectory;
	}

	public bool IsModified
	{
		get
		{
			return !this.isSaved;
		}
		// Setting the flag only flips isSaved; no notification is raised and cachedSize is left
		// alone.
		set
		{
			EnsureNotClosed();
			this.isSaved = !value;
		}
	}

	internal CalculationSettings GetCalcSettings()
	{
		return owningSet.method_79();
	}

	/// <summary>
	/// Draws a value from the set's NextVersion on first use and keeps it until MarkDirty resets it
	/// to 0. Because 0 means not yet drawn, a drawn value of 0 would be drawn again on the next
	/// call.
	/// </summary>
	internal long GetCachedSize()
	{
		if (this.cachedSize != 0L)
		{
			return this.cachedSize;
		}
		return this.cachedSize = owningSet.NextVersion();
	}

	internal CharBuffer GetNameFileSettings()
	{
		return location.FileNameBuffer;
	}

	internal string GetFileNameString()
	{
		return location.DirectoryName;
	}

	internal DrawingTypes GetVbaState()
	{
		return this.drawings;
	}

	internal SharedStringTable GetVbaReaderState()
	{
		return this.sharedStrings;
	}

	internal FormulaNodes.ExternalLink.ExternalLinkCollection GetSheetState()
	{
		return this.externalLinks;
	}

	internal int GetSheetCount()
	{
		return sheetCount;
	}

	internal CellFormat2.ItemThetaRecord GetDrawingsState()
	{
		return this.styleFormats;
	}

	internal ItemIota.DxfCollection GetBordersState()
	{
		return this.dxfs;
	}

	internal CellFormat2.ItemThetaRecord method_70()
	{
		return this.cellFormats;
	}

	internal CellBorders.BorderFactory GetFontsState()
	{
		return this.borders;
	}

	internal Fill2.FillFactory method_72()
	{
		return this.fills;
	}

	/// <summary>
	/// Creates a worksheet at index through CreateSheet, marks it dirty and refreshes the engine's
	/// chain1. The public add methods check structure protection and raise SheetAdded before
	/// calling this.
	/// </summary>
	internal Worksheet2 AddSheetAt(int index)
	{
		Worksheet2 sheet = CreateSheet(index, SheetType.Worksheet);
		((CalcBase)sheet).MarkDirty();
		GetCalcEngine().chain1.Refresh(true);
		return sheet;
	}

	/// <summary>
	/// Inserts a new visible sheet at index, which runs from 0 to sheetCount, and selects it. The
	/// default name is the first unused "SheetN", starting at N = sheetCount + 1. Example: with
	/// Sheet1 to Sheet3 present the new sheet is Sheet4, or Sheet5 if a renamed sheet already uses
	/// Sheet4.
	/// </summary>
	internal Worksheet2 CreateSheet(int index, SheetType type)
	{
		int num = sheetCount + 1;
		// Fails before anything changes if one more sheet would exceed the sheet limit.
		SpreadsheetLimits.ValidateSheetCount(num);
		// The name is built in the set's shared scratch buffer, so SetSheetProperties must read it
		// before anything else writes that buffer.
		CharBuffer sheetName = owningSet.scratchBuffer;
		while (true)
		{
			sheetName.SetText("Sheet");
			sheetName.AppendInt(num);
			if (GetSheetByName(sheetName) == null)
				break;
			num++;
		}

		if (sheetCount >= sheetArray.Length)
		{
			// Grows by doubling, capped at 65531 slots. Example: a 1-slot array holding one sheet
			// becomes 2 slots, then 4, then 8.
			Worksheet2[] newArray = new Worksheet2[Math.Min(Math.Max(sheetArray.Length * 2, sheetCount + 1), 65531)];
			ArrayUtil.CopyElements(sheetArray, newArray, sheetCount);
			sheetArray = newArray;
		}
		InvalidateWorksheetCache();
		// Shifts the sheets from index onward up one slot and renumbers each one. Example:
		// inserting at 1 among A, B and C moves B to slot 2 and C to slot 3.
		if (index < sheetCount)
		{
			ArrayUtil.CopyElementsAt(sheetArray, index, sheetArray, index + 1, sheetCount - index);
			num = index + 1;
			while (num <= sheetCount)
			{
				sheetArray[num].SetSheetIndex(num);
				num++;
			}
		}
		Worksheet2 sheet = new Worksheet2(this, index);
		sheet.SetSheetProperties(sheetName, type, SheetVisibility.Visible, PrecisionAsDisplayed);
		sheetArray[index] = sheet;
		sheetCount++;
		RegisterSheet(sheet);
		// Passes the updated array and count to method_19, as AppendSheet, DeleteSheets and
		// RemoveSheet also do after changing the live range.
		method_19(sheetArray, sheetCount);
		sheet.Select();
		if (index < sheetCount)
		{
			owningSet.CopyStateToWorkbooks(this, index);
		}
		return sheet;
	}

	/// <summary>
	/// Loading counterpart of GetOrAddSheet. The sheet must already sit in sheetArray[sheetCount];
	/// this method only counts it, registers its name and marks the engine for recalculation.
	/// </summary>
	internal void AppendSheet(Worksheet2 sheet)
	{
		InvalidateWorksheetCache();
		sheetCount++;
		RegisterSheet(sheet);
		method_19(sheetArray, sheetCount);
		owningSet.calcEngine.MarkNeedsRecalc();
	}

	/// <summary>
	/// Updates this workbook's external links for a sheet inserted at index in workbook, which may
	/// be another open workbook.
	/// </summary>
	internal void CopyStateFrom(Workbook2 workbook, int index)
	{
		externalLinks.InsertSheetInAll(workbook, index);
	}

	/// <summary>
	/// Updates external links and both name helpers for a sheet of workbook moved from one position
	/// to another.
	/// </summary>
	internal void MoveSheetsState(Workbook2 workbook, int from, int to)
	{
		externalLinks.MoveSheetInAll(workbook, from, to);
		namesHelperA.method_20(workbook, from, to);
		namesHelperB.method_20(workbook, from, to);
	}

	/// <summary>
	/// Updates both name helpers and the external links for sheets first to last of workbook being
	/// removed.
	/// </summary>
	internal void ShiftReferences(Workbook2 workbook, int first, int last)
	{
		namesHelperA.method_21(workbook, first, last);
		namesHelperB.method_21(workbook, first, last);
		externalLinks.RemoveSheetInAll(workbook, first, last);
	}

	internal void ThrowIfStructureProtected()
	{
		if (ProtectStructure)
			throw new InvalidOperationException(owningSet.method_79().StructureProtectedMessage);
	}

	/// <summary>
	/// Moves the active tab to the nearest visible sheet at or after it.
	/// </summary>
	internal void SelectNextSheet()
	{
		windowInfo.ValidateActiveTab();
	}

	/// <summary>
	/// Moves the first displayed tab to the nearest visible sheet at or before it.
	/// </summary>
	internal void SelectPreviousSheet()
	{
		windowInfo.ValidateFirstTab();
	}

	/// <summary>
	/// Tears the workbook down: sheets, names and fonts are cleared, the set removes it, and the
	/// references that the public members use are set to null. The notifier is fetched before
	/// owningSet is cleared because it comes from the set, and OnWorkbookClosed is raised last.
	/// </summary>
	internal void Dispose2()
	{
		InvalidateWorksheetCache();
		owningSet.CopyWindowStateToWorkbooks(this);
		for (int index = 0; index < sheetCount; ++index)
			sheetArray[index].ClearAll();
		names.method_24();
		fontRecords.ReleaseAllFonts();
		owningSet.RemoveWorkbook(this);
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		owningSet = null;
		sheetCount = 0;
		sheetsByName = null;
		sheets = null;
		theme = null;
		worksheets = null;
		windowInfo = null;
		colors = null;
		names = null;
		if (notifier != null)
			notifier.OnWorkbookClosed(this);
	}

	internal bool IsOwnedBy(Worksheet2 sheet)
	{
		return sheet.parentWorkbook == this;
	}

	/// <summary>
	/// Removes the sheets at positions first to last inclusive. At least one visible worksheet must
	/// remain outside that range; otherwise it throws before changing anything.
	/// </summary>
	internal void DeleteSheets(int first, int last)
	{
		bool hasVisibleWorksheet = false;
		for (int index = 0; index != sheetCount; ++index)
		{
			if (index < first || index > last)
			{
				Worksheet2 sheet = sheetArray[index];
				if (sheet.Type == SheetType.Worksheet && sheet.Visible == SheetVisibility.Visible)
				{
					hasVisibleWorksheet = true;
					break;
				}
			}
		}
		if (!hasVisibleWorksheet)
			throw new InvalidOperationException("Cannot delete the last visible worksheet.");
		// The active index is captured before the array shifts, so the new active sheet can be
		// chosen relative to the old position.
		int activeIndex = ActiveSheet.Index;
		for (int index = first; index <= last; ++index)
		{
			Worksheet2 sheet = sheetArray[index];
			sheet.ResetContent();
			UnregisterSheet(sheet);
		}
		// References are adjusted in all workbooks and in the names while the old indexes still
		// apply, before the array is compacted.
		owningSet.ShiftReferencesInWorkbooks(this, first, last);
		names.method_22(first, last);
		// Compacts the array. Each deleted slot is reset and then overwritten by the sheet that
		// sits (last - first + 1) places further on. Example: with five sheets, deleting 1 to 2
		// puts old 3 in slot 1 and old 4 in slot 2, sets slots 3 and 4 to null, and lowers
		// sheetCount to 3.
		int source = last + 1;
		for (int index = first; index < sheetCount; ++index)
		{
			if (index <= last)
				sheetArray[index].ResetState();
			if (source < sheetCount)
			{
				Worksheet2 sheet = sheetArray[source];
				sheetArray[source] = null;
				sheetArray[index] = sheet;
				sheet.SetSheetIndex(index);
			}
			else
				sheetArray[index] = null;
			++source;
		}
		sheetCount -= last - first + 1;
		InvalidateWorksheetCache();
		method_19(sheetArray, sheetCount);
		method_12(CalcLevel.const_17, true);
		// The first displayed tab and the active sheet are moved onto visible sheets of the new
		// layout; AdjustTabIndex does the mapping.
		if (windowInfo.FirstTabIndex() >= first)
			windowInfo.SetFirstTabIndex(this.AdjustTabIndex(first, last, windowInfo.FirstTabIndex(), -1));
		if (activeIndex >= first)
			sheetArray[this.AdjustTabIndex(first, last, activeIndex, 1)].Select();
		SelectPreviousSheet();
	}

	/// <summary>
	/// Maps an old tab index at or after first onto the new layout. An index inside the deleted
	/// range starts the visible-sheet search at first; an index after the range moves down by the
	/// number deleted. Example: after deleting 1 to 2, old index 4 becomes 2 before the search.
	/// </summary>
	private int AdjustTabIndex(int first, int last, int index, int step)
	{
		if (index <= last)
			return windowInfo.FindVisibleSheet(first, step);
		return windowInfo.FindVisibleSheet(index - (last - first + 1), step);
	}

	internal void RegisterSheet(Worksheet2 sheet)
	{
		sheetsByName.Add(sheet);
	}

	internal void UnregisterSheet(Worksheet2 sheet)
	{
		sheetsByName.Remove(sheet);
	}

	/// <summary>
	/// The create argument matters only on the first call; later calls return the existing instance
	/// whatever it is.
	/// </summary>
	internal DrawingTypes GetOrCreateChartState(bool create)
	{
		if (drawings != null)
			return drawings;
		return drawings = new DrawingTypes(this, create);
	}

	/// <summary>
	/// Returns the sheet at index, creating one there if the slot is empty, without changing
	/// sheetCount; the loaders then call AppendSheet to count it. The array grows by doubling, to
	/// at least index + 1, capped at 65531.
	/// </summary>
	internal Worksheet2 GetOrAddSheet(int index)
	{
		SpreadsheetLimits.ValidateSheetIndex(index);
		if (index < sheetArray.Length)
		{
			Worksheet2 sheet = sheetArray[index];
			if (sheet != null)
				return sheet;
		}
		InvalidateWorksheetCache();
		if (index >= sheetArray.Length)
		{
			Worksheet2[] newArray = new Worksheet2[Math.Min(Math.Max(sheetArray.Length * 2, index + 1), 65531)];
			ArrayUtil.CopyElements(sheetArray, newArray, sheetArray.Length);
			sheetArray = newArray;
		}
		return sheetArray[index] = new Worksheet2(this, index);
	}

	/// <summary>
	/// Matches name against the end of this workbook's path using the rules of NameMatchesPath.
	/// </summary>
	internal bool FindSheetByName(string name, bool exact)
	{
		return Workbook2.NameMatchesPath(GetCalcSettings(), name, location.Path, exact);
	}

	internal bool FindSheetByReference(CharBuffer name, bool exact)
	{
		FormulaCursor cursor = new FormulaCursor(owningSet.method_79(), name);
		return FindSheetByStruct(cursor, exact);
	}

	internal bool FindSheetByStruct(FormulaCursor cursor, bool exact)
	{
		return Workbook2.CursorMatchesPath(cursor, location.Path, exact);
	}

	/// <summary>
	/// Walks both strings backward and compares characters case-insensitively through settings.
	/// With exact false, meeting a separator in name settles the result by whether path has a
	/// separator at the same place, and running out of either string counts as a match only at a
	/// separator boundary. Example: for name "Book1.xlsx" and path "C:\dir\Book1.xlsx", all ten
	/// name characters match the tail; with exact false the result is IsPathSeparator of the '\'
	/// before that tail, and with exact true it is false.
	/// </summary>
	internal static bool NameMatchesPath(CalculationSettings settings, string name, string path, bool exact)
	{
		int nameIndex = name.Length;
		int pathIndex = path.Length;
		while (nameIndex != 0)
		{
			if (pathIndex == 0)
			{
				if (!exact)
					return CalculationSettings.IsPathSeparator(name[nameIndex - 1]);
				return false;
			}
			char charLeft = name[--nameIndex];
			char charRight = path[--pathIndex];
			if (!exact && CalculationSettings.IsPathSeparator(charLeft))
				return CalculationSettings.IsPathSeparator(charRight);
			if (settings.ToUpper(charLeft) != settings.ToUpper(charRight))
				return false;
		}
		if (pathIndex == 0)
			return name.Length != 0;
		if (!exact)
			return CalculationSettings.IsPathSeparator(path[pathIndex - 1]);
		return false;
	}

	/// <summary>
	/// Applies the same rules as NameMatchesPath, reading the cursor's remaining characters through
	/// PeekAt as the name.
	/// </summary>
	internal static bool CursorMatchesPath(FormulaCursor cursor, string path, bool exact)
	{
		int cursorIndex = cursor.Remaining();
		int pathIndex = path.Length;
		CalculationSettings settings = cursor.GetSymbols();
		while (cursorIndex != 0)
		{
			if (pathIndex == 0)
			{
				if (!exact)
					return CalculationSettings.IsPathSeparator(cursor.PeekAt(cursorIndex - 1));
				return false;
			}
			char charLeft = cursor.PeekAt(--cursorIndex);
			char charRight = path[--pathIndex];
			if (!exact && CalculationSettings.IsPathSeparator(charLeft))
				return CalculationSettings.IsPathSeparator(charRight);
			if (settings.ToUpper(charLeft) != settings.ToUpper(charRight))
				return false;
		}
		if (pathIndex == 0)
			return path.Length != 0;
		if (!exact)
			return CalculationSettings.IsPathSeparator(path[pathIndex - 1]);
		return false;
	}

	internal static bool BufferMatchesPath(WorkbookContext context, CharBuffer name, CharBuffer path, bool exact)
	{
		return Workbook2.CursorMatchesBuffer(new FormulaCursor(context.method_79(), name), path, exact);
	}

	/// <summary>
	/// Like CursorMatchesPath, except that a separator inside the compared tail does not end the
	/// loop early, so the whole cursor text must match before the boundary rules apply.
	/// </summary>
	internal static bool CursorMatchesBuffer(FormulaCursor cursor, CharBuffer path, bool exact)
	{
		int cursorIndex = cursor.Remaining();
		int pathIndex = path.Length();
		CalculationSettings settings = cursor.GetSymbols();
		while (cursorIndex != 0)
		{
			if (pathIndex == 0)
			{
				if (!exact)
					return CalculationSettings.IsPathSeparator(cursor.PeekAt(cursorIndex - 1));
				return false;
			}
			if (settings.ToUpper(cursor.PeekAt(--cursorIndex)) != settings.ToUpper(path.CharAt(--pathIndex)))
				return false;
		}
		if (pathIndex == 0)
			return path.Length() != 0;
		if (!exact)
			return CalculationSettings.IsPathSeparator(path.CharAt(pathIndex - 1));
		return false;
	}

	/// <summary>
	/// Recurses through binary-operator and cached nodes and adds one table for each other node.
	/// Each table comes from the evaluated node's sheet area and is named by rendering the node
	/// back into reference text, in the set's reference style, through the scratch buffer.
	/// </summary>
	internal void AddDataSetTables(System.Data.DataSet dataSet, Worksheet2 worksheet, FormulaNodes.FormulaNode node, GetDataFlags flags)
	{
		if (!(node is FormulaNodes.BinaryOperatorNode) && !(node is FormulaNodes.CachedNode))
		{
			System.Data.DataTable dataTable = ((IRange)GetCalcEngine().Evaluate(worksheet, node, 0, 0, false).GetSheetArea()).GetDataTable(flags);
			owningSet.scratchBuffer.method_16(0);
			this.GetCalcEngine().EvaluateRangeAt(ref owningSet.calcEngine.Context.StateRef, worksheet, 0, 0, node, owningSet.GetReferenceStyle(), ref owningSet.scratchBuffer);
			string str = owningSet.scratchBuffer.ToString();
			dataTable.TableName = str;
			dataSet.Tables.Add(dataTable);
		}
		else
		{
			AddDataSetTables(dataSet, worksheet, node.GetChild(0), flags);
			if (node.ArgumentCount() != 1)
				AddDataSetTables(dataSet, worksheet, node.GetChild(1), flags);
		}
	}

	/// <summary>
	/// Runs the visitor over the defined names first, then over each live sheet's formats.
	/// </summary>
	internal void ApplyDrawingSettings(FormulaNodes.NodeVisitor visitor)
	{
		GetDefinedNamesState().method_30(visitor);
		for (int index = 0; index < this.sheetCount; ++index)
			this.GetSheetByIndex(index).AcceptFormatVisitor(visitor);
	}

	/// <summary>
	/// WriteToStream calls this before any bytes are written: each sheet disposes its linked items,
	/// then the notifier receives BeforeSave.
	/// </summary>
	internal void NotifySheetsBeforeSave()
	{
		for (int index = 0; index < sheetCount; ++index)
			sheetArray[index].DisposeLinkedItems();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnEditOperation(this, EditOperation.BeforeSave);
	}

	/// <summary>
	/// WriteBiff calls this before writing any record. It commits each style, format, name and link
	/// collection in turn, and commits pictures when drawings exist.
	/// </summary>
	internal void SaveStateCommit()
	{
		this.styles.method_8();
		this.cellFormats.method_8();
		this.dxfs.method_8();
		this.styleFormats.method_8();
		this.externalLinks.EndUpdateAll();
		this.namesHelperA.method_8();
		this.namesHelperB.method_8();
		this.names.method_8();
		if (this.drawings != null)
			this.drawings.CommitPictures();
		this.borders.method_8();
		this.fills.method_8();
		this.fontRecords.method_8();
	}

	/// <summary>
	/// Drops sheets left in array slots beyond sheetCount, which GetOrAddSheet can leave behind. It
	/// then calls method_9 on each collection and compacts the number formats if asked.
	/// </summary>
	internal void ResetSheetStates(bool compactFormats)
	{
		for (int index = sheetCount; index < sheetArray.Length; ++index)
		{
			Worksheet2 sheet = sheetArray[index];
			if (sheet != null)
			{
				sheet.ResetContent();
				sheetArray[index] = null;
			}
		}
		if (this.drawings != null)
			this.drawings.CompactPictures();
		this.styles.method_9();
		this.cellFormats.method_9();
		this.styleFormats.method_9();
		this.dxfs.method_9();
		this.names.method_9();
		this.namesHelperA.method_9();
		this.namesHelperB.method_9();
		this.externalLinks.ResetAll2();
		this.fontRecords.method_9();
		this.fills.method_9();
		this.borders.method_9();
		if (compactFormats)
			this.numberFormats.Compact();
	}

	internal Worksheet2 GetActiveSheetRange()
	{
		return this.windowInfo.CurrentSheet();
	}

	/// <summary>
	/// Searches palette slots 8 to 63 for the smallest Distance to color and stops at an exact
	/// match. Ties keep the lower slot, and slots 0 to 7 are never returned. Example: if slots 8
	/// and 20 both match exactly, 8 is returned without scanning further.
	/// </summary>
	internal int FindClosestColorIndex(Color color)
	{
		int bestIndex = 8;
		int bestDistance = color.Distance(this.palette[8]);
		if (bestDistance != 0)
		{
			for (int index = 9; index < 64; ++index)
			{
				int distance = color.Distance(this.palette[index]);
				if (distance < bestDistance)
				{
					bestIndex = index;
					bestDistance = distance;
					if (bestDistance == 0)
						break;
				}
			}
		}
		return bestIndex;
	}

	/// <summary>
	/// XORs together each character after rotating it left within 15 bits as many times as its
	/// 1-based position, then XORs in the length and 52811. Null or empty text gives 0. Example:
	/// "A" (65) rotated once is 130, and 130 ^ 1 ^ 52811 gives 52936.
	/// </summary>
	internal static int ComputeNameHash(string text)
	{
		int num = 0;
		if (text != null && text.Length != 0)
		{
			int length = 0;
			while (length < text.Length)
			{
				int charValue = text[length++];
				for (int index = 0; index < length; ++index)
					charValue = (charValue & 16384) >> 14 | (charValue & 16383) << 1;
				num ^= charValue;
			}
			num = num ^ text.Length ^ 52811;
		}
		return num;
	}

	/// <summary>
	/// Derives a key from the password and returns its verifier, or 0 when no key results; the key
	/// is disposed before returning.
	/// </summary>
	internal static int ComputePasswordHash(string password)
	{
		using (RecordSource key = RecordSource.FromPassword(ref password))
			return RecordSource.NotEquals(key, null) ? PasswordVerifier.ComputeVerifier(key, false) : 0;
	}

	internal void InvalidateWorksheetCache()
	{
		if (this.worksheets == null)
			return;
		this.worksheets.Invalidate();
	}

	/// <summary>
	/// Resolves the workbook part of an external reference. While the engine context has a parent
	/// scope, a bare number n picks loaded link n - 1 and 0 means this workbook; for example "2"
	/// yields link 1, and an out-of-range number gives null. Text that matches the end of this
	/// workbook's path also means this workbook. Otherwise, an open workbook with a matching key
	/// gets a workbook link, and anything else becomes a path link.
	/// </summary>
	internal FormulaNodes.ExternalLink ResolveBookLink(FormulaCursor cursor, bool includeAll)
	{
		NameScope scope = this.owningSet.calcEngine.Context.StateRef.get_Parent();
		Workbook2 workbook = null;
		if (scope != null)
		{
			TrackedList<FormulaNodes.ExternalLink, FormulaNodes.ExternalLink.ExternalLinkCollection> links = scope.exportContext.Items733;
			int linkIndex;
			int position = cursor.GetPosition();
			if (cursor.TryParseDigits(out linkIndex))
			{
				cursor.SkipWhitespace();
				if (cursor.IsEnd())
				{
					if (linkIndex == 0)
						return this.GetThisSheetEntry(false);
					linkIndex = linkIndex - 1;
					if (linkIndex >= 0 && linkIndex < links.Count)
						return links.method_0(linkIndex);
					return null;
				}
			}
			// Rewinds the cursor, because TryParseDigits may have consumed text that was not a
			// bare number.
			cursor.SetPosition(position);
			if (this.FindSheetByStruct(cursor, false))
				return this.GetThisSheetEntry(false);
		}
		workbook = this.owningSet.FindWorkbookByKey(cursor);
		if (workbook == this)
			return this.GetThisSheetEntry(includeAll);
		if (workbook != null)
			return this.externalLinks.AddWorkbookLink(workbook, false, includeAll, false, true);
		return this.externalLinks.AddPathLink(cursor);
	}

	internal FormulaNodes.ExternalLink GetThisSheetEntry(bool includeAll)
	{
		return externalLinks.AddWorkbookLink(this, true, includeAll, false, true);
	}

	/// <summary>
	/// Moves sheet to newIndex by sliding each sheet in between one step toward the old slot.
	/// Example: moving index 1 to 3 puts old 2 in slot 1, old 3 in slot 2, and the sheet in slot 3.
	/// The sheet is reselected only if it was active, and nothing happens when the index does not
	/// change.
	/// </summary>
	internal void MoveSheet(Worksheet2 sheet, int newIndex)
	{
		int oldIndex = sheet.Index;
		bool wasActive = windowInfo.ActiveTabIndex() == oldIndex;
		int step = Math.Sign(newIndex - oldIndex);
		if (step != 0)
		{
			int index = oldIndex;
			while (index != newIndex)
			{
				Worksheet2 next = sheetArray[index + step];
				next.SetSheetIndex(index);
				sheetArray[index] = next;
				index += step;
			}
			sheet.SetSheetIndex(newIndex);
			sheetArray[newIndex] = sheet;
			InvalidateWorksheetCache();
			owningSet.MoveSheetsStateInWorkbooks(this, oldIndex, newIndex);
			if (wasActive)
				sheet.Select();
		}
	}

	/// <summary>
	/// Like most of the helpers that follow, this marks the workbook dirty and then forwards the
	/// event only when the set has a notifier.
	/// </summary>
	internal void NotifyChartChanged(SpreadsheetGear.Charts.IChart chart, CellEventKind kind)
	{
		MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnChartChanged(chart, kind);
	}

	internal void NotifyRangeChanged(IRange range, CalcRequest kind)
	{
		MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnRangeChanged(range, kind);
	}

	internal void NotifyObjectChanged(IWorksheetShapes shape, ObjectChangeKind kind)
	{
		// Internal control shapes report their changes without dirtying the workbook.
		if (!shape.IsInternalControl)
			MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnShapesChanged(shape, kind);
	}

	internal void NotifySheetChanged(Worksheet2 sheet, SheetChangeKind kind)
	{
		MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnSheetChanged(sheet, kind);
	}

	internal void NotifyCellsChanged(Worksheet2 sheet, int row, int column, bool flag)
	{
		MarkDirty();
		IWorkbookNotifier notifier = this.owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnHeadersChanged(sheet, row, column, flag);
	}

	internal void NotifyRectChanged(Worksheet2 sheet, int row1, int column1, int row2, int column2, bool flag)
	{
		MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnCellsChanged(sheet, row1, column1, row2, column2, flag);
	}

	/// <summary>
	/// When method_34().Count2() exceeds 1, the cell formats are remapped to the style unless
	/// skipRemap is set, and every live sheet is marked dirty with markSheets. The workbook is
	/// reported changed in either case.
	/// </summary>
	internal void NotifyStyleChanged(ItemEta style, bool markSheets, bool skipRemap)
	{
		if (style.method_34().Count2() > 1U)
		{
			if (!skipRemap)
				cellFormats.RemapStyleKey(style);
			for (int index = 0; index < sheetCount; ++index)
				sheetArray[index].MarkDirty(markSheets);
		}
		NotifyWorkbookChanged(EditOperation.Options);
	}

	internal void NotifyWindowChanged(IWorkbookWindowInfo info, WorkbookEventKind kind)
	{
		// Marks the workbook dirty only for its own window, and not for Activate or FirstTab, so
		// switching tabs alone does not count as a modification.
		if (info.Workbook.WindowInfo == info && kind != WorkbookEventKind.Activate && kind != WorkbookEventKind.FirstTab)
			MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnWorkbookWindowChanged(info, kind);
	}

	internal void NotifyWindowSheetChanged(IWorksheetWindowInfo info, ActivateKind kind)
	{
		// Marks the workbook dirty only for the sheet's own window and only on Layout or Gridlines
		// changes.
		if (info.Worksheet.WindowInfo == info && (kind == ActivateKind.Layout || kind == ActivateKind.Gridlines))
			MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnWorksheetWindowChanged(info, kind);
	}

	internal void NotifyWorkbookChanged(EditOperation operation)
	{
		MarkDirty();
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnEditOperation(this, operation);
	}

	/// <summary>
	/// Tells listeners about an upcoming change without marking the workbook dirty.
	/// </summary>
	internal void NotifyBeforeChange(WorkbookEmptyKind kind)
	{
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier == null)
			return;
		notifier.OnWorkbookStateChanged(this, kind);
	}

	/// <summary>
	/// Raises OnWorkbookOpened, then marks the workbook saved.
	/// </summary>
	internal void NotifyAfterChange()
	{
		IWorkbookNotifier notifier = owningSet.GetPendingCommandManager();
		if (notifier != null)
			notifier.OnWorkbookOpened(this);
		isSaved = true;
	}

	/// <summary>
	/// Clears each live sheet's format cache and refreshes the external link caches.
	/// </summary>
	internal void RefreshSheetsColors()
	{
		for (int index = 0; index < this.GetSheetCount(); ++index)
			this.GetSheetByIndex(index).ClearFormatCache();
		this.externalLinks.RefreshAllCaches();
	}

	/// <summary>
	/// Indexes past the end of the palette return WindowText instead of throwing.
	/// </summary>
	internal Color GetPaletteColor(int index)
	{
		if (index >= this.palette.Length)
			return SpreadsheetGear.SystemColors.WindowText;
		return this.palette[index];
	}

	/// <summary>
	/// Caches each palette Color as an object so it is boxed only once. While the palette is the
	/// default one, this array is the shared static cache and is filled in place. After
	/// SetPaletteColor drops it, a private 64-slot cache seeded with the first eight default
	/// objects is built here.
	/// </summary>
	internal object GetCachedPaletteObject(int index)
	{
		if (this.paletteObjects == null)
		{
			this.paletteObjects = new object[64];
			ArrayUtil.CopyElements(Workbook2.DefaultPaletteObjects, this.paletteObjects, 8);
		}
		object obj = this.paletteObjects[index];
		if (obj != null)
			return obj;
		return this.paletteObjects[index] = this.palette[index];
	}

	/// <summary>
	/// Searches backward from the last live slot, shifts the later sheets down one slot, and clears
	/// the freed last slot. The sheet must be among the first sheetCount entries.
	/// </summary>
	internal void RemoveSheet(Worksheet2 sheet)
	{
		InvalidateWorksheetCache();
		int index;
		for (index = sheetCount - 1; sheetArray[index] != sheet; --index)
		{
		}
		while (index + 1 < sheetCount)
		{
			sheetArray[index] = sheetArray[index + 1];
			++index;
		}
		int last = sheetCount - 1;
		sheetCount = last;
		sheetArray[last] = null;
		UnregisterSheet(sheet);
		method_19(sheetArray, sheetCount);
	}

	/// <summary>
	/// Does nothing for itself; for any other workbook it calls externalLinks.method_40.
	/// </summary>
	internal void CopyWindowStateFrom(Workbook2 workbook)
	{
		if (workbook == this)
			return;
		externalLinks.method_40(workbook);
	}

	public void SaveToStream(Stream stream, FileFormat fileFormat)
	{
		WriteToStream(null, null, stream, fileFormat);
	}

	/// <summary>
	/// Uses the same key handling as the password overload of SaveAs: the key is kept on success
	/// and restored on failure.
	/// </summary>
	public void SaveToStream(Stream stream, FileFormat fileFormat, string password)
	{
		RecordSource previousKey = this.encryptionKey;
		bool previousPending = this.linkStatePending;
		this.encryptionKey = RecordSource.FromPassword(ref password);
		this.linkStatePending = false;
		try
		{
			WriteToStream(null, null, stream, fileFormat);
		}
		catch
		{
			this.encryptionKey = previousKey;
			this.linkStatePending = previousPending;
			throw;
		}
	}

	/// <summary>
	/// Returns a new in-memory stream that holds the saved workbook.
	/// </summary>
	public Stream SaveToStream(FileFormat fileFormat)
	{
		ChunkStream2 stream = new ChunkStream2();
		WriteToStream(null, null, stream, fileFormat);
		return stream;
	}

	/// <summary>
	/// The shared write path for all saves. It runs inside the set's nested-call bracket, prepares
	/// the sheets, recalculates, and then dispatches on format. fileFormat changes only after the
	/// write succeeds. The sheet and range arguments are used only for CSV and text output.
	/// </summary>
	internal void WriteToStream(Worksheet2 sheet, Worksheet2.CellArea range, Stream stream, FileFormat format)
	{
		owningSet.BeginNestedCall();
		try
		{
			EnsureNotClosed();
			ValidateFormat(format);
			// For a target that can't seek, the whole workbook is written to an in-memory buffer
			// through the public SaveToStream and then copied out.
			if (!stream.CanSeek)
			{
				ChunkStream2 buffer = new ChunkStream2();
				SaveToStream(buffer, format);
				buffer.WriteContentsTo(stream, true);
			}
			else
			{
				if (stream.Length != 0L)
					throw new InvalidOperationException("Cannot save to a stream with a starting length greater than zero.");
				switch (format)
				{
					case FileFormat.OpenXMLWorkbook:
					case FileFormat.OpenXMLWorkbookMacroEnabled:
						// Open XML output clears each sheet's row cache and fixes its name; BIFF8
						// output only clears the row cache; other formats do neither.
						for (int index = 0; index < sheetCount; ++index)
						{
							Worksheet2 current = sheetArray[index];
							current.ClearRowCache();
							current.FixSheetNameForOpenXml();
						}
						break;
					case FileFormat.Excel8:
						for (int index = 0; index < sheetCount; ++index)
							sheetArray[index].ClearRowCache();
						break;
				}
				// With automatic calculation and Enabled off, only dirty cells are recalculated;
				// otherwise the set calculates if it needs to.
				if (owningSet.GetCalcSettings().Mode == Calculation.Automatic && !owningSet.GetCalcSettings().Enabled)
					owningSet.calcEngine.RecalculateDirty();
				else
					owningSet.CalculateIfNeeded();
				bool flag = false;
				// Whether links need updating is recorded before saving, and only when link values
				// are saved, so that BeginUpdateAll can run after a successful write.
				if (this.SaveLinkValues)
					flag = externalLinks.AnyLinkNeedsUpdate();
				NotifySheetsBeforeSave();
				try
				{
					switch (format)
					{
						case FileFormat.Excel8:
							// BIFF8 goes into a compound file: the Workbook stream holds all the
							// records, and a loaded VBA project is written as its own storage.
							CompoundFileReader compoundFile = CompoundFileReader.Create(stream);
							CompoundStorage workbookStream = compoundFile.CreateStream("Workbook", 0);
							BiffRecordWriter biffWriter = new BiffRecordWriter();
							biffWriter.Initialize(owningSet, this, workbookStream, false);
							WriteBiff(biffWriter);
							workbookStream.Close();
							if (vbaProject != null)
								vbaProject.method_0(compoundFile.CreateStorage(VbaProjectStream));
							compoundFile.Close();
							break;
						case FileFormat.CSV:
						case FileFormat.UnicodeText:
							bool isUnicode;
							// UnicodeText uses UTF-8 and tabs; CSV passes a null encoding and
							// commas. When no sheet is given, the sheet at the active tab is
							// written.
							Encoding encoding = (isUnicode = format == FileFormat.UnicodeText) ? Encoding.UTF8 : null;
							char separator = format == FileFormat.CSV ? ',' : '\t';
							if (sheet == null)
								sheet = sheetArray[windowInfo.ActiveTabIndex()];
							Worksheet2.CsvFile.SaveCsv(sheet, range, stream, encoding, isUnicode, separator);
							break;
						case FileFormat.OpenXMLWorkbook:
						case FileFormat.OpenXMLWorkbookMacroEnabled:
							// Open XML is encrypted with the workbook key, or with the default key
							// when structure protection carries a password. When encrypting, the
							// plain package is written to memory first and then encrypted into
							// stream.
							RecordSource key = encryptionKey;
							if (RecordSource.AreEqual(key, null) && structureProtected && passwordHash != 0)
								key = Positions.DefaultKey;
							if (RecordSource.NotEquals(key, null))
							{
								NameScope.EncryptedPackageWriter packageWriter = new NameScope.EncryptedPackageWriter(stream, key);
								WorkbookContext.QueueBackgroundWork(packageWriter);
								ChunkStream2 plainStream = new ChunkStream2();
								NameScope encryptedScope;
								using (encryptedScope = NameScope.CreateWriter(plainStream, this, format))
									encryptedScope.SaveWorkbook();
								packageWriter.WriteEncrypted(plainStream);
								break;
							}
							NameScope scope;
							using (scope = NameScope.CreateWriter(stream, this, format))
								scope.SaveWorkbook();
							break;
					}
				}
				finally
				{
				}
				fileFormat = format;
				if (flag)
					externalLinks.BeginUpdateAll();
			}
		}
		finally
		{
			owningSet.EndNestedCall();
		}
	}

	/// <summary>
	/// Both chart-writer helpers do nothing when the workbook has no drawings.
	/// </summary>
	internal void AttachChartWriter(NameScope scope)
	{
		if (this.drawings == null)
			return;
		this.drawings.AttachImageWriter(scope);
	}

	internal void DetachChartWriter()
	{
		if (this.drawings == null)
			return;
		this.drawings.DetachImageWriter();
	}

	/// <summary>
	/// codeName is written only when one was read and the package is macro-enabled.
	/// </summary>
	internal void WriteFileVersion(ElementWriter2 writer)
	{
		writer.WriteStartElement("fileVersion");
		writer.WriteBufferAttributeByValue("appName", WorkbookContext.ProductInfo);
		if (this.fileCodeName != null && writer.PackageContext().IsMacroEnabled())
			writer.WriteStringAttribute("codeName", this.fileCodeName);
		writer.CloseElement();
	}

	/// <summary>
	/// Writes the workbook part's children in a fixed order: fileVersion, fileSharing, workbookPr,
	/// workbookProtection, bookViews, sheets, external references, defined names, then calcPr. Each
	/// sheet gets sheetId index + 1 and a relationship id from the package context.
	/// </summary>
	internal void WriteWorkbookPart(ElementWriter2 writer)
	{
		System.Xml.XmlWriter xmlWriter = writer.Writer();
		xmlWriter.WriteStartElement("workbook", NameScope.SpreadsheetMlNamespaceFour);
		xmlWriter.WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);
		WriteFileVersion(writer);
		WriteFileSharing(writer);
		WriteWorkbookProperties(writer);
		WriteWorkbookProtection(writer);
		WriteBookViews(writer);
		xmlWriter.WriteStartElement("sheets");
		for (int index = 0; index < GetSheetCount(); ++index)
		{
			xmlWriter.WriteStartElement("sheet");
			Worksheet2 sheet = GetSheetByIndex(index);
			sheet.UpdateDrawings();
			xmlWriter.WriteAttributeString("name", sheet.Name);
			xmlWriter.WriteAttributeString("sheetId", (index + 1).ToString());
			SheetVisibility sheetVisibility = sheet.Visible;
			bool isModule = false;
			SheetType sheetType = sheet.Type;
			// Visual Basic module sheets are written very hidden with an empty relationship id;
			// PendingSheetPart queues no load for an empty id.
			if (sheetType == SheetType.VisualBasicModule)
			{
				sheetVisibility = SheetVisibility.VeryHidden;
				isModule = true;
			}
			switch (sheetVisibility)
			{
				case SheetVisibility.Hidden:
					writer.WriteStringAttribute("state", "hidden");
					break;
				case SheetVisibility.VeryHidden:
					writer.WriteStringAttribute("state", "veryHidden");
					break;
			}
			xmlWriter.WriteAttributeString("r", "id", null, isModule ? string.Empty : writer.PackageContext().CreateRelationshipId(index));
			xmlWriter.WriteEndElement();
		}
		xmlWriter.WriteEndElement();
		this.externalLinks.WriteAllLinks(writer);
		this.names.method_40(writer);
		this.WriteCalcProperties(writer);
		xmlWriter.WriteEndElement();
	}

	internal void ResetSheetWindow(Worksheet2 sheet)
	{
		this.windowInfo.Activate(sheet);
	}

	/// <summary>
	/// Clears cachedSize and isSaved and resets the set's version; the Notify methods reach the set
	/// through here.
	/// </summary>
	internal void MarkDirty()
	{
		this.cachedSize = 0L;
		this.isSaved = false;
		this.owningSet.ResetVersion();
	}

	/// <summary>
	/// BeginEdit marks the set busy; EndEdit runs the set's deferred work.
	/// </summary>
	internal void BeginEdit()
	{
		this.owningSet.MarkBusy();
	}

	internal void EndEdit()
	{
		this.owningSet.RunDeferred();
	}

	internal void ThrowIfMultipleWorkbooks(IWorkbook workbook, string operation)
	{
		if (workbook != this)
			throw new InvalidOperationException(operation + " cannot be performed on multiple workbooks.");
	}

	/// <summary>
	/// Copy-on-write for the palette. While the palette is still the shared static default, a
	/// private copy is made and the object cache is dropped, so the change never reaches other
	/// workbooks. After that, only the changed slot's cached object is cleared.
	/// </summary>
	private void SetPaletteColor(int index, Color color)
	{
		if (this.palette == Workbook2.DefaultPalette)
		{
			this.palette = new Color[Workbook2.DefaultPalette.Length];
			this.paletteObjects = null;
			ArrayUtil.CopyElements(Workbook2.DefaultPalette, this.palette, Workbook2.DefaultPalette.Length);
		}
		this.palette[index] = color;
		if (this.paletteObjects == null)
			return;
		this.paletteObjects[index] = null;
	}

	/// <summary>
	/// Reads BIFF8 records in one loop. It dispatches on the low byte of the record type and then
	/// checks the full type, because several types share a low byte. Globals records set fields and
	/// fill collections, and each BoundSheet adds a sheet and raises sheetTotal. Each later BOF
	/// then loads the next sheet substream in order until sheetTotal sheets are done. An unexpected
	/// type in the BOF or EOF slot ends reading.
	/// </summary>
	private void ReadBiff(BiffRecordWriter reader)
	{
		// Xf extension state. The checksum and count built up over the Xf records must match the
		// XfCrc record before any XfExt record is applied.
		bool hasXfExtensions = false;
		uint checksum = 0u;
		int xfCount = 0;
		bool xfChecksumMatched = false;
		SheetKind currentKind = SheetKind.Dialog;
		FormulaNodes.ExternalLink currentLink = null;
		int pendingCount = 0;
		int linkSheetIndex = -1;
		int sheetIndex = 0;
		int sheetTotal = 0;
		// Set to false after MsoDrawingGroup, whose inner loop has already read the next header.
		bool readNext = true;
		while (true)
		{
			if (readNext)
				reader.ReadRecordHeader();
			readNext = true;
			RecordType2 type = reader.RecordType();
			switch ((int)type & 255)
			{
				case 9:
				{
					if (type != RecordType2.Bof)
						return;
					// Any version value other than 1536 calls OnEndOfData.
					if (reader.ReadUInt16() != 1536)
						reader.OnEndOfData();
					SheetKind kind = (SheetKind)reader.ReadUInt16();
					switch (kind)
					{
						case SheetKind.Dialog:
							int build = reader.ReadUInt16();
							// Xf extension records are honored only when both fields just read
							// reach their fixed thresholds.
							hasXfExtensions = reader.ReadUInt16() >= 1997 && !(build < 8105);
							currentKind = kind;
							continue;
						case SheetKind.VisualBasicModule:
						case SheetKind.Excel4MacroSheet:
							break;
						case SheetKind.Worksheet:
							ReadPartsLayout(reader.Tracker);
							currentKind = kind;
							GetSheetByIndex(sheetIndex).LoadRecords(reader);
							// Reading stops once every sheet named by a BoundSheet record has been
							// loaded.
							if (++sheetIndex != sheetTotal)
								continue;
							return;
						case SheetKind.Chart:
							ReadPartsLayout(reader.Tracker);
							if (owningSet.ReadObjects)
							{
								currentKind = kind;
								GetSheetByIndex(sheetIndex).Accept(reader);
								if (++sheetIndex != sheetTotal)
									continue;
								return;
							}
							// A chart that is not read is retyped as a worksheet and then skipped
							// like the module sheets.
							GetSheetByIndex(sheetIndex).SetSheetType(SheetType.Worksheet);
							break;
						// An unknown substream kind ends reading.
						default:
							AssertHelper.WriteMessage("Workbook.Read(Stream) SubstreamType=" + kind);
							reader.OnEndOfData();
							return;
					}
					ReadPartsLayout(reader.Tracker);
					// Skips the substream by counting nested BOF and EOF records until the EOF
					// that matches depth 0.
					int depth = 0;
					while (true)
					{
						reader.ReadRecordHeader();
						RecordType2 innerType = reader.RecordType();
						if (innerType == RecordType2.Eof)
						{
							if (depth == 0)
								break;
							depth--;
						}
						else if (innerType == RecordType2.Bof)
						{
							depth++;
						}
					}
					if (++sheetIndex != sheetTotal)
						continue;
					return;
				}
				case 10:
					if (type != RecordType2.Eof)
						return;
					// End of the globals substream: the tabs are checked against the sheets read
					// so far, and reading goes on with the first sheet BOF.
					if (currentKind == SheetKind.Dialog)
					{
						ValidateWindowTabs();
						continue;
					}
					reader.OnEndOfData();
					return;
				case 14:
					if (type == RecordType2.Precision)
						precisionAsDisplayed = !reader.ReadBool16();
					break;
				case 18:
					// Read only when at least two bytes remain in the record.
					if (type == RecordType2.Protect && reader.AvailableBytes() >= 2)
						structureProtected = reader.ReadBool16();
					break;
				case 19:
					if (type == RecordType2.Password)
						passwordHash = reader.ReadUInt16();
					break;
				case 23:
					if (type == RecordType2.ExternSheet)
						namesHelperA.method_27(reader, externalLinks);
					break;
				case 24:
					if (type == RecordType2.Name)
						names.method_41(reader);
					break;
				case 25:
					if (type == RecordType2.WindowProtect)
						windowsProtected = reader.ReadBool16();
					break;
				case 30:
					if (type == RecordType2.Format)
						GetFontCollectionState().ReadFormatRecord(reader);
					break;
				case 34:
					if (type == RecordType2.DateMode)
						date1904 = reader.ReadBool16();
					break;
				case 35:
					if (type == RecordType2.ExternName)
						externalLinks.method_39(reader);
					break;
				case 47:
					if (type == RecordType2.Deferred)
					{
						reader.BeginContinuation();
						hasDeferredRecords = true;
					}
					break;
				case 49:
					if (type == RecordType2.Font)
						GetStyleCollection().ReadFont(reader);
					break;
				case 61:
					if (type == RecordType2.Window1)
						windowInfo.ReadWindow1(reader);
					break;
				case 89:
					if (type == RecordType2.Xct)
					{
						// The low 15 bits give the number of cached records that follow, and
						// linkSheetIndex selects a sheet of the link set by the last SupBook
						// record. If method_16 fails, pendingCount drops to 0 so the following Crn
						// records are ignored.
						pendingCount = reader.ReadUInt16() & 32767;
						linkSheetIndex = reader.ReadUInt16();
						if (!currentLink.GetSheetLinkAt(linkSheetIndex).method_16(reader))
							pendingCount = 0;
					}
					break;
				case 90:
					// Crn records go to the sheet link chosen by the last Xct record while
					// pendingCount is positive.
					if (type == RecordType2.Crn && pendingCount > 0)
						currentLink.GetSheetLinkAt(linkSheetIndex).method_18(reader);
					break;
				case 91:
					if (type == RecordType2.FileSharing)
					{
						readOnlyRecommended = reader.ReadBool16();
						writeReservation = reader.ReadUInt16();
						// The reserving user's name follows only when its length is nonzero and is
						// read into writeReservedBy.
						int userLength = reader.ReadUInt16();
						if (userLength > 0)
						{
							int userOptions = reader.ReadByte();
							reader.ReadContinuedValues(userLength, userOptions, ref writeReservedBy);
						}
					}
					break;
				case 96:
					if (type == RecordType2.UsesElfs)
					{
						structureLocked = reader.ReadBool16();
					}
					else if (type == RecordType2.Template)
					{
						// Template record: a four-character extension is stripped from the path,
						// then the path becomes the file name with "1" appended and hasPath is
						// cleared.
						string name = location.Path;
						int length = name.Length;
						if (length > 4)
						{
							if (name[length - 4] == '.')
								location.Path = name.Substring(0, name.Length - 4);
							location.Path = Name + "1";
							hasPath = false;
						}
					}
					break;
				case 124:
					// Accepted only with extensions enabled and a leading 2172 value.
					// xfChecksumMatched is set when the stored count and checksum equal those
					// built up from the Xf records read so far and both reserved fields are zero.
					if (type == RecordType2.XfCrc && hasXfExtensions && reader.ReadUInt16() == 2172)
					{
						ushort reserved = reader.ReadUInt16();
						reader.SkipBytes(8);
						int extensionKind = reader.ReadUInt16();
						int storedCount = reader.ReadUInt16();
						reader.AvailableBytes();
						uint storedChecksum = reader.ReadUInt32();
						if (reserved == 0 && extensionKind == 0 && storedCount == xfCount && storedChecksum == checksum)
							xfChecksumMatched = true;
					}
					break;
				case 125:
					// Applies extension properties to the Xf at xfIndex. A style format is changed
					// in place. A cell format is replaced by a copy from TakeFor, which after
					// reading is swapped into cellFormats and stored back into the tracker at the
					// same index; if the replaced format was the default cell format, the default
					// is updated too.
					if (type == RecordType2.XfExt && xfChecksumMatched && reader.ReadUInt16() == 2173)
					{
						reader.ReadUInt16();
						reader.SkipBytes(8);
						reader.ReadUInt16();
						int xfIndex = reader.ReadUInt16();
						reader.SkipBytes(2);
						int propertyCount = reader.ReadUInt16();
						if (propertyCount == 0)
							break;
						CellFormat2 original = reader.Tracker.Items739A.method_0(xfIndex);
						CellFormat2 format = original.IsStyleXf() ? original : cellFormats.TakeFor(original);
						format.ReadRecords(reader, propertyCount);
						if (format == original)
							break;
						format = cellFormats.Swap(format);
						reader.Tracker.Items739A.SetAt(xfIndex, format);
						if (original != defaultCellFormat)
							break;
						SetChartsSubstream(format);
					}
					break;
				case 133:
					if (type == RecordType2.BoundSheet)
					{
						// The 4-byte stream position is skipped; sheet substreams are loaded in
						// BoundSheet order instead.
						reader.SkipBytes(4);
						ushort sheetFlags = reader.ReadUInt16();
						int nameLength = reader.ReadByte();
						int nameOptions = reader.ReadByte();
						reader.ReadContinuedValues(nameLength, nameOptions, ref owningSet.scratchBuffer);
						// Bits 8 to 11 hold the sheet type and bits 0 to 1 the visibility.
						// Example: flags 513 give type 2 and visibility 1.
						SheetType sheetType = (SheetType)((sheetFlags & 3840) >> 8);
						SheetVisibility visibility = (SheetVisibility)(sheetFlags & 3);
						// GetOrAddSheet followed by AppendSheet places the sheet at the end of the
						// live range and counts it.
						Worksheet2 sheet = GetOrAddSheet(sheetCount);
						sheet.SetSheetProperties(owningSet.scratchBuffer, sheetType, visibility, PrecisionAsDisplayed);
						AppendSheet(sheet);
						sheetTotal++;
					}
					break;
				case 141:
					if (type == RecordType2.HideObj)
						displayDrawingObjects = (DisplayDrawingObjects)reader.ReadUInt16();
					break;
				case 146:
					if (type == RecordType2.StyleExt)
					{
						styles.method_34(reader);
					}
					else if (type == RecordType2.Palette)
					{
						int colorCount = reader.ReadUInt16();
						// More than 56 colors calls OnEndOfData; the entries fill palette slots
						// from 8 upward.
						if (colorCount > 56)
							reader.OnEndOfData();
						for (int index = 8; index < colorCount + 8; index++)
						{
							int value = reader.ReadInt32();
							// Each entry holds red in the low byte, then green, then blue.
							// Example: 0x00563412 gives R 0x12, G 0x34 and B 0x56.
							SetPaletteColor(index, Color.FromArgb(value & 255, value >> 8 & 255, value >> 16 & 255));
						}
					}
					break;
				case 147:
					if (type == RecordType2.Style)
						styles.method_33(reader);
					break;
				case 174:
					if (type == RecordType2.SupBook)
						currentLink = externalLinks.method_38(reader);
					break;
				case 183:
					if (type == RecordType2.RefreshAll)
						refreshAll = reader.ReadBool16();
					break;
				case 186:
					if (type == RecordType2.CodeName && owningSet.ReadVBA)
						reader.ReadRangeOperand(ref workbookCodeName);
					break;
				case 189:
					if (type == RecordType2.Record01BD)
						vbaSigned = true;
					break;
				case 218:
					if (type == RecordType2.BookBool)
					{
						int bookFlags = reader.ReadUInt16();
						// Bit 0 set means link values are not saved, and bits 5 to 6 hold
						// updateLinks. Example: 65 gives saveLinkValues false and updateLinks 2.
						saveLinkValues = !((bookFlags & 1) == 1);
						updateLinks = (UpdateLinks)((bookFlags & 96) >> 5);
					}
					break;
				case 224:
					if (type == RecordType2.Xf)
					{
						if (hasXfExtensions)
						{
							// Each Xf record feeds the running checksum and count that the XfCrc
							// record is later compared against.
							checksum = reader.ComputeChecksum(checksum);
							xfCount++;
						}
						method_70().ReadCell(reader);
					}
					break;
				case 235:
					if (type == RecordType2.MsoDrawingGroup && owningSet.ReadObjects)
					{
						// The drawing group spans this record and any Continue records after it;
						// the header read past them is kept for the next loop pass.
						do
						{
							DrawingTypes.DrawingGroup.Read(GetOrCreateChartState(false), reader.PrimaryBuffer());
							reader.ReadRecordHeader();
						}
						while (reader.RecordType() == RecordType2.Continue);
						readNext = false;
					}
					break;
				case 252:
					// The shared string records go to sharedStrings through the reader's visitor.
					if (type == RecordType2.Sst)
						reader.SetVisitor(sharedStrings);
					break;
			}
		}
	}

	/// <summary>
	/// Reads the workbook part. Child elements set properties or are skipped, sheets yields one
	/// pending part per sheet, and the fileVersion appName sets formatFlags. After the element is
	/// read, the tabs are checked, the normal style is made sure of, and each sheet part is loaded
	/// in order into the sheet at the same index. If anything throws, every pending part is
	/// discarded, which closes any reader already opened, before the exception is rethrown.
	/// </summary>
	private void ReadWorkbook(ElementReader reader)
	{
		formatFlags = FormatFlags2.None;
		List<PendingSheetPart> pendingParts = null;
		try
		{
			reader.ReadRootElement("workbook", NameScope.SpreadsheetMlNamespaceFour, () =>
			{
				switch (reader.GetLocalName())
				{
					case "workbookPr":
						this.ReadWorkbookProperties(reader);
						break;
					case "customWorkbookViews":
					case "extLst":
					case "fileRecoveryPr":
					case "pivotCaches":
					case "oleSize":
					case "webPublishObjects":
					case "webPublishing":
					case "smartTagPr":
					case "smartTagTypes":
					case "functionGroups":
						reader.SkipElement();
						break;
					case "definedNames":
						this.names.method_39(reader);
						break;
					case "fileSharing":
						this.ReadFileSharing(reader);
						break;
					case "calcPr":
						this.ReadCalcProperties(reader);
						break;
					case "bookViews":
						this.ReadBookViews(reader);
						break;
					case "externalReferences":
						this.externalLinks.LoadLinkCollection(reader);
						break;
					case "workbookProtection":
						this.ReadWorkbookProtection(reader);
						break;
					case "sheets":
						pendingParts = this.ReadSheets(reader);
						break;
					case "fileVersion":
						reader.ReadAttributes(() =>
						{
							switch (reader.GetLocalName())
							{
								case "appName":
									string appName = reader.ReadString();
									this.applicationName = appName;
									// The appName prefix sets the version flags that
									// IsLegacyVersion tests; Recognized is added when the product
									// info accepts the name.
									if (appName.StartsWith("SpreadsheetGear"))
									{
										this.formatFlags = FormatFlags2.Spreadsheet;
										if (appName.StartsWith("SpreadsheetGear 4."))
											this.formatFlags |= FormatFlags2.Version4;
										else if (appName.StartsWith("SpreadsheetGear 5."))
											this.formatFlags |= FormatFlags2.Version5;
										else if (appName.StartsWith("SpreadsheetGear 6."))
											this.formatFlags |= FormatFlags2.Version6;
										if (WorkbookContext.ProductInfo.method_74(appName))
											this.formatFlags |= FormatFlags2.Recognized;
									}
									break;
								case "lastEdited":
								case "lowestEdited":
								case "rupBuild":
									reader.SkipAttribute();
									break;
								case "codeName":
									if (this.owningSet.ReadVBA)
										this.fileCodeName = reader.ReadString();
									break;
								default:
									reader.SkipAttribute();
									break;
							}
						});
						reader.SkipElement();
						break;
					default:
						reader.ReportError();
						break;
				}
			});
			// A workbook part with no sheets is reported as an error.
			if (pendingParts == null || pendingParts.Count == 0)
			{
				reader.ReportError();
			}

			ValidateWindowTabs();
			ReadPartsLayout(reader.Context.exportContext);
			numberFormats.Compact();
			// Part i belongs to sheetArray[i], because ReadSheets appended the sheets in the same
			// order in which it added the parts.
			for (int i = 0; i < pendingParts.Count; i++)
			{
				PendingSheetPart pendingPart = pendingParts[i];
				if (pendingPart.HasPart())
				{
					pendingPart.Load();
					ElementReader partReader = pendingPart.TakeReader();
					using (partReader)
					{
						partReader.MoveToRootElement();
						IPackagePart packagePart = pendingPart.Part();
						Worksheet2 sheet = sheetArray[i];
						string contentType = packagePart.ContentType;
						// Chart sheet parts are recognized by their content type; any other part
						// is read as a worksheet.
						if (contentType == "application/vnd.openxmlformats-officedocument.spreadsheetml.chartsheet+xml")
						{
							sheet.ReadChartsheet(partReader);
						}
						else
						{
							sheet.ReadWorksheet(partReader, precisionAsDisplayed, formatFlags);
						}
					}
				}
			}
		}
		catch
		{
			if (pendingParts != null)
			{
				for (int i = 0; i < pendingParts.Count; i++)
				{
					pendingParts[i].Discard();
				}
			}
			throw;
		}
	}

	/// <summary>
	/// Moves the active tab and the first tab onto visible sheets when they point past the last
	/// sheet, for example when the view names more sheets than were read.
	/// </summary>
	private void ValidateWindowTabs()
	{
		if (windowInfo.ActiveTabIndex() >= sheetCount)
			windowInfo.ValidateActiveTab();
		if (windowInfo.FirstTabIndex() >= sheetCount)
			windowInfo.ValidateFirstTab();
	}

	/// <summary>
	/// Unknown showObjects or updateLinks values are reported as errors; codeName is kept only when
	/// the set reads VBA.
	/// </summary>
	internal void ReadWorkbookProperties(ElementReader reader)
	{
		reader.ReadAttributes(() =>
		{
			switch (reader.GetLocalName())
			{
				case "date1904":
					this.date1904 = reader.ReadBool();
					break;
				case "showObjects":
					switch (reader.ReadString())
					{
						case "all":
							this.displayDrawingObjects = DisplayDrawingObjects.DisplayShapes;
							break;
						case "placeholders":
							this.displayDrawingObjects = DisplayDrawingObjects.Placeholders;
							break;
						case "none":
							this.displayDrawingObjects = DisplayDrawingObjects.Hide;
							break;
						default:
							reader.ReportError();
							break;
					}
					break;
				case "saveExternalLinkValues":
					this.saveLinkValues = reader.ReadBool();
					break;
				case "updateLinks":
					switch (reader.ReadString())
					{
						case "always":
							this.updateLinks = UpdateLinks.Always;
							break;
						case "never":
							this.updateLinks = UpdateLinks.Never;
							break;
						case "userSet":
							this.updateLinks = UpdateLinks.UserSetting;
							break;
						default:
							reader.ReportError();
							break;
					}
					break;
				case "defaultThemeVersion":
					this.defaultThemeVersion = reader.ReadInt();
					break;
				case "codeName":
					if (this.owningSet.ReadVBA)
						this.workbookCodeName.SetText(reader.ReadString());
					break;
			}
		});
		reader.SkipElement();
	}

	/// <summary>
	/// Writes only non-default values: date1904 when on, showObjects unless shapes are displayed,
	/// saveExternalLinkValues when off, updateLinks unless UserSetting, codeName for macro-enabled
	/// packages, and a nonzero defaultThemeVersion.
	/// </summary>
	internal void WriteWorkbookProperties(ElementWriter2 writer)
	{
		owningSet.GetCalcSettings();
		writer.WriteStartElement("workbookPr");
		if (date1904)
			writer.WriteBoolAttribute("date1904", true);
		if (displayDrawingObjects != DisplayDrawingObjects.DisplayShapes)
			writer.WriteStringAttribute("showObjects", displayDrawingObjects == DisplayDrawingObjects.Hide ? "none" : "placeholders");
		if (!saveLinkValues)
			writer.WriteBoolAttribute("saveExternalLinkValues", false);
		if (updateLinks != UpdateLinks.UserSetting)
			writer.WriteStringAttribute("updateLinks", updateLinks == UpdateLinks.Always ? "always" : "never");
		if (!workbookCodeName.IsEmpty() && writer.PackageContext().IsMacroEnabled())
			writer.WriteBufferAttribute("codeName", ref workbookCodeName);
		if (defaultThemeVersion != 0)
			writer.WriteIntAttribute("defaultThemeVersion", defaultThemeVersion);
		writer.CloseElement();
	}

	/// <summary>
	/// Only readOnlyRecommended is kept; other attributes are skipped.
	/// </summary>
	internal void ReadFileSharing(ElementReader reader)
	{
		reader.ReadAttributes(() =>
		{
			if (reader.GetLocalName() == "readOnlyRecommended")
			{
				this.readOnlyRecommended = reader.ReadBool();
			}
			else
			{
				reader.SkipAttribute();
			}
		});
		reader.SkipElement();
	}

	/// <summary>
	/// Writes the element only when read-only is recommended.
	/// </summary>
	internal void WriteFileSharing(ElementWriter2 writer)
	{
		if (readOnlyRecommended)
		{
			writer.WriteStartElement("fileSharing");
			writer.WriteBoolAttribute("readOnlyRecommended", readOnlyRecommended);
			writer.CloseElement();
		}
	}

	/// <summary>
	/// Only the legacy hex workbookPassword hash and the two lock flags are kept. The
	/// hashed-password and revision attributes are skipped, so such a file loads with its lock
	/// flags but no password hash.
	/// </summary>
	internal void ReadWorkbookProtection(ElementReader reader)
	{
		reader.ReadAttributes(() =>
		{
			switch (reader.GetLocalName())
			{
				case "lockStructure":
					this.structureProtected = reader.ReadBool();
					break;
				case "lockWindows":
					this.windowsProtected = reader.ReadBool();
					break;
				case "workbookPassword":
					this.passwordHash = ElementReader.ParseHexUshort(reader.ReadString());
					break;
				case "lockRevision":
					reader.ReadBool();
					break;
				case "workbookSpinCount":
				case "revisionsSpinCount":
				case "workbookHashValue":
				case "workbookAlgorithmName":
				case "workbookSaltValue":
				case "revisionsHashValue":
				case "revisionsAlgorithmName":
				case "revisionsSaltValue":
				case "revisionsPassword":
					reader.SkipAttribute();
					break;
				default:
					reader.SkipAttribute();
					break;
			}
		});
		reader.SkipElement();
	}

	/// <summary>
	/// Writes the element only when a lock flag or a hash exists; the hash is written as hex.
	/// </summary>
	internal void WriteWorkbookProtection(ElementWriter2 writer)
	{
		if ((structureProtected | windowsProtected) || passwordHash != 0)
		{
			writer.WriteStartElement("workbookProtection");
			if (passwordHash != 0)
				writer.WriteStringAttribute("workbookPassword", ElementWriter2.ToHex(passwordHash));
			if (structureProtected)
				writer.WriteBoolAttribute("lockStructure", true);
			if (windowsProtected)
				writer.WriteBoolAttribute("lockWindows", true);
			writer.CloseElement();
		}
	}

	/// <summary>
	/// Only the first workbookView is read; any later views are skipped.
	/// </summary>
	internal void ReadBookViews(ElementReader reader)
	{
		int viewIndex = 0;
		reader.ReadChildren(() =>
		{
			if (reader.GetLocalName() == "workbookView")
			{
				if (viewIndex == 0)
				{
					this.windowInfo.ReadBookView(reader);
					viewIndex++;
				}
			}
			else
			{
				reader.SkipElement();
			}
		});
	}

	internal void WriteBookViews(ElementWriter2 writer)
	{
		owningSet.GetCalcSettings();
		writer.WriteStartElement("bookViews");
		windowInfo.WriteBookView(writer);
		writer.CloseElement();
	}

	/// <summary>
	/// Calc settings are taken from the file only when the set still has default settings, in which
	/// case a fresh LoadSettings2 is installed and filled, or when the set's workbook count is 0,
	/// in which case the current settings are updated. Otherwise settings stays null and only
	/// fullPrecision, which belongs to the workbook, is applied. calcMode also updates the set's
	/// background flag.
	/// </summary>
	internal void ReadCalcProperties(ElementReader reader)
	{
		WorkbookContext.LoadSettings2 settings = null;
		if (owningSet.IsDefaultCalcSettings())
			owningSet.SetCalcSettings(settings = new WorkbookContext.LoadSettings2());
		else if (owningSet.GetWorkbookCount() == 0)
			settings = owningSet.GetCalcSettings();
		reader.ReadAttributes(() =>
		{
			switch (reader.GetLocalName())
			{
				case "refMode":
					if (settings != null)
						settings.ReferenceStyle = Workbook2.ParseReferenceStyle(reader, reader.ReadString());
					break;
				case "calcId":
					break;
				case "calcMode":
					if (settings != null)
					{
						settings.Mode = Workbook2.ParseCalculation(reader, reader.GetReader().Value);
						this.owningSet.UpdateBackgroundFlag();
					}
					break;
				case "iterate":
					if (settings != null)
						settings.IterationEnabled = reader.ReadBool();
					break;
				case "calculateOnSave":
				case "calcOnSave":
					if (settings != null)
						settings.Enabled = reader.ReadBool();
					break;
				case "fullPrecision":
					this.precisionAsDisplayed = !reader.ReadBool();
					break;
				case "iterateDelta":
					if (settings != null)
						settings.MaxChange2 = reader.ReadDouble();
					break;
				case "iterateCount":
					if (settings != null)
						settings.SetIterationCount(reader.ReadInt());
					break;
			}
		});
		if (settings != null)
			owningSet.SetCalcSettings(settings);
	}

	/// <summary>
	/// Always writes calcId 40001. The other values are written only when they differ from
	/// Automatic mode, iteration off, 100 iterations, delta 0.001, A1 style, calc on save on, and
	/// full precision.
	/// </summary>
	internal void WriteCalcProperties(ElementWriter2 writer)
	{
		WorkbookContext.LoadSettings2 settings = owningSet.GetCalcSettings();
		writer.WriteStartElement("calcPr");
		writer.WriteIntAttribute("calcId", 40001);
		switch (settings.Mode)
		{
			case Calculation.Manual:
				writer.WriteStringAttribute("calcMode", "manual");
				break;
			case Calculation.SemiAutomatic:
				writer.WriteStringAttribute("calcMode", "autoNoTable");
				break;
		}
		if (settings.IterationEnabled)
			writer.WriteBoolAttribute("iterate", true);
		if (settings.GetIterationCount() != 100)
			writer.WriteIntAttribute("iterateCount", settings.GetIterationCount());
		if (settings.MaxChange2 != 0.001)
			writer.WriteDoubleAttribute("iterateDelta", settings.MaxChange2);
		if (settings.ReferenceStyle != ReferenceStyle.A1)
			writer.WriteStringAttribute("refMode", "R1C1");
		if (!settings.Enabled)
			writer.WriteBoolAttribute("calcOnSave", false);
		if (precisionAsDisplayed)
			writer.WriteBoolAttribute("fullPrecision", false);
		writer.CloseElement();
	}

	/// <summary>
	/// An unknown value is reported and Automatic is returned.
	/// </summary>
	private static Calculation ParseCalculation(ElementReader reader, string value)
	{
		if (value == "auto")
		{
			return Calculation.Automatic;
		}
		else if (value == "manual")
		{
			return Calculation.Manual;
		}
		else if (value == "autoNoTable")
		{
			return Calculation.SemiAutomatic;
		}
		else
		{
			reader.ReportError();
			return Calculation.Automatic;
		}
	}

	/// <summary>
	/// An unknown value is reported and A1 is returned.
	/// </summary>
	private static ReferenceStyle ParseReferenceStyle(ElementReader reader, string value)
	{
		if (value == "A1")
		{
			return ReferenceStyle.A1;
		}
		else if (value == "R1C1")
		{
			return ReferenceStyle.R1C1;
		}
		else
		{
			reader.ReportError();
			return ReferenceStyle.A1;
		}
	}

	/// <summary>
	/// Each sheet element needs name, sheetId and r:id, and a missing one is reported. Sheets are
	/// appended in element order, and each gets a pending part whose load is queued at once.
	/// </summary>
	private List<PendingSheetPart> ReadSheets(ElementReader reader)
	{
		List<PendingSheetPart> parts = new List<PendingSheetPart>();
		reader.ReadChildren(() =>
		{
			if (reader.GetLocalName() == "sheet")
			{
				string name = null;
				string sheetId = null;
				string relationshipId = null;
				SheetVisibility visibility = SheetVisibility.Visible;
				reader.ReadAttributes(() =>
				{
					string attribute = reader.GetLocalName();
					if (attribute == "name")
					{
						name = reader.ReadString();
					}
					else if (attribute == "sheetId")
					{
						sheetId = reader.ReadString();
					}
					else if (attribute == "id")
					{
						relationshipId = reader.ReadString();
					}
					else if (attribute == "state")
					{
						string state = reader.ReadString();
						if (state == "visible")
						{
							visibility = SheetVisibility.Visible;
						}
						else if (state == "hidden")
						{
							visibility = SheetVisibility.Hidden;
						}
						else if (state == "veryHidden")
						{
							visibility = SheetVisibility.VeryHidden;
						}
						else
						{
							reader.ReportError();
						}
					}
					else
					{
						reader.SkipAttribute();
					}
				});
				if (name == null || sheetId == null || relationshipId == null)
				{
					reader.ReportError();
				}
				Worksheet2 sheet = this.GetOrAddSheet(this.sheetCount);
				sheet.SetNameAndVisibility(name, visibility);
				this.AppendSheet(sheet);
				parts.Add(new PendingSheetPart(relationshipId, reader.Context));
			}
			else
			{
				reader.SkipElement();
			}
		});
		return parts;
	}

	/// <summary>
	/// Reads the shared strings part and returns its index array, which the Open XML constructor
	/// stores on the scope.
	/// </summary>
	internal int[] ReadSheetIds(ElementReader reader)
	{
		return this.sharedStrings.ReadSharedStrings(reader);
	}

	/// <summary>
	/// Sends each style child to its collection; any element not listed is reported as an error.
	/// </summary>
	internal void ReadStyleSheet(ElementReader reader)
	{
		reader.ReadRootElement("styleSheet", NameScope.SpreadsheetMlNamespaceThree, () =>
		{
			switch (reader.GetLocalName())
			{
				case "fills":
					this.fills.ReadFills(reader);
					break;
				case "extLst":
				case "tableStyles":
					reader.SkipElement();
					break;
				case "cellStyles":
					this.styles.method_37(reader);
					break;
				case "cellXfs":
					this.cellFormats.ReadCount(reader);
					break;
				case "cellStyleXfs":
					this.styleFormats.ReadCount(reader);
					break;
				case "numFmts":
					this.numberFormats.ReadCount(reader);
					break;
				case "fonts":
					this.fontRecords.ReadFonts(reader);
					break;
				case "borders":
					this.borders.LoadFrom(reader);
					break;
				case "dxfs":
					this.dxfs.ReadElements(reader);
					break;
				case "colors":
					this.ReadColors(reader);
					break;
				default:
					reader.ReportError();
					break;
			}
		});
	}

	/// <summary>
	/// Prepares a styles write: it resets the collections, then registers in the registry only what
	/// will be written. The default fill, gray fill and default border are kept in tables so that
	/// WriteStyleSheet can release them afterwards.
	/// </summary>
	private void PrepareStyles(TrackedListRegistry registry, ref Workbook2.StyleTables tables)
	{
		(tables.defaultFill = this.fills.CreateDefault()).method_17();
		(tables.grayFill = this.fills.Create(Pattern.Gray16, ColorValue2.Automatic, ColorValue2.Automatic)).method_17();
		(tables.defaultBorder = this.borders.CreateCleared()).method_17();
		fontRecords.method_10();
		this.fontRecords.ForEachUnordered(font => font.ClearOverridesKeepDefault());
		this.fills.method_10();
		this.borders.method_10();
		this.styleFormats.method_10();
		this.cellFormats.method_10();
		this.dxfs.method_10();
		this.styles.method_10();
		ItemEta[] styleArray = this.styles.method_20();
		// The default fills and border are collected before anything else, followed by the normal
		// style's format and the default cell format.
		tables.defaultFill.CollectInto(registry.Items736);
		tables.grayFill.CollectInto(registry.Items736);
		tables.defaultBorder.CollectInto(registry.Items734);
		this.GetActiveSubstream().method_34().RegisterStyle(registry);
		this.GetChartsSubstream().RegisterStyle(registry);
		for (int index = 0; index < styleArray.Length; ++index)
		{
			ItemEta style = styleArray[index];
			// A style that method_24 accepts, method_30 rejects and whose format count is at most
			// 1 only marks its font as inherited; every other style registers itself.
			if (style.method_24() && !style.method_30() && style.method_34().Count2() <= 1U)
				style.method_34().Font().MarkInherited();
			else
				style.method_35(registry);
		}
		this.method_70().ForEachValue(format => format.RegisterStyle(registry));
		this.GetBordersState().ForEachValue(dxf => dxf.CollectInto(registry.Items735));
		this.GetStyleCollection().ForEachValue(font =>
		{
			ulong useCount = font.Count2();
			int offset;
			// Fonts in use are collected, and an inherited font counts one extra use, so it is
			// collected even with no uses. Example: a count of 0 with the inherited flag gives 0 -
			// (-1) = 1, which is above 0.
			if (!font.HasInheritedFlag())
				offset = 0;
			else
				offset = -1;
			if ((long) useCount - offset <= 0L)
				return;
			font.CollectInto(registry.Items737);
		});
	}

	/// <summary>
	/// Writes the style parts in the order below from the prepared registry; the held defaults are
	/// released in finally even if writing fails.
	/// </summary>
	internal void WriteStyleSheet(ElementWriter2 writer)
	{
		Workbook2.StyleTables tables = new Workbook2.StyleTables();
		writer.Writer().WriteStartElement("styleSheet", NameScope.SpreadsheetMlNamespaceThree);
		TrackedListRegistry registry = new TrackedListRegistry(this);
		PrepareStyles(registry, ref tables);
		try
		{
			this.numberFormats.SaveEntries(writer);
			this.fontRecords.WriteFonts(writer, registry.Items737);
			this.fills.WriteFills(writer, registry.Items736);
			this.borders.SaveAll(writer, registry.Items734);
			this.styleFormats.WriteFormats(writer, registry.Items739B);
			this.cellFormats.WriteFormats(writer, registry.Items739A);
			this.styles.method_38(writer, registry.Items738);
			this.dxfs.WriteDxfs(writer, registry.Items735);
			this.WriteColors(writer);
			writer.CloseElement();
		}
		finally
		{
			tables.Release();
		}
	}

	internal void ReadTheme(ElementReader reader)
	{
		this.theme = ColorContext.ReadTheme(reader);
	}

	internal void WriteTheme(ElementWriter2 writer)
	{
		this.theme.WriteTheme(writer);
	}

	/// <summary>
	/// True only when both the package's VBA data and a code name were read.
	/// </summary>
	internal bool HasVbaProject()
	{
		if (this.vbaProjectData != null)
			return this.fileCodeName != null;
		return false;
	}

	internal void WriteVbaProject(Stream stream)
	{
		stream.Write(this.vbaProjectData, 0, this.vbaProjectData.Length);
	}

	/// <summary>
	/// Written only when the palette is a private copy. All 64 indexed colors are written as eight
	/// hex digits: slots 0 to 7 from fixed values and the rest from the palette with alpha masked
	/// off, so 0xFF112233 becomes "00112233".
	/// </summary>
	private void WriteColors(ElementWriter2 writer)
	{
		if (this.palette == Workbook2.DefaultPalette)
			return;
		writer.WriteStartElement("colors");
		writer.WriteStartElement("indexedColors");
		for (int index = 0; index < 64; ++index)
		{
			int num;
			switch (index)
			{
				case 0:
					num = 0;
					break;
				case 1:
					num = 16777215;
					break;
				case 2:
					num = 16711680;
					break;
				case 3:
					num = 65280;
					break;
				case 4:
					num = 255;
					break;
				case 5:
					num = 16776960;
					break;
				case 6:
					num = 16711935;
					break;
				case 7:
					num = 65535;
					break;
				default:
					num = this.palette[index].ToArgb() & 16777215;
					break;
			}
			writer.WriteStartElement("rgbColor");
			writer.WriteStringAttribute("rgb", string.Format("{0:X8}", num));
			writer.CloseElement();
		}
		writer.CloseElement();
		writer.CloseElement();
	}

	/// <summary>
	/// Applies only rgbColor entries 8 to 63 that carry an rgb attribute, counted by position.
	/// Colors that equal the current ones leave the shared default palette in place, so WriteColors
	/// can skip the element. mruColors and other children are skipped.
	/// </summary>
	private void ReadColors(ElementReader reader)
	{
		reader.ReadChildren(() =>
		{
			string name = reader.GetLocalName();
			if (name == "indexedColors")
			{
				int index = 0;
				reader.ReadChildren(() =>
				{
					if (reader.GetLocalName() == "rgbColor")
					{
						if (index >= 8 && index < 64 && reader.GetReader().GetAttribute("rgb") != null)
						{
							Color color = ColorValue2.ParseRgb(reader.GetReader().GetAttribute("rgb"));
							if (this.palette[index] != color)
							{
								this.SetPaletteColor(index, color);
							}
						}
						++index;
					}
					else
					{
						reader.SkipElement();
					}
				});
			}
			else if (name == "mruColors")
			{
				reader.SkipElement();
			}
			else
			{
				reader.SkipElement();
			}
		});
	}

	/// <summary>
	/// Calls method_28 on both name helpers.
	/// </summary>
	internal void RefreshNamesAndStyles()
	{
		method_52().method_28();
		GetNamesHelperB().method_28();
	}

	/// <summary>
	/// Writes the globals substream, then one substream per sheet. BoundSheet records are written
	/// with a 0 placeholder for each sheet's stream position, which is patched once that sheet's
	/// BOF position is known.
	/// </summary>
	private void WriteBiff(BiffRecordWriter writer)
	{
		SaveStateCommit();
		writer.WriteBof(SheetKind.Dialog);
		// Encryption starts right after BOF: with the workbook key, or with the default key when
		// structure protection carries a password.
		if (RecordSource.NotEquals(encryptionKey, null))
			writer.BeginContinuationFrom(encryptionKey);
		else if (structureProtected && GetPasswordHash() != 0)
			writer.BeginContinuationFrom(Positions.DefaultKey);
		writer.WriteRecordHeader(RecordType2.WriteAccess);
		writer.WriteCellRange(ref WorkbookContext.ProductInfo);
		// The WriteAccess record is padded with spaces up to 112 bytes.
		while (writer.PendingBytes() < 112)
			writer.WriteByte(32);
		writer.FinishRecord();
		// FileSharing is written only when it has content, and an empty user name is written as a
		// zero length.
		if (readOnlyRecommended || writeReservation != 0 || writeReservedBy.Length() != 0)
		{
			writer.WriteRecordHeader(RecordType2.FileSharing);
			writer.WriteBool16(readOnlyRecommended);
			writer.WriteShort(writeReservation);
			if (writeReservedBy.Length() != 0)
				writer.WriteCellRange(ref writeReservedBy);
			else
				writer.WriteShort(0);
			writer.FinishRecord();
		}
		writer.WriteRecordHeader(RecordType2.CodePage);
		writer.WriteShort(1200);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Dsf);
		writer.WriteShort(0);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Excel9File);
		writer.FinishRecord();
		if (vbaProject != null)
		{
			writer.WriteRecordHeader(RecordType2.ObProj);
			writer.FinishRecord();
			if (vbaSigned)
			{
				writer.WriteRecordHeader(RecordType2.Record01BD);
				writer.FinishRecord();
			}
		}
		if (this.workbookCodeName.Length() != 0)
		{
			writer.WriteRecordHeader(RecordType2.CodeName);
			writer.WriteCellRange(ref workbookCodeName);
			writer.FinishRecord();
		}
		writer.WriteRecordHeader(RecordType2.WindowProtect);
		writer.WriteBool16(windowsProtected);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Protect);
		writer.WriteBool16(structureProtected);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Password);
		writer.WriteShort(passwordHash);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Prot4Rev);
		writer.WriteShort(0);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Window1);
		windowInfo.WriteWindow1(writer);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Backup);
		writer.WriteShort(0);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.HideObj);
		writer.WriteShort((int) this.displayDrawingObjects);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.DateMode);
		writer.WriteBool16(this.date1904);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.Precision);
		writer.WriteBool16(!this.precisionAsDisplayed);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.RefreshAll);
		writer.WriteBool16(this.refreshAll);
		writer.FinishRecord();
		writer.WriteRecordHeader(RecordType2.BookBool);
		// The inverse of the BookBool read. Example: saveLinkValues false and updateLinks 2 give 1
		// | 64 = 65.
		writer.WriteShort((this.saveLinkValues ? 0 : 1) | (int) this.updateLinks << 5);
		writer.FinishRecord();
		this.fontRecords.WriteFontTable(writer);
		this.numberFormats.WriteBuiltins(writer);
		this.cellFormats.WriteStyles(writer);
		this.styles.method_36(writer);
		// A Palette record is written only for a private palette, with slots 8 to 63 packed red,
		// green, blue from the low byte up.
		if (this.palette != Workbook2.DefaultPalette)
		{
			writer.WriteRecordHeader(RecordType2.Palette);
			writer.WriteShort(56);
			for (int index = 8; index < 64; ++index)
			{
				Color color = this.palette[index];
				writer.WriteInt32(color.R | color.G << 8 | color.B << 16);
			}
			writer.FinishRecord();
		}
		writer.WriteRecordHeader(RecordType2.UsesElfs);
		writer.WriteBool16(structureLocked);
		writer.FinishRecord();
		uint[] sheetPositions = new uint[sheetCount];
		for (int index = 0; index < this.sheetCount; ++index)
		{
			writer.WriteRecordHeader(RecordType2.BoundSheet);
			// Remembers where this sheet's 4-byte position goes; the final loop patches it.
			sheetPositions[index] = writer.GetStreamPosition();
			writer.WriteInt32(0);
			Worksheet2 sheet = this.sheetArray[index];
			sheet.UpdateDrawings();
			sheet.FlushPendingChanges(true);
			// Visibility goes in the low bits and the type is shifted left by 8, the inverse of
			// the BoundSheet read.
			int sheetFlags = (int) sheet.Visible | (int) sheet.Type << 8;
			writer.WriteShort(sheetFlags);
			sheet.CopyEmptyText(ref this.owningSet.scratchBuffer);
			writer.WriteByte(this.owningSet.scratchBuffer.method_15());
			int options = this.owningSet.scratchBuffer.method_12() ? 0 : 1;
			writer.WriteByte(options);
			writer.WriteCellValues(ref this.owningSet.scratchBuffer, this.owningSet.scratchBuffer.method_15(), options);
			writer.FinishRecord();
		}
		writer.WriteRecordHeader(RecordType2.Country);
		writer.WriteInt32(65537);
		writer.FinishRecord();
		this.names.method_23();
		this.externalLinks.method_43(writer);
		this.namesHelperA.method_29(writer);
		this.names.method_45(writer);
		// A drawing state with no drawings is dropped here, after each sheet's shape layer is
		// cleared.
		if (this.drawings != null)
		{
			if (this.drawings.GetDrawingCount() != 0)
			{
				writer.WriteRecordHeader(RecordType2.MsoDrawingGroup);
				DrawingTypes.DrawingGroup.Write(this.drawings, writer.PrimaryBuffer());
				writer.FinishRecord();
			}
			else
			{
				for (int index = 0; index < sheetCount; ++index)
					sheetArray[index].ClearShapeLayer();
				this.drawings = null;
			}
		}
		this.sharedStrings.WriteSlotBlocks(writer);
		writer.WriteRecordHeader(RecordType2.Eof);
		writer.FinishRecord();
		for (int index = 0; index < this.sheetCount; ++index)
		{
			// Patches the BoundSheet placeholder with the position at which this sheet's BOF is
			// about to be written.
			writer.PatchUInt32(sheetPositions[index], writer.GetStreamPosition());
			Worksheet2 sheet = this.sheetArray[index];
			writer.WriteBof(BinaryBuffer.FromSheetType(sheet.Type));
			writer.SetContext(sheet);
			sheet.WriteSheetRecords(writer);
			writer.WriteRecordHeader(RecordType2.Eof);
			writer.FinishRecord();
		}
		writer.FlushToStream();
		// The link and picture cleanup runs only when the writer reports no pending record header
		// after the flush.
		if (writer.NeedsRecordHeader)
			return;
		this.externalLinks.method_42();
		if (this.drawings == null)
			return;
		this.drawings.ClearPictureNumbers();
	}

	/// <summary>
	/// Passes each shared string to action.
	/// </summary>
	internal void ClearSheetCaches(Action<string> action)
	{
		this.sharedStrings.ForEachString(action);
	}

	/// <summary>
	/// Adds each live sheet's counters into the caller's running totals.
	/// </summary>
	internal void AccumulateSheetStats(ref long A0, ref long A1, ref long A2, ref long A3, ref long A4, ref long A5, ref long A6, ref long A7, ref long A8, ref long A9, ref long A10, ref double A11, ref double A12)
	{
		for (int index = 0; index < this.sheetCount; ++index)
			this.GetSheetByIndex(index).ReadCounters(ref A0, ref A1, ref A2, ref A3, ref A4, ref A5, ref A6, ref A7, ref A8, ref A9, ref A10, ref A11, ref A12);
	}

	internal bool HasPendingLinkState()
	{
		return linkStatePending;
	}

	internal ushort GetPasswordHash()
	{
		return this.passwordHash;
	}

	internal Workbook2.FormatFlags2 GetVersionFlags()
	{
		return this.formatFlags;
	}

	internal string GetApplicationVersion()
	{
		return this.applicationName;
	}

	internal bool IsLegacyVersion()
	{
		if ((this.GetVersionFlags() & (Workbook2.FormatFlags2.Version4 | Workbook2.FormatFlags2.Version5)) != Workbook2.FormatFlags2.None)
			return true;
		if ((this.GetVersionFlags() & Workbook2.FormatFlags2.Version6) != Workbook2.FormatFlags2.None)
			return !(this.GetApplicationVersion().CompareTo("SpreadsheetGear 6.0.3.142") > 0);
		return false;
	}
}
