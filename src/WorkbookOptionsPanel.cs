/*
 * Shows and edits one workbook's settings in a Windows Forms panel: sheet tabs and scrollbars,
 * precision as displayed, saving link values, structure protection, a file password, and how
 * drawing objects are shown. SetWorkbook stores the workbook, and Apply copies its current values
 * into the controls. Every control's CheckedChanged event goes to one handler that forwards the
 * sender to HandleAction, and OnAction picks its branch by comparing its sender against each
 * control. Precision and structure protection go through commands, and the checkbox is reset from
 * the workbook when a command fails.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

internal class WorkbookOptionsPanel : OptionsPanelBase
{
	/// <summary>
	/// Apply, OnAction and the window-info helpers use this without a null check, so it must be set
	/// through SetWorkbook before they run; only GetTitle tolerates null.
	/// </summary>
	private SpreadsheetGear.IWorkbook workbook;

	private IContainer components;

	private CheckBox checkBoxSheetTabs;

	private CheckBox checkBoxHorzScrollbar;

	private CheckBox checkBoxVertScrollbar;

	private CheckBox checkBoxSaveLinkValues;

	private CheckBox checkBoxPrecisionAsDisplayed;

	private RadioButton radioButtonDisplayPlaceholders;

	private RadioButton radioButtonHideShapes;

	private RadioButton radioButtonDisplayShapes;

	private CheckBox checkBoxProtectStructure;

	private CheckBox checkBoxFilePassword;

	private TableLayoutPanel tableLayoutPanelMain;

	private TableLayoutPanel tableLayoutPanelProtection;

	private TableLayoutPanel tableLayoutPanelObjects;

	private TableLayoutPanel tableLayoutPanelWindowInfo;

	private TableLayoutPanel tableLayoutPanelCalculation;

	private LineLabel lineLabelCalculation;

	private LineLabel lineLabelProtection;

	private LineLabel lineLabelShapes;

	private LineLabel lineLabelWindowOptions;

	/// <summary>
	/// Passes a null context to the internal constructor.
	/// </summary>
	public WorkbookOptionsPanel()
		: this(null)
	{
	}

	internal WorkbookOptionsPanel(WorkbookSetContext context)
		: base(context)
	{
		InitializeComponent();
	}

	internal void SetWorkbook(SpreadsheetGear.IWorkbook value)
	{
		workbook = value;
		// Runs after the assignment, so the base class sees the new workbook.
		base.RunGuarded();
	}

	internal override void Apply()
	{
		checkBoxSheetTabs.Checked = GetWindowInfo().DisplayWorkbookTabs;
		checkBoxHorzScrollbar.Checked = GetWindowInfo().DisplayHorizontalScrollBar;
		checkBoxVertScrollbar.Checked = GetWindowInfo().DisplayVerticalScrollBar;
		checkBoxPrecisionAsDisplayed.Checked = workbook.PrecisionAsDisplayed;
		checkBoxSaveLinkValues.Checked = workbook.SaveLinkValues;
		checkBoxProtectStructure.Checked = workbook.ProtectStructure;
		// Checked whenever RecordSource.NotEquals reports the workbook's encryptionKey as
		// different from null.
		checkBoxFilePassword.Checked = RecordSource.NotEquals(GetWorkbook2().encryptionKey, null);
		// A value matching none of the three cases leaves the radio buttons as they were.
		switch (workbook.DisplayDrawingObjects)
		{
		case SpreadsheetGear.DisplayDrawingObjects.DisplayShapes:
			radioButtonDisplayShapes.Checked = true;
			break;
		case SpreadsheetGear.DisplayDrawingObjects.Placeholders:
			radioButtonDisplayPlaceholders.Checked = true;
			break;
		case SpreadsheetGear.DisplayDrawingObjects.Hide:
			radioButtonHideShapes.Checked = true;
			break;
		}
	}

	internal override void OnAction(object sender)
	{
		if (sender == checkBoxSheetTabs)
		{
			GetWindowInfo().DisplayWorkbookTabs = checkBoxSheetTabs.Checked;
			// GetActiveWindowInfo returns null when the workbook has no window or when the active
			// window info is the same object as the workbook's, so the copy runs only for a
			// distinct object.
			SpreadsheetGear.IWorkbookWindowInfo workbookWindowInfo = GetActiveWindowInfo();
			if (workbookWindowInfo != null)
			{
				workbookWindowInfo.DisplayWorkbookTabs = GetWindowInfo().DisplayWorkbookTabs;
			}
		}
		else if (sender == checkBoxHorzScrollbar)
		{
			GetWindowInfo().DisplayHorizontalScrollBar = checkBoxHorzScrollbar.Checked;
			SpreadsheetGear.IWorkbookWindowInfo workbookWindowInfo2 = GetActiveWindowInfo();
			if (workbookWindowInfo2 != null)
			{
				workbookWindowInfo2.DisplayHorizontalScrollBar = GetWindowInfo().DisplayHorizontalScrollBar;
			}
		}
		else if (sender == checkBoxVertScrollbar)
		{
			GetWindowInfo().DisplayVerticalScrollBar = checkBoxVertScrollbar.Checked;
			SpreadsheetGear.IWorkbookWindowInfo workbookWindowInfo3 = GetActiveWindowInfo();
			if (workbookWindowInfo3 != null)
			{
				workbookWindowInfo3.DisplayVerticalScrollBar = GetWindowInfo().DisplayVerticalScrollBar;
			}
		}
		else if (sender == checkBoxPrecisionAsDisplayed)
		{
			SpreadsheetGear.Commands.Command command = new WorkbookCommand.PrecisionAsDisplayedCommand(workbook, checkBoxPrecisionAsDisplayed.Checked);
			if (!ExecuteCommand(command))
			{
				checkBoxPrecisionAsDisplayed.Checked = workbook.PrecisionAsDisplayed;
			}
		}
		else if (sender == checkBoxSaveLinkValues)
		{
			// Written straight to the workbook, with no command and no failure path.
			workbook.SaveLinkValues = checkBoxSaveLinkValues.Checked;
		}
		else if (sender == checkBoxProtectStructure)
		{
			// Passes the current ProtectWindows value, so only the structure flag changes.
			SpreadsheetGear.Commands.Command command2 = new WorkbookCommand.ProtectWorkbookCommand(workbook, checkBoxProtectStructure.Checked, workbook.ProtectWindows);
			if (!ExecuteCommand(command2))
			{
				checkBoxProtectStructure.Checked = workbook.ProtectStructure;
			}
		}
		else if (sender == checkBoxFilePassword)
		{
			// With an existing key, the dialog asks for that password without confirmation, and
			// OnPasswordRequest checks it. On OK, pwd then stays null. Without a key, a new
			// RecordSource is built only if the dialog holds a value.
			bool hasPassword = RecordSource.NotEquals(GetWorkbook2().encryptionKey, null);
			PasswordDialog inputDialog = new PasswordDialog();
			if (hasPassword)
			{
				inputDialog.SetPrompt("&Password to unprotect workbook:");
				inputDialog.SetConfirmationRequired(false);
				inputDialog.SetPasswordHandler(OnPasswordRequest);
			}
			else
			{
				inputDialog.SetPrompt("&Password to open workbook:");
			}
			ControlHelper.ShowModal(GetContext(), null, inputDialog);
			if (inputDialog.DialogResult == DialogResult.OK)
			{
				RecordSource pwd = null;
				if (!hasPassword && inputDialog.HasValue())
				{
					pwd = new RecordSource(inputDialog.GetValue());
				}
				GetWorkbook2().SetLinkState(pwd);
			}
			inputDialog.Release();
			// Resyncs the checkbox from the stored key after any outcome. For example, if the
			// dialog is cancelled, the box returns to its former state.
			SetUpdating(true);
			checkBoxFilePassword.Checked = RecordSource.NotEquals(GetWorkbook2().encryptionKey, null);
			SetUpdating(false);
		}
		else if (sender == radioButtonDisplayShapes || sender == radioButtonHideShapes || sender == radioButtonDisplayPlaceholders)
		{
			// Each radio change raises events for the unchecked and the checked button, and both
			// write the value of whichever is now checked.
			if (radioButtonDisplayShapes.Checked)
			{
				workbook.DisplayDrawingObjects = SpreadsheetGear.DisplayDrawingObjects.DisplayShapes;
			}
			else if (radioButtonHideShapes.Checked)
			{
				workbook.DisplayDrawingObjects = SpreadsheetGear.DisplayDrawingObjects.Hide;
			}
			else if (radioButtonDisplayPlaceholders.Checked)
			{
				workbook.DisplayDrawingObjects = SpreadsheetGear.DisplayDrawingObjects.Placeholders;
			}
		}
	}

	private void OnPasswordRequest(object sender, PasswordEventArgs e)
	{
		// Cancels when a RecordSource built from the typed password is not Equal to the stored
		// encryptionKey.
		e.Cancel = !object.Equals(new RecordSource(e.ReadPassword()), GetWorkbook2().encryptionKey);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override string GetTitle()
	{
		string name = null;
		if (workbook != null)
		{
			name = workbook.Name;
		}
		// With no workbook, name stays null and the interpolation inserts nothing.
		return $"Select workbook options, or right click {name} for available actions";
	}

	/// <summary>
	/// Wired to every checkbox and radio button, not only the structure checkbox.
	/// </summary>
	private void checkBoxProtectStructure_CheckedChanged(object sender, EventArgs e)
	{
		HandleAction(sender);
	}

	[System.Runtime.CompilerServices.SpecialName]
	private SpreadsheetGear.IWorkbookWindowInfo GetWindowInfo()
	{
		return workbook.WindowInfo;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private Workbook2 GetWorkbook2()
	{
		// Throws InvalidCastException if the workbook is not a Workbook2.
		return (Workbook2)workbook;
	}

	private SpreadsheetGear.IWorkbookWindowInfo GetActiveWindowInfo()
	{
		IApplicationWindow window = GetContext().GetWorkbookState().GetWindow(workbook);
		if (window != null)
		{
			SpreadsheetGear.IWorkbookWindowInfo result = window.ActiveWorkbookWindowInfo;
			// This is a reference comparison.
			if (result != GetWindowInfo())
			{
				return result;
			}
		}
		return null;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The main table has 11 rows. Rows 2, 5 and 8 are fixed 10-pixel spacers, and each section
	/// places its label above its inner table: rows 0 and 1, 3 and 4, 6 and 7, and 9 and 10.
	/// </summary>
	private void InitializeComponent()
	{
		this.checkBoxSheetTabs = new System.Windows.Forms.CheckBox();
		this.checkBoxHorzScrollbar = new System.Windows.Forms.CheckBox();
		this.checkBoxVertScrollbar = new System.Windows.Forms.CheckBox();
		this.tableLayoutPanelWindowInfo = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelCalculation = new System.Windows.Forms.TableLayoutPanel();
		this.checkBoxPrecisionAsDisplayed = new System.Windows.Forms.CheckBox();
		this.checkBoxSaveLinkValues = new System.Windows.Forms.CheckBox();
		this.tableLayoutPanelObjects = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonDisplayShapes = new System.Windows.Forms.RadioButton();
		this.radioButtonHideShapes = new System.Windows.Forms.RadioButton();
		this.radioButtonDisplayPlaceholders = new System.Windows.Forms.RadioButton();
		this.tableLayoutPanelProtection = new System.Windows.Forms.TableLayoutPanel();
		this.checkBoxFilePassword = new System.Windows.Forms.CheckBox();
		this.checkBoxProtectStructure = new System.Windows.Forms.CheckBox();
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.lineLabelCalculation = new LineLabel();
		this.lineLabelProtection = new LineLabel();
		this.lineLabelShapes = new LineLabel();
		this.lineLabelWindowOptions = new LineLabel();
		this.tableLayoutPanelWindowInfo.SuspendLayout();
		this.tableLayoutPanelCalculation.SuspendLayout();
		this.tableLayoutPanelObjects.SuspendLayout();
		this.tableLayoutPanelProtection.SuspendLayout();
		this.tableLayoutPanelMain.SuspendLayout();
		base.SuspendLayout();
		this.checkBoxSheetTabs.AutoSize = true;
		this.checkBoxSheetTabs.Location = new System.Drawing.Point(3, 3);
		this.checkBoxSheetTabs.Name = "checkBoxSheetTabs";
		this.checkBoxSheetTabs.Size = new System.Drawing.Size(77, 17);
		this.checkBoxSheetTabs.TabIndex = 0;
		this.checkBoxSheetTabs.Text = "Sheet &tabs";
		this.checkBoxSheetTabs.UseVisualStyleBackColor = true;
		this.checkBoxSheetTabs.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.checkBoxHorzScrollbar.AutoSize = true;
		this.checkBoxHorzScrollbar.Location = new System.Drawing.Point(86, 3);
		this.checkBoxHorzScrollbar.Name = "checkBoxHorzScrollbar";
		this.checkBoxHorzScrollbar.Size = new System.Drawing.Size(115, 17);
		this.checkBoxHorzScrollbar.TabIndex = 1;
		this.checkBoxHorzScrollbar.Text = "&Horizontal scrollbar";
		this.checkBoxHorzScrollbar.UseVisualStyleBackColor = true;
		this.checkBoxHorzScrollbar.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.checkBoxVertScrollbar.AutoSize = true;
		this.checkBoxVertScrollbar.Location = new System.Drawing.Point(207, 3);
		this.checkBoxVertScrollbar.Name = "checkBoxVertScrollbar";
		this.checkBoxVertScrollbar.Size = new System.Drawing.Size(103, 17);
		this.checkBoxVertScrollbar.TabIndex = 2;
		this.checkBoxVertScrollbar.Text = "&Vertical scrollbar";
		this.checkBoxVertScrollbar.UseVisualStyleBackColor = true;
		this.checkBoxVertScrollbar.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.tableLayoutPanelWindowInfo.AutoSize = true;
		this.tableLayoutPanelWindowInfo.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelWindowInfo.ColumnCount = 3;
		this.tableLayoutPanelWindowInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelWindowInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelWindowInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelWindowInfo.Controls.Add(this.checkBoxSheetTabs, 0, 0);
		this.tableLayoutPanelWindowInfo.Controls.Add(this.checkBoxHorzScrollbar, 1, 0);
		this.tableLayoutPanelWindowInfo.Controls.Add(this.checkBoxVertScrollbar, 2, 0);
		this.tableLayoutPanelWindowInfo.Location = new System.Drawing.Point(11, 89);
		this.tableLayoutPanelWindowInfo.Name = "tableLayoutPanelWindowInfo";
		this.tableLayoutPanelWindowInfo.RowCount = 1;
		this.tableLayoutPanelWindowInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelWindowInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23f));
		this.tableLayoutPanelWindowInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23f));
		this.tableLayoutPanelWindowInfo.Size = new System.Drawing.Size(313, 23);
		this.tableLayoutPanelWindowInfo.TabIndex = 3;
		this.tableLayoutPanelCalculation.AutoSize = true;
		this.tableLayoutPanelCalculation.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelCalculation.ColumnCount = 2;
		this.tableLayoutPanelCalculation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCalculation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCalculation.Controls.Add(this.checkBoxPrecisionAsDisplayed, 0, 0);
		this.tableLayoutPanelCalculation.Controls.Add(this.checkBoxSaveLinkValues, 1, 0);
		this.tableLayoutPanelCalculation.Location = new System.Drawing.Point(11, 29);
		this.tableLayoutPanelCalculation.Name = "tableLayoutPanelCalculation";
		this.tableLayoutPanelCalculation.RowCount = 1;
		this.tableLayoutPanelCalculation.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelCalculation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23f));
		this.tableLayoutPanelCalculation.Size = new System.Drawing.Size(246, 23);
		this.tableLayoutPanelCalculation.TabIndex = 1;
		this.checkBoxPrecisionAsDisplayed.AutoSize = true;
		this.checkBoxPrecisionAsDisplayed.Location = new System.Drawing.Point(3, 3);
		this.checkBoxPrecisionAsDisplayed.Name = "checkBoxPrecisionAsDisplayed";
		this.checkBoxPrecisionAsDisplayed.Size = new System.Drawing.Size(130, 17);
		this.checkBoxPrecisionAsDisplayed.TabIndex = 0;
		this.checkBoxPrecisionAsDisplayed.Text = "&Precision as displayed";
		this.checkBoxPrecisionAsDisplayed.UseVisualStyleBackColor = true;
		this.checkBoxPrecisionAsDisplayed.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.checkBoxSaveLinkValues.AutoSize = true;
		this.checkBoxSaveLinkValues.Location = new System.Drawing.Point(139, 3);
		this.checkBoxSaveLinkValues.Name = "checkBoxSaveLinkValues";
		this.checkBoxSaveLinkValues.Size = new System.Drawing.Size(104, 17);
		this.checkBoxSaveLinkValues.TabIndex = 2;
		this.checkBoxSaveLinkValues.Text = "Save &link values";
		this.checkBoxSaveLinkValues.UseVisualStyleBackColor = true;
		this.checkBoxSaveLinkValues.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.tableLayoutPanelObjects.AutoSize = true;
		this.tableLayoutPanelObjects.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelObjects.ColumnCount = 3;
		this.tableLayoutPanelObjects.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelObjects.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelObjects.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelObjects.Controls.Add(this.radioButtonDisplayShapes, 0, 0);
		this.tableLayoutPanelObjects.Controls.Add(this.radioButtonHideShapes, 1, 0);
		this.tableLayoutPanelObjects.Controls.Add(this.radioButtonDisplayPlaceholders, 2, 0);
		this.tableLayoutPanelObjects.Location = new System.Drawing.Point(11, 209);
		this.tableLayoutPanelObjects.Name = "tableLayoutPanelObjects";
		this.tableLayoutPanelObjects.RowCount = 1;
		this.tableLayoutPanelObjects.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelObjects.Size = new System.Drawing.Size(276, 23);
		this.tableLayoutPanelObjects.TabIndex = 7;
		this.radioButtonDisplayShapes.AutoSize = true;
		this.radioButtonDisplayShapes.Location = new System.Drawing.Point(3, 3);
		this.radioButtonDisplayShapes.Name = "radioButtonDisplayShapes";
		this.radioButtonDisplayShapes.Size = new System.Drawing.Size(96, 17);
		this.radioButtonDisplayShapes.TabIndex = 0;
		this.radioButtonDisplayShapes.TabStop = true;
		this.radioButtonDisplayShapes.Text = "Display &shapes";
		this.radioButtonDisplayShapes.UseVisualStyleBackColor = true;
		this.radioButtonDisplayShapes.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.radioButtonHideShapes.AutoSize = true;
		this.radioButtonHideShapes.Location = new System.Drawing.Point(105, 3);
		this.radioButtonHideShapes.Name = "radioButtonHideShapes";
		this.radioButtonHideShapes.Size = new System.Drawing.Size(47, 17);
		this.radioButtonHideShapes.TabIndex = 1;
		this.radioButtonHideShapes.TabStop = true;
		this.radioButtonHideShapes.Text = "H&ide";
		this.radioButtonHideShapes.UseVisualStyleBackColor = true;
		this.radioButtonHideShapes.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.radioButtonDisplayPlaceholders.AutoSize = true;
		this.radioButtonDisplayPlaceholders.Location = new System.Drawing.Point(158, 3);
		this.radioButtonDisplayPlaceholders.Name = "radioButtonDisplayPlaceholders";
		this.radioButtonDisplayPlaceholders.Size = new System.Drawing.Size(115, 17);
		this.radioButtonDisplayPlaceholders.TabIndex = 2;
		this.radioButtonDisplayPlaceholders.TabStop = true;
		this.radioButtonDisplayPlaceholders.Text = "Show pl&aceholders";
		this.radioButtonDisplayPlaceholders.UseVisualStyleBackColor = true;
		this.radioButtonDisplayPlaceholders.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.tableLayoutPanelProtection.AutoSize = true;
		this.tableLayoutPanelProtection.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelProtection.ColumnCount = 2;
		this.tableLayoutPanelProtection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelProtection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelProtection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelProtection.Controls.Add(this.checkBoxFilePassword, 1, 0);
		this.tableLayoutPanelProtection.Controls.Add(this.checkBoxProtectStructure, 0, 0);
		this.tableLayoutPanelProtection.Location = new System.Drawing.Point(11, 149);
		this.tableLayoutPanelProtection.Name = "tableLayoutPanelProtection";
		this.tableLayoutPanelProtection.RowCount = 1;
		this.tableLayoutPanelProtection.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelProtection.Size = new System.Drawing.Size(206, 23);
		this.tableLayoutPanelProtection.TabIndex = 5;
		this.checkBoxFilePassword.AutoSize = true;
		this.checkBoxFilePassword.Location = new System.Drawing.Point(113, 3);
		this.checkBoxFilePassword.Name = "checkBoxFilePassword";
		this.checkBoxFilePassword.Size = new System.Drawing.Size(90, 17);
		this.checkBoxFilePassword.TabIndex = 1;
		this.checkBoxFilePassword.Text = "&File password";
		this.checkBoxFilePassword.UseVisualStyleBackColor = true;
		this.checkBoxFilePassword.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.checkBoxProtectStructure.AutoSize = true;
		this.checkBoxProtectStructure.Location = new System.Drawing.Point(3, 3);
		this.checkBoxProtectStructure.Name = "checkBoxProtectStructure";
		this.checkBoxProtectStructure.Size = new System.Drawing.Size(104, 17);
		this.checkBoxProtectStructure.TabIndex = 0;
		this.checkBoxProtectStructure.Text = "Protect str&ucture";
		this.checkBoxProtectStructure.UseVisualStyleBackColor = true;
		this.checkBoxProtectStructure.CheckedChanged += new System.EventHandler(checkBoxProtectStructure_CheckedChanged);
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelObjects, 0, 10);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelProtection, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCalculation, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelCalculation, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelProtection, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelShapes, 0, 9);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelWindowInfo, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelWindowOptions, 0, 3);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 11;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.lineLabelCalculation.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelCalculation.Location = new System.Drawing.Point(11, 8);
		this.lineLabelCalculation.Name = "lineLabelCalculation";
		this.lineLabelCalculation.Size = new System.Drawing.Size(458, 15);
		this.lineLabelCalculation.TabIndex = 0;
		this.lineLabelCalculation.TabStop = false;
		this.lineLabelCalculation.Text = "Calculation";
		this.lineLabelProtection.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelProtection.Location = new System.Drawing.Point(11, 128);
		this.lineLabelProtection.Name = "lineLabelProtection";
		this.lineLabelProtection.Size = new System.Drawing.Size(458, 15);
		this.lineLabelProtection.TabIndex = 4;
		this.lineLabelProtection.TabStop = false;
		this.lineLabelProtection.Text = "Protection";
		this.lineLabelShapes.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelShapes.Location = new System.Drawing.Point(11, 188);
		this.lineLabelShapes.Name = "lineLabelShapes";
		this.lineLabelShapes.Size = new System.Drawing.Size(458, 15);
		this.lineLabelShapes.TabIndex = 6;
		this.lineLabelShapes.TabStop = false;
		this.lineLabelShapes.Text = "Shapes";
		this.lineLabelWindowOptions.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelWindowOptions.Location = new System.Drawing.Point(11, 68);
		this.lineLabelWindowOptions.Name = "lineLabelWindowOptions";
		this.lineLabelWindowOptions.Size = new System.Drawing.Size(458, 15);
		this.lineLabelWindowOptions.TabIndex = 2;
		this.lineLabelWindowOptions.TabStop = false;
		this.lineLabelWindowOptions.Text = "Window options";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelWorkbook";
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelWindowInfo.ResumeLayout(false);
		this.tableLayoutPanelWindowInfo.PerformLayout();
		this.tableLayoutPanelCalculation.ResumeLayout(false);
		this.tableLayoutPanelCalculation.PerformLayout();
		this.tableLayoutPanelObjects.ResumeLayout(false);
		this.tableLayoutPanelObjects.PerformLayout();
		this.tableLayoutPanelProtection.ResumeLayout(false);
		this.tableLayoutPanelProtection.PerformLayout();
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		base.ResumeLayout(false);
	}
}
