/*
 * Declares the workbook's state: format and string collections created once by the core
 * constructor, properties read from and written to both file forms, protection state, and the
 * sheet array with its name index and views. Several of these fields are read directly by the
 * nested helper types.
 */
using System;
using SpreadsheetGear;

internal partial class Workbook2
{
	/// <summary>
	/// Set from the fileVersion appName while reading Open XML, and None otherwise; IsLegacyVersion
	/// tests the version bits.
	/// </summary>
	[Flags]
	internal enum FormatFlags2 : byte
	{
		None = 0,
		Spreadsheet = 1,
		Version4 = 2,
		Version5 = 4,
		Version6 = 8,
		Recognized = 16
	}

	/// <summary>
	/// Smallest nonzero level passed to SetSmallestLevel; 0 means none yet.
	/// </summary>
	private byte smallestLevel;

	internal WorkbookContext owningSet;

	internal bool isLoaded;

	/// <summary>
	/// Format of the loaded file or of the last successful write.
	/// </summary>
	internal FileFormat fileFormat;

	internal FileFormat originalFileFormat;

	internal bool isTemplate;

	private bool structureLocked;

	private Workbook2.WorkbookColors colors;

	private int defaultThemeVersion;

	private bool date1904;

	private FormulaNodes.CellReference3.CellRecordInfo names;

	private DisplayDrawingObjects displayDrawingObjects;

	private FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord namesHelperA;

	private FormulaNodes.ArrayFormulaBlock.ItemSetKappaRecord namesHelperB;

	private readonly CellFormat.ItemZetaRecord fontRecords;

	private readonly NumberFormat2.NumberFormatCache numberFormats;

	private PathSplitter location;

	private bool hasPath;

	private long cachedSize;

	/// <summary>
	/// Either the shared DefaultPalette or a private copy; comparing references tells which one.
	/// </summary>
	private Color[] palette;

	/// <summary>
	/// Boxed palette colors, slot for slot with palette; may be the shared default cache.
	/// </summary>
	private object[] paletteObjects;

	private bool precisionAsDisplayed;

	private bool linkStatePending;

	internal bool hasDeferredRecords;

	internal bool reservedFlag;

	/// <summary>
	/// When set, a BIFF save writes volatile formulas cell by cell instead of sharing them; off
	/// unless set.
	/// </summary>
	internal bool AvoidSharedVolatile;

	private bool structureProtected;

	private bool windowsProtected;

	/// <summary>
	/// 0 means no password; otherwise the 16-bit hash kept from the file or from Protect.
	/// </summary>
	private ushort passwordHash;

	/// <summary>
	/// Key used to encrypt saves; the password overloads replace it and restore the previous key on
	/// failure.
	/// </summary>
	internal RecordSource encryptionKey;

	private bool readOnlyRecommended;

	private bool refreshAll;

	private bool saveLinkValues;

	private UpdateLinks updateLinks;

	private DrawingTypes drawings;

	private Workbook2.WorkbookSheets sheets;

	private readonly SharedStringTable sharedStrings;

	private readonly ItemEta.ItemEtaRecord styles;

	private FormulaNodes.ExternalLink.ExternalLinkCollection externalLinks;

	private ColorContext theme;

	internal RangeMap formatRanges;

	private VbaProject.VbaStorage vbaProject;

	private byte[] vbaProjectData;

	private string fileCodeName;

	private Workbook2.FormatFlags2 formatFlags;

	private string applicationName;

	private bool vbaSigned;

	private CharBuffer workbookCodeName;

	private bool isSaved;

	/// <summary>
	/// Number of live sheets. sheetArray may be longer, with the remaining slots null or holding
	/// sheets not yet appended.
	/// </summary>
	private int sheetCount;

	private Worksheet2[] sheetArray;

	private Worksheet2.WorksheetCollection sheetsByName;

	private Workbook2.WorkbookWorksheets worksheets;

	internal WorkbookView2 windowInfo;

	private ushort writeReservation;

	private CharBuffer writeReservedBy;

	private readonly ItemIota.DxfCollection dxfs;

	private readonly CellFormat2.ItemThetaRecord styleFormats;

	private readonly CellFormat2.ItemThetaRecord cellFormats;

	private readonly CellBorders.BorderFactory borders;

	private readonly Fill2.FillFactory fills;

	/// <summary>
	/// Set during construction by ReadPartsLayout and replaced through SetActiveSubstream and
	/// SetChartsSubstream.
	/// </summary>
	private ItemEta normalStyle;
	private CellFormat2 defaultCellFormat;
}
