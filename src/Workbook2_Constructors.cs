/*
 * Builds workbooks. A private core constructor creates the empty format and string collections,
 * and three internal paths fill them: a new workbook with default sheets, a workbook read from a
 * BIFF8 Workbook stream, and one read from Open XML parts. Each path calls Initialize first and
 * ends its style setup with InitializeStyles, which marks the workbook saved. The static default
 * palette and its object cache are shared by all workbooks until SetPaletteColor gives one its own
 * copy.
 */
using SpreadsheetGear;

internal partial class Workbook2
{
	private static readonly byte[] FeatureHeader = new byte[]
	{
		193,
		1,
		0,
		0,
		34,
		190,
		1,
		0
	};

	/// <summary>
	/// Name of the compound-file storage that holds the VBA project, used for both reading and
	/// writing.
	/// </summary>
	private static readonly string VbaProjectStream = "_VBA_PROJECT_CUR";

	/// <summary>
	/// The shared default palette. Slots 8 to 63 are the ones IColors exposes and that WriteColors
	/// and the Palette record carry. The array must never be written to; SetPaletteColor copies it
	/// first.
	/// </summary>
	private static readonly Color[] DefaultPalette = new Color[]
	{
		Color.FromArgb(4278190080u),
		Color.FromArgb(4294967295u),
		Color.FromArgb(4294901760u),
		Color.FromArgb(4278255360u),
		Color.FromArgb(4278190335u),
		Color.FromArgb(4294967040u),
		Color.FromArgb(4294902015u),
		Color.FromArgb(4278255615u),
		Color.FromArgb(-16777216),
		Color.FromArgb(-1),
		Color.FromArgb(-65536),
		Color.FromArgb(-16711936),
		Color.FromArgb(-16776961),
		Color.FromArgb(-256),
		Color.FromArgb(-65281),
		Color.FromArgb(-16711681),
		Color.FromArgb(-8388608),
		Color.FromArgb(-16744448),
		Color.FromArgb(-16777088),
		Color.FromArgb(-8355840),
		Color.FromArgb(-8388480),
		Color.FromArgb(-16744320),
		Color.FromArgb(-4144960),
		Color.FromArgb(-8355712),
		Color.FromArgb(-6710785),
		Color.FromArgb(-6737050),
		Color.FromArgb(-52),
		Color.FromArgb(-3342337),
		Color.FromArgb(-10092442),
		Color.FromArgb(-32640),
		Color.FromArgb(-16750900),
		Color.FromArgb(-3355393),
		Color.FromArgb(-16777088),
		Color.FromArgb(-65281),
		Color.FromArgb(-256),
		Color.FromArgb(-16711681),
		Color.FromArgb(-8388480),
		Color.FromArgb(-8388608),
		Color.FromArgb(-16744320),
		Color.FromArgb(-16776961),
		Color.FromArgb(-16724737),
		Color.FromArgb(-3342337),
		Color.FromArgb(-3342388),
		Color.FromArgb(-103),
		Color.FromArgb(-6697729),
		Color.FromArgb(-26164),
		Color.FromArgb(-3368449),
		Color.FromArgb(-13159),
		Color.FromArgb(-13408513),
		Color.FromArgb(-13382452),
		Color.FromArgb(-6697984),
		Color.FromArgb(-13312),
		Color.FromArgb(-26368),
		Color.FromArgb(-39424),
		Color.FromArgb(-10066279),
		Color.FromArgb(-6908266),
		Color.FromArgb(-16764058),
		Color.FromArgb(-13395610),
		Color.FromArgb(-16764160),
		Color.FromArgb(-13421824),
		Color.FromArgb(-6737152),
		Color.FromArgb(-6737050),
		Color.FromArgb(-13421671),
		Color.FromArgb(-13421773),
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.Window,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.ButtonFace,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.WindowText,
		SpreadsheetGear.SystemColors.ChartBorderLine,
		SpreadsheetGear.SystemColors.ChartBackground,
		SpreadsheetGear.SystemColors.ChartBorderLineAuto,
		SpreadsheetGear.SystemColors.InfoBG,
		SpreadsheetGear.SystemColors.InfoFG,
		SpreadsheetGear.Colors.Transparent
	};

	/// <summary>
	/// Shared boxed-color cache that starts empty; GetCachedPaletteObject fills it in place while a
	/// workbook still uses the default palette.
	/// </summary>
	private static object[] DefaultPaletteObjects = new object[83];

