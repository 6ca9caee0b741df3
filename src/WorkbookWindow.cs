/*
 * An MDI child form that hosts one view of a workbook and exposes its active cell, sheet, workbook
 * and selections through IWorkbookView. The constructor builds the hosted control, either a custom
 * view from the designer's data store or a standard WorkbookView, and the form then keeps that
 * control sized to its client area. Closing is coordinated with the parent designer. The last
 * window on a workbook closes the workbook itself, while closing one of several windows makes the
 * designer rebuild its window list after the form is gone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

internal class WorkbookWindow : Form, IWorkbookView
{
	#region Private Members

	private WorkbookDesigner	workbookDesigner			= null;
	private IApplicationWindow	iworkbookwindow				= null;
    private Control             control                     = null;
	/// <summary>
	/// Set while one of several windows on a workbook is closing, so FormClosed knows to refresh
	/// the designer's window list.
	/// </summary>
	private bool				windowStateChanged			= false;
	/// <summary>
	/// Set when the form has closed and reported by IWorkbookView.IsClosed.
	/// </summary>
	private bool				closed						= false;
	private bool				isActive					= false;
	#endregion

	#region Constructors
	internal WorkbookWindow(WorkbookDesigner workbookDesigner, IWorkbook workbook) : base()
	{
		this.workbookDesigner = workbookDesigner;
		this.Name = "WorkbookWindow";
		this.MdiParent = workbookDesigner;
		this.Size = new Size(0,0);
		this.Text = workbook.FullName;
		this.Activated += new EventHandler(WorkbookWindow_Activated);
		this.Deactivate += new EventHandler(WorkbookWindow_Deactivate);
		this.FormClosing += new FormClosingEventHandler(WorkbookWindow_FormClosing); 
		this.FormClosed += new FormClosedEventHandler(WorkbookWindow_FormClosed);
		this.Resize += new EventHandler(WorkbookWindow_Resize);
		this.Shown += new EventHandler(WorkbookWindow_Shown);
		this.SuspendLayout();
        this.CreateWorkbookView(workbook);
		this.ResumeLayout(false);
	}

	#endregion

	#region Public Interface

	internal IRange GetActiveRange()
	{
		return this.GetView().ActiveCell;
	}

	internal ISheet GetActiveSheet()
	{
		return this.GetView().ActiveSheet;
	}

	internal IWorkbook GetActiveWorkbook()
	{
		return this.GetView().ActiveWorkbook;
	}

	internal IWorksheet GetActiveWorksheet()
	{
		return this.GetView().ActiveWorksheet;
	}

	internal IRange GetRangeSelection()
	{
		return this.GetView().RangeSelection;
	}

	internal IShapeRange GetShapeSelection()
	{
		return this.GetView().ShapeSelection;
	}

	internal IApplicationWindow GetView()
	{
		return this.iworkbookwindow;
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose (disposing);
	}

	#endregion

	#region IWorkbookView Members

    /// <summary>
    /// The explicit interface members forward to the internal accessors and form methods.
    /// </summary>
    IRange IWorkbookView.ExposeActiveRange()
    {
        return this.GetActiveRange();
    }

    ISheet IWorkbookView.ExposeActiveSheet()
    {
        return this.GetActiveSheet();
    }

    IWorkbook IWorkbookView.ExposeActiveWorkbook()
    {
        return this.GetActiveWorkbook();
    }

    IWorksheet IWorkbookView.ExposeActiveWorksheet()
    {
        return this.GetActiveWorksheet();
    }

    IRange IWorkbookView.ExposeRangeSelection()
    {
        return this.GetRangeSelection();
    }

    IShapeRange IWorkbookView.ExposeShapeSelection()
    {
        return this.GetShapeSelection();
    }

	bool IWorkbookView.IsClosed()
	{
		return this.closed;
	}

    IApplicationWindow IWorkbookView.ExposeView()
    {
        return this.GetView();
    }

	void IWorkbookView.Activate()
	{
		this.Activate();
	}

	void IWorkbookView.Close()
	{
		this.Close();
	}

	#endregion

	#region Private Implementation

	/// <summary>
	/// True when the view interface and the hosted control are one object, as with the WorkbookView
	/// fallback.
	/// </summary>
	private bool IsWorkbookView
	{
        get {return this.GetView() == this.Control;}
	}

	private Control Control
	{
		get {return this.control;}
	}

	private WorkbookSetContext UIManager
	{
		get {return this.workbookDesigner.UIManager;}
	}

	/// <summary>
	/// Creates a custom view control when the designer's control type asks for one,
	/// otherwise a standard WorkbookView.
	/// </summary>
	/// <param name="workbook"></param>
    private void CreateWorkbookView(IWorkbook workbook)
    {
        object temp = null;
        try
        {
            // Only the Dot control type asks for a custom view. If creating it throws, the
            // designer's control type is set to Stripe and the standard view is used.
            Pattern2 currentControlType = this.workbookDesigner.ControlType;
            if (currentControlType == Pattern2.Dot)
                this.UIManager.GetDataStoreHolder().CreateDesigner(currentControlType, true, workbook, out this.iworkbookwindow, out temp);
        }
        catch
        {
            this.workbookDesigner.ControlType = Pattern2.Stripe;
        }
        // A null control means no custom view was made, whether it was not requested, failed or
        // returned null. In that case a WorkbookView serves as both the view and the control.
        if (temp == null)
        {
            SpreadsheetGear.Windows.Forms.WorkbookView v = new SpreadsheetGear.Windows.Forms.WorkbookView(workbook);
            this.iworkbookwindow = v;
            temp = v;
        }

        this.control = temp as Control;
        this.Control.Name = "workbookView";
        this.Control.TabIndex = 0;
        this.GetView().AllowWorkbookDesigner = false;
        this.GetView().SetDoubleClickOnShape(false);
        this.Controls.Add(this.Control);
    }

    private void WorkbookWindow_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Pending notifications block closing entirely.
		if (this.UIManager.HasPendingNotifications())
		{
			e.Cancel = true;
		}
		else 
		{
			// When the MDI parent itself is closing, the per-workbook handling is skipped.
			if (e.CloseReason != CloseReason.MdiFormClosing)
			{
				IWorkbook workbook = this.GetActiveWorkbook();
				List<IWorkbookView> wws = this.workbookDesigner.GetWindows(workbook);
				if (wws.Count == 1)
				{
					// This is the workbook's last window, so closing it closes the workbook, and a
					// false result from CloseWorkbook keeps the window open.
					e.Cancel = !UIManager.CloseWorkbook(workbook);
				}
				else if (wws.Count > 1)
				{
					this.windowStateChanged = true;
				}
			}
		}
	}

	private void WorkbookWindow_FormClosed(object sender, FormClosedEventArgs e)
	{
		this.closed = true;

		if (this.windowStateChanged) 
		{
			this.windowStateChanged = false;
			// The window list is rebuilt under the designer's lock, which is released in finally
			// even if the refresh throws.
			this.workbookDesigner.GetLock();
			try 
			{
				this.workbookDesigner.InvalidateWindows();
				this.workbookDesigner.ValidateWindows();
			} 
			finally 	
			{
				this.workbookDesigner.ReleaseLock();
			}
		}
	}
	
	private void WorkbookWindow_Activated(object sender, EventArgs e)
	{
		this.isActive = true;
	}

	private void WorkbookWindow_Deactivate(object sender, EventArgs e)
	{
		this.isActive = false;
	}
	
	private void WorkbookWindow_Resize(object sender, EventArgs e)
	{
		this.SetControlSizeAndLocation();
		// Only the active window saves its window state to the settings.
		if (this.isActive)
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.WorkbookWindowWindowState = this.WindowState;
	}

	private void WorkbookWindow_Shown(object sender, EventArgs e)
	{
		this.SetControlSizeAndLocation();
		this.GetView().UpdateTitleBar();
	}

	private void SetControlSizeAndLocation()
   {
	   // A maximized standard view is pushed 2 pixels past each edge. For example, a client area
	   // of 800 by 600 gives bounds (-2, -2, 804, 604).
	   int borderWidth = (this.IsWorkbookView && this.WindowState == FormWindowState.Maximized) ? 2 : 0;
	   int x = -borderWidth;
	   int y = -borderWidth;
	   int width = this.ClientRectangle.Width + borderWidth * 2;
	   int height = this.ClientRectangle.Height + borderWidth * 2;
	   this.Control.SetBounds(x, y, width, height);
   }
	#endregion
}
