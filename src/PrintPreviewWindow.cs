/*
 * A print preview dialog that remembers its layout between openings. Page columns, rows and zoom
 * are kept in static fields, so they last only for the process. Window location, size and state go
 * into application settings. Settings are restored on Load and captured on FormClosed. Location
 * and size are recorded as they change, but only while the window is in the normal state, so
 * maximized or minimized bounds are not stored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class PrintPreviewWindow : PrintPreviewDialog
{
    internal PrintPreviewWindow()
    {
        // A manual start position lets RestoreSettings place the window itself.
        this.StartPosition = FormStartPosition.Manual;
        this.Text = "Print Preview";
        this.FormClosed += this.PrintPreviewWindow_FormClosed;
        this.Load += this.PrintPreviewWindow_Load;
        this.LocationChanged += this.PrintPreviewWindow_LocationChanged;
        this.SizeChanged += this.PrintPreviewWindow_SizeChanged;
    }

    protected override bool ProcessDialogKey(Keys keyData)
    {
        bool handled = false;
        if (keyData == Keys.Escape)
        {
            this.Close();
            handled = true;
        }
        // Escape closes the dialog and is reported as handled; every other key goes to the base
        // handling.
        return handled || base.ProcessDialogKey(keyData);
    }

    private void RestoreSettings()
    {
        PrintPreviewControl printPreviewControl = this.PrintPreviewControl;
        printPreviewControl.Columns = columns;
        printPreviewControl.Rows = rows;
        printPreviewControl.AutoZoom = autoZoom;
        // Zoom is set only when auto-zoom is off, because setting PrintPreviewControl.Zoom turns
        // AutoZoom off.
        if (!autoZoom)
        {
            printPreviewControl.Zoom = zoom;
        }
        ControlHelper.RestoreWindowPlacement(this, SpreadsheetGear.Windows.Forms.Properties.Settings.Default.PrintPreviewLocation, SpreadsheetGear.Windows.Forms.Properties.Settings.Default.PrintPreviewSize, new Size(720, 540), SpreadsheetGear.Windows.Forms.Properties.Settings.Default.PrintPreviewWindowState);
    }

    private void SaveSettings()
    {
        // Any exception from reading the control or saving the settings is swallowed, so closing
        // the window goes ahead.
        try
        {
            PrintPreviewControl printPreviewControl = this.PrintPreviewControl;
            columns = printPreviewControl.Columns;
            rows = printPreviewControl.Rows;
            zoom = printPreviewControl.Zoom;
            autoZoom = printPreviewControl.AutoZoom;
            SpreadsheetGear.Windows.Forms.Properties.Settings.Default.PrintPreviewWindowState = this.WindowState;
            SpreadsheetGear.Windows.Forms.Properties.Settings.Default.Save();
        }
        catch
        {
        }
    }

    private void PrintPreviewWindow_FormClosed(object sender, FormClosedEventArgs e)
    {
        this.SaveSettings();
    }

    private void PrintPreviewWindow_Load(object sender, EventArgs e)
    {
        this.RestoreSettings();
    }

    private void PrintPreviewWindow_LocationChanged(object sender, EventArgs e)
    {
        if (this.WindowState == FormWindowState.Normal)
        {
            SpreadsheetGear.Windows.Forms.Properties.Settings.Default.PrintPreviewLocation = this.Location;
        }
    }

    private void PrintPreviewWindow_SizeChanged(object sender, EventArgs e)
    {
        if (this.WindowState == FormWindowState.Normal)
        {
            SpreadsheetGear.Windows.Forms.Properties.Settings.Default.PrintPreviewSize = this.Size;
        }
    }

    /// <summary>
    /// These are static, so every preview window shares them and they reset when the process ends.
    /// The defaults are one page across, one page down, with auto-zoom on.
    /// </summary>
    private static int columns = 1;

    private static int rows = 1;

    private static double zoom = 1.0;

    private static bool autoZoom = true;
}
