/*
 * Renders a worksheet cell range, a shape, or the shape hosting a chart into a GDI+ Graphics or a
 * new Bitmap, acting as the grid view that the sheet renderer queries for bounds, zoom and display
 * options. The constructors set either _range or _shape, and Worksheet takes its sheet from
 * whichever one is present. Each public operation brackets its work with Start and Finish. Start
 * builds a fresh GdiRenderer and GraphicsContext for that one call and switches the workbook set
 * to the GDI display mode; Finish disposes them and restores the saved mode. GetSizeImpl computes
 * the pixel size, and Draw refuses any destination rectangle whose size differs from it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Shapes;
namespace SpreadsheetGear.Drawing
{
	public sealed class Image : IGridView
	{
		/// <summary>
		/// Cell range painted when no shape is set; its origin acts as the fixed scroll position
		/// and its extent gives the first and last rows and columns reported to the renderer.
		/// </summary>
		private Worksheet2.CellArea _range;

		private DrawingTypes.ShapeImpl _shape;

		/// <summary>
		/// Per-call renderer created in Start and cleared in Finish, so it is null outside a
		/// Start/Finish pair.
		/// </summary>
		private GdiRenderer _graphicsCore;

		private GraphicsContext _graphicsUI;

		private SheetRenderer _rangePainter;

		private SheetModel _rangeLayoutArea;

		/// <summary>
		/// Display mode saved by StartShared so that Finish can put it back after the call.
		/// </summary>
		private FactoryType _factoryType;

		/// <summary>
		/// Run at the very end of Paint, after the content and any watermark have been drawn.
		/// </summary>
		internal ReaderCallback AfterPaintAction;

		/// <summary>
		/// Set to white by the private constructor; a null brush makes Draw skip the background
		/// fill.
		/// </summary>
		public Brush BackgroundBrush
		{
			get;
			set;
		}

		/// <summary>
		/// Hands the renderer the per-call renderer, so it only has a value while a Start/Finish
		/// pair is open.
		/// </summary>
		ViewMetrics IGridView.BeginGraphics()
		{
			return GraphicsCore;
		}

		void IGridView.GetGridlineColor(out SpreadsheetGear.Color color, out int colorIndex, out bool display)
		{
			IWorksheetWindowInfo workbookView = WindowInfo;
			color = workbookView.GridlineColor;
			colorIndex = workbookView.GridlineColorIndex;
			display = workbookView.DisplayGridlines;
		}

		void IGridView.EndGraphics()
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		bool IGridView.ShowFormulas()
		{
			return WindowInfo.DisplayFormulas;
		}

		[System.Runtime.CompilerServices.SpecialName]
		bool IGridView.ShowZeros()
		{
			return WindowInfo.DisplayZeros;
		}

		[System.Runtime.CompilerServices.SpecialName]
		int IGridView.GetScrollColumn()
		{
			return Range.Column;
		}

		/// <summary>
		/// Scroll setters ignore their value, so the view stays anchored at the range's top-left
		/// cell.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		void IGridView.SetScrollColumn(int value)
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		int IGridView.GetScrollRow()
		{
			return Range.Row;
		}

		[System.Runtime.CompilerServices.SpecialName]
		void IGridView.SetScrollRow(int value)
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		bool IGridView.IsRowUnfrozen()
		{
			return true;
		}

		[System.Runtime.CompilerServices.SpecialName]
		int IGridView.GetLastColumn()
		{
			// Inclusive last index, e.g. Column 2 with ColumnCount 3 gives 2 + 3 - 1 = 4.
			return Range.Column + Range.ColumnCount - 1;
		}

		[System.Runtime.CompilerServices.SpecialName]
		int IGridView.GetLastRow()
		{
			return Range.Row + Range.RowCount - 1;
		}

		[System.Runtime.CompilerServices.SpecialName]
		int IGridView.GetFirstColumn()
		{
			return Range.Column;
		}

		[System.Runtime.CompilerServices.SpecialName]
		int IGridView.GetFirstRow()
		{
			return Range.Row;
		}

		[System.Runtime.CompilerServices.SpecialName]
		bool IGridView.ShowsComments()
		{
			return true;
		}

		[System.Runtime.CompilerServices.SpecialName]
		SheetModel IGridView.GetSheetModel()
		{
			return RangeLayoutArea;
		}

		[System.Runtime.CompilerServices.SpecialName]
		ShapeLayout IGridView.GetLayout()
		{
			return null;
		}

		[System.Runtime.CompilerServices.SpecialName]
		ShapeLayoutInfo IGridView.GetShapeLayoutInfo()
		{
			return null;
		}

		[System.Runtime.CompilerServices.SpecialName]
		IWorksheet IGridView.GetWorksheet()
		{
			return Worksheet;
		}

		[System.Runtime.CompilerServices.SpecialName]
		IWorksheetWindowInfo IGridView.GetWindowInfo()
		{
			return WindowInfo;
		}

		[System.Runtime.CompilerServices.SpecialName]
		int IGridView.GetZoom()
		{
			return WindowInfo.Zoom;
		}

		LockableControlShape IGridView.CreateCustomShape(ShapeBase.ShapeContainer shapesPainter, IShape shape)
		{
			return null;
		}

		LockableControlShape IGridView.CreateFormControl(ShapeBase.ShapeContainer shapesPainter, IShape shape)
		{
			return null;
		}

		bool IGridView.IsShapeAllowed(IShape shape)
		{
			return false;
		}

		public Bitmap GetBitmap()
		{
			return GetBitmap(PixelFormat.Format32bppArgb);
		}

		/// <summary>
		/// Measures with GetSize, which runs its own Start/Finish, then paints through Draw, which
		/// opens a second pair on the bitmap's Graphics. If anything throws, the partly built
		/// bitmap is disposed before the exception is rethrown.
		/// </summary>
		public Bitmap GetBitmap(PixelFormat pixelFormat)
		{
			Size size = GetSize();
			int widthPixels = size.Width;
			int heightPixels = size.Height;
			Bitmap bitmap = null;
			Bitmap result;
			try
			{
				bitmap = new Bitmap(widthPixels, heightPixels, pixelFormat);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					Draw(graphics, new Rectangle(0, 0, widthPixels, heightPixels));
				}
				result = bitmap;
			}
			catch
			{
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
				throw;
			}
			return result;
		}

		public Size GetSize()
		{
			return GetSize(null);
		}

		/// <summary>
		/// With null, the size is measured by a renderer attached to the worksheet alone; passing
		/// the target Graphics measures at its resolution, which is the size Draw checks against.
		/// </summary>
		public Size GetSize(Graphics graphics)
		{
			Start(graphics);
			Size result;
			try
			{
				result = ShapeGeometry.ToSize(GetSizeImpl());
			}
			finally
			{
				Finish();
			}
			return result;
		}

		public void Draw(Graphics graphics, Rectangle destRect)
		{
			// The lock check and recalculation come before Start, so painting reads calculated
			// values under the workbook set's lock.
			CheckLock();
			WorkbookSet.CalculateIfNeeded();
			Start(graphics);
			try
			{
				IntRectangle structRectangle1OnPage = ShapeGeometry.FromRectangle(destRect);
				// Throws ArgumentOutOfRangeException unless destRect has exactly the GetSizeImpl
				// size; for example, a computed 193x41 rejects a 192x41 rectangle.
				CheckSize(structRectangle1OnPage);
				if (HasBackGroundBrush)
				{
					graphics.FillRectangle(BackgroundBrush, destRect);
				}
				Paint(structRectangle1OnPage);
			}
			finally
			{
				Finish();
			}
		}

		/// <summary>
		/// Returns null when the picture has no stream, and also when reading or decoding it
		/// throws.
		/// </summary>
		public static System.Drawing.Image GetImage(IPictureFormat pictureFormat)
		{
			try
			{
				Stream stream = ColorPalette.GetPictureStream(pictureFormat);
				if (stream != null)
				{
					return System.Drawing.Image.FromStream(stream);
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Shared by the public constructors: it creates the painter and layout model and sets
		/// IsPrinting and IsShowTrialWatermark to true.
		/// </summary>
		private Image()
		{
			Init();
			BackgroundBrush = Brushes.White;
		}

		private void Start(Graphics g)
		{
			Worksheet2 worksheetImpl = Worksheet;
			Worksheet2.ColumnOutline workbookView = WindowInfo;
			int zoomPercent = workbookView.Zoom;
			bool displayFormulas = workbookView.DisplayFormulas;
			_graphicsCore = new GdiRenderer();
			// With no caller Graphics, the renderer is attached to the worksheet and Finish must
			// reset it; a caller's Graphics is left alone.
			if (g == null)
			{
				_graphicsCore.Attach(worksheetImpl, displayFormulas, zoomPercent);
				IsDisposeCoreGraphics = true;
			}
			else
			{
				_graphicsCore.InitializeFor(worksheetImpl, g, displayFormulas, zoomPercent);
				IsDisposeCoreGraphics = false;
			}
			_graphicsUI = new GraphicsContext();
			_graphicsUI.Initialize(_graphicsCore.GetGraphics(), _graphicsCore, IsPrinting, false, false);
			StartShared(FactoryType.Gdi);
		}

		public Image(IRange range)
			: this()
		{
			if (range == null)
			{
				throw new ArgumentNullException("range");
			}
			// A range of another implementation type becomes null here, and EnsureValid then fails.
			_range = (range as Worksheet2.CellArea);
			_range.EnsureValid();
		}

		public Image(IShape shape)
			: this()
		{
			if (shape == null)
			{
				throw new ArgumentNullException("shape");
			}
			_shape = (shape as DrawingTypes.ShapeImpl);
		}

		public Image(SpreadsheetGear.Charts.IChart chart)
			: this()
		{
			if (chart == null)
			{
				throw new ArgumentNullException("chart");
			}
			ChartAdapter chartAdapter = chart as ChartAdapter;
			// A chart is drawn through the shape that hosts it, so it follows the same shape path
			// as Image(IShape).
			_shape = chartAdapter.GetShape();
		}

		internal bool IsPrinting
		{
			get;
			set;
		}

		internal bool IsShowTrialWatermark
		{
			get;
			set;
		}

		private bool IsDisposeCoreGraphics
		{
			get;
			set;
		}

		private bool HasBackGroundBrush
		{
			get
			{
				return BackgroundBrush != null;
			}
		}

		private ViewMetrics GraphicsCore
		{
			get
			{
				return _graphicsCore;
			}
		}

		private RenderContext GraphicsUI
		{
			get
			{
				return _graphicsUI;
			}
		}

		private Worksheet2.CellArea Range
		{
			get
			{
				return _range;
			}
		}

		private SheetModel RangeLayoutArea
		{
			get
			{
				return _rangeLayoutArea;
			}
		}

		internal SheetRenderer RangePainter
		{
			get
			{
				return _rangePainter;
			}
		}

		private DrawingTypes.ShapeImpl Shape
		{
			get
			{
				return _shape;
			}
		}

		private Worksheet2.ColumnOutline WindowInfo
		{
			get
			{
				return Worksheet.GetWindowInfo();
			}
		}

		private Workbook2 Workbook
		{
			get
			{
				return Worksheet.GetParentWorkbook();
			}
		}

		private WorkbookContext WorkbookSet
		{
			get
			{
				return Worksheet.GetWorkbookSet();
			}
		}

		/// <summary>
		/// Prefers the range's sheet and falls back to the shape's sheet when no range is set.
		/// </summary>
		private Worksheet2 Worksheet
		{
			get
			{
				if (Range == null)
				{
					return Shape.Worksheet;
				}
				return Range.GetWorksheet();
			}
		}

		private void CheckLock()
		{
			WorkbookSet.EnsureLock();
		}

		private void CheckSize(IntRectangle destRect)
		{
			IntPoint sizeImpl = GetSizeImpl();
			if (sizeImpl.X() != destRect.GetWidth() || sizeImpl.Y() != destRect.GetHeight())
			{
				throw new ArgumentOutOfRangeException("Width and Height of destRect must match size returned by Image.GetSize()");
			}
		}

		private void StartShared(FactoryType factoryType)
		{
			// The current mode is saved before switching, so that Finish restores the caller's
			// mode rather than GDI.
			_factoryType = WorkbookSet.GetDisplayMode();
			WorkbookSet.SetDisplayMode(factoryType);
		}

		private void Finish()
		{
			// Finish nulls both fields, so a later Start always builds new objects. The display
			// mode is restored on every call, even when painting threw inside Draw's try.
			if (_graphicsUI != null)
			{
				_graphicsUI.Dispose();
				_graphicsUI = null;
			}
			if (_graphicsCore != null)
			{
				if (IsDisposeCoreGraphics)
				{
					_graphicsCore.Reset();
				}
				_graphicsCore = null;
			}
			WorkbookSet.SetDisplayMode(_factoryType);
		}

		/// <summary>
		/// Uses the chart area's border when the shape holds a chart, otherwise the shape's own
		/// line. An invisible line counts as 1 pixel, and a visible weight in points is converted
		/// by the renderer and never falls below 1.
		/// </summary>
		private int GetLineWidth(IShape shape)
		{
			int result = 1;
			ILineFormat lineFormat;
			if (Shape.HasChart)
			{
				lineFormat = Shape.Chart.ChartArea.Format.Line;
			}
			else
			{
				lineFormat = Shape.Line;
			}
			if (lineFormat.Visible)
			{
				double widthPoints = lineFormat.Weight;
				result = GraphicsCore.GetIndentFromPosition(widthPoints);
				result = Math.Max(result, 1);
			}
			return result;
		}

		private IntPoint GetSizeImpl()
		{
			int widthPixels;
			int heightPixels;
			if (Shape != null)
			{
				// Points to pixels at the context's resolution, scaled by zoom. For example, 144
				// pt at 96 dpi and 100% zoom gives 144 * 96 / 72 = 192, and a 1-pixel line makes
				// it 193.
				double zoomFraction = WindowInfo.Zoom / 100.0;
				widthPixels = (int)Math.Round(Shape.Width * (GraphicsUI.Width() / 72.0) * zoomFraction);
				heightPixels = (int)Math.Round(Shape.Height * (GraphicsUI.Height() / 72.0) * zoomFraction);
				int lineWidth = GetLineWidth(Shape);
				widthPixels += lineWidth;
				heightPixels += lineWidth;
			}
			else
			{
				// Sums the pixel widths of all columns (and heights of all rows) in the range,
				// inclusive, plus one pixel; three 64-pixel columns give 193.
				widthPixels = Worksheet.SumColumnWidthPixelsInRange(GraphicsCore, Range.Column, Range.Column + Range.ColumnCount - 1) + 1;
				heightPixels = Worksheet.SumRowHeightPixelsInRange(GraphicsCore, Range.Row, Range.Row + Range.RowCount - 1) + 1;
			}
			return new IntPoint(widthPixels, heightPixels);
		}

		private void Init()
		{
			_rangePainter = new SheetRenderer(this);
			_rangeLayoutArea = new SheetModel();
			IsPrinting = true;
			IsShowTrialWatermark = true;
		}

		private void Paint(IntRectangle destRect)
		{
			if (Shape != null)
			{
				ShapeOutlinePainter shapesPainter = new ShapeOutlinePainter(Shape);
				IntRectangle shapeRect = destRect;
				IntRectangle imageRect = destRect;
				int lineWidth = GetLineWidth(Shape);
				// Shrinks the image area inside the border. For a 3-pixel line, rightBottom is 1
				// and halfLineWidth is 1, so a 100x50 rect becomes 99x49 and then 97x47, offset by
				// 1. The outline still uses the full destRect.
				int rightBottom = lineWidth % 2;
				int halfLineWidth = lineWidth / 2;
				imageRect.SetWidth(imageRect.GetWidth() - rightBottom);
				imageRect.SetHeight(imageRect.GetHeight() - rightBottom);
				imageRect.Inflate(-halfLineWidth, -halfLineWidth);
				shapesPainter.Paint(GraphicsUI, shapeRect, imageRect);
			}
			else
			{
				// The range path sets the painter's bounds to destRect, selects the layout mode,
				// enables all borders and the full view, and then paints.
				RangePainter.GetLayoutRenderer().DisableInitialPass(false);
				RangePainter.UpdateBounds(destRect, 0, 0, 0, 0);
				RangeLayoutArea.SetModeB();
				RangePainter.GetOptions().ApplyFlags(BorderFlags.All, ViewFlags.Full, BorderFlag.All);
				RangePainter.PaintItem(GraphicsUI);
				// IsPrinting is true from Init, so this refresh pass runs only if internal code
				// clears it.
				if (!IsPrinting)
				{
					RangePainter.RefreshItem(GraphicsUI);
				}
			}
			if (IsShowTrialWatermark && WorkbookSet.IsTrial)
			{
				ShapeElement watermark = new ShapeElement();
				watermark.set_FillColor(Color.FromArgb(2139062143));
				watermark.set_FontName("Arial");
				watermark.set_FontSize(10f);
				watermark.set_IsSelected(true);
				watermark.set_Content("SpreadsheetGear\r\nEvaluation");
				float prevFontSize2 = watermark.get_FontSize();
				// Starting at 10, the font grows by 1 while the text box is narrower than 87.5%
				// and no taller than 87.5% of destRect, and shrinks by 1 while it is too big. The
				// loop stops on the first too-big measurement that follows a grow step, or when
				// the size reaches 72 or 4. For example, if the text fits from 10 to 19 but not at
				// 20, the loop ends with the size at 20.
				while (true)
				{
					float currentFontSize = watermark.get_FontSize();
					watermark.AssignBounds(destRect);
					watermark.PrepareForVisit(GraphicsUI);
					int width = watermark.Width();
					int height = watermark.Height();
					if (width < destRect.GetWidth() * 0.875 && height <= destRect.GetHeight() * 0.875)
					{
						watermark.set_FontSize(watermark.get_FontSize() + 1f);
					}
					else
					{
						if (watermark.get_FontSize() > prevFontSize2)
						{
							break;
						}
						watermark.set_FontSize(watermark.get_FontSize() - 1f);
					}
					if (watermark.get_FontSize() >= 72f || watermark.get_FontSize() <= 4f)
					{
						break;
					}
					prevFontSize2 = currentFontSize;
				}
				// The box is measured again at the final size so that the centering below uses
				// that size.
				watermark.AssignBounds(destRect);
				watermark.PrepareForVisit(GraphicsUI);
				watermark.SetLeft((destRect.GetWidth() - watermark.Width()) / 2);
				watermark.SetTop((destRect.GetHeight() - watermark.Height()) / 2);
				watermark.Render(GraphicsUI);
			}
			if (AfterPaintAction != null)
			{
				AfterPaintAction();
			}
		}
	}
}