	/// <summary>
	/// The workbook's calculation level under the engine and its empty format collections.
	/// </summary>
	private Workbook2(WorkbookContext context)
		: base(context, context.calcEngine, CalcLevel.const_17)
	{
		owningSet = context;
		fontRecords = new CellFormat.ItemZetaRecord(this);
		numberFormats = new NumberFormat2.NumberFormatCache(context);
		sharedStrings = new SharedStringTable(context);
		styles = new ItemEta.ItemEtaRecord(this);
		dxfs = new ItemIota.DxfCollection(this);
		styleFormats = new CellFormat2.ItemThetaRecord(this, true);
		cellFormats = new CellFormat2.ItemThetaRecord(this, false);
		borders = new CellBorders.BorderFactory(this);
		fills = new Fill2.FillFactory(this);
	}

	/// <summary>
	/// A new workbook with SheetsInNewWorkbook empty worksheets when workbookStream is null, else
	/// the workbook read from the Workbook stream of a BIFF8 compound file, with the VBA project of
	/// the file when the workbook set reads VBA.
	/// </summary>
	internal Workbook2(WorkbookContext context, string path, bool hasPath, CompoundFileReader compoundFile, CompoundStorage workbookStream)
		: this(context)
	{
		Initialize(path, hasPath);
		if (workbookStream == null)
		{
			// Styles are set up before the sheets are created, and the workbook is marked saved
			// after sheet 0 is selected, so a new workbook starts unmodified.
			InitializeStyles(null);
			for (int index = 0; index < context.SheetsInNewWorkbook; index++)
				CreateSheet(index, SheetType.Worksheet);
			GetSheetByIndex(0).Select();
			isSaved = true;
			return;
		}
		fileFormat = FileFormat.Excel8;
		originalFileFormat = fileFormat;
		BiffRecordWriter reader = new BiffRecordWriter();
		reader.Initialize(context, this, workbookStream, true);
		try
		{
			// ReadBiff fills the tracker that InitializeStyles then uses to choose the normal
			// style; FlushReadAhead runs even if reading fails.
			ReadBiff(reader);
			InitializeStyles(reader.Tracker);
			reader.FlushPendingIds();
		}
		finally
		{
			reader.FlushReadAhead();
		}
		// The VBA project is read from the compound file after the workbook stream, and only when
		// the set reads VBA.
		if (context.ReadVBA)
			vbaProject = VbaProject.VbaStorage.Read(compoundFile, VbaProjectStream);
	}

	/// <summary>
	/// The workbook of an Open XML package: the theme, styles and shared strings parts are read
	/// before the workbook part and its sheets; vbaStream is the package's VBA project, kept as it is
	/// for saving.
	/// </summary>
	internal Workbook2(WorkbookContext context, string path, bool hasPath, ElementReader workbookReader, ElementReader themeReader, ElementReader stylesReader, ElementReader sharedStringsReader, System.IO.Stream vbaStream, bool macroEnabled)
		: this(context)
	{
		Initialize(path, hasPath);
		fileFormat = macroEnabled ? FileFormat.OpenXMLWorkbookMacroEnabled : FileFormat.OpenXMLWorkbook;
		originalFileFormat = fileFormat;
		NameScope scope = workbookReader.Context;
		// The scope is linked to this workbook and given a fresh registry that collects formats
		// while parts are read; the registry is flushed and detached after the sheets are loaded.
		scope.Workbook = this;
		scope.exportContext = new TrackedListRegistry(this);
		if (themeReader != null)
			ReadTheme(themeReader);
		if (stylesReader != null)
			ReadStyleSheet(stylesReader);
		// The Normal style is set up before the shared strings, whose rich text runs start from its font.
		ReadPartsLayout(scope.exportContext);
		if (sharedStringsReader != null)
			scope.SheetIndexes = ReadSheetIds(sharedStringsReader);
		ReadWorkbook(workbookReader);
		InitializeStyles(scope.exportContext);
		sharedStrings.ApplyIndices(scope);
		scope.exportContext.FlushAll();
		scope.exportContext = null;
		if (vbaStream != null)
		{
			// The VBA stream is copied into a byte array, which WriteVbaProject writes back
			// unchanged.
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			vbaStream.CopyTo(data);
			vbaProjectData = data.ToArray();
		}
	}
}
