using System;
using System.Collections.Generic;
using System.IO;
using SpreadsheetGear;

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

	/// <summary>
	/// The number of drawings of the workbook: the worksheets that have shapes.
	/// </summary>
	internal int GetDrawingCount()
	{
		int count = 0;
		IWorkbook book = workbook;
		for (int i = 0; i < book.Sheets.Count; i++)
		{
			Worksheet2 sheet = book.Sheets[i] as Worksheet2;
			if (sheet != null && sheet.ShapeLayer() != null && sheet.ShapeLayer().Count != 0)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The 1-based drawing id of a worksheet with shapes: its place among the worksheets that
	/// have shapes.
	/// </summary>
	internal int GetDrawingId(Worksheet2 target)
	{
		int id = 0;
		IWorkbook book = workbook;
		for (int i = 0; i < book.Sheets.Count; i++)
		{
			Worksheet2 sheet = book.Sheets[i] as Worksheet2;
			if (sheet != null && sheet.ShapeLayer() != null && sheet.ShapeLayer().Count != 0)
			{
				id++;
				if (sheet == target)
				{
					return id;
				}
			}
		}
		return id + 1;
	}

	private NameScope imageScope;

	private Dictionary<CatalogEntry, string> imageParts;

	/// <summary>
	/// Starts a save to a package: each picture the drawing parts show is written once, into a
	/// media part of its own.
	/// </summary>
	internal void AttachImageWriter(NameScope scope)
	{
		imageScope = scope;
		imageParts = new Dictionary<CatalogEntry, string>();
	}

	/// <summary>
	/// The end of a save: the picture store is committed as the other pools are.
	/// </summary>
	internal void CommitPictures()
	{
		blipStore.method_8();
	}

	/// <summary>
	/// After the sheets past the end were reset: the picture store is compacted as the other
	/// pools are.
	/// </summary>
	internal void CompactPictures()
	{
		blipStore.method_9();
	}

	/// <summary>
	/// After a BIFF save, the numbers given to the pictures for it are dropped.
	/// </summary>
	internal void ClearPictureNumbers()
	{
		blipStore.method_10();
	}

	internal void DetachImageWriter()
	{
		imageScope = null;
		imageParts = null;
	}

	/// <summary>
	/// A new relationship of the part the writer writes to the media part of the picture; the
	/// media part is made the first time the picture is asked for.
	/// </summary>
	internal string GetImageRelationship(ElementWriter2 writer, CatalogEntry entry)
	{
		string fileName;
		if (!imageParts.TryGetValue(entry, out fileName))
		{
			string extension;
			string contentType;
			switch (entry.GetKind())
			{
				case ViewMode.Png:
					extension = ".png";
					contentType = NameScope.PngContentType;
					break;
				case ViewMode.Jpeg:
				case ViewMode.CmykJpeg:
					extension = ".jpeg";
					contentType = NameScope.JpegContentType;
					break;
				case ViewMode.Emf:
					extension = ".emf";
					contentType = NameScope.EmfContentType;
					break;
				case ViewMode.Wmf:
					extension = ".wmf";
					contentType = NameScope.WmfContentType;
					break;
				case ViewMode.Tiff:
					extension = ".tiff";
					contentType = "image/tiff";
					break;
				default:
					extension = ".bmp";
					contentType = "image/bmp";
					break;
			}
			fileName = "image" + (imageParts.Count + 1) + extension;
			SpreadsheetGear.IO.Packaging.IPackagePart part = imageScope.CreatePackagePart(NameScope.WorkbookFolder + "media/" + fileName, contentType);
			byte[] data = entry.GetData();
			imageScope.QueueStreamPart(part, delegate(Stream stream)
			{
				stream.Write(data, 0, data.Length);
			});
			imageParts[entry] = fileName;
		}
		string relationshipId = writer.NextRelationshipId();
		writer.AddRelationship(new Uri("/" + NameScope.WorkbookFolder + "media/" + fileName, UriKind.Relative), NameScope.ImageRelationshipType, relationshipId);
		return relationshipId;
	}
}
