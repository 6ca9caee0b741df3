using System;
using System.Collections.Generic;

/// <summary>
/// The drawing state a workbook shares across its sheets: the store of picture data that shapes
/// refer to.
/// </summary>
internal partial class DrawingTypes
{
	/// <summary>
	/// The fill types of the drawing layer's fill-type property.
	/// </summary>
	internal enum XlsGradientType
	{
		Solid,
		Pattern,
		Texture,
		Picture,
		Shade,
		ShadeCenter,
		ShadeShape,
		ShadeScale,
		ShadeTitle,
		Background
	}

	/// <summary>
	/// The line dashes of the drawing layer's line-dashing property.
	/// </summary>
	internal enum DashCode
	{
		Solid,
		SysDash,
		SysDot,
		SysDashDot,
		SysDashDotDot,
		Dot,
		Dash,
		LongDash,
		DashDot,
		LongDashDot,
		LongDashDotDot
	}

	/// <summary>
	/// The kinds of picture data in the picture store.
	/// </summary>
	internal enum ViewMode
	{
		Error = 0,
		Unknown = 1,
		Emf = 2,
		Wmf = 3,
		Pict = 4,
		Jpeg = 5,
		Png = 6,
		Dib = 7,
		Tiff = 17,
		CmykJpeg = 18
	}

	private readonly Workbook2 workbook;

	internal readonly CatalogEntry.CatalogEntryRecord blipStore;

	internal DrawingTypes(Workbook2 workbook, bool create)
	{
		this.workbook = workbook;
		blipStore = new CatalogEntry.CatalogEntryRecord(workbook);
	}

	internal Workbook2 Workbook
	{
		get { return workbook; }
	}

	internal CatalogEntry.CatalogEntryRecord GetBlipStore()
	{
		return blipStore;
	}

	/// <summary>
	/// The store entry for the picture data; the same data shares one entry.
	/// </summary>
	internal CatalogEntry AddPicture(byte[] data)
	{
		return blipStore.Add(data, CatalogEntry.DetectKind(data));
	}
}
