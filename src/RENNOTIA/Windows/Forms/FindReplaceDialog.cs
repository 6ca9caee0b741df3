/*
 * Runs a find-and-replace dialog over a set of spreadsheet workbooks. Find Next searches from the
 * active cell within the selection, the sheet, the workbook or every workbook, and when the search
 * wraps it moves on to later sheets or books before scrolling the match into view clear of the
 * dialog. Find All runs a FindAll object on a BackgroundWorker. The matches it collects become the
 * rows of a virtual ListView only after the worker completes, and a timer or the first progress
 * report switches the Find All button into a Stop mode. Host events set flags that
 * ValidateUIStateEx later applies to the results, and Replace and Replace All hand range lists
 * that pass a locked-cell check to a ReplaceCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

namespace RENNOTIA.Windows.Forms
{
	class FindReplaceDialog : DialogFormBase, IRefreshable
	{
		/// <summary>
		/// Results of the last completed Find All. It is set only in RunWorkerCompleted and set to
		/// null when a new search starts, so the list view never reads the list the worker is
		/// appending to.
		/// </summary>
		private FindAll _findAll = null;

		/// <summary>
		/// The order matches the items of comboBoxWithin, indexes 0 to 2, as mapped by
		/// SelectedWithin.
		/// </summary>
		enum Within
		{
			Sheet,
			Workbook,
			WorkbookSet
		};

		/// <summary>
		/// Maximum number of entries ControlHelper.Limit keeps in the find and replace history
		/// boxes.
		/// </summary>
		const int _findReplaceListLimit = 20;
		/// <summary>
		/// Milliseconds. It is the timer interval that switches on Stop mode and also the minimum
		/// gap between two progress reports from FindAll.
		/// </summary>
		const int _findAllUpdateInterval = 500;

		/// <summary>
		/// Pending invalidation of the results list. Italic means drop all results and Bold means
		/// rebuild the row text; ValidateUIStateEx applies both and resets the value to NoneMark.
		/// </summary>
		Marks _flags = Marks.NoneMark;

		private System.ComponentModel.IContainer components = null;
		private TableLayoutPanel tableLayoutPanelMain;
		private TableLayoutPanel tableLayoutPanelButtons;
		private Button buttonClose;
		private Button buttonFindNext;
		private Label labelFind;
		private Button buttonFindAll;
		private ListView listViewRanges;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private Label labelLookIn;
		private ComboBox comboBoxLookIn;
		private Label labelSearchOrder;
		private ComboBox comboBoxSearchOrder;
		private CheckBox checkBoxCaseSensitive;
		private CheckBox checkBoxEntireCells;
		private Button buttonReplaceAll;
		private Button buttonReplace;
		private Label labelReplace;
		private ComboBox comboBoxFind;
		private ComboBox comboBoxReplace;
		private TableLayoutPanel tableLayoutPanelOptions;
		private Label labelWithin;
		private ComboBox comboBoxWithin;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private Label labelFindAllCount;
		/// <summary>
		/// Latest match count reported by the worker, shown in labelFindAllCount.
		/// </summary>
		private int _findAllCount = 0;
		private BackgroundWorker backgroundWorkerFindAll;
		private System.Windows.Forms.Timer timerFindAll;
		/// <summary>
		/// Set when a Find All finishes so that the next CacheVirtualItems sizes the columns to the
		/// first rows shown; it is cleared on use so sizing happens once per search.
		/// </summary>
		private bool _autoSizeListRangesOnCacheVirtualItems = false;
		/// <summary>
		/// A single blank six-column row, created on first need and shared by every index the
		/// result list cannot supply.
		/// </summary>
		private ListViewItem _cacheTempItem = null;

		internal FindReplaceDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();

			// Created disabled. ToggleFindAll enables it, and if no progress report has switched
			// the dialog into Stop mode within 500 ms, the tick does it.
			timerFindAll = new System.Windows.Forms.Timer();
			timerFindAll.Enabled = false;
			timerFindAll.Interval = _findAllUpdateInterval;
			timerFindAll.Tick += new EventHandler(timerFindAll_Tick);

			// ProgressPercentage carries the running match count rather than a percentage.
			// Cancellation serves Stop Find and the Escape key.
			backgroundWorkerFindAll = new BackgroundWorker();
			backgroundWorkerFindAll.WorkerReportsProgress = true;
			backgroundWorkerFindAll.WorkerSupportsCancellation = true;
			backgroundWorkerFindAll.DoWork += new DoWorkEventHandler(backgroundWorkerFindAll_DoWork);
			backgroundWorkerFindAll.ProgressChanged += new ProgressChangedEventHandler(backgroundWorkerFindAll_ProgressChanged);
			backgroundWorkerFindAll.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerFindAll_RunWorkerCompleted);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The timer is created in code and is not added to components, so it is disposed here
			// on its own.
			if (disposing)
			{
				timerFindAll.Dispose();
			}

			if( disposing && components != null )
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			SpreadsheetGear.Windows.Forms.Properties.Settings settings = SpreadsheetGear.Windows.Forms.Properties.Settings.Default;

			this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
			this.labelFind = new System.Windows.Forms.Label();
			this.listViewRanges = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
			this.buttonReplace = new System.Windows.Forms.Button();
			this.buttonFindNext = new System.Windows.Forms.Button();
			this.buttonFindAll = new System.Windows.Forms.Button();
			this.buttonReplaceAll = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.labelReplace = new System.Windows.Forms.Label();
			this.comboBoxFind = new System.Windows.Forms.ComboBox();
			this.comboBoxReplace = new System.Windows.Forms.ComboBox();
			this.tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
			this.checkBoxEntireCells = new System.Windows.Forms.CheckBox();
			this.checkBoxCaseSensitive = new System.Windows.Forms.CheckBox();
			this.labelSearchOrder = new System.Windows.Forms.Label();
			this.comboBoxSearchOrder = new System.Windows.Forms.ComboBox();
			this.labelLookIn = new System.Windows.Forms.Label();
			this.comboBoxLookIn = new System.Windows.Forms.ComboBox();
			this.labelWithin = new System.Windows.Forms.Label();
			this.comboBoxWithin = new System.Windows.Forms.ComboBox();
			this.labelFindAllCount = new System.Windows.Forms.Label();
			this.tableLayoutPanelMain.SuspendLayout();
			this.tableLayoutPanelButtons.SuspendLayout();
			this.tableLayoutPanelOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 6;
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelFind, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.listViewRanges, 0, 7);
			this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 5, 0);
			this.tableLayoutPanelMain.Controls.Add(this.labelReplace, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxFind, 1, 0);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxReplace, 1, 1);
			this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOptions, 3, 3);
			this.tableLayoutPanelMain.Controls.Add(this.labelSearchOrder, 0, 5);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxSearchOrder, 1, 5);
			this.tableLayoutPanelMain.Controls.Add(this.labelLookIn, 0, 4);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxLookIn, 1, 4);
			this.tableLayoutPanelMain.Controls.Add(this.labelWithin, 0, 3);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxWithin, 1, 3);
			this.tableLayoutPanelMain.Controls.Add(this.labelFindAllCount, 3, 5);
			this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelMain.Location = new System.Drawing.Point(10, 10);
			this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 8;
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelMain.Size = new System.Drawing.Size(452, 211);
			this.tableLayoutPanelMain.TabIndex = 0;
			// 
			// labelFind
			// 
			this.labelFind.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelFind.AutoSize = true;
			this.labelFind.Location = new System.Drawing.Point(3, 7);
			this.labelFind.Name = "labelFind";
			this.labelFind.Size = new System.Drawing.Size(30, 13);
			this.labelFind.TabIndex = 0;
			this.labelFind.Text = "Fi&nd:";
			// 
			// listViewRanges
			// 
			this.listViewRanges.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.listViewRanges.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6});
			this.tableLayoutPanelMain.SetColumnSpan(this.listViewRanges, 6);
			this.listViewRanges.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewRanges.FullRowSelect = true;
			this.listViewRanges.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewRanges.Location = new System.Drawing.Point(3, 151);
			this.listViewRanges.MultiSelect = false;
			this.listViewRanges.Name = "listViewRanges";
			this.listViewRanges.Size = new System.Drawing.Size(446, 57);
			this.listViewRanges.TabIndex = 12;
			this.listViewRanges.UseCompatibleStateImageBehavior = false;
			this.listViewRanges.View = System.Windows.Forms.View.Details;
			this.listViewRanges.VirtualMode = true;
			this.listViewRanges.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listViewRanges_RetrieveVirtualItem);
			this.listViewRanges.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewRanges_ItemSelectionChanged);
			this.listViewRanges.CacheVirtualItems += new System.Windows.Forms.CacheVirtualItemsEventHandler(this.listViewRanges_CacheVirtualItems);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Book";
			this.columnHeader1.Width = 70;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Sheet";
			this.columnHeader2.Width = 70;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Name";
			this.columnHeader3.Width = 75;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Address";
			this.columnHeader4.Width = 75;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Value";
			this.columnHeader5.Width = 75;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Formula";
			this.columnHeader6.Width = 75;
			// 
			// tableLayoutPanelButtons
			// 
			this.tableLayoutPanelButtons.AutoSize = true;
			this.tableLayoutPanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelButtons.ColumnCount = 1;
			this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelButtons.Controls.Add(this.buttonReplace, 0, 2);
			this.tableLayoutPanelButtons.Controls.Add(this.buttonFindNext, 0, 0);
			this.tableLayoutPanelButtons.Controls.Add(this.buttonFindAll, 0, 1);
			this.tableLayoutPanelButtons.Controls.Add(this.buttonReplaceAll, 0, 3);
			this.tableLayoutPanelButtons.Controls.Add(this.buttonClose, 0, 4);
			this.tableLayoutPanelButtons.Location = new System.Drawing.Point(371, 0);
			this.tableLayoutPanelButtons.Margin = new System.Windows.Forms.Padding(3, 0, 0, 3);
			this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
			this.tableLayoutPanelButtons.RowCount = 5;
			this.tableLayoutPanelMain.SetRowSpan(this.tableLayoutPanelButtons, 7);
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanelButtons.Size = new System.Drawing.Size(81, 145);
			this.tableLayoutPanelButtons.TabIndex = 11;
			// 
			// buttonReplace
			// 
			this.buttonReplace.AutoSize = true;
			this.buttonReplace.Location = new System.Drawing.Point(3, 61);
			this.buttonReplace.MinimumSize = new System.Drawing.Size(75, 0);
			this.buttonReplace.Name = "buttonReplace";
			this.buttonReplace.Size = new System.Drawing.Size(75, 23);
			this.buttonReplace.TabIndex = 2;
			this.buttonReplace.Text = "&Replace";
			this.buttonReplace.UseVisualStyleBackColor = true;
			this.buttonReplace.Click += new System.EventHandler(this.Replace_Click);
			// 
			// buttonFindNext
			// 
			this.buttonFindNext.AutoSize = true;
			this.buttonFindNext.Location = new System.Drawing.Point(3, 3);
			this.buttonFindNext.MinimumSize = new System.Drawing.Size(75, 0);
			this.buttonFindNext.Name = "buttonFindNext";
			this.buttonFindNext.Size = new System.Drawing.Size(75, 23);
			this.buttonFindNext.TabIndex = 0;
			this.buttonFindNext.Text = "&Find Next";
			this.buttonFindNext.UseVisualStyleBackColor = true;
			this.buttonFindNext.Click += new System.EventHandler(this.FindNext_Click);
			// 
			// buttonFindAll
			// 
			this.buttonFindAll.AutoSize = true;
			this.buttonFindAll.Location = new System.Drawing.Point(3, 32);
			this.buttonFindAll.MinimumSize = new System.Drawing.Size(75, 0);
			this.buttonFindAll.Name = "buttonFindAll";
			this.buttonFindAll.Size = new System.Drawing.Size(75, 23);
			this.buttonFindAll.TabIndex = 1;
			this.buttonFindAll.Text = "F&ind All";
			this.buttonFindAll.UseVisualStyleBackColor = true;
			this.buttonFindAll.Click += new System.EventHandler(this.FindAll_Click);
			// 
			// buttonReplaceAll
			// 
			this.buttonReplaceAll.AutoSize = true;
			this.buttonReplaceAll.Location = new System.Drawing.Point(3, 90);
			this.buttonReplaceAll.MinimumSize = new System.Drawing.Size(75, 0);
			this.buttonReplaceAll.Name = "buttonReplaceAll";
			this.buttonReplaceAll.Size = new System.Drawing.Size(75, 23);
			this.buttonReplaceAll.TabIndex = 3;
			this.buttonReplaceAll.Text = "Replace &All";
			this.buttonReplaceAll.UseVisualStyleBackColor = true;
			this.buttonReplaceAll.Click += new System.EventHandler(this.ReplaceAll_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.AutoSize = true;
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(3, 119);
			this.buttonClose.MinimumSize = new System.Drawing.Size(75, 0);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 4;
			this.buttonClose.Text = "Close";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.Close_Click);
			// 
			// labelReplace
			// 
			this.labelReplace.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelReplace.AutoSize = true;
			this.labelReplace.Location = new System.Drawing.Point(3, 34);
			this.labelReplace.Name = "labelReplace";
			this.labelReplace.Size = new System.Drawing.Size(50, 13);
			this.labelReplace.TabIndex = 2;
			this.labelReplace.Text = "R&eplace:";
			// 
			// comboBoxFind
			// 
			this.comboBoxFind.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
			this.tableLayoutPanelMain.SetColumnSpan(this.comboBoxFind, 3);
			this.comboBoxFind.FormattingEnabled = true;
			this.comboBoxFind.Location = new System.Drawing.Point(59, 3);
			this.comboBoxFind.MaxDropDownItems = 10;
			this.comboBoxFind.Name = "comboBoxFind";
			this.comboBoxFind.Size = new System.Drawing.Size(296, 21);
			this.comboBoxFind.TabIndex = 1;
			this.comboBoxFind.TextChanged += new System.EventHandler(this.TextValueChanged);
			// 
			// comboBoxReplace
			// 
			this.comboBoxReplace.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
			this.tableLayoutPanelMain.SetColumnSpan(this.comboBoxReplace, 3);
			this.comboBoxReplace.FormattingEnabled = true;
			this.comboBoxReplace.Location = new System.Drawing.Point(59, 30);
			this.comboBoxReplace.MaxDropDownItems = 10;
			this.comboBoxReplace.Name = "comboBoxReplace";
			this.comboBoxReplace.Size = new System.Drawing.Size(296, 21);
			this.comboBoxReplace.TabIndex = 3;
			this.comboBoxReplace.TextChanged += new System.EventHandler(this.TextValueChanged);
			// 
			// tableLayoutPanelOptions
			// 
			this.tableLayoutPanelOptions.AutoSize = true;
			this.tableLayoutPanelOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelOptions.ColumnCount = 1;
			this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanelOptions.Controls.Add(this.checkBoxEntireCells, 0, 1);
			this.tableLayoutPanelOptions.Controls.Add(this.checkBoxCaseSensitive, 0, 0);
			this.tableLayoutPanelOptions.Location = new System.Drawing.Point(196, 62);
			this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
			this.tableLayoutPanelOptions.RowCount = 2;
			this.tableLayoutPanelMain.SetRowSpan(this.tableLayoutPanelOptions, 2);
			this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelOptions.Size = new System.Drawing.Size(137, 46);
			this.tableLayoutPanelOptions.TabIndex = 10;
			// 
			// checkBoxEntireCells
			// 
			this.checkBoxEntireCells.AutoSize = true;
			this.checkBoxEntireCells.Location = new System.Drawing.Point(3, 26);
			this.checkBoxEntireCells.Name = "checkBoxEntireCells";
			this.checkBoxEntireCells.Size = new System.Drawing.Size(131, 17);
			this.checkBoxEntireCells.TabIndex = 1;
			this.checkBoxEntireCells.Text = "Match entire cells &only";
			this.checkBoxEntireCells.UseVisualStyleBackColor = true;
			this.checkBoxEntireCells.CheckedChanged += new System.EventHandler(this.CheckedChanged);
			// 
			// checkBoxCaseSensitive
			// 
			this.checkBoxCaseSensitive.AutoSize = true;
			this.checkBoxCaseSensitive.Location = new System.Drawing.Point(3, 3);
			this.checkBoxCaseSensitive.Name = "checkBoxCaseSensitive";
			this.checkBoxCaseSensitive.Size = new System.Drawing.Size(82, 17);
			this.checkBoxCaseSensitive.TabIndex = 0;
			this.checkBoxCaseSensitive.Text = "Match &case";
			this.checkBoxCaseSensitive.UseVisualStyleBackColor = true;
			this.checkBoxCaseSensitive.CheckedChanged += new System.EventHandler(this.CheckedChanged);
			// 
			// labelSearchOrder
			// 
			this.labelSearchOrder.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelSearchOrder.AutoSize = true;
			this.labelSearchOrder.Location = new System.Drawing.Point(3, 120);
			this.labelSearchOrder.Name = "labelSearchOrder";
			this.labelSearchOrder.Size = new System.Drawing.Size(44, 13);
			this.labelSearchOrder.TabIndex = 8;
			this.labelSearchOrder.Text = "&Search:";
			// 
			// comboBoxSearchOrder
			// 
			this.comboBoxSearchOrder.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
			this.comboBoxSearchOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSearchOrder.FormattingEnabled = true;
			this.comboBoxSearchOrder.Items.AddRange(new object[] {
            "By Rows",
            "By Columns"});
			this.comboBoxSearchOrder.Location = new System.Drawing.Point(59, 116);
			this.comboBoxSearchOrder.Name = "comboBoxSearchOrder";
			this.comboBoxSearchOrder.Size = new System.Drawing.Size(121, 21);
			this.comboBoxSearchOrder.TabIndex = 9;
			this.comboBoxSearchOrder.TextChanged += new System.EventHandler(this.TextValueChanged);
			// 
			// labelLookIn
			// 
			this.labelLookIn.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelLookIn.AutoSize = true;
			this.labelLookIn.Location = new System.Drawing.Point(3, 93);
			this.labelLookIn.Name = "labelLookIn";
			this.labelLookIn.Size = new System.Drawing.Size(45, 13);
			this.labelLookIn.TabIndex = 6;
			this.labelLookIn.Text = "&Look in:";
			// 
			// comboBoxLookIn
			// 
			this.comboBoxLookIn.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
			this.comboBoxLookIn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLookIn.FormattingEnabled = true;
			this.comboBoxLookIn.Items.AddRange(new object[] {
            "Formulas",
            "Values"});
			this.comboBoxLookIn.Location = new System.Drawing.Point(59, 89);
			this.comboBoxLookIn.Name = "comboBoxLookIn";
			this.comboBoxLookIn.Size = new System.Drawing.Size(121, 21);
			this.comboBoxLookIn.TabIndex = 7;
			this.comboBoxLookIn.TextChanged += new System.EventHandler(this.TextValueChanged);
			// 
			// labelWithin
			// 
			this.labelWithin.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelWithin.AutoSize = true;
			this.labelWithin.Location = new System.Drawing.Point(3, 66);
			this.labelWithin.Name = "labelWithin";
			this.labelWithin.Size = new System.Drawing.Size(40, 13);
			this.labelWithin.TabIndex = 4;
			this.labelWithin.Text = "Wit&hin:";
			// 
			// comboBoxWithin
			// 
			this.comboBoxWithin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxWithin.FormattingEnabled = true;
			this.comboBoxWithin.Items.AddRange(new object[] {
            "Sheet",
            "Workbook",
            "All Workbooks"});
			this.comboBoxWithin.Location = new System.Drawing.Point(59, 62);
			this.comboBoxWithin.Name = "comboBoxWithin";
			this.comboBoxWithin.Size = new System.Drawing.Size(121, 21);
			this.comboBoxWithin.TabIndex = 5;
			this.comboBoxWithin.TextChanged += new System.EventHandler(this.TextValueChanged);
			// 
			// labelFindAllCount
			// 
			this.labelFindAllCount.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelFindAllCount.AutoSize = true;
			this.labelFindAllCount.Location = new System.Drawing.Point(196, 120);
			this.labelFindAllCount.Name = "labelFindAllCount";
			this.labelFindAllCount.Size = new System.Drawing.Size(70, 13);
			this.labelFindAllCount.TabIndex = 13;
			this.labelFindAllCount.Text = "Find all count";
			this.labelFindAllCount.Visible = false;
			// 
			// FindReplaceDialog
			// 
			this.AcceptButton = this.buttonFindNext;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(472, 231);
			this.Controls.Add(this.tableLayoutPanelMain);
			this.DataBindings.Add(new System.Windows.Forms.Binding("Location", settings, "FindReplaceDialogLocation", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.Location = settings.FindReplaceDialogLocation;
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(240, 75);
			this.Name = "FindReplaceDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Find and Replace";
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.tableLayoutPanelButtons.ResumeLayout(false);
			this.tableLayoutPanelButtons.PerformLayout();
			this.tableLayoutPanelOptions.ResumeLayout(false);
			this.tableLayoutPanelOptions.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		// DialogFormBase overrides
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape cancels a running search once it is in Stop mode. While the worker is busy
			// but not yet in Stop mode, Escape is swallowed and does nothing. Otherwise it closes
			// the dialog. Every other key goes to the base class.
			bool processed = false;

			if (keyData == Keys.Escape)
			{
				if (buttonFindAll.Tag != null)
					backgroundWorkerFindAll.CancelAsync();
				else if (!backgroundWorkerFindAll.IsBusy)
					Close();

				processed = true;
			}

			return processed || base.ProcessDialogKey(keyData);
		}

		internal override Size SettingDefaultSize 
		{
			get 
			{
				// FindAll_Click also resizes the dialog to this size before searching.
				return new Size(480, 260);
			}
		}

		internal override bool SettingScaleDPI
		{
			get
			{
				return true;
			}
		}

		internal override Size SettingSize
		{
			get { return SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindReplaceDialogSize; }
			set { SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindReplaceDialogSize = value; }
		}

		/// <summary>
		/// Returns true when a host event calls for the UI to be revalidated, and marks the results
		/// as stale. RangeItem keeps only worksheet, row and column. Because of that, events that
		/// insert sheets or change cells or the sheet list drop every result, while value, format
		/// and name changes only rebuild the row text. Kinds not listed fall through to false.
		/// </summary>
		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			switch (e.GetKind())
			{
				case EventKind.WorkbookSetChanged:
				case EventKind.const_9:
				case EventKind.const_11:
				case EventKind.const_12:
					return true;

				case EventKind.WorksheetWindowChanged:
					// A worksheet window event counts only when it activates a window.
					return e.GetActivateKind() == ActivateKind.Activate;

				case EventKind.WorkbookWindowChanged:
					InvalidateFlagRangeListText();
					return true;

				case EventKind.RangeChanged:
					switch (e.GetCalcRequest())
					{
						case CalcRequest.Font:
						case CalcRequest.Formats:
						case CalcRequest.Size:
						case CalcRequest.Values:
							InvalidateFlagRangeListText();
							return true;
					}
					// Other calc requests fall out of the switch and return false.
					break;

				case EventKind.SheetChanged:
					switch (e.GetSheetChangeKind())
					{
						case SheetChangeKind.Insert:
							InvalidateFlagRangeListClear();
							return true;

						case SheetChangeKind.Values:
							InvalidateFlagRangeListText();
							return true;
					}
					break;

				case EventKind.RowsChanged:
					InvalidateFlagRangeListText();
					return true;

				case EventKind.WorkbookChanged:
					switch (e.GetEditOperation())
					{
						case EditOperation.SheetsChanged:
							InvalidateFlagRangeListClear();
							return true;

						case EditOperation.FullName:
						case EditOperation.Options:
							InvalidateFlagRangeListText();
							return true;
					}
					break;

				case EventKind.CellsChanged:
					InvalidateFlagRangeListClear();
					return true;
			}

			return false;
		}

		private void InvalidateFlagRangeListClear()
		{
			_flags |= Marks.Italic;
		}

		private void InvalidateFlagRangeListText()
		{
			_flags |= Marks.Bold;
		}


		/// <summary>
		/// Applies the pending flags to the results list and syncs the list's size and enabled
		/// state. A Bold flag drops each cached ListViewItem so that RetrieveVirtualItem rebuilds
		/// the text from the cells. For example, a values change leads to ClearListViewItems, and
		/// the next repaint shows the new values. BeginUpdate and EndUpdate are paired only when a
		/// flag was set.
		/// </summary>
		internal override void ValidateUIStateEx()
		{
			EnableCommandsFromValidator();

			bool listViewRangesEnabled = Validator.CanActOnWorksheet;
			bool listViewRangesStateChange = listViewRanges.Enabled != listViewRangesEnabled;
			
			bool listViewRangesTextChange;
			bool listViewRangesClear;
			int listViewRangesCount;
			
			// With no completed search there is nothing to clear, and the list is sized to zero.
			if (_findAll != null)
			{
				listViewRangesTextChange = (_flags & Marks.Bold) != 0;
				listViewRangesClear = (_flags & Marks.Italic) != 0;
				listViewRangesCount = _findAll.ListRanges.Count;
			}
			else
			{
				listViewRangesTextChange = false;
				listViewRangesClear = false;
				listViewRangesCount = 0;
			}

			if (listViewRangesTextChange || listViewRangesClear)
			{
				listViewRanges.BeginUpdate();
				if (listViewRangesClear)
					_findAll.Clear();

				if (listViewRangesTextChange)
					_findAll.ClearListViewItems();
			}

			// Assigned only when the value differs, as EnableCommands does for the buttons.
			if (listViewRanges.VirtualListSize != listViewRangesCount)
				listViewRanges.VirtualListSize = listViewRangesCount;
			if (listViewRangesStateChange)
				listViewRanges.Enabled = listViewRangesEnabled;

			if (listViewRangesTextChange || listViewRangesClear)
				listViewRanges.EndUpdate();

			// Flags are consumed on every validation, even when there were no results to apply
			// them to.
			_flags = Marks.NoneMark;
		}

		internal override void InitEx()
		{
		}
		
		/// <summary>
		/// Restores the history lists, scope, look-in, order and match options saved by
		/// SaveSettings. The stored indexes feed the Selected* properties.
		/// </summary>
		internal override void LoadSettings()
		{
			ControlHelper.SetIndexAndChanged(comboBoxFind, SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindList, true);
			ControlHelper.SetIndexAndChanged(comboBoxReplace, SpreadsheetGear.Windows.Forms.Properties.Settings.Default.ReplaceList, true);
			comboBoxWithin.SelectedIndex = SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindWithin;
			comboBoxLookIn.SelectedIndex = SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindLookIn;
			comboBoxSearchOrder.SelectedIndex = SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindSearchOrder;
			checkBoxCaseSensitive.Checked = SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindCaseSensitive;
			checkBoxEntireCells.Checked = SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindWholeCells;
		}

		internal override void SaveSettings()
		{
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindList = ControlHelper.GetList(comboBoxFind);
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.ReplaceList = ControlHelper.GetList(comboBoxReplace);
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindWithin = comboBoxWithin.SelectedIndex; 
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindLookIn = comboBoxLookIn.SelectedIndex;
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindSearchOrder = comboBoxSearchOrder.SelectedIndex;
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindCaseSensitive = checkBoxCaseSensitive.Checked;
			SpreadsheetGear.Windows.Forms.Properties.Settings.Default.FindWholeCells = checkBoxEntireCells.Checked;
		}
		
		/// <summary>
		/// Sets each column's width to the widest of its header text and the text of rows
		/// startIndex to endIndex, measured in the default font plus 12 px of padding. When there
		/// are results, the last column also takes any unused client width. For example, with a 446
		/// px client and columns measuring 400 px in total, the last column gains 46 px. Form_Shown
		/// passes 0 and -1, so the inner loop is skipped and only the headers are measured.
		/// </summary>
		private void AutoSizeRangeList(int startIndex, int endIndex)
		{
			GetLock();
			listViewRanges.BeginUpdate();
			try
			{
				using (Graphics g = CreateGraphics())
				{
					ListView.ColumnHeaderCollection columns = listViewRanges.Columns;
					List<RangeItem> listRanges = _findAll != null ? _findAll.ListRanges : null;

					int i, n, maxx, k;
					int count = columns.Count;
					int itemsCount = listRanges != null ? listRanges.Count : 0;
					int width = listViewRanges.ClientSize.Width;
					int textWidth = 0;
					const int padding = 12;

					for (i = 0; i < count; i++)
					{
						ColumnHeader column = columns[i];
						string text = column.Text;
						Size size = TextRenderer.MeasureText(g, text, SystemFonts.DefaultFont);
						maxx = size.Width + padding;

						for (n = startIndex; n <= endIndex; n++)
						{
							// Reading ListViewItem builds and caches that row's text as a side
							// effect.
							text = listRanges[n].ListViewItem.SubItems[i].Text;
							size = TextRenderer.MeasureText(g, text, SystemFonts.DefaultFont);
							maxx = Math.Max(maxx, size.Width + padding);
						}

						textWidth += maxx;
						// Stretching happens only with results, so an empty list keeps
						// header-sized columns.
						if (itemsCount > 0 && i == count - 1)
						{
							k = width - textWidth;
							if (k > 0)
								maxx += k;
						}

						column.Width = maxx;
					}
				}
			}
			finally
			{
				listViewRanges.EndUpdate();
				ReleaseLock();
			}
		}

		private void ClearAllErrors()
		{
			_errorProvider.Clear();
		}

		/// <summary>
		/// Each button is assigned only when its state changes.
		/// </summary>
		private void EnableCommands(bool findNext, bool findAll, bool replace, bool replaceAll, bool close)
		{
			if (buttonFindNext.Enabled != findNext)
				buttonFindNext.Enabled = findNext;
			if (buttonFindAll.Enabled != findAll)
				buttonFindAll.Enabled = findAll;
			if (buttonReplace.Enabled != replace)
				buttonReplace.Enabled = replace;
			if (buttonReplaceAll.Enabled != replaceAll)
				buttonReplaceAll.Enabled = replaceAll;
			if (buttonClose.Enabled != close)
				buttonClose.Enabled = close;
		}

		/// <summary>
		/// The four search commands follow Validator.CanActOnWorksheet. Close is always enabled.
		/// </summary>
		private void EnableCommandsFromValidator()
		{
			bool enable = Validator.CanActOnWorksheet;
			EnableCommands(enable, enable, enable, enable, true);
		}

		/// <summary>
		/// Trims the find history, restores the default dialog size and clears errors before
		/// starting or stopping a search.
		/// </summary>
		private void FindAll_Click(object sender, EventArgs e)
		{
			ControlHelper.Limit(comboBoxFind, _findReplaceListLimit);
			ControlHelper.SetSize(this, SettingDefaultSize);
			ClearAllErrors();
			ToggleFindAll();
		}

		/// <summary>
		/// Acts as a three-way toggle. In Stop mode it cancels the search. When the worker is idle
		/// it starts a new search. When the worker is busy but not yet in Stop mode, which covers
		/// the first 500 ms with no match, the click is ignored.
		/// </summary>
		private void ToggleFindAll()
		{
			if (buttonFindAll.Tag != null)
				backgroundWorkerFindAll.CancelAsync();
			else if (!backgroundWorkerFindAll.IsBusy)
			{
				GetLock();
				try
				{
					// Old results are cleared and the list shrunk to zero before _findAll is
					// dropped, so the list view shows nothing during the search.
					if (_findAll != null)
					{
						_findAll.Clear();
						SyncListRangeItems();
						_findAll = null;
					}

					// Locked cells are not checked here, because Find All only reads the cells.
					List<IRange> searchRanges = GetAllRanges(false);
					FindAll findAll = new FindAll(backgroundWorkerFindAll);
					findAll.Init(searchRanges, FindText, SelectedWithin, SelectedLookIn, SelectedLookAt, SelectedSearchOrder, SelectedCaseSensitive);
					_findAllCount = 0;
					timerFindAll.Enabled = true;
					backgroundWorkerFindAll.RunWorkerAsync(findAll);
				}
				finally
				{
					ReleaseLock();
				}
			}
		}

		/// <summary>
		/// Runs on the worker thread. The same FindAll object comes back through e.Result for
		/// RunWorkerCompleted to adopt.
		/// </summary>
		private void backgroundWorkerFindAll_DoWork(object sender, DoWorkEventArgs e)
		{
			FindAll findAll = (FindAll)e.Argument;
			findAll.Find();
			e.Result = findAll;
		}

		/// <summary>
		/// Raised on the UI thread. The first report switches the dialog into Stop mode.
		/// </summary>
		private void backgroundWorkerFindAll_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			_findAllCount = e.ProgressPercentage;
			CheckFindAllCancelMode();
		}

		/// <summary>
		/// e.Cancel is never set in DoWork, so a stopped search still completes normally and its
		/// partial matches are shown.
		/// </summary>
		private void backgroundWorkerFindAll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			timerFindAll.Enabled = false;
			_findAll = (FindAll)e.Result;
			FinishFindAll();
			buttonFindAll.Tag = null;
			buttonFindAll.Text = "Find All";
			labelFindAllCount.Text = "";
			labelFindAllCount.Visible = false;
			EnableCommandsFromValidator();
		}

		/// <summary>
		/// Fires once, 500 ms after the start, if no progress report has already switched the
		/// dialog into Stop mode. It then switches even with zero matches.
		/// </summary>
		private void timerFindAll_Tick(object sender, EventArgs e)
		{
			CheckFindAllCancelMode();
		}

		/// <summary>
		/// The first call enters Stop mode. The Tag marks the state, the timer stops because it is
		/// needed only once, and every button but Find All is disabled. Each call refreshes the
		/// count label.
		/// </summary>
		private void CheckFindAllCancelMode()
		{
			if (buttonFindAll.Tag == null)
			{
				timerFindAll.Enabled = false;
				buttonFindAll.Tag = "Searching";
				buttonFindAll.Text = "Stop Find";
				labelFindAllCount.Visible = true;
				EnableCommands(false, true, false, false, false);
			}

			labelFindAllCount.Text = "Number of items found: " + _findAllCount;
		}

		/// <summary>
		/// Selects the first match, or shows an error when there is none. It releases the search
		/// ranges while keeping the results, arranges a one-time column autosize, sizes the list
		/// and moves focus to it.
		/// </summary>
		private void FinishFindAll()
		{
			if (_findAll.FirstRange != null)
				GoTo(_findAll.FirstRange, false);
			else
				ShowFindError("No match was found.");
			_findAll.ClearAfterFind();
			_autoSizeListRangesOnCacheVirtualItems = true;
			SyncListRangeItems();
			listViewRanges.Focus();
		}

		private void SyncListRangeItems()
		{
			int virtualListSize = _findAll.ListRanges.Count;
			if (listViewRanges.VirtualListSize != virtualListSize)
			{
				listViewRanges.BeginUpdate();
				listViewRanges.VirtualListSize = virtualListSize;
				listViewRanges.EndUpdate();
			}
		}

		/// <summary>
		/// Ignored during a Find All. Afterwards the find text is selected again so a new query can
		/// be typed straight away.
		/// </summary>
		private void FindNext_Click(object sender, EventArgs e)
		{
			if (!backgroundWorkerFindAll.IsBusy)
			{
				ControlHelper.Limit(comboBoxFind, _findReplaceListLimit);
				ClearAllErrors();
				FindNext(true);
				comboBoxFind.SelectAll();
				comboBoxFind.Focus();
			}
		}

		private void Replace_Click(object sender, EventArgs e)
		{
			if (!backgroundWorkerFindAll.IsBusy)
			{
				ControlHelper.Limit(comboBoxReplace, _findReplaceListLimit);
				ClearAllErrors();
				Replace();
			}
		}

		private void ReplaceAll_Click(object sender, EventArgs e)
		{
			if (!backgroundWorkerFindAll.IsBusy)
			{
				ControlHelper.Limit(comboBoxReplace, _findReplaceListLimit);
				ClearAllErrors();
				ReplaceAll();
			}
		}

		private void Close_Click(object sender, EventArgs e)
		{
			if (!backgroundWorkerFindAll.IsBusy)
				Close();
		}

		private void CheckedChanged(object sender, EventArgs e)
		{
			ClearAllErrors();
		}

		private void TextValueChanged(object sender, EventArgs e)
		{
			ClearAllErrors();
		}

		private string FindText
		{
			get 
			{
				return comboBoxFind.Text;
			}
		}

		private string ReplaceText
		{
			get 
			{
				return comboBoxReplace.Text;
			}
		}

		private bool SelectedCaseSensitive
		{
			get 
			{
				return checkBoxCaseSensitive.Checked;
			}
		}

		private LookAt SelectedLookAt
		{
			get 
			{
				// Unchecked means a partial match anywhere in the cell.
				return checkBoxEntireCells.Checked ? LookAt.Whole : LookAt.Part;
			}
		}

		private FindLookIn SelectedLookIn
		{
			get 
			{
				// Any index other than 1, including -1 for no selection, falls back to Formulas.
				return comboBoxLookIn.SelectedIndex == 1 ? FindLookIn.Values : FindLookIn.Formulas;
			}
		}

		private SearchOrder SelectedSearchOrder
		{
			get 
			{
				// Any index other than 1 falls back to ByRows.
				return comboBoxSearchOrder.SelectedIndex == 1 ? SearchOrder.ByColumns : SearchOrder.ByRows;
			}
		}

		Within SelectedWithin
		{
			get
			{
				switch (comboBoxWithin.SelectedIndex)
				{
					case 0:
						return Within.Sheet;

					case 1:
						return Within.Workbook;

					case 2:
						return Within.WorkbookSet;
				}
				// No selection (-1) or an unexpected index falls back to Sheet scope.
				return Within.Sheet;
			}
		}

		/// <summary>
		/// In Sheet scope it searches the selection, or the whole sheet when only one cell or
		/// merged area is selected, starting from the active cell. In the wider scopes it first
		/// searches the whole active sheet from the active cell. If that search wrapped, it moves
		/// on to later sheets, tabs or workbooks. A match found with showError false, as after a
		/// Replace, reports nothing.
		/// </summary>
		private void FindNext(bool showError)
		{
			GetLock();
			try
			{
				IRange range = null;
				bool activate = false;

				switch (SelectedWithin)
				{
					case Within.Sheet:
						range = FindNext(GetSelectedSheetRange(), ActiveCell);
						activate = true;
						break;

					case Within.Workbook:
					case Within.WorkbookSet:
					{
						IRange searchRange = GetEntireSheetRange();
						IRange activeCell = ActiveCell;
						range = FindNext(searchRange, activeCell);

						// Find wraps inside the sheet. The result counts as wrapped when it is
						// null, is the active cell itself, or lies before the active cell in
						// search order. For example, searching by rows from row 10, a match in row
						// 3 means the rest of the sheet had none, so the search moves on to the
						// next sheet.
						bool wrapped = true;
						if (range != null && !range.Equals(activeCell))
						{
							switch (SelectedSearchOrder)
							{
								case SearchOrder.ByColumns:
									if (range.Column >= activeCell.Column)
										wrapped = false;
									break;

								case SearchOrder.ByRows:
									if (range.Row >= activeCell.Row)
										wrapped = false;
									break;
							}
						}

						if (wrapped)
						{
							if (Options.UseWorkbookTabs)
							{
								IApplicationWindow window = Host.ActiveWorkbookState();
								ActiveSheetInfo activeTab = window.GetActiveSheetInfo();
								IWorkbook workbook = SelectedWithin == Within.Workbook ? activeTab.GetWorkbook() : null;
								ActiveSheetInfo newActiveTab = null;
								// First searches the tabs after the active one up to the end. If
								// that finds nothing, or only comes back to the active cell on the
								// same tab, it asks the window-level overload instead.
								range = FindNext(activeTab, workbook, true, out newActiveTab);
								if (range == null || newActiveTab == activeTab && range.Equals(activeCell))
									range = FindNext(window, workbook, out newActiveTab);
								if (range != null && newActiveTab != null && newActiveTab != activeTab)
								{
									// Registers the new tab's window and activates the tab before
									// GoTo selects the match on it.
									Host.RegisterWorkbookState(newActiveTab.GetWindow(), true);
									newActiveTab.Activate(false);
								}
							}
							else if (SelectedWithin == Within.Workbook)
							{
								// Cycles through the active workbook's sheets, wrapping to the
								// first, and ends with the active sheet.
								range = FindNext(ActiveWorkbook, ActiveWorksheet, false);
							}
							else
							{
								// Searches the remaining sheets of the active workbook without
								// wrapping, then the other workbooks in turn.
								range = FindNext(ActiveWorkbook, ActiveWorksheet, true);
								if (range == null || range.Equals(activeCell))
									range = FindNext(WorkbookSet, ActiveWorkbook);
							}
						}
						break;
					}
				}

				// activate is true only in Sheet scope, where GoTo calls Activate on the match
				// instead of Select.
				if (range != null)
					GoTo(range, activate);
				else if (showError)
					ShowFindError("No match was found.");
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// An active cell outside a single-area search range is dropped, and a missing start
		/// becomes the bottom-right cell. Find starts after that cell, so the scan begins at the
		/// top-left. For example, searching A1:C3 with E5 active starts after C3 and finds from A1
		/// onward.
		/// </summary>
		private IRange FindNext(IRange searchRange, IRange afterRange)
		{
			if (afterRange != null && searchRange.AreaCount == 1 && !RangeHelper.RangesIntersect(searchRange, afterRange))
				afterRange = null;
			if (afterRange == null)
				afterRange = RangeHelper.GetBottomRightCell(searchRange);
			return searchRange.Find(FindText, afterRange, SelectedLookIn, SelectedLookAt, SelectedSearchOrder, SearchDirection.Next, SelectedCaseSensitive);
		}

		/// <summary>
		/// Visits the sheets after afterSheet, skipping hidden ones. At the end it either stops
		/// (breakAtEnd) or wraps to index 0, and it stops after searching the start sheet again.
		/// With 3 sheets and afterSheet at index 1, the order is 2, 0, 1; with breakAtEnd it is
		/// only 2.
		/// </summary>
		private IRange FindNext(IWorkbook workbook, IWorksheet afterSheet, bool breakAtEnd)
		{
			IRange range = null;
			IWorksheets worksheets = workbook.Worksheets;
			IWorksheet startSheet = afterSheet;
			int index = afterSheet.Index;

			while (true)
			{
				if (++index >= worksheets.Count)
				{
					if (breakAtEnd)
						break;
					index = 0;
				}

				afterSheet = worksheets[index];
				if (afterSheet.Visible == SheetVisibility.Visible)
					range = FindNext(afterSheet.Cells, null);
				if (range != null || afterSheet == startSheet)
					break;
			}

			return range;
		}

		/// <summary>
		/// Visits each workbook after afterBook in a cycle and searches it fully by passing its
		/// last sheet, so the sheet loop wraps to index 0 and ends at that last sheet. With books
		/// A, B and C starting at B, the order is C, A, B. Books with no worksheets are skipped.
		/// </summary>
		private IRange FindNext(IWorkbookSet workbookSet, IWorkbook afterBook)
		{
			IRange range = null;
			IWorkbooks workbooks = workbookSet.Workbooks;
			IWorkbook startBook = afterBook;
			int index = RangeHelper.IndexOfWorkbook(workbooks, afterBook);

			while (true)
			{
				if (++index >= workbooks.Count)
					index = 0;

				afterBook = workbooks[index];
				IWorksheets worksheets = afterBook.Worksheets;
				if (worksheets.Count > 0)
				{
					IWorksheet lastSheet = worksheets[worksheets.Count - 1];
					range = FindNext(afterBook, lastSheet, false);
				}
				if (range != null || afterBook == startBook)
					break;
			}

			return range;
		}

		/// <summary>
		/// Walks the window's tabs after afterTab in the same way as the sheet loop. A null
		/// workbook means tabs of any workbook qualify. newActiveTab is the tab the loop stopped
		/// on, and it stays null when breakAtEnd ends the walk without a match.
		/// </summary>
		private IRange FindNext(ActiveSheetInfo afterTab, IWorkbook workbook, bool breakAtEnd, out ActiveSheetInfo newActiveTab)
		{
			newActiveTab = null;
			IRange range = null;
			ActiveSheetInfo startTab = afterTab;
			WorkbookTabs tabs = startTab.GetTabs();
			int index = tabs.IndexOfTab(afterTab);

			while (true)
			{
				if (++index >= tabs.TabCount())
				{
					if (breakAtEnd)
						return range;
					index = 0;
				}

				afterTab = tabs.GetTab(index);
				if (workbook == null || afterTab.GetWorkbook() == workbook)
				{
					IRange cells = afterTab.GetCells();
					if (cells != null)
						range = FindNext(cells, null);
				}
				if (range != null || afterTab == startTab)
					break;
			}

			newActiveTab = afterTab;
			return range;
		}

		private IRange FindNext(IApplicationWindow afterView, IWorkbook workbook, out ActiveSheetInfo newActiveTab)
		{
			newActiveTab = null;
			return null;
		}

		/// <summary>
		/// Prefers the active sheet of the host's active workbook window, and falls back to
		/// ActiveWorksheet when there is no window.
		/// </summary>
		private IRange GetEntireSheetRange()
		{
			IApplicationWindow window = Host.ActiveWorkbookState();
			if (window != null)
				return window.GetActiveSheetInfo().GetCells();
			return ActiveWorksheet.Cells;
		}

		/// <summary>
		/// A selection of one cell, or of exactly one merged area, widens to the whole sheet;
		/// larger or multi-area selections are kept. For example, B2 alone searches all cells,
		/// while B2:D9 searches only those cells.
		/// </summary>
		private IRange GetSelectedSheetRange()
		{
			IRange range = SelectedRange;
			if (range.AreaCount == 1)
			{
				if (range.RowCount == 1 && range.ColumnCount == 1)
					range = GetEntireSheetRange();
				else if (range[0, 0].MergeArea.Equals(range))
					range = GetEntireSheetRange();
			}
			return range;
		}

		/// <summary>
		/// Builds the list of ranges to search for the chosen scope. With checkLocked, a single
		/// rejected range makes added false and the list is emptied, so Replace All refuses the
		/// whole operation rather than replacing in part of the scope.
		/// </summary>
		private List<IRange> GetAllRanges(bool checkLocked)
		{
			bool added = false;
			List<IRange> ranges = new List<IRange>();
			GetLock();
			try
			{
				switch (SelectedWithin)
				{
					case Within.Sheet:
						added = AddRange(ranges, GetSelectedSheetRange(), checkLocked);
						break;

					case Within.Workbook:
						added = AddAllRanges(ranges, ActiveWorkbook, checkLocked);
						break;

					case Within.WorkbookSet:
						added = AddAllRanges(ranges, WorkbookSet, checkLocked);
						break;
				}
			}
			finally
			{
				ReleaseLock();
			}

			if (!added)
				ranges.Clear();
			return ranges;
		}

		/// <summary>
		/// On a protected sheet a range is rejected when it is locked, or when its cells disagree
		/// on locking (LockedDefined false). Ranges on unprotected sheets are always added.
		/// </summary>
		private bool AddRange(List<IRange> list, IRange range, bool checkLocked)
		{
			if (checkLocked && range.Worksheet.ProtectContents)
			{
				if (range.Locked || !range.LockedDefined)
					return false;
			}
			list.Add(range);
			return true;
		}

		private bool AddAllSheetRanges(List<IRange> list, IWorkbook workbook, bool checkLocked)
		{
			IWorksheets worksheets = workbook.Worksheets;
			for (int i = 0; i < worksheets.Count; i++)
			{
				IWorksheet worksheet = worksheets[i];
				// Hidden sheets are skipped, and the first rejected sheet stops the walk.
				if (worksheet.Visible == SheetVisibility.Visible && !AddRange(list, worksheet.Cells, checkLocked))
					return false;
			}
			return true;
		}

		private bool AddAllRanges(List<IRange> list, IWorkbook workbook, bool checkLocked)
		{
			return Options.UseWorkbookTabs || AddAllSheetRanges(list, workbook, checkLocked);
		}

		private bool AddAllRanges(List<IRange> list, IWorkbookSet workbookSet, bool checkLocked)
		{
			if (!Options.UseWorkbookTabs)
			{
				IWorkbooks workbooks = WorkbookSet.Workbooks;
				for (int i = 0; i < workbooks.Count; i++)
				{
					if (!AddAllSheetRanges(list, workbooks[i], checkLocked))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Activates the match's workbook and sheet, then selects or activates the match. When a
		/// workbook window exists, it scrolls the match so that the dialog does not cover it.
		/// Finally Activate() brings the dialog back to the front after the workbook window has
		/// taken focus.
		/// </summary>
		private void GoTo(IRange range, bool activate)
		{
			GetLock();
			try
			{
				IApplicationWindow window = Host.ActivateWorkbook(range.Worksheet.Workbook, true);
				range.Worksheet.Select();
				if (activate)
					range.Activate();
				else
					range.Select();

				if (window != null)
				{
					int row = range.Row;
					int column = range.Column;
					SheetContext context = window.GetSheetContext();
					CellHitInfo hitInfo = context.LayoutPanes().SelectPane(row, column, ScrollAlignment.Center, true);
					SheetRenderer renderer = hitInfo.GetPaneState();
					IGridView view = renderer.GetHostView();
					GridLayout layout = renderer.GetCellModel();
					Worksheet2 worksheet = context.WorksheetHost();
					ViewMetrics metrics = context.BeginMetrics();
					// Every BeginMetrics is paired with the EndMetrics in the finally block.
					try
					{
						// Keep the match out from under the dialog when the two overlap.
						IntRectangle visible = renderer.GetBounds();
						IntRectangle screenVisible = window.ClientToScreen(visible);
						IntRectangle dialog = ShapeGeometry.FromRectangle(Bounds);
						int firstRow = view.GetFirstRow();
						int lastRow = view.GetLastRow();
						int rowHeight = worksheet.GetColumnWidthPixels(metrics, row);
						int rowOffset = worksheet.SumRowHeightPixelsInRange(metrics, firstRow, row) - rowHeight;
						int firstColumn = view.GetFirstColumn();
						int lastColumn = view.GetLastColumn();
						int columnWidth = worksheet.GetRowHeightPixels(metrics, column);
						int columnOffset = worksheet.SumColumnWidthPixelsInRange(metrics, firstColumn, column) - columnWidth;

						if (screenVisible.IntersectsWith(dialog))
						{
							int dialogLeft = dialog.GetX();
							int dialogTop = dialog.GetY();
							int dialogRight = dialog.GetRight();
							int dialogBottom = dialog.GetBottom();
							int viewLeft = screenVisible.GetX();
							int viewTop = screenVisible.GetY();
							int viewRight = screenVisible.GetRight();
							int viewBottom = screenVisible.GetBottom();

							// Space is the gap between each pane edge and the facing dialog edge,
							// clamped at 0. Free is that space minus one cell. For example, with a
							// pane from x 0 to 1000, a dialog from 600 to 900 and a 64 px column,
							// spaceLeft is 600 and freeLeft 536, while spaceRight is 100 and
							// freeRight 36.
							int spaceLeft = Math.Max(0, dialogLeft - viewLeft);
							int spaceTop = Math.Max(0, dialogTop - viewTop);
							int spaceRight = Math.Max(0, viewRight - dialogRight);
							int spaceBottom = Math.Max(0, viewBottom - dialogBottom);
							int freeLeft = Math.Max(0, spaceLeft - columnWidth);
							int freeTop = Math.Max(0, spaceTop - rowHeight);
							int freeRight = Math.Max(0, spaceRight - columnWidth);
							int freeBottom = Math.Max(0, spaceBottom - rowHeight);
							int dialogBottomOffset = Math.Max(0, dialogBottom - viewTop);
							int dialogRightOffset = Math.Max(0, dialogRight - viewLeft);

							// True when the match's row starts above the dialog's bottom edge, or
							// its column starts left of the dialog's right edge, measured from the
							// pane's top-left.
							bool rowUnderDialog = rowOffset < dialogBottomOffset;
							bool columnUnderDialog = columnOffset < dialogRightOffset;
							bool useLeft = false;
							bool useTop = false;
							bool useRight = false;
							bool useBottom = false;

							// Picks one side strip to keep the match in, comparing the free space
							// each strip would leave. A side is chosen only when it has at least
							// as much free space as the side opposite it.
							if (!rowUnderDialog && freeTop <= freeBottom)
							{
								if (!columnUnderDialog && freeLeft <= freeRight)
								{
									if (freeRight > freeBottom)
										useRight = true;
									else
										useBottom = true;
								}
								else if (freeLeft > freeBottom)
									useLeft = true;
								else
									useBottom = true;
							}
							else if (!columnUnderDialog && freeLeft <= freeRight)
							{
								if (freeRight > freeTop)
									useRight = true;
								else
									useTop = true;
							}
							else if (freeLeft > freeTop)
								useLeft = true;
							else
								useTop = true;

							// Only the chosen side is kept, shrinking the screen rectangle to the
							// gap between the pane edge and the dialog.
							if (useLeft)
							{
								screenVisible.SetWidth(spaceLeft);
							}
							else if (useTop)
							{
								screenVisible.SetHeight(spaceTop);
							}
							else if (useRight)
							{
								screenVisible.SetX(dialogRight);
								screenVisible.SetWidth(spaceRight);
							}
							else if (useBottom)
							{
								screenVisible.SetY(dialogBottom);
								screenVisible.SetHeight(spaceBottom);
							}

							// An empty strip is ignored, and the whole pane stays the target area.
							if (screenVisible.GetWidth() > 0 && screenVisible.GetHeight() > 0)
								visible = window.ScreenToClient(screenVisible);
						}

						IntRectangle cellBounds = layout.GetRangeBounds(range, false);
						// Scrolls only when the match is not already fully inside the target area.
						if (!visible.ContainsRectangle(cellBounds))
						{
							// Row scrolling is applied only when the row lies between the view's
							// first and last rows. y is the strip's middle less half a row, and
							// GetScrollRowAt returns the top row that puts the match there.
							if (row >= firstRow && row <= lastRow)
							{
								int y = (visible.GetY() + visible.GetBottom()) / 2 - rowHeight / 2;
								int scrollRow = layout.GetScrollRowAt(metrics, row, y);
								// A single-pane window scrolls through its window info; a split
								// window scrolls only the pane that holds the match.
								if (context.IsSinglePane())
									context.GetWindowInfo().ScrollRow = scrollRow;
								else
									hitInfo.GetActivePane().ScrollRow = scrollRow;
							}

							if (column >= firstColumn && column <= lastColumn)
							{
								int x = (visible.GetX() + visible.GetRight()) / 2 - columnWidth / 2;
								int scrollColumn = layout.GetScrollColumnAt(metrics, column, x);
								if (context.IsSinglePane())
									context.GetWindowInfo().ScrollColumn = scrollColumn;
								else
									hitInfo.GetActivePane().ScrollColumn = scrollColumn;
							}
						}
					}
					finally
					{
						context.EndMetrics();
					}
				}

				Activate();
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Replaces only in the active cell, and only if the locked-cell check passes. A successful
		/// command moves on to the next match without reporting a miss; a command that returns
		/// false reports that no match was found.
		/// </summary>
		private void Replace()
		{
			List<IRange> ranges = new List<IRange>();
			GetLock();
			try
			{
				AddRange(ranges, ActiveCell, true);
			}
			finally
			{
				ReleaseLock();
			}

			if (ranges.Count > 0)
			{
				WorkbookSetCommand.ReplaceCommand command = new WorkbookSetCommand.ReplaceCommand(ranges, SelectedRange, ActiveCell, FindText, ReplaceText, SelectedLookAt, SelectedSearchOrder, SelectedCaseSensitive);
				if (ExecuteCommand(command))
					FindNext(false);
				else
					ShowReplaceError("No match was found.");
			}
			else
				ShowReplaceError("Locked cells cannot be modified when protection is enabled.");
		}

		/// <summary>
		/// Uses the whole scope, and an emptied list means some range failed the locked-cell check.
		/// </summary>
		private void ReplaceAll()
		{
			List<IRange> ranges = GetAllRanges(true);
			if (ranges.Count > 0)
			{
				WorkbookSetCommand.ReplaceCommand command = new WorkbookSetCommand.ReplaceCommand(ranges, SelectedRange, ActiveCell, FindText, ReplaceText, SelectedLookAt, SelectedSearchOrder, SelectedCaseSensitive);
				if (!ExecuteCommand(command))
					ShowReplaceError("No match was found.");
			}
			else
				ShowReplaceError("Locked cells cannot be modified when protection is enabled.");
		}

		private void ShowFindError(string value)
		{
			_errorProvider.SetError(comboBoxFind, value);
		}

		private void ShowReplaceError(string value)
		{
			_errorProvider.SetError(comboBoxReplace, value);
		}

		/// <summary>
		/// Clicking a result jumps to its cell. GetRange returns null for an index beyond the
		/// results, and then nothing happens.
		/// </summary>
		private void listViewRanges_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			ClearAllErrors();
			GetLock();
			try
			{
				IRange range = _findAll.GetRange(e.ItemIndex);
				if (range != null)
					GoTo(range, false);
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Autosizes once per search, from the first batch of rows the list view asks to cache.
		/// </summary>
		private void listViewRanges_CacheVirtualItems(object sender, CacheVirtualItemsEventArgs e)
		{
			if (_autoSizeListRangesOnCacheVirtualItems)
			{
				_autoSizeListRangesOnCacheVirtualItems = false;
				AutoSizeRangeList(e.StartIndex, e.EndIndex);
			}
		}

		/// <summary>
		/// In virtual mode every requested index must get an item. Rows without a result get the
		/// shared blank item instead.
		/// </summary>
		private void listViewRanges_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			GetLock();
			try
			{
				ListViewItem item = _findAll.GetListViewItem(e.ItemIndex);
				if (item != null)
				{
					e.Item = item;
					return;
				}
				if (_cacheTempItem == null)
				{
					String[] items = new String[6];
					for (int i = 0; i < items.Length; ++i)
						items[i] = "";
					_cacheTempItem = new ListViewItem(items);
				}
				e.Item = _cacheTempItem;
			}
			finally
			{
				ReleaseLock();
			}
		}

		internal override void Form_Shown(object sender, EventArgs e)
		{
			// An end index of -1 means only the headers are measured.
			AutoSizeRangeList(0, -1);
		}

		internal override void Form_Closing(object sender, FormClosingEventArgs e)
		{
			// Closing is refused while a Find All runs, the same as with the Close button and the
			// Escape key.
			if (backgroundWorkerFindAll.IsBusy)
				e.Cancel = true;
		}

		/// <summary>
		/// Holds one search's options and results. Init runs on the UI thread and Find on the
		/// worker thread; the UI reads ListRanges and FirstRange only after completion.
		/// </summary>
		private class FindAll
		{
			BackgroundWorker _worker;
			string _text;
			bool _caseSensitive;
			Within _within;
			FindLookIn _lookIn;
			LookAt _lookAt;
			SearchOrder _searchOrder;
			IRange _firstRange;
			List<IRange> _searchRanges;
			List<RangeItem> _listRanges;
			DateTime _lastTime;

			internal FindAll(BackgroundWorker worker)
			{
				_worker = worker;
				_listRanges = new List<RangeItem>();
			}

			internal IRange FirstRange
			{
				get { return _firstRange; }
			}

			internal List<RangeItem> ListRanges
			{
				get { return _listRanges; }
			}

			/// <summary>
			/// Releases the first match and the search ranges but keeps the results for the list
			/// view.
			/// </summary>
			internal void ClearAfterFind()
			{
				_firstRange = null;
				_searchRanges.Clear();
				_searchRanges = null;
			}

			internal void Clear()
			{
				_listRanges.Clear();
			}

			/// <summary>
			/// Drops each cached row so the next retrieval rebuilds it from the cell.
			/// </summary>
			internal void ClearListViewItems()
			{
				int i = _listRanges.Count;
				while (i-- > 0)
					_listRanges[i].ClearListViewItem();
			}

			/// <summary>
			/// Returns null for an index beyond the results.
			/// </summary>
			internal ListViewItem GetListViewItem(int index)
			{
				if (_listRanges.Count > index)
					return _listRanges[index].ListViewItem;
				return null;
			}

			internal IRange GetRange(int index)
			{
				if (_listRanges.Count > index)
					return _listRanges[index].Range;
				return null;
			}

			internal void Init(List<IRange> searchRanges, string text, Within within, FindLookIn lookIn, LookAt lookAt, SearchOrder searchOrder, bool caseSensitive)
			{
				_listRanges.Clear();
				_firstRange = null;

				_searchRanges = searchRanges;
				_text = text;
				_within = within;
				_lookIn = lookIn;
				_lookAt = lookAt;
				_searchOrder = searchOrder;
				_caseSensitive = caseSensitive;
			}

			/// <summary>
			/// Holds the workbook set lock of the first search range for the whole scan. Each range
			/// is searched from its bottom-right cell, so the scan starts at its top-left. The
			/// first match found in the first range that has any becomes FirstRange. Cancellation
			/// is checked between ranges as well as between matches.
			/// </summary>
			internal void Find()
			{
				if (_searchRanges.Count > 0)
					_searchRanges[0].WorkbookSet.GetLock();
				try
				{
					_firstRange = null;
					_lastTime = DateTime.Now;
					for (int i = 0; i < _searchRanges.Count && !_worker.CancellationPending; i++)
					{
						IRange searchRange = _searchRanges[i];
						IRange afterRange = RangeHelper.GetBottomRightCell(searchRange);
						IRange range = Find(searchRange, afterRange);
						if (range != null && _firstRange == null)
							_firstRange = range; 
					}
				}
				finally
				{
					if (_searchRanges.Count > 0)
						_searchRanges[0].WorkbookSet.ReleaseLock();
				}
			}

			/// <summary>
			/// Collects every match in one range. Range.Find wraps at the end of the range, so the
			/// loop stops when it comes back to the first match, or when Stop cancels the worker.
			/// That first match is added only once. The count is reported at the timer interval.
			/// </summary>
			private IRange Find(IRange searchRange, IRange afterRange)
			{
				IRange firstRange = null;
				for (IRange range = FindNext(searchRange, afterRange); range != null && !_worker.CancellationPending; range = FindNext(searchRange, range))
				{
					if (firstRange == null)
						firstRange = range;
					else if (range.Equals(firstRange))
						break;
					// Stores position only, so the cell is read again whenever the row text or
					// range is needed.
					_listRanges.Add(new RangeItem(range.Worksheet, range.Row, range.Column));
					// For example, if the last report was at 0 ms, matches at 200 ms and 400 ms
					// send nothing, and a match at 520 ms reports the count and restarts the
					// clock.
					if ((DateTime.Now - _lastTime).TotalMilliseconds >= _findAllUpdateInterval)
					{
						_lastTime = DateTime.Now;
						_worker.ReportProgress(_listRanges.Count);
					}
				}

				return firstRange;
			}

			private IRange FindNext(IRange searchRange, IRange afterRange)
			{
				return searchRange.Find(_text, afterRange, _lookIn, _lookAt, _searchOrder, SearchDirection.Next, _caseSensitive);
			}
		}

		/// <summary>
		/// One match. The Range is rebuilt from row and column on each access, so after a
		/// structural change it refers to whatever now sits there, which is why CheckUIStateChange
		/// clears the results for such events.
		/// </summary>
		private class RangeItem
		{
			IWorksheet _worksheet;
			ListViewItem _item;
			int _row;
			int _col;

			internal RangeItem(IWorksheet worksheet, int row, int col)
			{
				_worksheet = worksheet;
				_row = row;
				_col = col;
			}

			internal ListViewItem ListViewItem
			{
				get 
				{
					// Built on first request and cached until ClearListViewItem is called. The six
					// strings follow the column order Book, Sheet, Name, Address, Value and
					// Formula.
					if (_item == null)
					{
						IRange range = Range;
						String[] items = new String[6];
						items[0] = _worksheet.Workbook.Name;
						items[1] = _worksheet.Name;
						IName name = range.Name;
						// Empty when no defined name covers the cell; the Value column shows the
						// displayed text, and Formula is filled only for formula cells.
						items[2] = name != null ? name.Name : "";
						items[3] = range.Address;
						String text = range.Text;
						items[4] = text != null ? text : "";
						items[5] = range.HasFormula ? range.Formula : "";
						_item = new ListViewItem(items);
					}
					return _item; 
				}
			}

			internal IRange Range
			{
				get
				{
					return _worksheet.Cells[_row, _col];
				}
			}

			internal IWorksheet Worksheet
			{
				get
				{
					return _worksheet;
				}
			}

			internal void ClearListViewItem()
			{
				_item = null;
			}
		}

		void IRefreshable.Refresh()
		{
			// Clears the replacement text, then selects the find text and gives it focus. Reset
			// does the same but keeps the replacement text.
			comboBoxReplace.Text = "";
			comboBoxFind.SelectAll();
			comboBoxFind.Focus();
		}

		void IRefreshable.Reset()
		{
			comboBoxFind.SelectAll();
			comboBoxFind.Focus();
		}

		/// <summary>
		/// Settings the dialog reads. With UseWorkbookTabs a search that wraps goes on through the
		/// tabs of the active workbook window instead of the sheets of the workbooks; it is off
		/// unless the host turns it on.
		/// </summary>
		internal static class Options
		{
			internal static bool UseWorkbookTabs;
		}
	}
}
