/*
 * Prints a set of printables or one sheet through System.Drawing's PrintDocument, driving a
 * PrintJob that calls back through IRangeIterator for graphics, page bounds, page counts and
 * cancellation. OnBeginPrint selects each print area in turn, builds measurement graphics from
 * that area's page settings and passes them to the job. OnPrintPage wraps each page's Graphics and
 * advances the job, and OnEndPrint finishes it. Each handler takes the workbook set's lock around
 * its work with the job. _graphics, _pageSettings and _printEventArgs are set only within a
 * handler, for the callbacks to read. The first OnQueryPageSettings copies the printer's settings
 * into the page setup; later calls and the constructors copy page setup into PageSettings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Drawing.Printing;
using SpreadsheetGear.Printing;
namespace SpreadsheetGear.Drawing.Printing
{
	public class WorkbookPrintDocument : PrintDocument, IRangeIterator
	{
		/// <summary>
		/// Created by Init before either constructor adds content, because every other member goes
		/// through it.
		/// </summary>
		private PrintJob _printJob;

		/// <summary>
		/// Together with _copiedPageSetup, holds the last pair synced by
		/// CopyPageSetupToPageSettings, so a repeat call with the same two objects does nothing.
		/// </summary>
		private PageSettings _copiedPageSettings2;

		private PageSettings _pageSettings;

		private PrintEventArgs _printEventArgs;

		private IPageSetup _copiedPageSetup;

		private GraphicsContext _graphics;

		/// <summary>
		/// Set after the first OnQueryPageSettings has copied the printer's settings into the page
		/// setup; later queries copy the other way.
		/// </summary>
		private bool _copiedPageSettings;

		RenderContext IRangeIterator.GetGraphicsUI()
		{
			return Graphics;
		}

		bool IRangeIterator.IsPrintCancelled()
		{
			// Valid only during OnBeginPrint, OnEndPrint or OnQueryPageSettings, while _printEventArgs
			// is set.
			return _printEventArgs.Cancel;
		}

		bool IRangeIterator.IsPreview2()
		{
			return PrintController.IsPreview;
		}

		int IRangeIterator.GetPageCount()
		{
			return PrintJob.PrintedCount();
		}

		int IRangeIterator.GetCurrentPage()
		{
			return PrintJob.PageNumber();
		}

		/// <summary>
		/// PageSettings gives bounds and hard margins in hundredths of an inch, so each value is
		/// multiplied by the context's DPI / 100. For example, a width of 850 at 600 dpi becomes
		/// 850 * 6 = 5100 pixels.
		/// </summary>
		void IRangeIterator.GetPageBounds(out IntRectangle bounds, out int hardMarginX, out int hardMarginY)
		{
			double widthPixelsPerInch = Graphics.Width();
			double heightPixelsPerInch = Graphics.Height();
			double widthPixelsPerHundredth = widthPixelsPerInch / 100.0;
			double heightPixelsPerHundredth = heightPixelsPerInch / 100.0;
			System.Drawing.Rectangle o = _pageSettings.Bounds;
			bounds = new IntRectangle((int)Math.Round(o.X * widthPixelsPerHundredth), (int)Math.Round(o.Y * heightPixelsPerHundredth), (int)Math.Round(o.Width * widthPixelsPerHundredth), (int)Math.Round(o.Height * heightPixelsPerHundredth));
			hardMarginX = (int)Math.Round(_pageSettings.HardMarginX * widthPixelsPerHundredth);
			hardMarginY = (int)Math.Round(_pageSettings.HardMarginY * heightPixelsPerHundredth);
		}

		/// <summary>
		/// Reinitializes the current context in place with a new renderer for the print area now
		/// selected, using that area's sheet and zoom. Formulas are off, printing is on, and
		/// black-and-white comes from its page setup.
		/// </summary>
		void IRangeIterator.RefreshGraphics()
		{
			PrintArea printArea = PrintArea;
			IPageSetup pageSetup = PageSetupInitialized;
			System.Drawing.Graphics systemGraphics = _graphics.GetGraphics();
			GdiRenderer graphicsCore = new GdiRenderer();
			graphicsCore.InitializeFor(printArea.GetSheetInternal(), systemGraphics, false, printArea.get_Zoom());
			_graphics.Initialize(systemGraphics, graphicsCore, true, pageSetup.BlackAndWhite, false);
		}

		/// <summary>
		/// Page setup from the first printable is copied into DefaultPageSettings once the job
		/// holds its content.
		/// </summary>
		public WorkbookPrintDocument(ICollection<IPrintable> printables)
		{
			Init();
			PrintJob.AddPrintables(printables);
			SetDefaultPageSettings();
		}

		public WorkbookPrintDocument(ISheet sheet, PrintWhat printWhat)
		{
			Init();
			PrintJob.AddSheet(sheet, printWhat);
			SetDefaultPageSettings();
		}

		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);
			if (!e.Cancel)
			{
				GetLock();
				try
				{
					_printEventArgs = e;
					PrintJob.ResetPrintedCount();
					PageSettings pageSettings = DefaultPageSettings;
					// The first item measures with DefaultPageSettings itself. The second item
					// clones it once, and that clone is rewritten from each later item's page
					// setup, so later items never change DefaultPageSettings.
					for (int copyIdx = 0; copyIdx < PrintJob.ItemCount(); copyIdx++)
					{
						PrintJob.SelectItem(copyIdx);
						if (copyIdx != 0)
						{
							if (copyIdx == 1)
							{
								pageSettings = (DefaultPageSettings.Clone() as PageSettings);
							}
							CopyPageSetupToPageSettings(PageSetupInitialized, pageSettings);
						}
						using (System.Drawing.Graphics graphics = CreateMeasurementGraphics(pageSettings))
						{
							// Pixel units make the job measure in the printer's device pixels,
							// matching the DPI-based conversions in GetPageBounds.
							graphics.PageUnit = GraphicsUnit.Pixel;
							_graphics = CreateGraphics(graphics);
							try
							{
								// Read by GetPageBounds while the job measures the selected item
								// with these graphics.
								_pageSettings = pageSettings;
								PrintJob.AddPage(Graphics);
							}
							finally
							{
								// The context is disposed after each item; the using block
								// disposes the measurement Graphics itself.
								if (_graphics != null)
								{
									((System.IDisposable)_graphics).Dispose();
								}
							}
						}
					}
					// Runs only after every item has been given measurement graphics.
					PrintJob.Begin();
					_printEventArgs = null;
				}
				finally
				{
					ReleaseLock();
				}
			}
		}

		protected override void OnEndPrint(PrintEventArgs e)
		{
			base.OnEndPrint(e);
			if (!e.Cancel)
			{
				GetLock();
				try
				{
					_printEventArgs = e;
					PrintJob.Finish();
					_printEventArgs = null;
				}
				finally
				{
					ReleaseLock();
				}
			}
		}

		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			System.Drawing.Graphics systemGraphics = e.Graphics;
			// The original unit is kept so the error page below can draw in the caller's
			// coordinates.
			GraphicsUnit systemPageUnit = systemGraphics.PageUnit;
			systemGraphics.PageUnit = GraphicsUnit.Pixel;
			if (systemGraphics.VisibleClipBounds.IsEmpty)
			{
				// Mono's printer Graphics (a PostScript page: no visible bounds, one Graphics for
				// all pages) sizes text at 96 dpi and places it in points whatever its PageUnit, so
				// its pixels are drawn as points scaled to their inches.
				systemGraphics.PageUnit = GraphicsUnit.Point;
				systemGraphics.ResetTransform();
				systemGraphics.ScaleTransform(72f / systemGraphics.DpiX, 72f / systemGraphics.DpiY);
			}
			GetLock();
			try
			{
				// Cancellation is checked under the lock, and a cancelled page draws nothing and
				// leaves HasMorePages unchanged.
				if (!e.Cancel)
				{
					_graphics = CreateGraphics(systemGraphics);
					try
					{
						_pageSettings = e.PageSettings;
						// The job paints the current page and reports whether another one follows.
						e.HasMorePages = PrintJob.AdvancePage(Graphics);
					}
					finally
					{
						if (_graphics != null)
						{
							((System.IDisposable)_graphics).Dispose();
						}
					}
				}
			}
			catch (Exception exception)
			{
				// Any failure ends the job and turns the page into an error notice. The unit and
				// transform are restored, the page is filled white, and the message is drawn
				// inside the margins.
				e.HasMorePages = false;
				systemGraphics.PageUnit = systemPageUnit;
				systemGraphics.ResetTransform();
				systemGraphics.FillRectangle(Brushes.White, e.PageBounds);
				RectangleF rectPageMargins = new RectangleF(e.MarginBounds.X, e.MarginBounds.Y, e.MarginBounds.Width, e.MarginBounds.Height);
				e.Graphics.DrawString("An error occured while printing:\n\n    " + exception.Message, new Font("Arial", 10f), Brushes.Black, rectPageMargins, GdiRenderer.MeasureStringFormat);
			}
			finally
			{
				ReleaseLock();
			}
		}

		protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e)
		{
			base.OnQueryPageSettings(e);
			if (!e.Cancel)
			{
				GetLock();
				try
				{
					_printEventArgs = e;
					// The first query copies the printer's choices into the page setup. Later
					// queries push the current print area's page setup into the settings of the
					// page about to print.
					if (!_copiedPageSettings)
					{
						CopyPageSettings(e.PageSettings);
						_copiedPageSettings = true;
					}
					else
					{
						CopyPageSetupToPageSettings(PageSetupInitialized, e.PageSettings);
					}
					_printEventArgs = null;
				}
				finally
				{
					ReleaseLock();
				}
			}
		}

		private RenderContext Graphics
		{
			get
			{
				return _graphics;
			}
		}

		private IPageSetup PageSetupInitialized
		{
			get
			{
				return PrintJob.PageSetup();
			}
		}

		private PrintArea PrintArea
		{
			get
			{
				return PrintJob.Current();
			}
		}

		private PrintJob PrintJob
		{
			get
			{
				return _printJob;
			}
		}

		/// <summary>
		/// Copies orientation, turns Color into BlackAndWhite, and maps the paper kind, with any
		/// unlisted kind becoming Default. An exception while mapping paper is swallowed, and
		/// orientation and color stay set.
		/// </summary>
		private void CopyPageSettings(PageSettings pageSettings)
		{
			IPageSetup pageSetup = PageSetupInitialized;
			pageSetup.Orientation = (pageSettings.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait);
			pageSetup.BlackAndWhite = !pageSettings.Color;
			try
			{
				PaperSize paperSize = PaperSize.Default;
				switch (pageSettings.PaperSize.Kind)
				{
				case PaperKind.Letter:
					paperSize = PaperSize.Letter;
					break;
				case PaperKind.LetterSmall:
					paperSize = PaperSize.LetterSmall;
					break;
				case PaperKind.Tabloid:
					paperSize = PaperSize.Tabloid;
					break;
				case PaperKind.Ledger:
					paperSize = PaperSize.Ledger;
					break;
				case PaperKind.Legal:
					paperSize = PaperSize.Legal;
					break;
				case PaperKind.Statement:
					paperSize = PaperSize.Statement;
					break;
				case PaperKind.Executive:
					paperSize = PaperSize.Executive;
					break;
				case PaperKind.A3:
					paperSize = PaperSize.A3;
					break;
				case PaperKind.A4:
					paperSize = PaperSize.A4;
					break;
				case PaperKind.A4Small:
					paperSize = PaperSize.A4Small;
					break;
				case PaperKind.A5:
					paperSize = PaperSize.A5;
					break;
				case PaperKind.B4:
					paperSize = PaperSize.B4;
					break;
				case PaperKind.B5:
					paperSize = PaperSize.B5;
					break;
				case PaperKind.Folio:
					paperSize = PaperSize.Folio;
					break;
				case PaperKind.Quarto:
					paperSize = PaperSize.Quarto;
					break;
				case PaperKind.Standard10x14:
					paperSize = PaperSize.TenByFourteen;
					break;
				case PaperKind.Standard11x17:
					paperSize = PaperSize.ElevenBySeventeen;
					break;
				case PaperKind.Note:
					paperSize = PaperSize.Note;
					break;
				case PaperKind.Number9Envelope:
					paperSize = PaperSize.Envelope9;
					break;
				case PaperKind.Number10Envelope:
					paperSize = PaperSize.Envelope10;
					break;
				case PaperKind.Number11Envelope:
					paperSize = PaperSize.Envelope11;
					break;
				case PaperKind.Number12Envelope:
					paperSize = PaperSize.Envelope12;
					break;
				case PaperKind.Number14Envelope:
					paperSize = PaperSize.Envelope14;
					break;
				case PaperKind.CSheet:
					paperSize = PaperSize.Csheet;
					break;
				case PaperKind.DSheet:
					paperSize = PaperSize.Dsheet;
					break;
				case PaperKind.ESheet:
					paperSize = PaperSize.Esheet;
					break;
				case PaperKind.DLEnvelope:
					paperSize = PaperSize.EnvelopeDL;
					break;
				case PaperKind.C5Envelope:
					paperSize = PaperSize.EnvelopeC5;
					break;
				case PaperKind.C3Envelope:
					paperSize = PaperSize.EnvelopeC3;
					break;
				case PaperKind.C4Envelope:
					paperSize = PaperSize.EnvelopeC4;
					break;
				case PaperKind.C6Envelope:
					paperSize = PaperSize.EnvelopeC6;
					break;
				case PaperKind.C65Envelope:
					paperSize = PaperSize.EnvelopeC65;
					break;
				case PaperKind.B4Envelope:
					paperSize = PaperSize.EnvelopeB4;
					break;
				case PaperKind.B5Envelope:
					paperSize = PaperSize.EnvelopeB5;
					break;
				case PaperKind.B6Envelope:
					paperSize = PaperSize.EnvelopeB6;
					break;
				case PaperKind.ItalyEnvelope:
					paperSize = PaperSize.EnvelopeItaly;
					break;
				case PaperKind.MonarchEnvelope:
					paperSize = PaperSize.EnvelopeMonarch;
					break;
				case PaperKind.PersonalEnvelope:
					paperSize = PaperSize.EnvelopePersonal;
					break;
				case PaperKind.USStandardFanfold:
					paperSize = PaperSize.FanfoldUS;
					break;
				case PaperKind.GermanStandardFanfold:
					paperSize = PaperSize.FanfoldStdGerman;
					break;
				case PaperKind.GermanLegalFanfold:
					paperSize = PaperSize.FanfoldLegalGerman;
					break;
				}
				pageSetup.PaperSize = paperSize;
			}
			catch
			{
			}
		}

		private void CopyPageSetupToPageSettings(IPageSetup pageSetup, PageSettings pageSettings)
		{
			// Compares by reference, so the same page setup paired with a different PageSettings
			// object still resyncs.
			if (_copiedPageSetup != pageSetup || _copiedPageSettings2 != pageSettings)
			{
				_copiedPageSetup = pageSetup;
				_copiedPageSettings2 = pageSettings;
				pageSettings.Landscape = (pageSetup.Orientation == PageOrientation.Landscape);
				pageSettings.Color = !pageSetup.BlackAndWhite;
				try
				{
					System.Drawing.Printing.PaperSize systemPaperSize = pageSettings.PaperSize;
					PaperKind newKind = systemPaperSize.Kind;
					// Default and User keep the current kind, so no paper search follows.
					switch (pageSetup.PaperSize)
					{
					case PaperSize.Letter:
						newKind = PaperKind.Letter;
						break;
					case PaperSize.LetterSmall:
						newKind = PaperKind.LetterSmall;
						break;
					case PaperSize.Tabloid:
						newKind = PaperKind.Tabloid;
						break;
					case PaperSize.Ledger:
						newKind = PaperKind.Ledger;
						break;
					case PaperSize.Legal:
						newKind = PaperKind.Legal;
						break;
					case PaperSize.Statement:
						newKind = PaperKind.Statement;
						break;
					case PaperSize.Executive:
						newKind = PaperKind.Executive;
						break;
					case PaperSize.A3:
						newKind = PaperKind.A3;
						break;
					case PaperSize.A4:
						newKind = PaperKind.A4;
						break;
					case PaperSize.A4Small:
						newKind = PaperKind.A4Small;
						break;
					case PaperSize.A5:
						newKind = PaperKind.A5;
						break;
					case PaperSize.B4:
						newKind = PaperKind.B4;
						break;
					case PaperSize.B5:
						newKind = PaperKind.B5;
						break;
					case PaperSize.Folio:
						newKind = PaperKind.Folio;
						break;
					case PaperSize.Quarto:
						newKind = PaperKind.Quarto;
						break;
					case PaperSize.TenByFourteen:
						newKind = PaperKind.Standard10x14;
						break;
					case PaperSize.ElevenBySeventeen:
						newKind = PaperKind.Standard11x17;
						break;
					case PaperSize.Note:
						newKind = PaperKind.Note;
						break;
					case PaperSize.Envelope9:
						newKind = PaperKind.Number9Envelope;
						break;
					case PaperSize.Envelope10:
						newKind = PaperKind.Number10Envelope;
						break;
					case PaperSize.Envelope11:
						newKind = PaperKind.Number11Envelope;
						break;
					case PaperSize.Envelope12:
						newKind = PaperKind.Number12Envelope;
						break;
					case PaperSize.Envelope14:
						newKind = PaperKind.Number14Envelope;
						break;
					case PaperSize.Csheet:
						newKind = PaperKind.CSheet;
						break;
					case PaperSize.Dsheet:
						newKind = PaperKind.DSheet;
						break;
					case PaperSize.Esheet:
						newKind = PaperKind.ESheet;
						break;
					case PaperSize.EnvelopeDL:
						newKind = PaperKind.DLEnvelope;
						break;
					case PaperSize.EnvelopeC5:
						newKind = PaperKind.C5Envelope;
						break;
					case PaperSize.EnvelopeC3:
						newKind = PaperKind.C3Envelope;
						break;
					case PaperSize.EnvelopeC4:
						newKind = PaperKind.C4Envelope;
						break;
					case PaperSize.EnvelopeC6:
						newKind = PaperKind.C6Envelope;
						break;
					case PaperSize.EnvelopeC65:
						newKind = PaperKind.C65Envelope;
						break;
					case PaperSize.EnvelopeB4:
						newKind = PaperKind.B4Envelope;
						break;
					case PaperSize.EnvelopeB5:
						newKind = PaperKind.B5Envelope;
						break;
					case PaperSize.EnvelopeB6:
						newKind = PaperKind.B6Envelope;
						break;
					case PaperSize.EnvelopeItaly:
						newKind = PaperKind.ItalyEnvelope;
						break;
					case PaperSize.EnvelopeMonarch:
						newKind = PaperKind.MonarchEnvelope;
						break;
					case PaperSize.EnvelopePersonal:
						newKind = PaperKind.PersonalEnvelope;
						break;
					case PaperSize.FanfoldUS:
						newKind = PaperKind.USStandardFanfold;
						break;
					case PaperSize.FanfoldStdGerman:
						newKind = PaperKind.GermanStandardFanfold;
						break;
					case PaperSize.FanfoldLegalGerman:
						newKind = PaperKind.GermanLegalFanfold;
						break;
					case PaperSize.Default:
						break;
					case PaperSize.User:
						break;
					}
					if (systemPaperSize.Kind != newKind)
					{
						// Scans the printer's paper sizes without breaking, so the last entry of
						// the wanted kind wins. If none matches, the paper stays as it was.
						PrinterSettings.PaperSizeCollection systemPaperSizes = PrinterSettings.PaperSizes;
						int paperSizeIdx = 0;
						while (paperSizeIdx < systemPaperSizes.Count)
						{
							System.Drawing.Printing.PaperSize o = systemPaperSizes[paperSizeIdx];
							if (o.Kind == newKind)
							{
								pageSettings.PaperSize = o;
							}
							paperSizeIdx++;
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// The printer's measurement graphics. A runtime without them (Mono throws
		/// NotImplementedException) measures on a bitmap's graphics at the screen resolution, and
		/// the printer draws at that resolution too: Mono makes the printer's Graphics from
		/// DefaultPageSettings (the first area's settings) at their printer resolution.
		/// </summary>
		private System.Drawing.Graphics CreateMeasurementGraphics(PageSettings pageSettings)
		{
			try
			{
				return PrinterSettings.CreateMeasurementGraphics(pageSettings);
			}
			catch (NotImplementedException)
			{
				System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));
				pageSettings.PrinterResolution = new PrinterResolution { Kind = PrinterResolutionKind.Custom, X = (int)graphics.DpiX, Y = (int)graphics.DpiY };
				return graphics;
			}
		}

		/// <summary>
		/// Builds a new context the same way RefreshGraphics reinitializes one: current area's
		/// sheet and zoom, formulas off, printing on, and black-and-white from its page setup.
		/// </summary>
		private GraphicsContext CreateGraphics(System.Drawing.Graphics systemGraphics)
		{
			PrintArea printArea = PrintArea;
			IPageSetup pageSetup = PageSetupInitialized;
			GraphicsContext v = new GraphicsContext();
			GdiRenderer coreGraphics = new GdiRenderer();
			coreGraphics.InitializeFor(printArea.GetSheetInternal(), systemGraphics, false, printArea.get_Zoom());
			v.Initialize(systemGraphics, coreGraphics, true, pageSetup.BlackAndWhite, false);
			return v;
		}

		private void GetLock()
		{
			// The lock is taken through the current print area's workbook set, so a current area
			// must be available from the job.
			PrintArea.get_WorkbookSet().GetLock();
		}

		private void ReleaseLock()
		{
			PrintArea.get_WorkbookSet().ReleaseLock();
		}

		private void Init()
		{
			_printJob = new PrintJob(this);
		}

		private void SetDefaultPageSettings()
		{
			// Also records this pair in the sync cache, so an identical later call is skipped.
			IPageSetup pageSetup = PrintJob.First().get_PageSetup();
			CopyPageSetupToPageSettings(pageSetup, DefaultPageSettings);
		}
	}
}
